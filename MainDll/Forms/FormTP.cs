// Technical plan form: the loaded MSF.TechPlan, its saving, picking its contours on the map and its drawings.
using System.Linq;
using AppComHelper;
using MainDll.TP;

namespace MainDll
{
	public class FormTP : FormPlan
	{
		public FormTP() : base("Технический план")
		{
			ClassTP tp = MSF.TechPlan;
			var p = AddPage("Технический план", tp);
			AddButton(p, "Сохранить", () => { tp.Save(); return false; });
			AddButton(p, "Выбрать контуры на карте", () => { MSF.ACH.SelectContoursOnMap(tp.Objects.First().GUID, System.Guid.Empty, 0); return true; });
			p = AddPage("Чертежи", null);
			AddButton(p, "Чертеж", () => MSF.ACH.CreateDraftTP(tp, progress));
			AddButton(p, "Схема расположения", () => MSF.ACH.CreateSchemaTP(tp));
			AddButton(p, "Схема геодезических построений", () => MSF.ACH.CreateGeodesicTP(tp));
		}
	}
}

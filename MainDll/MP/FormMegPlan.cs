// Boundary plan form: the loaded MSF.Ground, its saving, picking parcels on the map and its drawings.
using AppComHelper;

namespace MainDll.MP
{
	public class FormMegPlan : FormPlan
	{
		public FormMegPlan() : base("Межевой план")
		{
			ClassGround g = MSF.Ground;
			var p = AddPage("Межевой план", g);
			AddButton(p, "Сохранить", () => { g.Save(); return false; });
			AddButton(p, "Выбрать участки на карте", () => { MSF.ACH.SelectObjectsOnMap(0); return true; });
			p = AddPage("Чертежи", null);
			AddButton(p, "Чертеж", () => MSF.ACH.CreateDraftMP(g, progress));
			AddButton(p, "Схема расположения", () => MSF.ACH.CreateSchemaMP(g));
			AddButton(p, "Схема геодезических построений", () => MSF.ACH.CreateGeodesicMP(g));
			AddButton(p, "Перераспределение", () => MSF.ACH.CreateRedistribution(g));
			AddButton(p, "СРЗУ на КПТ", () => MSF.ACH.CreateSRZUonKPT(g));
		}
	}
}

// Zone form: one zone (MSF.Zone) of the loaded zones map, its contours taken from the map and written back, and its drawing
// and its picture; a plain close drops MSF.Zone.
using System.Windows.Forms;
using AppComHelper;

namespace MainDll.KP
{
	public class FormZone : FormPlan
	{
		public FormZone(bool isSave) : base("Зона")
		{
			var p = AddPage("Зона", MSF.Zone);
			AddButton(p, "Сохранить", () => { MSF.Zones.Save(); return false; }).Enabled = isSave && MSF.Zones != null;
			AddButton(p, "Контуры из выделенных", () => { ClassZone zone = MSF.Zone; MSF.ACH.GetSelectObjects(ref zone); return false; });
			AddButton(p, "Записать границу на карту", () => { MSF.ACH.SetMultiContour(MSF.Zones.ID, MSF.Zone.Border, ObjType.Zone, MSF.Zone.Index); return false; });
			AddButton(p, "Снять выделение", () => { MSF.ACH.ClearSelected(); return false; });
			p = AddPage("Чертеж", null);
			AddButton(p, "Чертеж", () => MSF.ACH.CreateDraftZone(MSF.Zone, progress));
			AddButton(p, "Изображение чертежа", () => Pictures(MSF.ACH.CreateSchemaPicture(VP.Zone, "draft", ref paperSize, ref paperOrientation)));
			FormClosed += (s, e) => { if (DialogResult != DialogResult.OK) MSF.Zone = null; };
		}
	}
}

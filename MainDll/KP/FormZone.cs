// Zone form: one zone (MSF.Zone) of the loaded zones map and its drawing; a plain close drops MSF.Zone.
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
			p = AddPage("Чертеж", null);
			AddButton(p, "Чертеж", () => MSF.ACH.CreateDraftZone(MSF.Zone, progress));
			FormClosed += (s, e) => { if (DialogResult != DialogResult.OK) MSF.Zone = null; };
		}
	}
}

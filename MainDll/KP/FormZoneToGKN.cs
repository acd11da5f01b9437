// Zones map form: the loaded MSF.Zones, picking zones on the map or taking the selected ones, opening one zone, the drawing and its picture.
using System.Windows.Forms;
using AppComHelper;

namespace MainDll.KP
{
	public class FormZoneToGKN : FormPlan
	{
		public FormZoneToGKN(bool isSave) : base("Карта (план)")
		{
			ClassZones zs = MSF.Zones;
			ListBox list = new ListBox { Width = 400, Height = 300 };
			// the zones the map holds, again after zones are taken from the selection
			void Fill()
			{
				list.Items.Clear();
				foreach (ClassZone z in zs.Zones)
					list.Items.Add("Зона " + z.Index);
			}
			var p = AddPage("Карта (план)", zs);
			AddButton(p, "Сохранить", () => { zs.Save(); return false; }).Enabled = isSave;
			AddButton(p, "Выбрать зоны на карте", () => { MSF.ACH.SelectObjectsOnMap(0); return true; });
			AddButton(p, "Зоны из выделенных на карте", () => { MSF.ACH.GetSelectObjects(); Fill(); return false; });
			AddButton(p, "Снять выделение", () => { MSF.ACH.ClearSelected(); return false; });
			p = AddPage("Зоны", null);
			Fill();
			p.Controls.Add(list);
			AddButton(p, "Открыть зону", () =>
			{
				if (list.SelectedIndex < 0)
					return false;
				MSF.Zone = zs.Zones[list.SelectedIndex];
				using (FormZone frm = new FormZone(isSave))
					return frm.ShowDialog() == DialogResult.OK;
			});
			p = AddPage("Чертеж", null);
			AddButton(p, "Чертеж", () => MSF.ACH.CreateDraftZones(zs, progress));
			AddButton(p, "Изображение чертежа", () => Pictures(MSF.ACH.CreateSchemaPicture(VP.Zones, "draft", ref paperSize, ref paperOrientation)));
		}
	}
}

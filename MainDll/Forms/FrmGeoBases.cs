// Points of the geodesic network kept in tgeobase: edit them, copy the points selected on the map, or read them from a map file;
// opened from a plan, take the chosen points into the plan's network.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AppComHelper;
using MainDll.general;

namespace MainDll
{
	public class FrmGeoBases : FormGrid
	{
		public FrmGeoBases(List<ClassGeodesic> geodesics = null) : base("Пункты геодезической сети")
		{
			if (geodesics != null)
				AddButton("Добавить в план", (s, e) =>
				{
					foreach (DataGridViewRow r in grid.Rows.Cast<DataGridViewRow>().Where(r => r.Selected && !r.IsNewRow))
						geodesics.Add(new ClassGeodesic { PName = MSF.ConvertToString(r.Cells["PNAME"].Value), Ord = new DOUBLEPOINT((double)MSF.ConvertToDecimal(r.Cells["X"].Value), (double)MSF.ConvertToDecimal(r.Cells["Y"].Value)) });
					DialogResult = DialogResult.OK;
				});
			Fill("tgeobase");
			AddButton("Сохранить", (s, e) => SaveTable());
			AddButton("Добавить выделенные на карте", (s, e) =>
			{
				MSF.ACH.AddGeoBasesFromMap();
				Fill("tgeobase");
			});
			AddButton("Загрузить из карты...", (s, e) =>
			{
				using (OpenFileDialog dlg = new OpenFileDialog { Filter = "Карта|*.sit" })
				{
					// A map row starts with 0, name, type, centre, X, Y: the columns of tgeobase; the new rows are stored by Save.
					if (dlg.ShowDialog() == DialogResult.OK)
						foreach (object[] row in MSF.ACH.GetGeoBasesFromMap(dlg.FileName) ?? new object[0])
							table.Rows.Add(row.Take(6).ToArray());
				}
			});
		}
	}
}

// Points of the geodesic network kept in tgeobase: edit them, copy the points selected on the map, or read them from a map file.
using System.Linq;
using System.Windows.Forms;
using AppComHelper;

namespace MainDll
{
	public class FrmGeoBases : FormGrid
	{
		public FrmGeoBases() : base("Пункты геодезической сети")
		{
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

// Lists the engineer's own saved boundary plans, tech plans and zones maps; Open loads the chosen one into OBJ and returns Yes.
using System.Windows.Forms;
using AppComHelper;
using MainDll.KP;
using MainDll.MP;
using MainDll.TP;

namespace MainDll
{
	public class FrmSearch : FormGrid
	{
		public object OBJ;
		/// <summary>
		/// Follows the order of the kind box items: index 0 boundary plans, 1 tech plans, 2 zones
		/// maps.
		/// </summary>
		private static readonly string[] tables = { "tground", "tproperty", "tzone" };

		public FrmSearch() : base("Поиск")
		{
			grid.ReadOnly = true;
			grid.AllowUserToAddRows = grid.AllowUserToDeleteRows = false;
			ComboBox kind = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 250 };
			kind.Items.AddRange(new object[] { "Межевые планы", "Технические планы", "Карты (планы)" });
			// Each change of kind refills the grid from that table, filtered by the engineer's
			// SNILS, which is bound as parameter :1.
			kind.SelectedIndexChanged += (s, e) => Fill(tables[kind.SelectedIndex], " and SNILS = :1", MSF.ACH.Enginer.ShotSnils);
			AddButton("Открыть", (s, e) =>
			{
				if (grid.CurrentRow == null)
					return;
				// Reads the ID column of the current row; the object built from it is stored in
				// OBJ for the caller.
				int id = MSF.ConvertToInt32(grid.CurrentRow.Cells["ID"].Value);
				if (kind.SelectedIndex == 0)
					OBJ = ClassGround.Create(id, true);
				else if (kind.SelectedIndex == 1)
					OBJ = ClassTP.Create(id, true);
				else
					OBJ = ClassZones.Create(id, false, ZoneType.znNone);
				// The dialog ends with Yes, not OK, and the caller is expected to test for that
				// value.
				DialogResult = DialogResult.Yes;
			});
			buttons.Controls.Add(kind);
			// Setting the index after the handler is attached fires SelectedIndexChanged, and that
			// performs the first fill.
			kind.SelectedIndex = 0;
		}
	}
}

// Shows the module news kept in tnews.
namespace MainDll
{
	public class FormNews : FormGrid
	{
		public FormNews() : base("Новости")
		{
			grid.ReadOnly = true;
			grid.AllowUserToAddRows = grid.AllowUserToDeleteRows = false;
			grid.DefaultCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			grid.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
			// Fill gets only the table name here, with no filter string as FrmSearch passes; rows
			// grow to fit the wrapped text.
			Fill("tnews");
		}
	}
}

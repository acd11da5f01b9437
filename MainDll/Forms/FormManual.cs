// Reference book editor over the named table; with mode only the rows of TYPE = mode.
namespace MainDll
{
	public class FormManual : FormGrid
	{
		public FormManual(string title, string table) : this(title, table, -1)
		{
		}

		public FormManual(string title, string table, int mode) : base(title)
		{
			if (mode < 0)
				Fill(table);
			else
			{
				Fill(table, " and TYPE = :1", mode);
				if (this.table != null)
					this.table.Columns["TYPE"].DefaultValue = mode;
			}
			AddButton("Сохранить", (s, e) => SaveTable());
		}
	}
}

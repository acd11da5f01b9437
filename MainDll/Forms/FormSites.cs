// List of useful sites kept in tsites; a double click opens the site in the browser.
using System;
using System.Diagnostics;
using AppComHelper;

namespace MainDll
{
	public class FormSites : FormGrid
	{
		public FormSites() : base("Сайты")
		{
			Fill("tsites");
			grid.CellDoubleClick += (s, e) =>
			{
				try
				{
					if (e.RowIndex >= 0)
						Process.Start(MSF.ConvertToString(grid.Rows[e.RowIndex].Cells["URL"].Value));
				}
				catch (Exception ex)
				{
					MSF.WriteError(Text, ex, true);
				}
			};
			AddButton("Сохранить", (s, e) => SaveTable());
		}
	}
}

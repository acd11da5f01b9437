// Library of files kept in tfile (templates and documents): add a file, open one, rename or delete rows.
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using AppComHelper;

namespace MainDll
{
	public class FormLibrary : FormGrid
	{
		public FormLibrary() : base("Библиотека")
		{
			Fill("tfile");
			AddButton("Сохранить", (s, e) => SaveTable());
			AddButton("Открыть", (s, e) =>
			{
				string path = grid.CurrentRow == null ? null : MSF.SaveFileFromBD(MSF.TempPath, MSF.ConvertToString(grid.CurrentRow.Cells["NAME"].Value));
				if (path != null)
					Process.Start(path);
			});
			AddButton("Добавить файл...", (s, e) =>
			{
				using (OpenFileDialog dlg = new OpenFileDialog())
				{
					if (dlg.ShowDialog() == DialogResult.OK)
					{
						MSF.ExecNonQuery("insert into tfile (NAME, BODY) values (:0, :1)", Path.GetFileName(dlg.FileName), MSF.FileToBlob(dlg.FileName));
						Fill("tfile");
					}
				}
			});
		}
	}
}

// Base of the table forms: a DataGridView over one DB table, read and written row by row through MSF.
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AppComHelper;

namespace MainDll
{
	public class FormGrid : Form
	{
		protected DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
		protected FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
		protected DataTable table;
		private string name;
		private string[] cols;

		public FormGrid(string title)
		{
			Text = title;
			Size = new Size(800, 500);
			StartPosition = FormStartPosition.CenterScreen;
			Controls.Add(grid);
			Controls.Add(buttons);
		}

		protected Button AddButton(string text, EventHandler click)
		{
			Button b = new Button { Text = text, AutoSize = true };
			b.Click += (s, e) =>
			{
				try { click(s, e); }
				catch (Exception ex) { MSF.WriteError(Text, ex, true); }
			};
			buttons.Controls.Add(b);
			return b;
		}

		/// <summary>
		/// Loads the non-blob columns of the rows that pass filter (its placeholders start at :1 and take args).
		/// </summary>
		protected void Fill(string tableName, string filter = "", params object[] args)
		{
			try
			{
				name = tableName;
				cols = MSF.ConvertToString(MSF.SelectColums("select group_concat(COLUMN_NAME order by ORDINAL_POSITION) from information_schema.COLUMNS where TABLE_SCHEMA = database() and TABLE_NAME = :0 and DATA_TYPE not like '%blob'", name)[0]).Split(',');
				table = new DataTable(name);
				foreach (string c in cols)
					table.Columns.Add(c, typeof(object));
				string sql = string.Format("select {0} from {1} where ID > :0{2} order by ID limit 1", string.Join(", ", cols), name, filter);
				object[] row;
				int id = 0;
				while ((row = MSF.SelectColums(sql, new object[] { id }.Concat(args).ToArray())) != null)
					id = MSF.ConvertToInt32(table.Rows.Add(row)["ID"]);
				table.AcceptChanges();
				grid.DataSource = table;
			}
			catch (Exception ex)
			{
				MSF.WriteError(Text, ex, true);
			}
		}

		/// <summary>
		/// Writes the added, changed and deleted rows back to the table; the rows that fail stay as they are and are reported.
		/// </summary>
		protected void SaveTable()
		{
			grid.EndEdit();
			string[] c = cols.Where(x => !x.Equals("ID", StringComparison.OrdinalIgnoreCase)).ToArray();
			int failed = 0;
			foreach (DataRow r in table.Rows.Cast<DataRow>().ToArray())
			{
				int done = 1;
				// an empty cell of a new row leaves the column to its default
				string[] v = c.Where(x => r.RowState != DataRowState.Added || !(r[x] is DBNull)).ToArray();
				if (r.RowState == DataRowState.Deleted)
					done = MSF.ExecNonQuery("delete from " + name + " where ID = :0", r["ID", DataRowVersion.Original]) + 1;
				// the grid's new row left untouched
				else if (r.RowState == DataRowState.Added && c.All(x => Equals(r[x], table.Columns[x].DefaultValue)))
					r.Delete();
				else if (r.RowState == DataRowState.Added && (done = MSF.SelectSeq(string.Format("insert into {0} ({1}) values ({2})", name, string.Join(", ", v), string.Join(", ", v.Select((x, i) => ":" + i))), v.Select(x => r[x]).ToArray())) > 0)
					r["ID"] = done;
				else if (r.RowState == DataRowState.Modified)
					done = MSF.ExecNonQuery(string.Format("update {0} set {1} where ID = :{2}", name, string.Join(", ", c.Select((x, i) => x + " = :" + i)), c.Length), c.Select(x => r[x]).Concat(new[] { r["ID"] }).ToArray()) + 1;
				if (done <= 0)
					failed++;
				else if (r.RowState != DataRowState.Detached)
					r.AcceptChanges();
			}
			if (failed > 0)
				throw new DataException(string.Format("Не сохранено строк: {0} (причина в журнале)", failed));
		}
	}
}

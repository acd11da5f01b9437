// Base of the plan forms: tabs with the plan object in a PropertyGrid and the buttons that call back into the map task.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AppComHelper;
using MainDll.general;

namespace MainDll
{
	public class FormPlan : Form
	{
		public TabControl tabControl = new TabControl { Dock = DockStyle.Fill };
		protected ProgressBar progress = new ProgressBar { Dock = DockStyle.Bottom };
		protected PropertyGrid grid;
		// the sheet of the last picture
		protected CustomPaperSize paperSize;
		protected CustomPaperOrientation paperOrientation;

		public FormPlan(string title)
		{
			Text = title;
			Size = new Size(700, 550);
			StartPosition = FormStartPosition.CenterScreen;
			Controls.Add(tabControl);
			Controls.Add(progress);
		}

		/// <summary>
		/// Adds a tab showing obj (when given) above a row of buttons; returns the button row.
		/// </summary>
		protected FlowLayoutPanel AddPage(string title, object obj)
		{
			TabPage page = new TabPage(title);
			FlowLayoutPanel panel = new FlowLayoutPanel { Dock = obj == null ? DockStyle.Fill : DockStyle.Bottom, AutoSize = obj != null };
			if (obj != null)
				page.Controls.Add(grid = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = obj });
			page.Controls.Add(panel);
			tabControl.TabPages.Add(page);
			return panel;
		}

		/// <summary>
		/// An action that returns true has handed the work to the map (an action or a drawing), so the form closes with OK.
		/// </summary>
		protected Button AddButton(FlowLayoutPanel panel, string text, Func<bool> action)
		{
			Button b = new Button { Text = text, AutoSize = true };
			b.Click += (s, e) =>
			{
				try
				{
					if (action())
					{
						DialogResult = DialogResult.OK;
						Close();
					}
					else
						grid?.Refresh();
				}
				catch (Exception ex)
				{
					MSF.WriteError(Text, ex, true);
				}
			};
			panel.Controls.Add(b);
			return b;
		}

		/// <summary>
		/// The object of type T that the grid's selected row shows or lies in; null without one.
		/// </summary>
		protected T Selected<T>() where T : class
		{
			for (GridItem i = grid.SelectedGridItem; i != null; i = i.Parent)
				if (i.Value is T t)
					return t;
			return null;
		}

		/// <summary>
		/// Takes the object of type T that the grid's selected row shows or lies in out of its list; the object, or null.
		/// </summary>
		protected T Remove<T>() where T : class
		{
			for (GridItem i = grid.SelectedGridItem; i != null; i = i.Parent)
				if (i.Value is T t && i.Parent?.Value is IList list)
				{
					list.Remove(t);
					return t;
				}
			return null;
		}

		/// <summary>
		/// Removes what is selected in the grid from the plan: a contour of an object or of its part, a part, an object with its
		/// parts, or outside the objects a registered parcel or a point of the geodesic network. The map objects of what is
		/// removed lose their ties to the plan.
		/// </summary>
		protected void RemoveSelected<TObj, TSub>(Func<TObj, Guid> guid, Func<TSub, Guid> subGuid, Func<TObj, List<TSub>> subs) where TObj : class where TSub : class
		{
			TObj obj = Selected<TObj>();
			TSub sub = Selected<TSub>();
			Guid g = obj == null ? Guid.Empty : guid(obj), s = sub == null ? Guid.Empty : subGuid(sub);
			if (obj == null)
			{
				if (Remove<ClassCadastral>() == null)
					Remove<ClassGeodesic>();
			}
			else if (Remove<ClassContour>() is ClassContour contour)
				MSF.ACH.CleareObject(g, s, contour.GUID);
			else if (Remove<TSub>() != null)
				MSF.ACH.CleareObject(g, s, Guid.Empty);
			else if (Remove<TObj>() != null)
				foreach (Guid part in subs(obj).Select(subGuid).Prepend(Guid.Empty))
					MSF.ACH.CleareObject(g, part, Guid.Empty);
		}

		/// <summary>
		/// Stores the map file the user picks as the plan's survey network map (SGP); the drawings of the survey take it from there.
		/// </summary>
		protected bool LoadSGP(ClassSGP sgp)
		{
			using (OpenFileDialog dlg = new OpenFileDialog { Filter = "Карта|*.sit" })
			{
				if (dlg.ShowDialog() != DialogResult.OK)
					return false;
				string name = Path.GetFileNameWithoutExtension(dlg.FileName);
				if (!MSF.ACH.InsertSGPMap(sgp.ID, name, dlg.FileName))
					MessageBox.Show("Рядом с картой нет ее классификатора", Text);
				else if (sgp.Empty)
					sgp.ID = MSF.SelectInt32("select max(ID) from tsgp where NAME = :0", name);
			}
			return false;
		}

		/// <summary>
		/// Adds the points the user chooses in the geodesic network book to the plan's network.
		/// </summary>
		protected bool AddGeodesics(List<ClassGeodesic> geodesics)
		{
			using (FrmGeoBases frm = new FrmGeoBases(geodesics))
				frm.ShowDialog();
			return false;
		}

		/// <summary>
		/// Puts the pictures that a drawing gave (each entry "file|file...|scale") into the documents folder, or leaves them in the
		/// temp folder without one, and tells the user where they are.
		/// </summary>
		protected bool Pictures(string[] entries)
		{
			if (entries == null)
				return false;
			string dir = string.IsNullOrEmpty(MSF.SavePath) ? MSF.TempPath : MSF.SavePath;
			Directory.CreateDirectory(dir);
			List<string> lines = new List<string>();
			foreach (string[] entry in entries.Select(e => e.Split('|')))
			{
				foreach (string file in entry.Take(entry.Length - 1))
				{
					string target = Path.Combine(dir, Path.GetFileName(file));
					if (Path.GetFullPath(target) != Path.GetFullPath(file))
						File.Copy(file, target, true);
					lines.Add(Path.GetFileName(file) + (entry.Last() == "0" ? "" : ", масштаб 1:" + entry.Last()));
				}
			}
			MessageBox.Show(string.Format("Изображения сохранены в папку {0}:\n{1}", dir, string.Join("\n", lines)), Text);
			return false;
		}
	}
}

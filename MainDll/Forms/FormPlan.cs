// Base of the plan forms: tabs with the plan object in a PropertyGrid and the buttons that call back into the map task.
using System;
using System.Drawing;
using System.Windows.Forms;
using AppComHelper;

namespace MainDll
{
	public class FormPlan : Form
	{
		public TabControl tabControl = new TabControl { Dock = DockStyle.Fill };
		protected ProgressBar progress = new ProgressBar { Dock = DockStyle.Bottom };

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
				page.Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = obj });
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
				}
				catch (Exception ex)
				{
					MSF.WriteError(Text, ex, true);
				}
			};
			panel.Controls.Add(b);
			return b;
		}
	}
}

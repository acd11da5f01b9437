// Dialog before building a drawing: open the saved one or build anew, and the scale and sheet for drawings and prints.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace MainDll
{
	public class FrmSelectOp : Form
	{
		/// <summary>
		/// Index of the checked radio button: 0 build anew, 1 open the saved one, 2 update the
		/// point types only.
		/// </summary>
		public int result;
		public int scale = 500;
		public CustomPaperSize paperSize = CustomPaperSize.A4;
		public CustomPaperOrientation paperOrientation;

		/// <summary>
		/// size is not empty for a plan drawing; state: 0 none saved, 1 saved, 2 saved but the plan changed since, -1 saved (no drawing), 3 and 4 print settings only.
		/// </summary>
		public FrmSelectOp(Size size, int state, string title)
		{
			Text = title;
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			FlowLayoutPanel p = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(10) };
			// All three buttons share panel p, so checking one clears the others; "Open saved" is
			// disabled when state is 0.
			RadioButton[] r =
			{
				new RadioButton { Text = "Создать заново", Checked = true, AutoSize = true },
				new RadioButton { Text = "Открыть сохраненный", Enabled = state != 0, AutoSize = true },
				new RadioButton { Text = "Только обновить типы точек", AutoSize = true }
			};
			// An empty size shows only the first two choices, and states 3 and 4 show none,
			// leaving result at 0 because the first button starts checked.
			if (state < 3)
				p.Controls.AddRange(size.IsEmpty ? r.Take(2).ToArray() : r);
			if (state == 2)
				p.Controls.Add(new Label { Text = "План изменен после сохранения чертежа", ForeColor = Color.Red, AutoSize = true });
			// The box can be edited, so any positive whole number may be typed; the list only
			// offers common scales.
			ComboBox scales = new ComboBox { Text = scale.ToString() };
			scales.Items.AddRange(new object[] { 500, 1000, 2000, 5000, 10000 });
			ComboBox papers = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
			papers.Items.AddRange(Enum.GetValues(typeof(CustomPaperSize)).Cast<object>().ToArray());
			papers.SelectedItem = paperSize;
			ComboBox orients = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
			orients.Items.AddRange(Enum.GetValues(typeof(CustomPaperOrientation)).Cast<object>().ToArray());
			// Index 0 is Portrait, the first value of CustomPaperOrientation.
			orients.SelectedIndex = 0;
			// Scale and sheet are offered only for a plan drawing (non-empty size) or for the
			// print-only states 3 and 4.
			if (!size.IsEmpty || state >= 3)
				p.Controls.AddRange(new Control[] { new Label { Text = "Масштаб 1:", AutoSize = true }, scales, new Label { Text = "Формат листа", AutoSize = true }, papers, new Label { Text = "Ориентация", AutoSize = true }, orients });
			Button ok = new Button { Text = "OK" };
			ok.Click += (s, e) =>
			{
				// TryParse writes into the field even when the value is rejected, so "abc" leaves
				// scale at 0 and "-5" leaves it at -5; read scale only after the dialog returns
				// OK.
				if (!int.TryParse(scales.Text, out scale) || scale <= 0)
				{
					MessageBox.Show("Неверный масштаб");
					return;
				}
				// Searches all three buttons, including ones not added to the panel; those stay
				// unchecked, so the result is always one of the shown choices.
				result = Array.FindIndex(r, x => x.Checked);
				paperSize = (CustomPaperSize)papers.SelectedItem;
				paperOrientation = (CustomPaperOrientation)orients.SelectedItem;
				DialogResult = DialogResult.OK;
			};
			Button cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel };
			p.Controls.AddRange(new Control[] { ok, cancel });
			Controls.Add(p);
			AcceptButton = ok;
			CancelButton = cancel;
		}
	}
}

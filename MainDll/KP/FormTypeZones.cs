// Dialog that asks the type of a new zones map.
using System;
using System.Linq;
using System.Windows.Forms;

namespace MainDll.KP
{
	public class FormTypeZones : Form
	{
		public ZoneType type = ZoneType.znNone;

		public FormTypeZones()
		{
			Text = "Тип зоны";
			Width = 360;
			Height = 140;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			ComboBox box = new ComboBox { Left = 10, Top = 10, Width = 320, DropDownStyle = ComboBoxStyle.DropDownList };
			// znNone is left out, so any selected item is a real zone type.
			box.Items.AddRange(Enum.GetValues(typeof(ZoneType)).Cast<object>().Where(v => (ZoneType)v != ZoneType.znNone).ToArray());
			Button ok = new Button { Text = "OK", Left = 170, Top = 50, DialogResult = DialogResult.OK };
			Button cancel = new Button { Text = "Отмена", Left = 255, Top = 50, DialogResult = DialogResult.Cancel };
			// OK carries DialogResult.OK, so the dialog closes even with nothing chosen; type then
			// stays znNone, and the caller must check both the result and type.
			ok.Click += (s, e) => type = box.SelectedItem == null ? ZoneType.znNone : (ZoneType)box.SelectedItem;
			Controls.AddRange(new Control[] { box, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
		}
	}
}

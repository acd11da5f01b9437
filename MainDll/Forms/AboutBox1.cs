// About box of the module.
using System.Drawing;
using System.Windows.Forms;
using AppComHelper;

namespace MainDll
{
	public class AboutBox1 : Form
	{
		public AboutBox1(string title, string copyright)
		{
			Text = "О программе " + title;
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MaximizeBox = MinimizeBox = false;
			FlowLayoutPanel p = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(10) };
			p.Controls.Add(new Label { Text = MSF.AssemblyProduct, Font = new Font(Font, FontStyle.Bold), AutoSize = true });
			p.Controls.Add(new Label { Text = "Версия " + MSF.AssemblyVersion, AutoSize = true });
			p.Controls.Add(new Label { Text = copyright, AutoSize = true });
			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
			p.Controls.Add(ok);
			Controls.Add(p);
			// One button serves as both accept and cancel, so Enter and Esc both close the box
			// with OK.
			AcceptButton = CancelButton = ok;
		}
	}
}

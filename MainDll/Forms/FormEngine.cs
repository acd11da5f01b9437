// Shows the cadastral engineer taken from the certificate.
using System.Drawing;
using System.Windows.Forms;
using MainDll.general;

namespace MainDll
{
	public class FormEngine : Form
	{
		public FormEngine(ClassEngine engine)
		{
			Text = "Кадастровый инженер";
			Size = new Size(500, 450);
			StartPosition = FormStartPosition.CenterScreen;
			// The grid fills the whole form and lists the engine's public properties; its toolbar
			// is hidden, so there are no sort or tab buttons.
			Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = engine, ToolbarVisible = false });
		}
	}
}

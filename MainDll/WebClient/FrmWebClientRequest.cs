// Shows a filled request and puts it into the request queue (trequest) of the engineer.
using System.Windows.Forms;
using AppComHelper;
using MainDll.general;

namespace MainDll.WebClient
{
	public class FrmWebClientRequest : Form
	{
		public FrmWebClientRequest(ClassEngine e, ClassRequestTemp t) : this(e, t, -1)
		{
		}

		/// <summary>
		/// variant is the variant of the requested document (-1 when the request has none).
		/// </summary>
		public FrmWebClientRequest(ClassEngine e, ClassRequestTemp t, int variant)
		{
			Text = "Запрос сведений ГКН";
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			FlowLayoutPanel p = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(10) };
			foreach (string s in new[] { "Документ: " + t.Gkn, "Номер: " + t.Number, "Файл ответа: " + t.ZipFileName, "СНИЛС заявителя: " + e.ShotSnils })
				p.Controls.Add(new Label { Text = s, AutoSize = true });
			Button send = new Button { Text = "Поставить в очередь", AutoSize = true };
			send.Click += (s, a) =>
			{
				if (MSF.SelectSeq("insert into trequest (SNILS, TYPE, GKN, NUMBER, FILE, VARIANT, STATE, CREATED) values (:0, :1, :2, :3, :4, :5, :6, now())",
					e.ShotSnils, (int)t.Type, (int)t.Gkn, t.Number, t.ZipFileName, variant, "Поставлен в очередь") > 0)
					DialogResult = DialogResult.OK;
				else
					MessageBox.Show("Запрос не записан в базу данных");
			};
			Button cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel };
			p.Controls.AddRange(new Control[] { send, cancel });
			Controls.Add(p);
			CancelButton = cancel;
		}
	}
}

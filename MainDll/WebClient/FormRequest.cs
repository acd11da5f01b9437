// Base of the GKN request dialogs: the applicant, the cadastral number and the zip file of the request.
using System.Windows.Forms;
using MainDll.general;

namespace MainDll.WebClient
{
	public class FormRequest : Form
	{
		private TextBox number = new TextBox { Width = 380 };
		private TextBox file = new TextBox { Width = 380 };

		/// <summary>
		/// Both values are trimmed on every read, so surrounding spaces never reach the caller or
		/// the checks below.
		/// </summary>
		public string Number { get { return number.Text.Trim(); } }
		public string FileName { get { return file.Text.Trim(); } }

		public FormRequest(ClassEngine e, string title, string numberTitle)
		{
			Text = title;
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			FlowLayoutPanel p = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(10) };
			Button browse = new Button { Text = "Обзор...", AutoSize = true };
			browse.Click += (s, a) =>
			{
				// Colons in the number become underscores in the suggested file name, since
				// Windows file names cannot contain ':'; "77:01:0001" suggests "77_01_0001.zip",
				// and an empty number suggests ".zip".
				using (SaveFileDialog dlg = new SaveFileDialog { Filter = "Архив zip|*.zip", FileName = Number.Replace(':', '_') + ".zip" })
					if (dlg.ShowDialog() == DialogResult.OK)
						file.Text = dlg.FileName;
			};
			Button ok = new Button { Text = "OK" };
			// OK keeps the dialog open until both the number and the file are filled in.
			ok.Click += (s, a) =>
			{
				if (Number.Length == 0 || FileName.Length == 0)
					MessageBox.Show("Заполните номер и файл");
				else
					DialogResult = DialogResult.OK;
			};
			Button cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel };
			p.Controls.AddRange(new Control[] { new Label { Text = "Заявитель: " + e.FIO, AutoSize = true },
				new Label { Text = numberTitle, AutoSize = true }, number, new Label { Text = "Файл запроса", AutoSize = true }, file, browse, ok, cancel });
			Controls.Add(p);
			AcceptButton = ok;
			CancelButton = cancel;
		}

		/// <summary>
		/// The document's name, as its request dialog is titled.
		/// </summary>
		public static string Title(GknType g)
		{
			// Indexed by the numeric value of GknType, so gt_kpt_v05 takes the first name and
			// gt_kvzu_v10 the fourth; a value outside 0–3 throws IndexOutOfRangeException.
			return new[] { "Кадастровый план территории", "Справка о кадастровой стоимости земельного участка", "Кадастровый паспорт земельного участка", "Кадастровая выписка о земельном участке" }[(int)g];
		}
	}

	public class FormRequestKPT : FormRequest
	{
		/// <summary>
		/// The subclasses only fix the title and the label of the number; all the behaviour is in
		/// FormRequest.
		/// </summary>
		public FormRequestKPT(ClassEngine e) : base(e, Title(GknType.gt_kpt_v05), "Номер кадастрового квартала")
		{
		}
	}

	public class FormRequestKS : FormRequest
	{
		public FormRequestKS(ClassEngine e) : base(e, Title(GknType.gt_voks_v10), "Кадастровый номер земельного участка")
		{
		}
	}

	public class FormRequestKP : FormRequest
	{
		public FormRequestKP(ClassEngine e) : base(e, Title(GknType.gt_kpzu_v05), "Кадастровый номер земельного участка")
		{
		}
	}

	public class FormRequestKV : FormRequest
	{
		public FormRequestKV(ClassEngine e) : base(e, Title(GknType.gt_kvzu_v10), "Кадастровый номер земельного участка")
		{
		}
	}
}

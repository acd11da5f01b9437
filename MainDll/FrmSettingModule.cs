// The module's settings: database, cadastral service, registration, button icons, documents folder and the default certificate.
using System;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using AppComHelper;

namespace MainDll
{
	public class FrmSettingModule : Form
	{
		/// <summary>
		/// Two columns: each Add call puts a label in the first column and the control in the
		/// second, so every call fills one row.
		/// </summary>
		private readonly TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(10) };

		/// <summary>
		/// running: opened from the working module, where the database and the registration apply at the next start;
		/// otherwise saving asks the licence server again.
		/// </summary>
		public FrmSettingModule(X509Certificate2[] certs, bool running)
		{
			Text = "Настройки модуля";
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			TextBox host = Add("Сервер базы данных", new TextBox { Text = MSF.ConvertToString(MSF.GetSetting("HOST")), Width = 250 });
			// The stored port is clamped to 0–65535 before it is assigned, because NumericUpDown
			// throws when Value is outside its range; a stored 70000 shows as 65535.
			NumericUpDown port = Add("Порт", new NumericUpDown { Maximum = 65535, Value = Math.Max(0, Math.Min(65535, MSF.ConvertToInt32(MSF.GetSetting("PORT")))) });
			TextBox cadastre = Add("Адрес кадастрового сервиса", new TextBox { Text = MSF.ConvertToString(MSF.GetSetting("CADASTRE")), Width = 250 });
			TextBox db = Add("База данных", new TextBox { Text = MSF.ConvertToString(MSF.GetSetting("DBNAME")), Width = 250 });
			TextBox user = Add("Пользователь", new TextBox { Text = MSF.ConvertToString(MSF.GetSetting("DBUSER")), Width = 250 });
			// The password is masked on screen; when saved it is stored untrimmed, unlike the
			// other text fields.
			TextBox password = Add("Пароль", new TextBox { Text = MSF.ConvertToString(MSF.GetSetting("DBPASSWORD")), Width = 250, UseSystemPasswordChar = true });
			TextBox key = Add("Регистрационный ключ", new TextBox { Text = MSF.ConvertToString(MSF.GetSetting("REGKEY")), Width = 250 });
			TextBox type = Add("Тип регистрации", new TextBox { Text = MSF.ConvertToString(MSF.GetSetting("REGTYPE")), Width = 250 });
			if (running)
				Add("", new Label { Text = "Подключение и регистрация применяются при следующем запуске", AutoSize = true, ForeColor = Color.Red });
			ComboBox ico = Add("Размер кнопок", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
			ico.Items.AddRange(new object[] { "48 x 48", "24 x 24", "36 x 36" });
			// The setting stores the list index, clamped to 0–2, so 0 means 48 x 48, 1 means 24 x
			// 24 and 2 means 36 x 36, which is not in order of size.
			ico.SelectedIndex = Math.Max(0, Math.Min(2, MSF.ConvertToInt32(MSF.GetSetting("ICO"))));
			// Only a stored 1 checks the box; any other value, including a missing one converted
			// to 0, leaves it clear.
			CheckBox schema = Add("", new CheckBox { Text = "Предлагать схематичное отображение", AutoSize = true, Checked = MSF.ConvertToInt32(MSF.GetSetting("SCHEMA")) == 1 });
			CheckBox save = Add("", new CheckBox { Text = "Сохранять документы в папку", AutoSize = true, Checked = MSF.ConvertToInt32(MSF.GetSetting(TYPESETTING.SAVEDOCUMENTS)) == 1 });
			TextBox path = Add("Папка документов", new TextBox { Text = MSF.ConvertToString(MSF.GetSetting(TYPESETTING.PATHDOCUMENTS)), Width = 250 });
			Button browse = Add("", new Button { Text = "Обзор...", AutoSize = true });
			browse.Click += (s, e) =>
			{
				using (FolderBrowserDialog dlg = new FolderBrowserDialog { SelectedPath = path.Text })
				{
					if (dlg.ShowDialog() == DialogResult.OK)
						path.Text = dlg.SelectedPath;
				}
			};
			// A null array is treated as having no certificates, leaving only the first entry in
			// the list.
			X509Certificate2[] list = certs ?? new X509Certificate2[0];
			string engine = MSF.ConvertToString(MSF.GetSetting("ENGINE"));
			ComboBox cert = Add("Сертификат по умолчанию", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 250 });
			cert.Items.Add("(выбирать при запуске)");
			cert.Items.AddRange(list.Select(c => (object)c.GetNameInfo(X509NameType.SimpleName, false)).ToArray());
			// Item 0 is "choose at start", so each certificate sits one place after its array
			// index. FindIndex gives -1 when no subject matches, which selects item 0; a subject
			// matching list[2] selects item 3.
			cert.SelectedIndex = Array.FindIndex(list, c => c.Subject == engine) + 1;

			Button ok = new Button { Text = "Сохранить", AutoSize = true };
			ok.Click += (s, e) =>
			{
				MSF.SetSetting("HOST", host.Text.Trim());
				MSF.SetSetting("PORT", (int)port.Value);
				MSF.SetSetting("CADASTRE", cadastre.Text.Trim());
				MSF.SetSetting("DBNAME", db.Text.Trim());
				MSF.SetSetting("DBUSER", user.Text.Trim());
				MSF.SetSetting("DBPASSWORD", password.Text);
				MSF.SetSetting("REGKEY", key.Text.Trim());
				MSF.SetSetting("REGTYPE", type.Text.Trim());
				MSF.SetSetting("ICO", ico.SelectedIndex);
				MSF.SetSetting("SCHEMA", schema.Checked ? 1 : 0);
				MSF.SetSetting(TYPESETTING.SAVEDOCUMENTS, save.Checked ? 1 : 0);
				MSF.SetSetting(TYPESETTING.PATHDOCUMENTS, path.Text.Trim());
				// The reverse of the mapping above: item 0 stores null, and item n stores the
				// subject of list[n - 1].
				MSF.SetSetting("ENGINE", cert.SelectedIndex > 0 ? list[cert.SelectedIndex - 1].Subject : null);
				MSF.RegKey = key.Text.Trim();
				MSF.RegType = type.Text.Trim();
				// The registration is checked against the given host and port only outside the
				// running module, and only when both key and type are non-empty.
				if (!running && MSF.RegKey.Length > 0 && MSF.RegType.Length > 0)
					MSF.CreateCHK(host.Text.Trim(), (int)port.Value);
				MSF.ICO = ico.SelectedIndex;
				// When saving to a folder is unchecked, SavePath becomes null, while the typed
				// path is still stored in the settings.
				MSF.SavePath = save.Checked ? path.Text.Trim() : null;
				DialogResult = DialogResult.OK;
			};
			Button cancel = new Button { Text = "Отмена", AutoSize = true, DialogResult = DialogResult.Cancel };
			Add("", new FlowLayoutPanel { AutoSize = true }).Controls.AddRange(new Control[] { ok, cancel });
			Controls.Add(table);
			AcceptButton = ok;
			CancelButton = cancel;
		}

		/// <summary>
		/// Returns the control with its own type, so the caller keeps a typed reference for reading
		/// it later.
		/// </summary>
		private T Add<T>(string label, T control) where T : Control
		{
			table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
			table.Controls.Add(control);
			return control;
		}
	}
}

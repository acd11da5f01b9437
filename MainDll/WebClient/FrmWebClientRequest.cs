// Shows a filled request, sends it signed in its zip file to the cadastral service and keeps it in the engineer's requests (trequest).
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AppComHelper;
using ICSharpCode.SharpZipLib.Zip;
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
			foreach (string s in new[] { "Документ: " + FormRequest.Title(t.Gkn), "Номер: " + t.Number, "Файл запроса: " + t.ZipFileName, "СНИЛС заявителя: " + e.ShotSnils })
				p.Controls.Add(new Label { Text = s, AutoSize = true });
			Button send = new Button { Text = "Поставить в очередь", AutoSize = true };
			send.Click += (s, a) =>
			{
				string url = Service();
				if (url.Length == 0)
					return;
				string number = Send(e, t, url);
				if (number.Length == 0)
					MessageBox.Show("Запрос не отправлен: кадастровый сервис не ответил или не принял его (см. журнал)");
				else if (MSF.SelectSeq("insert into trequest (SNILS, TYPE, GKN, NUMBER, FILE, VARIANT, STATE, CREATED, SERVICENUMBER) values (:0, :1, :2, :3, :4, :5, :6, now(), :7)",
					e.ShotSnils, (int)t.Type, (int)t.Gkn, t.Number, t.ZipFileName, variant, "Отправлен", number) > 0)
					DialogResult = DialogResult.OK;
				else
					MessageBox.Show("Запрос отправлен под номером " + number + ", но не записан в базу данных");
			};
			Button cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel };
			p.Controls.AddRange(new Control[] { send, cancel });
			Controls.Add(p);
			CancelButton = cancel;
		}

		/// <summary>
		/// The cadastral service's address (setting CADASTRE); without it the user is told and "" returned.
		/// </summary>
		internal static string Service()
		{
			string url = MSF.ConvertToString(MSF.GetSetting("CADASTRE"));
			if (url.Length == 0)
				MessageBox.Show("Адрес кадастрового сервиса не задан (настройки модуля)");
			return url;
		}

		/// <summary>
		/// Signs the request, packs it with its signature into its zip file and posts it; the service's number, or "".
		/// </summary>
		private static string Send(ClassEngine e, ClassRequestTemp t, string url)
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), xml = Path.Combine(dir, "request.xml");
			try
			{
				Directory.CreateDirectory(dir);
				if (!MSF.SaveFile(xml, MSF.SerializeObj2XML(t, false, false)) || !MSF.SignFile(e.X509Cert, xml))
					return "";
				new FastZip().CreateZip(t.ZipFileName, dir, false, null);
				string answer = MSF.PostRequest(url, string.Format("action=send&snils={0}&type={1}&gkn={2}&number={3}&zip={4}", e.ShotSnils, (int)t.Type, (int)t.Gkn,
					Uri.EscapeDataString(t.Number), Uri.EscapeDataString(Convert.ToBase64String(File.ReadAllBytes(t.ZipFileName))))).Trim();
				return answer.All(char.IsDigit) ? answer : "";
			}
			catch (Exception ex)
			{
				MSF.WriteError("FrmWebClientRequest", ex);
				return "";
			}
			finally
			{
				if (Directory.Exists(dir))
					Directory.Delete(dir, true);
			}
		}
	}
}

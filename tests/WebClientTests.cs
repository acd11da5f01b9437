// The requests to the cadastral service: sent signed in their zip file, listed with the state that the service (its stand-in, cadastre.py) answers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.Pkcs;
using System.Windows.Forms;
using AppComHelper;
using ICSharpCode.SharpZipLib.Zip;
using IxroTor;
using MainDll;
using Xunit;

/// <summary>
/// xUnit makes a new instance for each test, so every test gets its own cadastre.py process and
/// Dispose ends it afterwards.
/// </summary>
public class WebClientTests : IDisposable
{
	/// <summary>
	/// The python3 process that answers the cadastral requests. Dispose kills it only if it is
	/// still running, because the last test kills it itself.
	/// </summary>
	readonly Process service;
	/// <summary>
	/// The base address written into CADASTRE, kept so that a test can put it back after clearing
	/// the setting.
	/// </summary>
	readonly string url;

	/// <summary>The stand-in on a free port, the setting CADASTRE pointing at it.</summary>
	public WebClientTests()
	{
		// Binding to port 0 lets the system choose a free port. The listener is stopped at once so
		// that cadastre.py can bind that port.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		service = Process.Start(new ProcessStartInfo("python3", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cadastre.py") + " " + port) { UseShellExecute = false });
		// Waits until the port accepts a connection: up to 50 tries, 100 ms apart, about 5
		// seconds. If it never answers, the loop just ends and the setting is still written.
		for (int i = 0; i < 50; i++)
			try { new TcpClient("127.0.0.1", port).Close(); break; }
			catch (SocketException) { System.Threading.Thread.Sleep(100); }
		MSF.SetSetting("CADASTRE", url = "http://127.0.0.1:" + port + "/");
	}

	public void Dispose()
	{
		if (!service.HasExited) service.Kill();
		// Clearing CADASTRE keeps the address of a stopped process out of later tests.
		MSF.SetSetting("CADASTRE", null);
	}

	/// <summary>The kvzu menu item's request for number filled with the zip file, the queue button pressed; the forms' type names, then what message boxes said.</summary>
	static List<string> Request(string number, string zip)
	{
		// kvzuMenuItem_Click is non-public, so it is invoked by reflection on PlanJobTests.task.
		// Message texts gather in said and come after the form names, so a failure reads
		// FormRequestKV, FrmWebClientRequest, MessageBoxForm, then the text.
		List<string> said = new List<string>(), seen = PlanJobTests.Run(() => typeof(MyTask).GetMethod("kvzuMenuItem_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(PlanJobTests.task, new object[] { null, EventArgs.Empty }), f =>
		{
			if (f is MainDll.WebClient.FormRequest)
			{
				// The first text box found takes the number and the second the zip path, in the
				// order PlanJobTests.All yields them.
				List<TextBox> boxes = PlanJobTests.All(f).OfType<TextBox>().ToList();
				boxes[0].Text = number;
				boxes[1].Text = zip;
				PlanJobTests.Click(f, "OK");
			}
			else if (f is MainDll.WebClient.FrmWebClientRequest)
			{
				// Pressing this button sends the request. The form is then closed so that the run
				// can go on.
				PlanJobTests.Click(f, "Поставить в очередь");
				f.Close();
			}
			else
			{
				// Any other form is read as a message box, whose non-public msgbox_text field
				// holds the text it showed.
				said.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
				f.Close();
			}
		});
		return seen.Concat(said).ToList();
	}

	/// <summary>The rows that command's list shows: column name to its cells.</summary>
	static List<Dictionary<string, string>> Listed(int command)
	{
		List<Dictionary<string, string>> rows = null;
		PlanJobTests.Run(() => PlanJobTests.Command(command), f =>
		{
			// Each grid row becomes a map from column name to cell text, so tests can pick cells
			// such as NUMBER or STATE. Single requires the form to hold exactly one grid.
			rows = PlanJobTests.All(f).OfType<DataGridView>().Single().Rows.Cast<DataGridViewRow>().Select(r => r.Cells.Cast<DataGridViewCell>().ToDictionary(c => c.OwningColumn.Name, c => Convert.ToString(c.Value))).ToList();
			f.Close();
		});
		return rows;
	}

	[Fact]
	public void GknRequestIsSentSignedAndListedWithItsState()
	{
		MyTask task = PlanJobTests.Task();
		// A random tail of 8 hex digits after 32:28: makes lookups by number find only this run's
		// request. The zip is deleted first so the checks read the file that the request writes.
		string number = "32:28:" + Guid.NewGuid().ToString("N").Substring(0, 8), zip = Path.Combine(Path.GetTempPath(), "kv.zip");
		File.Delete(zip);
		Assert.Equal(new[] { "FormRequestKV", "FrmWebClientRequest" }, Request(number, zip));
		// the zip holds the request and its signature by the engineer
		using (ZipFile z = new ZipFile(zip))
		{
			Assert.Equal(new[] { "request.xml", "request.xml.sig" }, z.Cast<ZipEntry>().Select(x => x.Name).OrderBy(x => x));
			// The signature is detached, so the CMS is built over the bytes of request.xml and the
			// .sig is decoded against them. CheckSignature(true) checks the signature only, not
			// the certificate chain.
			SignedCms cms = new SignedCms(new ContentInfo(new BinaryReader(z.GetInputStream(z.GetEntry("request.xml"))).ReadBytes(100000)), true);
			cms.Decode(new BinaryReader(z.GetInputStream(z.GetEntry("request.xml.sig"))).ReadBytes(100000));
			cms.CheckSignature(true);
			Assert.Equal(task.PACH.Enginer.X509Cert.Thumbprint, cms.SignerInfos[0].Certificate.Thumbprint);
		}
		// the service holds it under the number that the row keeps
		string[] held = ((string[][])MSF.JsonDeserialize(MSF.PostRequest(url, "action=state&type=2&snils=" + task.PACH.Enginer.ShotSnils), typeof(string[][]))).Single(r => r[2] == number);
		// The trequest row must keep held[0] as its SERVICENUMBER, the zip path and variant 0.
		// held is the row of the state answer whose third cell is this number.
		object[] row = MSF.SelectColums("select SERVICENUMBER, FILE, VARIANT from trequest where NUMBER = :0", number);
		Assert.Equal(new[] { held[0], zip, "0" }, row.Select(Convert.ToString));
		// The export list shows the request's kind, the state Принят as the service answers it,
		// and the same service number.
		Dictionary<string, string> listed = Listed(MyTask.CMB_EXPORT_WEB).Single(r => r["NUMBER"] == number);
		Assert.Equal(new[] { "Запросы сведений ГКН", "Кадастровая выписка о земельном участке", "Принят", held[0] }, new[] { "TYPE", "GKN", "STATE", "SERVICENUMBER" }.Select(c => listed[c]));
	}

	[Fact]
	public void ApplicationListsShowTheEngineersApplicationsOfTheirKindFromTheService()
	{
		MyTask task = PlanJobTests.Task();
		// The application is a zip of a folder holding plan.xml, signed with the engineer's
		// certificate. FastZip packs only the folder's top level.
		string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "application")).FullName, zip = Path.Combine(Path.GetTempPath(), "application.zip");
		File.WriteAllText(Path.Combine(dir, "plan.xml"), "<plan/>");
		MSF.SignFile(task.PACH.Enginer.X509Cert, Path.Combine(dir, "plan.xml"));
		new FastZip().CreateZip(zip, dir, false, null);
		string mp = Guid.NewGuid().ToString("N"), tp = Guid.NewGuid().ToString("N"), other = Guid.NewGuid().ToString("N"), snils = task.PACH.Enginer.ShotSnils;
		// Three applications go straight to the service: type 0 and type 1 under this engineer's
		// SNILS, and type 0 under another SNILS. Each send must answer with a non-empty body.
		foreach (string[] a in new[] { new[] { snils, "0", mp }, new[] { snils, "1", tp }, new[] { "00000000000", "0", other } })
			Assert.NotEqual("", MSF.PostRequest(url, string.Format("action=send&snils={0}&type={1}&number={2}&zip={3}", a[0], a[1], a[2], Uri.EscapeDataString(Convert.ToBase64String(File.ReadAllBytes(zip))))));
		// The MP list must hold only this engineer's type 0 application and the TP list only the
		// type 1 one. The other SNILS appears in neither.
		List<Dictionary<string, string>> mps = Listed(MyTask.CMB_MP_WEB), tps = Listed(MyTask.CMB_TP_WEB);
		Assert.Equal(new[] { "Электронные заявки МП", "Принят" }, new[] { "TYPE", "STATE" }.Select(c => mps.Single(r => r["NUMBER"] == mp)[c]));
		Assert.DoesNotContain(mps, r => r["NUMBER"] == tp || r["NUMBER"] == other);
		Assert.Equal("Электронные заявки ТП", tps.Single(r => r["NUMBER"] == tp)["TYPE"]);
		Assert.DoesNotContain(tps, r => r["NUMBER"] == mp || r["NUMBER"] == other);
	}

	[Fact]
	public void RequestIsNotRecordedWhenTheServiceIsNotSetOrDoesNotAnswer()
	{
		PlanJobTests.Task();
		string number = "32:28:" + Guid.NewGuid().ToString("N").Substring(0, 8), zip = Path.Combine(Path.GetTempPath(), "kv.zip");
		// With CADASTRE cleared, the request must stop at a message.
		MSF.SetSetting("CADASTRE", null);
		Assert.Equal(new[] { "FormRequestKV", "FrmWebClientRequest", "MessageBoxForm", "Адрес кадастрового сервиса не задан (настройки модуля)" }, Request(number, zip));
		// Waiting for the killed process to exit ensures the address no longer answers, so the
		// second attempt meets a service that is silent.
		service.Kill();
		service.WaitForExit();
		MSF.SetSetting("CADASTRE", url);
		Assert.Equal(new[] { "FormRequestKV", "FrmWebClientRequest", "MessageBoxForm", "Запрос не отправлен: кадастровый сервис не ответил или не принял его (см. журнал)" }, Request(number, zip));
		// Neither failed attempt may leave a trequest row with this number.
		Assert.Null(MSF.SelectColums("select ID from trequest where NUMBER = :0", number));
	}
}

// The registration check in CreatePanTask: the licence server's stand-in refuses, and the task ends Empty.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using AppComHelper;
using IxroTor;
using Microsoft.Win32;
using Xunit;

public class LicenceTests
{
	[Fact]
	public void CreatePanTaskEndsEmptyWhenTheLicenceServerRefuses()
	{
		// Listening on port 0 lets the system choose a free port. The listener is stopped at once
		// so that the licence script can bind that port.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		string licence = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "licence.py");
		using (Process server = Process.Start(new ProcessStartInfo("python3", licence + " " + port) { UseShellExecute = false }))
		using (Timer dialogs = new Timer { Interval = 300 })
		{
			try
			{
				foreach (string v in new[] { "v3.5", "v4\\Full" })
				{
					// Marks .NET Framework 3.5 and 4 as installed through the Install values of
					// their standard setup keys.
					Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\" + v).SetValue("Install", 1);
				}
				MSF.SetSetting("HOST", "127.0.0.1");
				MSF.SetSetting("PORT", port);
				MSF.SetSetting("REGKEY", "0000-0000");
				MSF.SetSetting("REGTYPE", "1");
				ExpTask.certs = new[] { Host.Engineer() };
				MSF.SetSetting("ENGINE", ExpTask.certs[0].Subject);
				// These statics persist across tests, so they are set to false here. The finally
				// block resets Empty again and clears the five settings.
				ExpTask.Empty = ExpTask.TestConnection = ExpTask.selectedCert = false;
				// The settings form that MyTask opens for a refused registration is closed unchanged.
				int shown = 0;
				// Each tick closes every open form and counts it; exactly one form is expected
				// over the whole run.
				dialogs.Tick += (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) { shown++; f.Close(); } };
				dialogs.Start();
				System.Threading.Thread.Sleep(500);
				// Taken one second before now, so a log written right afterwards still counts as
				// newer even with a coarse file-time resolution.
				DateTime start = DateTime.Now.AddSeconds(-1);
				TASKPARM parm;
				IntPtr doc = Host.OpenMap(out parm);
				Assert.Equal(IntPtr.Zero, ExpTask.CreatePanTask(doc, ref parm, Host.Map));
				Assert.True(ExpTask.Empty);
				Assert.Equal(1, shown);
				Assert.True(File.GetLastWriteTime(MSF.LogFile) > start);
				Assert.EndsWith("Незарегистрированная версия, для регистрации подключите интернет", File.ReadAllLines(MSF.LogFile).Last());
			}
			finally
			{
				if (!server.HasExited) server.Kill();
				ExpTask.Empty = false;
				foreach (string name in new[] { "HOST", "PORT", "REGKEY", "REGTYPE", "ENGINE" }) MSF.SetSetting(name, null);
			}
		}
	}
}

// The start: opens a map file in the host stand-in and creates the plug-in's task as the map application does.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using IxroTor;
using Microsoft.Win32;

static class Start
{
	[DllImport("libaskihost.so")] static extern IntPtr aski_open_map(string path, out IntPtr mainWindow);
	[DllImport("libaskihost.so")] static extern IntPtr aski_task(IntPtr task);
	[DllImport("libaskihost.so")] static extern int aski_panel_count();
	[DllImport("libaskihost.so")] static extern int aski_panel(int i, out int number, out int position);
	[DllImport("libaskihost.so")] static extern IntPtr aski_panel_title(int id);
	[DllImport("libaskihost.so")] static extern int aski_button_count(int id);
	[DllImport("libaskihost.so")] static extern int aski_button(int id, int i);

	[STAThread]
	static int Main(string[] args)
	{
		if (args.Length != 1)
		{
			Console.WriteLine("usage: Start.exe <map file>");
			return 2;
		}
		IntPtr mainWindow;
		IntPtr mapDoc = aski_open_map(args[0], out mainWindow);
		if (mapDoc == IntPtr.Zero)
		{
			Console.WriteLine("map not opened: " + args[0]);
			return 1;
		}
		// The runtime the host machine has installed, where CheckFramework looks for it.
		foreach (string v in new[] { "v3.5", "v4\\Full" })
		{
			Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\" + v).SetValue("Install", 1);
		}
		// No one sits at the headless host: each dialog the plug-in opens is printed and closed.
		Timer dialogs = new Timer { Interval = 500 };
		dialogs.Tick += (s, e) =>
		{
			foreach (Form f in Application.OpenForms)
			{
				// Mono's message box keeps its text in a field of its own.
				object message = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f);
				Console.WriteLine("dialog: {0} {1}", f.Text, message);
				f.Close();
				break;
			}
		};
		dialogs.Start();
		TASKPARM parm = new TASKPARM();
		parm.Init();
		parm.Handle = mainWindow;
		parm.ApplicationName = Marshal.StringToHGlobalAnsi(Application.ExecutablePath);
		parm.PathShell = Marshal.StringToHGlobalAnsi(Application.StartupPath);
		Console.WriteLine("interface version: " + ExpTask.GetInterfaceVersion());
		Console.WriteLine("task name: " + ExpTask.userGetTaskName(0));
		IntPtr id = ExpTask.CreatePanTask(mapDoc, ref parm, args[0]);
		Console.WriteLine("CreatePanTask: " + id);
		if (id == IntPtr.Zero)
		{
			return 1;
		}
		utsExpPanTask.utsCreateTaskPanel(new HPANTASK { Handle = aski_task(id) }, 0);
		for (int i = 0; i < aski_panel_count(); i++)
		{
			int number, position;
			int panel = aski_panel(i, out number, out position);
			Console.Write("panel {0} \"{1}\":", panel, Marshal.PtrToStringAnsi(aski_panel_title(panel)));
			for (int b = 0; b < aski_button_count(panel); b++)
			{
				Console.Write(" " + aski_button(panel, b));
			}
			Console.WriteLine();
		}
		return 0;
	}
}

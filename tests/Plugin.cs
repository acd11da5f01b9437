// Test helpers: the host stand-in's inspection calls, a test engineer's certificate and a task built behind the licence check.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using AppComHelper;
using IxroTor;
using MainDll.general;

static class Host
{
	[DllImport("libaskihost.so")] public static extern IntPtr aski_open_map(string path, out IntPtr mainWindow);
	[DllImport("libaskihost.so")] public static extern IntPtr aski_task(IntPtr task);
	[DllImport("libaskihost.so")] public static extern int aski_panel_count();
	[DllImport("libaskihost.so")] public static extern int aski_panel(int i, out int number, out int position);
	[DllImport("libaskihost.so")] public static extern int aski_button_count(int id);
	[DllImport("libaskihost.so")] public static extern int aski_button(int id, int i);
	[DllImport("libaskihost.so")] public static extern int aski_select(int hSite, int key);
	[DllImport("libaskihost.so")] static extern IntPtr aski_log();

	public static string Map => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.map");

	public static string Log() => Marshal.PtrToStringAnsi(aski_log());

	/// <summary>The sample map opened anew, and TASKPARM as the map application fills it.</summary>
	public static IntPtr OpenMap(out TASKPARM parm)
	{
		IntPtr window;
		IntPtr doc = aski_open_map(Map, out window);
		parm = new TASKPARM();
		parm.Init();
		parm.Handle = window;
		return doc;
	}

	/// <summary>A self-signed engineer's certificate: the EKU that ExpTask looks for and a СНИЛС in the subject.</summary>
	public static X509Certificate2 Engineer() => new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "engineer.pfx"), "", X509KeyStorageFlags.Exportable);

	/// <summary>
	/// A task on the sample map, built behind the licence check as a test may: the check refuses, so the
	/// task stays Empty and the test hands it the engineer's helper itself.
	/// </summary>
	public static MyTask Task()
	{
		TASKPARM parm;
		IntPtr doc = OpenMap(out parm);
		ExpTask.TestConnection = true;
		ExpTask.cert = Engineer();
		// A folder of the tests' own: MSFClean empties the temp folder.
		MSF.TempPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "aski-tests")).FullName + "/";
		MyTask task = new MyTask(doc, parm, Map);
		task.PACH = new PanAppComHelper(task, new ClassEngine(ExpTask.cert));
		MSF.ACH = task.PACH;
		return task;
	}
}

// The wait cursor shown while a long job runs, and the window calls of user32 that the task needs.
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MainDll.general
{
	public class ClassWait : IDisposable
	{
		private readonly Cursor cursor = Cursor.Current;

		public ClassWait()
		{
			Cursor.Current = Cursors.WaitCursor;
		}

		public void Dispose()
		{
			Cursor.Current = cursor;
		}
	}

	public static class GetWindows
	{
		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool IsWindowEnabled(IntPtr hWnd);

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool SetForegroundWindow(IntPtr hWnd);
	}
}

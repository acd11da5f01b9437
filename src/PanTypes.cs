// Интерфейс PConvert.dll: типы функций, таблицы MAPTASKLIST/MAPACTLIST и структуры сообщений окна
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using AppComHelper;

namespace IxroTor
{
	/// <summary>
	/// Every pointer type uses cdecl, so the caller clears the stack. Each signature must match the
	/// native function exactly, or calls through the tables below corrupt the stack. CREATETASK
	/// gets the task's HPANTASK by value, which is one pointer.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr CREATETASK(IntPtr mapdoc, HPANTASK task, [MarshalAs(UnmanagedType.LPStr)] string pathname);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int CREATEACTION(IntPtr htask, HPANACTION action, int ident);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void TASKQUIT(IntPtr hdoc);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void TASKACTION(IntPtr htask, int comid);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void GETDPOINT(IntPtr htask, ref DOUBLEPOINT point);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void GETGEOPOINT(IntPtr hdoc, ref DOUBLEPOINT point);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int ISGEOSUP(IntPtr htask);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr MAPWHANDLE(IntPtr hdoc);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int MAPHANDLE(IntPtr hdoc);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.LPStr)] public delegate string GETUSERNAME(IntPtr hdoc);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.LPStr)] public delegate string GETDOCPATH(IntPtr hdoc);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.LPStr)] public delegate string GETMAPININAME(IntPtr hdoc);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void CLIENT2PIC(IntPtr hdoc, ref Point src, ref Point dst);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void CLIENT2PICR(IntPtr hdoc, ref RECT src, ref RECT dst);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void GETPICP(IntPtr hdoc, ref Point point);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void SETPICP(IntPtr hdoc, ref Point point);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void SETMAPWP(IntPtr hdoc, ref DOUBLEPOINT point);
	// Документ передается как int (так вызывает PanWindow)
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void PLANETOCLI(int hdoc, ref DOUBLEPOINT point, ref Point client);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void SETSELECTO(IntPtr hdoc, int info);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void VIEWINRECT(IntPtr hdoc, ref DOUBLEPOINT point, ref RECT rect, ref Point client);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void VIEWOBJECT(IntPtr hdoc, int info, ref RECT rect, ref Point client);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void SETVIEWS(IntPtr hdoc, int select, int color);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int LOADSTRING(IntPtr hdoc, int id, [MarshalAs(UnmanagedType.LPStr)] string buffer, int size);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void SETMESSAGE(IntPtr hdoc, [MarshalAs(UnmanagedType.LPStr)] string text);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void GETCLIENTR(IntPtr hdoc, ref RECT rect);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int ISOBJSEL(IntPtr hdoc);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int CHANGESCALE(IntPtr hdoc, float change);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void SETMARKER(IntPtr hdoc, ref DOUBLEPOINT point);

	/// <summary>
	/// Функции PConvert.dll, которые вызывает задача
	/// </summary>
	public struct MAPTASKLIST
	{
		/// <summary>
		/// Delegate fields marshal as function pointers in declaration order, with names on one
		/// line counting left to right. This order must follow the native table slot by slot,
		/// because inserting or moving one field sends every later call to the wrong function.
		/// </summary>
		public CREATETASK CreateTask;
		public TASKQUIT Quit;
		public TASKACTION CloseAction, DestroyAction, RestartAction;
		public GETDPOINT GetMapPoint, GetPlanePoint;
		public GETGEOPOINT GetGeoPoint, GetGeoWGS84Point, GetMapGeoPoint, GetMapWindowPoint;
		public ISGEOSUP IsGeoSupported;
		public MAPWHANDLE GetMapWindowHandle;
		public MAPHANDLE GetMapHandle;
		public GETUSERNAME GetUserName;
		public GETDOCPATH GetDocPath;
		public GETMAPININAME GetMapIniName;
		public CLIENT2PIC Client2Picture, Picture2Client;
		public CLIENT2PICR Client2PictureRect;
		public GETPICP GetPicturePoint;
		public SETPICP SetPicturePoint;
		public SETMAPWP SetMapWindowPoint;
		/// <summary>
		/// These four share the PLANETOCLI signature, so all of them take the document as an int.
		/// </summary>
		public PLANETOCLI PlaneToClient, MapToClient, ViewMapPoint, ViewPlanePoint;
		public SETSELECTO SetSelectObject;
		public VIEWINRECT ViewMapPointInRect;
		public VIEWOBJECT ViewObject;
		public SETVIEWS SetViewSelect;
		public LOADSTRING LoadString;
		public SETMESSAGE SetMessage;
		public GETCLIENTR GetClientRect, GetMainClientRect;
		/// <summary>
		/// Three more entries reuse the TASKQUIT signature: no result and a single document
		/// pointer.
		/// </summary>
		public TASKQUIT UpdateWindow, ClearSelect, ClearMarker;
		public ISOBJSEL IsObjectSelected;
		public CHANGESCALE ChangeScale;
		public SETMARKER SetMarker;
	}

	public struct MAPACTLIST
	{
		/// <summary>
		/// The action table has one entry, so it marshals as a single function pointer.
		/// </summary>
		public CREATEACTION CreateAction;
	}

	/// <summary>
	/// Описатель задачи, который хост получает в panCreateTask и возвращает в вызовах utsExpPanTask
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct HPANTASK
	{
		/// <summary>
		/// Holds a GCHandle turned into a pointer by the conversion below, or zero for no task.
		/// </summary>
		public IntPtr Handle;

		public PanTask task
		{
			// A zero handle gives null. Otherwise the handle's target is read, and that target is
			// also null once a weakly held task has been collected, so callers must expect null in
			// both cases.
			get { return Handle == IntPtr.Zero ? null : (PanTask)GCHandle.FromIntPtr(Handle).Target; }
		}

		// Слабая ссылка: задачу держит ExpTask.ListMyTask, а не хост
		public static implicit operator HPANTASK(PanTask task)
		{
			// Each conversion allocates a new handle, so converting the same task twice gives two
			// different Handle values.
			return new HPANTASK { Handle = GCHandle.ToIntPtr(GCHandle.Alloc(task, GCHandleType.Weak)) };
		}
	}

	/// <summary>
	/// Описатель действия, который хост получает в panCreateAction и возвращает в вызовах utsExpPanAction
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct HPANACTION
	{
		/// <summary>
		/// Built the same way as HPANTASK.Handle, from a weak GCHandle to the action.
		/// </summary>
		public IntPtr Handle;

		public PanAction action
		{
			// Gives null for a zero handle or for an action already collected, as HPANTASK.task
			// does.
			get { return Handle == IntPtr.Zero ? null : (PanAction)GCHandle.FromIntPtr(Handle).Target; }
		}

		public static implicit operator HPANACTION(PanAction action)
		{
			return new HPANACTION { Handle = GCHandle.ToIntPtr(GCHandle.Alloc(action, GCHandleType.Weak)) };
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct BUTTONINFO
	{
		public int Length;
		public int Command;
		public IntPtr BitmapIdent;
		public int Sibling;

		/// <summary>
		/// Length comes from the marshalled size of this struct, which depends on the process:
		/// 4+4+8+4 bytes padded to 24 in a 64-bit process, and 4+4+4+4 = 16 in a 32-bit one. The
		/// other fields become zero.
		/// </summary>
		public void Init()
		{
			Length = Marshal.SizeOf(typeof(BUTTONINFO));
			Command = 0;
			BitmapIdent = IntPtr.Zero;
			Sibling = 0;
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct CONTRINFO
	{
		/// <summary>
		/// Two pointer-sized fields come ahead of an int, so the layout and size differ between
		/// 32-bit and 64-bit processes, as in BUTTONINFO.
		/// </summary>
		public IntPtr CtrlId;
		public IntPtr hWindow;
		public int Sibling;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct PANELPOS
	{
		/// <summary>
		/// RECT is embedded by value, followed by two ints.
		/// </summary>
		public RECT Rect;
		public int Position;
		public int Layout;
	}

	/// <summary>
	/// Всплывающее меню хоста
	/// </summary>
	public class MENU
	{
		/// <summary>
		/// Holds the host's menu handle exactly as given to the constructor; nothing here checks it
		/// against zero.
		/// </summary>
		public IntPtr Handle;

		public MENU(IntPtr hmenu)
		{
			Handle = hmenu;
		}
	}
}

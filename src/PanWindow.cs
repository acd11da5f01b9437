/*
 * Gives plug-in code one object through which to reach a host map document and its two windows.
 * Coordinate conversions, selection, markers and repaint requests go to aPanTask.MapList together
 * with HMapDoc. Progress, help, panel state and button commands go as messages to the main window
 * through MainMessage. Title changes, raw messages and invalidation go to the map window. The
 * constructor stores the handles, and ChangeLanguage keeps the name pointers and TaskParm in step.
 * ImpClass supplies the message codes and the native entry points these calls rely on.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;

namespace IxroTor
{
    /// <summary>
    /// Holds one document handle and two window handles. Most members pass them either to
    /// aPanTask.MapList or to a window message, so every such call depends on the constructor
    /// having set them.
    /// </summary>
    public class PanWindow : IDisposable
    {
        /// <summary>
        /// Copied from the task at construction; it stays 0 if the constructor returned early.
        /// </summary>
        public int HMap;
        /// <summary>
        /// Filled only by ChangeLanguage, which stores the retained name pointers here rather than
        /// the raw ones from its argument.
        /// </summary>
        protected TASKPARM TaskParm;
        protected PanTask aPanTask;
        /// <summary>
        /// Receives everything sent through MainMessage: progress, help, panel state and button
        /// commands.
        /// </summary>
        public IntPtr HMainWindow = IntPtr.Zero;
        /// <summary>
        /// Target of SendMessage, PostMessage, ScreenToClient, invalidation and the window-title
        /// command.
        /// </summary>
        public IntPtr HMapWindow = IntPtr.Zero;
        /// <summary>
        /// Identifies the document in every MapList call. Some of those calls take it cast to int.
        /// </summary>
        protected IntPtr HMapDoc = IntPtr.Zero;
        /// <summary>
        /// These pointers refer to ANSI strings supplied by the caller and are read with
        /// Marshal.PtrToStringAnsi; this class never frees them.
        /// </summary>
        protected IntPtr HelpName = IntPtr.Zero;
        protected IntPtr PanIniName = IntPtr.Zero;
        /// <summary>
        /// Read once in the constructor; it stays empty when construction is skipped.
        /// </summary>
        protected string MapIniName = "";
        protected IntPtr PathShell = IntPtr.Zero;
        protected IntPtr ApplicationName = IntPtr.Zero;

        public PanWindow(PanTask task, IntPtr hwmap, TASKPARM parm)
        {
            // With a null task or a zero map window, everything stays at its default. aPanTask is
            // then null, so any method that goes through aPanTask.MapList throws
            // NullReferenceException.
            if (task == null || hwmap == IntPtr.Zero) return;

            aPanTask = task;
            HMap = aPanTask.HMap;
            // The main window handle comes from the parameter block, not from the task.
            HMainWindow = parm.Handle;
            HMapWindow = hwmap;
            HMapDoc = aPanTask.mapDoc;

            // Runs before MapIniName is fetched so that TaskParm and the name pointers are set
            // first.
            ChangeLanguage(parm);

            // Fetched only here, so a later change on the document side is not seen by
            // GetMapIniName.
            MapIniName = aPanTask.MapList.GetMapIniName(HMapDoc);
        }

        ~PanWindow()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            // The finalizer is suppressed only after Dispose(true) has run. GC.Collect then forces
            // a full collection on every call.
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.Collect();
        }

        /// <summary>
        /// This is the only object released by Dispose. The window handles and name pointers are
        /// not released here.
        /// </summary>
        private System.ComponentModel.Component component = new System.ComponentModel.Component();

        private bool disposed = false;
        /// <summary>
        /// disposing is true from Dispose and false from the finalizer, and the component is
        /// disposed only in the true case. Because the flag is set afterwards, a second call does
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.component.Dispose();
                }
            }
            disposed = true;

        }

        public string GetApplicationName()
        {
            // Marshal.PtrToStringAnsi returns null when the pointer is zero, so this returns null
            // until ChangeLanguage has stored a name. The same holds for the other pointer-backed
            // getters.
            return Marshal.PtrToStringAnsi(ApplicationName);
        }

        public string GetIniName()
        {
            return Marshal.PtrToStringAnsi(PanIniName);
        }
        public string GetMapIniName()
        {
            return MapIniName;
        }
        public string GetHelpName()
        {
            return Marshal.PtrToStringAnsi(HelpName);
        }
        public int GetLanguage()
        {
            return TaskParm.Language;
        }
        /// <summary>
        /// Sends the panel id in wparam to the main window and returns its reply, or IntPtr.Zero
        /// when there is no main window.
        /// </summary>
        public IntPtr GetPanelState(int id)
        {
            return MainMessage(ImpClass.AW_GETPANELSTATE, (IntPtr)id, IntPtr.Zero);
        }
        public string GetPathShell()
        {
            return Marshal.PtrToStringAnsi(PathShell);
        }
        public string GetUserName()
        {
            return aPanTask.MapList.GetUserName(HMapDoc);
        }
        public TASKPARM GetTaskParm()
        {
            return TaskParm;
        }
        public string GetDocPath()
        {
            return aPanTask.MapList.GetDocPath(HMapDoc);
        }
        /// <summary>
        /// A name pointer is replaced only when the new one is nonzero, so a partial update keeps
        /// earlier names. Language, Resource and Handle are always overwritten. For example, if
        /// parm has only IniName set, the help, shell and application names keep their previous
        /// values while Language takes parm's value, even if that is 0.
        /// </summary>
        public void ChangeLanguage(TASKPARM parm)
        {
            if (parm.HelpName != IntPtr.Zero) HelpName = parm.HelpName;
            if (parm.PathShell != IntPtr.Zero) PathShell = parm.PathShell;
            if (parm.ApplicationName != IntPtr.Zero)  ApplicationName = parm.ApplicationName;

            if (parm.IniName != IntPtr.Zero) PanIniName = parm.IniName;
            TaskParm.Language = parm.Language;
            TaskParm.Resource = parm.Resource;
            TaskParm.HelpName = HelpName;
            TaskParm.IniName = PanIniName;
            TaskParm.PathShell = PathShell;
            TaskParm.ApplicationName = ApplicationName;
            TaskParm.Handle = parm.Handle;
        }

        public int ChangeScale(float change)
        {
            return aPanTask.MapList.ChangeScale(HMapDoc, change);
        }
        /// <summary>
        /// The client point is passed by ref, so the callee can also change the caller's variable.
        /// The converted point comes back in p.
        /// </summary>
        public Point Client2Picture(ref Point clientpoint)
        {
            Point p = new Point();
            aPanTask.MapList.Client2Picture(HMapDoc, ref clientpoint, ref p);
            return p;
        }

        public RECT Client2Picture(ref RECT clientrect)
        {
            RECT rect = new RECT();
            aPanTask.MapList.Client2PictureRect(HMapDoc, ref clientrect, ref rect);
            return rect;
        }
        public AppComHelper.DOUBLEPOINT GetGeoPoint()
        {
            AppComHelper.DOUBLEPOINT dpoint = new AppComHelper.DOUBLEPOINT();
            aPanTask.MapList.GetGeoPoint(HMapDoc, ref dpoint);
            return dpoint;
        }
        public AppComHelper.DOUBLEPOINT GetGeoWGS84Point()
        {
            AppComHelper.DOUBLEPOINT dpoint = new AppComHelper.DOUBLEPOINT();
            aPanTask.MapList.GetGeoWGS84Point(HMapDoc, ref dpoint);
            return dpoint;
        }
        public AppComHelper.DOUBLEPOINT GetMapGeoPoint()
        {
            AppComHelper.DOUBLEPOINT dpoint = new AppComHelper.DOUBLEPOINT();
            aPanTask.MapList.GetMapGeoPoint(HMapDoc, ref dpoint);
            return dpoint;
        }
        public Point GetPicturePoint()
        {
            Point point = new Point();
            aPanTask.MapList.GetPicturePoint(HMapDoc, ref point);
            return point;
        }
        /// <summary>
        /// Returns the point as it stands after the call, including any change MapList made through
        /// the ref.
        /// </summary>
        public Point SetPicturePoint(ref Point point)
        {
            aPanTask.MapList.SetPicturePoint(HMapDoc, ref point);
            return point;
        }
        public AppComHelper.DOUBLEPOINT GetMapWindowPoint()
        {
            AppComHelper.DOUBLEPOINT dpoint = new AppComHelper.DOUBLEPOINT();
            aPanTask.MapList.GetMapWindowPoint(HMapDoc, ref dpoint);
            return dpoint;
        }
        public AppComHelper.DOUBLEPOINT SetMapWindowPoint(ref AppComHelper.DOUBLEPOINT dpoint)
        {
            aPanTask.MapList.SetMapWindowPoint(HMapDoc, ref dpoint);
            return dpoint;
        }
        public Point Picture2Client(ref Point client)
        {
            Point point = new Point();
            aPanTask.MapList.Picture2Client(HMapDoc, ref client, ref point);
            return point;
        }
        
        /// <summary>
        /// Converts a plane coordinate to a client pixel point. MapList takes the document handle
        /// as int here.
        /// </summary>
        public Point PlaneToClient(ref AppComHelper.DOUBLEPOINT planepoint)
        {
            Point point = new Point();
            aPanTask.MapList.PlaneToClient((int)HMapDoc, ref planepoint, ref point);
            return point;
        }

        public Point MapToClient(ref AppComHelper.DOUBLEPOINT mappoint)
        {
            Point point = new Point();
            aPanTask.MapList.MapToClient((int)HMapDoc, ref mappoint, ref point);
            return point;
        }

        /// <summary>
        /// wparam -1 asks the main window to create a progress bar. The ANSI title copy can be
        /// freed right after SendMessage because that call returns only once the message has been
        /// handled.
        /// </summary>
        public void CreateProgress(string title)
        {
            IntPtr text = Marshal.StringToHGlobalAnsi(title);
            MainMessage(ImpClass.WM_PROGRESSBAR, (IntPtr)(-1), text);
            Marshal.FreeHGlobal(text);
        }
        /// <summary>
        /// Negative values are raised to 0 before sending. The return value is 0 only when the
        /// reply equals the WM_PROGRESSBAR code. For example, -5 is sent as 0; with no main window
        /// the reply is IntPtr.Zero, which is not 1424, so the result is 1.
        /// </summary>
        public int SetProgressPercent(int value, string title)
        {
            if (value < 0)
                value = 0;
            IntPtr text = Marshal.StringToHGlobalAnsi(title);
            IntPtr answer = MainMessage(ImpClass.WM_PROGRESSBAR, (IntPtr)value, text);
            Marshal.FreeHGlobal(text);
            if (answer != (IntPtr)ImpClass.WM_PROGRESSBAR)
                return 1;
            else return 0;
        }

        /// <summary>
        /// wparam -2 asks the main window to remove the progress bar; no text is sent.
        /// </summary>
        public void DeleteProgress()
        {
            MainMessage(ImpClass.WM_PROGRESSBAR, (IntPtr)(-2), IntPtr.Zero);
        }

        public void ClearSelect()
        {
            aPanTask.MapList.ClearSelect(HMapDoc);
        }

        public int IsObjectSelected()
        {
            return aPanTask.MapList.IsObjectSelected(HMapDoc);
        }

        public void SetSelectObject(int info)
        {
            aPanTask.MapList.SetSelectObject(HMapDoc, info);
        }

        public Point ViewMapPoint(ref AppComHelper.DOUBLEPOINT dpoint)
        {
            Point point = new Point();
            aPanTask.MapList.ViewMapPoint((int)HMapDoc, ref dpoint, ref point);
            return point;
        }

        public Point ViewPlanePoint(ref AppComHelper.DOUBLEPOINT dpoint)
        {
            Point point = new Point();
            aPanTask.MapList.ViewPlanePoint((int)HMapDoc, ref dpoint, ref point);
            return point;
        }

        public Point ViewMapPointInRect(ref AppComHelper.DOUBLEPOINT dpoint, ref RECT rect)
        {
            Point point = new Point();
            aPanTask.MapList.ViewMapPointInRect(HMapDoc, ref dpoint, ref rect, ref point);
            return point;
        }

        public Point ViewObject(int info, ref RECT rect)
        {
            Point point = new Point();
            aPanTask.MapList.ViewObject(HMapDoc, info, ref rect, ref point);
            return point;
        }
        
        /// <summary>
        /// color defaults to 0 when omitted. Both values are passed on unchanged.
        /// </summary>
        public void SetViewSelect(int select, int color = 0) 
        {
            aPanTask.MapList.SetViewSelect(HMapDoc, select, color);
        }

        public void ClearMarker()  
        {
            aPanTask.MapList.ClearMarker(HMapDoc);
        }

        public void SetMarker(ref AppComHelper.DOUBLEPOINT point)
        {
            aPanTask.MapList.SetMarker(HMapDoc, ref point);
        }

        public void SetWindowTitle(String message) 
        {
            // The text goes to the map window as an ANSI copy in unmanaged memory, with
            // MWP_SETWINDOWTEXT as the sub-command in wparam, freed when the message returns.
            IntPtr text = Marshal.StringToHGlobalAnsi(message);
            ImpClass.SendMessage(Message.Create(HMapWindow, ImpClass.MT_MAPWINPORT, (IntPtr)ImpClass.MWP_SETWINDOWTEXT, text));
            Marshal.FreeHGlobal(text);
        }
        /// <summary>
        /// Marshal.StringToHGlobalAnsi(null) yields IntPtr.Zero, so lparam is zero here, and
        /// freeing a zero pointer does nothing.
        /// </summary>
        public void ClearWindowTitle() 
        {
            SetWindowTitle(null);
        }

        public int LoadString(int id, string buffer, int size)
        {
            return aPanTask.MapList.LoadString(HMapDoc, id, buffer, size);
        }

        public void SetMessage(string text)
        {
            aPanTask.MapList.SetMessage(HMapDoc, text);
        }

        public IntPtr ViewHelp(IntPtr ident, IntPtr check)
        {
            return MainMessage(ImpClass.AW_VIEWHELP, ident, check);
        }

        /// <summary>
        /// Both methods send AW_SETCOMMAND with the button id: lparam 1 for press, 0 for release.
        /// Only PressButton returns the reply.
        /// </summary>
        public IntPtr PressButton(int id)
        {
            return MainMessage(ImpClass.AW_SETCOMMAND, (IntPtr)id, (IntPtr)1);
        }
        public void ReleaseButton(int id)
        {
            MainMessage(ImpClass.AW_SETCOMMAND, (IntPtr)id, (IntPtr)0);
        }
        public IntPtr GetHandle()
        {
            return HMapWindow;
        }

        public IntPtr GetMainHandle()
        {
            return HMainWindow;
        }

        /// <summary>
        /// Gives screen coordinates; pass the result to ScreenToClient for map-window coordinates.
        /// </summary>
        public void GetCursorPos(ref Point pos)
        {
            ImpClass.GetCursorPos(ref pos);
        }

        /// <summary>
        /// The private overloads build the rectangle through MapList. The public ref versions
        /// overwrite the caller's value with that result.
        /// </summary>
        private RECT GetClientRect()
        {
            RECT rect = new RECT();
            aPanTask.MapList.GetClientRect(HMapDoc, ref rect);
            return rect;
        }

        public void GetClientRect(ref RECT rect)
        {
            rect = GetClientRect();
        }
        /// <summary>
        /// Leaves the point unchanged when there is no map window handle.
        /// </summary>
        public void ScreenToClient(ref Point point)
        {
            IntPtr h = GetHandle();
            if (h != IntPtr.Zero)
            {
                ImpClass.ScreenToClient(h, ref point);
            }
        }
        private RECT GetMainClientRect()
        {
            RECT rect = new RECT();
            aPanTask.MapList.GetMainClientRect(HMapDoc, ref rect);
            return rect;
        }

        public void GetMainClientRect(ref RECT rect)
        {
            rect = GetMainClientRect();
        }

        /// <summary>
        /// Sends synchronously and returns the window's reply, or IntPtr.Zero when there is no map
        /// window.
        /// </summary>
        public IntPtr SendMessage(int msg, IntPtr p1, IntPtr p2)
        {
            IntPtr h = GetHandle();
            if (h != IntPtr.Zero)
            {
                return ImpClass.SendMessage(Message.Create(h, msg, p1, p2));
            }
            else return IntPtr.Zero;
        }

        /// <summary>
        /// Queues the message without waiting. The result is the user32 success value, or 0 when
        /// there is no map window.
        /// </summary>
        public int PostMessage(int msg, IntPtr p1, IntPtr p2)
        {
            IntPtr h = GetHandle();
            if (h != IntPtr.Zero)
            {
                return ImpClass.PostMessage(Message.Create(h, msg, p1, p2));
            }
            else return 0;
        }

        /// <summary>
        /// Every AW_ and progress message in this class goes through here. A zero main handle
        /// returns IntPtr.Zero without sending anything.
        /// </summary>
        public IntPtr MainMessage(int message, IntPtr wparam, IntPtr lparam)
        {
            IntPtr h = GetMainHandle();
            if (h != IntPtr.Zero) return ImpClass.SendMessage(Message.Create(h, message, wparam, lparam));
            else return IntPtr.Zero;
        }

        public void Invalidate(int erase = 0)
        {
            // A null rectangle invalidates the whole window. Any nonzero erase value asks for the
            // background to be erased.
            ImpClass.InvalidateRect(GetHandle(), IntPtr.Zero, Convert.ToBoolean(erase));
        }
        /// <summary>
        /// The rectangle is in map-window client coordinates. Any nonzero erase requests background
        /// erasure.
        /// </summary>
        public void InvalidateRectWin(ref RECT rect, int erase = 0)
        {
            ImpClass.InvalidateRect(GetHandle(), ref rect, Convert.ToBoolean(erase));
        }
        /// <summary>
        /// Only the two corners are converted. The first gives left and top, the second right and
        /// bottom, with no sorting. So if (X1,Y1) maps to (10,200) and (X2,Y2) to (150,40), the
        /// rectangle is left 10, top 200, right 150, bottom 40.
        /// </summary>
        public void InvalidateRectPlane(AppComHelper.DFrame frame, int erase)
        {
            AppComHelper.DOUBLEPOINT leftBottom = new AppComHelper.DOUBLEPOINT();
            leftBottom.X = frame.X1;
            leftBottom.Y = frame.Y1;
            Point lb = PlaneToClient(ref leftBottom);

            RECT rect = new RECT();
            rect.left = lb.X;
            rect.top = lb.Y;
            leftBottom.X = frame.X2;
            leftBottom.Y = frame.Y2;
            lb = PlaneToClient(ref leftBottom);
            rect.right = lb.X;
            rect.bottom = lb.Y;
            InvalidateRectWin(ref rect, erase);
        }

        /// <summary>
        /// The repaint request goes through MapList with the document handle, not straight to
        /// user32.
        /// </summary>
        public void UpdateWindow()
        {
            aPanTask.MapList.UpdateWindow(HMapDoc);
        }
    }

    /// <summary>
    /// Message codes for the host windows, plus native declarations used by the plug-in side.
    /// </summary>
    public class ImpClass
    {
        /// <summary>
        /// Sub-command placed in wparam of an MT_MAPWINPORT message; SetWindowTitle sends it.
        /// </summary>
        public const int MWP_SETWINDOWTEXT = 0x102;
        /// <summary>
        /// Message ids for the host windows. Of these, PanWindow uses AW_GETPANELSTATE,
        /// AW_VIEWHELP, AW_SETCOMMAND, MT_MAPWINPORT and WM_PROGRESSBAR.
        /// </summary>
        public const int MT_REFRESH = 1584;
        public const int AW_VIEWPANEL = 1600; 
        public const int AW_VIEWHELP = 1601;      
        public const int AW_SETCOMMAND = 1602;   
        public const int AW_GETCOMMAND = 1603;   
        public const int AW_SETTEXT = 1604;       
        public const int AW_GETMAINCLIENTRECT = 1605;
        public const int AW_GETLANGUAGE = 1606; 
        public const int AW_GETAPPLNAME = 1607;
        public const int AW_GETININAME = 1608;  
        public const int AW_GETPATHSHELL = 1609; 
        public const int AW_CREATEPANEL = 1610; 
        public const int AW_DELETEPANEL = 1611; 
        public const int AW_GETHELPNAME = 1612; 
        public const int AW_GETPANELSTATE = 1613;
        public const int AW_VIEWHELPEX = 1614;  
        public const int AW_PANELCLOSE = 1616;  
        public const int AW_CHANGELANGUAGE = 1617;
        public const int AW_SETCOMMENT = 1618;
        public const int AW_RESTOREMAP = 1619;
        public const int AW_PANCLOSE = 1620;
        public const int AW_OPENDOC = 1621;
        public const int AW_CREATEMAPBYNAME = 1623;
        public const int AW_OPENTASK = 1624;
        public const int MT_OPENTASK = 1625;
        public const int AW_CLOSETASK = 1626;
        public const int MT_CLOSETASK = 1627;
        public const int AW_LOADFILE = 1628;
        public const int MT_CHANGEDATA = 1629;
        public const int MT_DESTROYACTION = 1630;
        public const int MT_PANELRBUTTONUP = 1631;
        public const int MT_MAPWINPORT = 1632;
        public const int AW_CREATETASKPANEL = 1633;
        public const int AW_INSERTBUTTON = 1634;
        public const int AW_DELETEBUTTON = 1635;
        public const int AW_MOVEPANEL = 1636;
        public const int AW_SETBUTTONFACE = 1637;
        public const int CM_TASKPANEL = 1638;
        public const int AW_GETPANELINST = 1639;
        public const int AW_GETPANELHANDLE = 1640;
        public const int AW_INSERTCONTROL = 1641;
        public const int AW_SHOWPANEL = 1642;
        public const int WM_PROGRESSBAR = 1424; 

        #region WinApi
        /// <summary>
        /// File names of native libraries and a helper executable, kept as constants so DllImport
        /// attributes can refer to them.
        /// </summary>
        public const string PCONVERT = "PConvert.dll";
        public const string GPC = "gpc.dll";
        public const string MSVCR71 = "msvcr71.dll";
        public const string OO2PDF = "ConsoleOO2PDF.exe";

        //Kernel32
        private const string KERNEL32 = "kernel32.dll";
        /// <summary>
        /// kernel32 entry points for changing the DLL search path and for loading, resolving and
        /// freeing modules by hand.
        /// </summary>
        [DllImport(KERNEL32)] public static extern bool SetDllDirectory(string pathName);
        [DllImport(KERNEL32)] public static extern IntPtr AddDllDirectory(string pathName);
        [DllImport(KERNEL32)] public static extern int GetDllDirectory(int nBufferLength, ref char[] pathName);
        [DllImport(KERNEL32)] public static extern bool RemoveDllDirectory(IntPtr Cookie);
        [DllImport(KERNEL32, CharSet = CharSet.Auto)] public static extern IntPtr LoadLibrary(string lpLibFileName);
        [DllImport(KERNEL32)] public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);
        [DllImport(KERNEL32)] public static extern bool FreeLibrary(IntPtr hModule);
        [DllImport(KERNEL32)] private static extern bool CloseHandle(IntPtr handle);
        
        //User32
        private const string USER32 = "user32.dll";
        /// <summary>
        /// Both take a whole System.Windows.Forms.Message built with Message.Create, not separate
        /// handle and parameter arguments.
        /// </summary>
        [DllImport(USER32, CharSet = CharSet.Auto)] public static extern IntPtr SendMessage(Message Msg);
        [DllImport(USER32, CharSet = CharSet.Auto)] public static extern int PostMessage(Message Msg);
        [DllImport(USER32)] public static extern bool GetCursorPos(ref Point pt);
        /// <summary>
        /// SetLastError is on, so Marshal.GetLastWin32Error can be read after a failure.
        /// </summary>
        [DllImport(USER32, ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true)] public static extern IntPtr ScreenToClient(IntPtr hWnd, ref Point pt);
        /// <summary>
        /// Two overloads: ref RECT invalidates a region, while the IntPtr form allows a null
        /// rectangle, which covers the whole client area.
        /// </summary>
        [DllImport(USER32)] public static extern bool InvalidateRect(IntPtr hWnd, ref RECT lpRect, bool bErase);
        [DllImport(USER32)] public static extern bool InvalidateRect(IntPtr hWnd, IntPtr lpRect, bool bErase);
        [DllImport(USER32, CharSet = CharSet.Auto)] public static extern bool AppendMenu(IntPtr hMenu, int uFlags, int uIDNewItem, string lpNewItem);
        [DllImport(USER32, CharSet = CharSet.Auto)] public static extern bool WinHelp(IntPtr hwndMain, string lpszHelp, int usCommand, int ulData);
        [DllImport(USER32, CharSet = CharSet.Auto)] public static extern bool SetWindowText(IntPtr hWnd, string lpString);
        [DllImport(USER32, CharSet = CharSet.Auto)] public static extern IntPtr LoadBitmap(IntPtr hIns, string lpBitmapName);
        [DllImport("gdi32.dll")] public static extern bool DeleteObject(IntPtr hObject);
        [DllImport(USER32)] public static extern bool EnableWindow(IntPtr hwnd, bool bEnable);
        [DllImport(USER32)] public static extern bool IsWindowEnabled(IntPtr hwnd);
        /// <summary>
        /// Unicode form; either string may be null to match any class or title.
        /// </summary>
        [DllImport(USER32, CharSet=CharSet.Unicode)] public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        #endregion

        #region MapTask
        //MapTask
        [DllImport("maptask.dll", CharSet = CharSet.Auto)] 
        public static extern IntPtr panViewPlanePointEx(IntPtr hmapdoc, object dpoint);
        #endregion

        #region PConvert.dll
        /// <summary>
        /// The PConvert entry points take the document handle as IntPtr and return results through
        /// ref parameters.
        /// </summary>
        [DllImport(PCONVERT)]
        public static extern void panSetMarker(IntPtr hmapdoc, ref AppComHelper.DOUBLEPOINT dpoint);
        [DllImport(PCONVERT)]
        public static extern void panViewPlanePoint(IntPtr hmapdoc, ref AppComHelper.DOUBLEPOINT dpoint, ref Point point);
        [DllImport(PCONVERT)]
        public static extern void panViewMapPoint(IntPtr hmapdoc, ref AppComHelper.DOUBLEPOINT dpoint, ref Point point);
        #endregion
    }
}

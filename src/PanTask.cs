using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using AppComHelper;
using MainDll;

namespace IxroTor // Библиотека реализации интерфейса панорамного модуля
{
	/// <summary>
	/// Wraps one task of the host's panoramic module. Every native call goes through delegates
	/// resolved from PConvert.dll, so the task works only when the constructor reaches CreateTask
	/// without an exception.
	/// </summary>
	public class PanTask : IDisposable
	{
		#region fields

		// создаем класс Окно карты
		public PanWindow MapWindow;

		public Int32 HMap;

		public string AppHelpName;
		public string AppIniName;
		public string AppPathName;

		public Int32 Language = 0;

		// Описатель окна ПК ПАН
		public static IntPtr MainWindowHandle;

		// указатели на функции MapInfo из PConvert
		public MAPTASKLIST MapList;

		// указатели на функции MapInfo из PConvert MAPACTLIST:
		public MAPACTLIST ActList;

		// Активное действие
		public PanAction FAction;

		private bool disposed;

		// указатель на документ карты
		public IntPtr mapDoc = IntPtr.Zero;

		// описатель загруженной библиотеки PConvert.dll
		public IntPtr HPConvert = IntPtr.Zero;

		// описатель панорамной задачи
		protected IntPtr mapTask = IntPtr.Zero;

		private System.ComponentModel.Component component = new System.ComponentModel.Component();
		#endregion

		#region constructor
		/// <summary>
		/// A zero mapdoc, a missing PConvert.dll or a missing export makes the constructor return
		/// early. mapTask then stays zero and IsActive reports false, so callers must check
		/// IsActive before using MapList.
		/// </summary>
		public PanTask(IntPtr mapdoc, // указатель на документ карты
			TASKPARM parm,             //структура с параметрами
			string pathname
			)
		{
			if (mapdoc == IntPtr.Zero) // null
			{
				return;
			}
			// заполнение переменных класса
			this.mapDoc = mapdoc;

			// PtrToStringAnsi returns null for a zero pointer, so these names can be null rather
			// than empty.
			this.AppHelpName = Marshal.PtrToStringAnsi(parm.HelpName);
			this.AppIniName = Marshal.PtrToStringAnsi(parm.IniName);
			this.AppPathName = Marshal.PtrToStringAnsi(parm.PathShell);

			// This field is static, so the last task constructed sets the window that every task
			// and the static button helpers send messages to.
			MainWindowHandle = parm.Handle;
			this.Language = parm.Language;

			HPConvert = ImpClass.LoadLibrary(ImpClass.PCONVERT);				//загрузка библиотеки PConvert.dll
			if (HPConvert == IntPtr.Zero)
			{
				MessageBox.Show(String.Format("Библиотека {0} не найдена !", ImpClass.PCONVERT));
				return;
			}

			#region попытка вызвать функции из PConvert.dll
			// GetProcAddress returns zero for a missing name, and GetDelegateForFunctionPointer
			// throws on a zero pointer. One missing export therefore aborts the whole table and
			// goes to the catch below.
			try//вызов функций из библиотек PConvert.dll
			{
				this.MapList.CreateTask = (CREATETASK)LoadFunction("panCreateTask", typeof(CREATETASK));
				this.MapList.Quit = (TASKQUIT)LoadFunction("panQuit", typeof(TASKQUIT));
				this.MapList.CloseAction = (TASKACTION)LoadFunction("panCloseAction", typeof(TASKACTION));
				this.MapList.DestroyAction = (TASKACTION)LoadFunction("panDestroyAction", typeof(TASKACTION));
				this.MapList.RestartAction = (TASKACTION)LoadFunction("panRestartAction", typeof(TASKACTION));
				this.MapList.GetMapPoint = (GETDPOINT)LoadFunction("panGetMapPoint", typeof(GETDPOINT));
				this.MapList.GetPlanePoint = (GETDPOINT)LoadFunction("panGetPlanePoint", typeof(GETDPOINT));
				this.MapList.GetGeoPoint = (GETGEOPOINT)LoadFunction("panGetGeoPoint", typeof(GETGEOPOINT));
				this.MapList.IsGeoSupported = (ISGEOSUP)LoadFunction("panIsGeoSupported", typeof(ISGEOSUP));
				this.MapList.GetMapWindowHandle = (MAPWHANDLE)LoadFunction("panGetMapWindowHandle", typeof(MAPWHANDLE));
				this.MapList.GetMapHandle = (MAPHANDLE)LoadFunction("panGetMapHandle", typeof(MAPHANDLE));
				this.MapList.GetUserName = (GETUSERNAME)LoadFunction("panGetUserName", typeof(GETUSERNAME));
				this.MapList.GetDocPath = (GETDOCPATH)LoadFunction("panGetDocPath", typeof(GETDOCPATH));
				this.MapList.GetMapIniName = (GETMAPININAME)LoadFunction("panGetMapIniName", typeof(GETMAPININAME));
				this.MapList.Client2Picture = (CLIENT2PIC)LoadFunction("panClient2Picture", typeof(CLIENT2PIC));
				this.MapList.Client2PictureRect = (CLIENT2PICR)LoadFunction("panClient2PictureRect", typeof(CLIENT2PICR));
				this.MapList.GetGeoWGS84Point = (GETGEOPOINT)LoadFunction("panGetGeoWGS84Point", typeof(GETGEOPOINT));
				this.MapList.GetMapGeoPoint = (GETGEOPOINT)LoadFunction("panGetMapGeoPoint", typeof(GETGEOPOINT));
				this.MapList.GetPicturePoint = (GETPICP)LoadFunction("panGetPicturePoint", typeof(GETPICP));
				this.MapList.SetPicturePoint = (SETPICP)LoadFunction("panSetPicturePoint", typeof(SETPICP));
				this.MapList.GetMapWindowPoint = (GETGEOPOINT)LoadFunction("panGetMapWindowPoint", typeof(GETGEOPOINT));
				this.MapList.SetMapWindowPoint = (SETMAPWP)LoadFunction("panSetMapWindowPoint", typeof(SETMAPWP));
				this.MapList.Picture2Client = (CLIENT2PIC)LoadFunction("panPicture2Client", typeof(CLIENT2PIC));
				this.MapList.PlaneToClient = (PLANETOCLI)LoadFunction("panPlaneToClient", typeof(PLANETOCLI));
				this.MapList.MapToClient = (PLANETOCLI)LoadFunction("panMapToClient", typeof(PLANETOCLI));
				this.MapList.SetSelectObject = (SETSELECTO)LoadFunction("panSetSelectObject", typeof(SETSELECTO));
				this.MapList.ViewMapPoint = (PLANETOCLI)LoadFunction("panViewMapPoint", typeof(PLANETOCLI));
				this.MapList.ViewPlanePoint = (PLANETOCLI)LoadFunction("panViewPlanePoint", typeof(PLANETOCLI));
				this.MapList.ViewMapPointInRect = (VIEWINRECT)LoadFunction("panViewMapPointInRect", typeof(VIEWINRECT));
				this.MapList.ViewObject = (VIEWOBJECT)LoadFunction("panViewObject", typeof(VIEWOBJECT));
				this.MapList.SetViewSelect = (SETVIEWS)LoadFunction("panSetViewSelect", typeof(SETVIEWS));
				this.MapList.LoadString = (LOADSTRING)LoadFunction("panLoadString", typeof(LOADSTRING));
				this.MapList.SetMessage = (SETMESSAGE)LoadFunction("panSetMessage", typeof(SETMESSAGE));
				this.MapList.GetClientRect = (GETCLIENTR)LoadFunction("panGetClientRect", typeof(GETCLIENTR));
				this.MapList.GetMainClientRect = (GETCLIENTR)LoadFunction("panGetMainClientRect", typeof(GETCLIENTR));
				this.MapList.UpdateWindow = (TASKQUIT)LoadFunction("panUpdateWindow", typeof(TASKQUIT));
				this.MapList.ClearSelect = (TASKQUIT)LoadFunction("panClearSelect", typeof(TASKQUIT));
				this.MapList.IsObjectSelected = (ISOBJSEL)LoadFunction("panIsObjectSelected", typeof(ISOBJSEL));
				this.MapList.ChangeScale = (CHANGESCALE)LoadFunction("panChangeScale", typeof(CHANGESCALE));
				this.MapList.ClearMarker = (TASKQUIT)LoadFunction("panClearMarker", typeof(TASKQUIT));
				this.MapList.SetMarker = (SETMARKER)LoadFunction("panSetMarker", typeof(SETMARKER));

				// This is the only entry placed in ActList. PanAction's constructor calls it to
				// register each action with the host.
				this.ActList.CreateAction = (CREATEACTION)LoadFunction("panCreateAction", typeof(CREATEACTION));

			}
			catch (Exception ee)
			{
				// The library is released here, and mapTask stays zero, so the task never becomes
				// active.
				ImpClass.FreeLibrary(HPConvert);
				HPConvert = IntPtr.Zero;
				MessageBox.Show("Error LoadLibrary: " + ee.Message);
				return;
			}
			#endregion

			// HMap is set before the task is created and the window after it. PanAction copies
			// both when it is built, so actions should be created only after the constructor
			// returns.
			try
			{
				// mapdoc is used here and in GetMapWindowHandle. Calls made later through mapTask
				// need the handle returned by CreateTask.
				HMap = this.MapList.GetMapHandle(mapdoc);
				this.mapTask = MapList.CreateTask(mapdoc, this, pathname); //вызов функции из библиотеки для создания панорамной задачи

				IntPtr hWnd = this.MapList.GetMapWindowHandle(mapdoc); //вызов функции из библиотеки для хэндла окна

				MapWindow = new PanWindow(this, hWnd, parm);
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
			}
		}
		#endregion

		#region destructor


		/// <summary>
		/// The finalizer only marks the object disposed. It does not free the library, the action
		/// or the window.
		/// </summary>
		~PanTask()
		{
			Dispose(false);
		}
		/// <summary>
		/// Order: unload the library, dispose the action (which clears FAction), dispose the
		/// window, then mark this object disposed.
		/// </summary>
		public void Dispose()
		{
			if (HPConvert != IntPtr.Zero)
			{
				ImpClass.FreeLibrary(HPConvert);
				HPConvert = IntPtr.Zero;
			}
			if (FAction != null)
			{
				this.FAction.Dispose();
			}
			if (MapWindow != null)
			{
				this.MapWindow.Dispose();
			}
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.Collect();
		}

		/// <summary>
		/// The disposed flag makes repeated calls to this overload do nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					this.component.Dispose();
				}
				this.disposed = true;
			}
		}
		#endregion


		#region procedures
		/// <summary>
		/// Host query protocol: aRun -1 returns 0, aRun 0 returns 1, and any other value returns
		/// the current action handle. The parameter hides the field of the same name, so the action
		/// that was passed is the one checked.
		/// </summary>
		public int CheckAction(int aRun, PanAction FAction)
		{
			try
			{
				if (aRun == -1)
				{
					return 0;
				}
				if (aRun != 0)
				{
					int hAction = 0;
					if (FAction != null)
					{
						hAction = FAction.GetActionHandle();
						// An action object whose shared handle is zero is destroyed through the
						// host, and 0 is returned.
						if (hAction == 0)
						{
							FAction.Quit();
						}
					}
					return hAction;
				}
				return 1;

			}
			catch (Exception ex)
			{
				MessageBox.Show("CheckAction Error: " + ex.Message);
				return 0;
			}
		}

		/// <summary>
		/// Same protocol as CheckAction: -1 shows help for aTopic and returns 0, 0 reports the
		/// command as available with 1, and any other value runs the command and returns -1.
		/// Exceptions are shown and turned into 0.
		/// </summary>
		public int CheckCommand(int aRun, PanTask.TCommandFunc aCommandFunc, int aTopic = 0)
		{
			try
			{
				if (aRun != -1)
				{
					if (aRun == 0)
					{
						return 1;
					}
				}
				else
				{
					ViewHelp(aTopic, AppHelpName);
					return 0;
				}
				aCommandFunc();
				return -1;

			}
			catch (Exception ex)
			{
				MessageBox.Show("CheckCommand Error: " + ex.Message);
				return 0;
			}
		}
		/// <summary>
		/// Unlike CheckCommand, -1 shows no help, and exceptions from the command reach the caller.
		/// </summary>
		public int CheckCommandAndIdent(int aRun, int aComid, PanTask.TCommandFuncWithIdent aCommandFunc, int aTopic)
		{
			if (aRun != -1)
			{
				if (aRun == 0)
				{
					return 1;
				}
			}
			else
			{
				return 0;
			}
			aCommandFunc(aComid);
			return -1;
		}

		public bool IsActive()
		{
			return this.mapTask != System.IntPtr.Zero;
		}

		public IntPtr GetTaskIdent()
		{
			return this.mapTask;
		}

		public void Quit()
		{
			MapList.Quit(mapTask);
		}
		//Процедура вызова справки по команде. Определяется в наследуемом классе
		//comid - ID команды, идентификатор;
		public virtual void CallHelp(Int32 comid)
		{
			// A run value of -1 asks GetAction for the help branch of the protocol above.
			GetAction(comid, -1);
		}
		//Процедура вызова справки по теме. 
		//topic – номер темы в файле справки; 
		//helpname – имя файла интерактивной cправки (hlp).
		public virtual void ViewHelp(Int32 topic, string helpname = "")
		{
			// An empty name falls back to the name taken from TASKPARM. If that is empty or null
			// too, no help is shown.
			if (helpname == "")
			{
				helpname = this.AppHelpName;
			}
			if (String.IsNullOrEmpty(helpname))
			{
				return;
			}
			// Topic 0 opens the help file with command 1 and no data. Any other topic is passed as
			// data with command 0xB.
			if (topic == 0)
			{
				ImpClass.WinHelp(GetMainHandle(), helpname, 1, 0);
				return;
			}
			ImpClass.WinHelp(GetMainHandle(), helpname, 0xB, topic);
		}

		//Процедура закрытия действия задачи
		//comid - ID команды, идентификатор;
		public virtual void CloseAction(Int32 comid)
		{
			MapList.CloseAction(mapTask, comid);
		}
		//Процедура завершения (уничтожения) действия задачи
		//comid - ID команды, идентификатор;
		public virtual void DestroyAction(Int32 comid)
		{
			MapList.DestroyAction(mapTask, comid);
		}
		//Функция, определяющая доступность меню.
		//comid - ID команды, идентификатор;
		public virtual Int32 GetAction(Int32 comid, Int32 run = 1)
		{
			return 0;
		}
		//Процедура привязки команды пункта меню к обработчику
		//ce - управление доступностью пунктов меню (ссылка)
		public virtual Int32 EnableAction(ref TCommandEnabler ce)
		{
			// GetAction is probed with run 0. The base GetAction always returns 0, so without an
			// override every menu item is disabled.
			if (GetAction(ce.Ident, 0) != 0)
			{
				return 1;
			}
			ce.Enable = false;
			return 0;
		}
		public virtual Int32 PrepareMessage(IntPtr message, IntPtr wparam, IntPtr lparam, ref Int32 retcode)
		{
			return 0;
		}
		//Определение способа создания задачи. 
		public virtual Int32 IsMultiDocTask()
		{
			return 1;
		}
		//Процедура, аналогичная процедуре CloseAction, но получающая идентификатор команды в качестве параметра.
		//comid - ID команды, идентификатор;
		public virtual void RestartAction(Int32 comid)
		{
			MapList.RestartAction(mapTask, comid);
		}

		public virtual void SetFocus(IntPtr hwnd)
		{
		}
		public virtual Int32 KeyDown(UInt32 key, UInt32 repeatCount, UInt32 flags)
		{
			return 0;
		}
		//Процедура перемещения точки перемещения (hot point) мышью. 
		//modKeys - ключи; 
		//point – координаты точки захвата. 
		public virtual Int32 Move(Int32 modKeys, ref Point point)
		{
			return 0;
		}
		public virtual void Paint(IntPtr dc, Int32 erase, ref RECT rect)
		{
		}
		public virtual void BeforePaint(IntPtr dc, ref RECT rect)
		{
		}
		public virtual void AnyActionClose(Int32 ident)
		{
		}
		public virtual void AnyActionOpen(Int32 ident)
		{
		}
		public virtual void BeforeCloseMap()
		{
		}
		//Процедура, информирующая об изменении! 
		public virtual void ChangeData()
		{
		}
		public virtual void ChangeMainSize(Int32 width, Int32 height)
		{
		}
		public virtual void AdjustData()
		{
		}
		public virtual void ChangeObject(ref CHANGEINFO changeinfo)
		{
		}
		public virtual Int32 IsChangeObjectActive()
		{
			return 0;
		}
		public virtual void ChangeLanguage(ref TASKPARM parm)
		{

		}

		/// <summary>
		/// Получение карты панорамного окна
		/// </summary>
		/// <returns> карта панорамного окна</returns>
		public PanWindow GetMapWindow()
		{
			return MapWindow;
		}

		public Int32 GetLanguage()
		{
			return Language;
		}

		public virtual String Name()
		{
			return AppPathName;
		}

		/// <summary>
		/// This returns the static handle, or zero when no task has set it.
		/// </summary>
		public IntPtr GetMainHandle()
		{
			if (MainWindowHandle != IntPtr.Zero)
			{
				return MainWindowHandle;
			}

			return IntPtr.Zero;
		}

		public IntPtr MainMessage(Int32 message, IntPtr wparm, IntPtr lparm)
		{
			IntPtr mainHandle = GetMainHandle();
			if (mainHandle != IntPtr.Zero)
			{
				return ImpClass.SendMessage(Message.Create(mainHandle, message, wparm, lparm));
			}

			return IntPtr.Zero;
		}
		//Функция определения идентификатора панели (ее номера). 
		public virtual Int32 PanelIdent()
		{
			return 0;
		}
		/// <summary>
		/// This call takes the document pointer, whereas GetMapPoint and GetPlanePoint pass the
		/// task handle.
		/// </summary>
		public Point GetPicturePoint()
		{
			Point result = default(Point);
			this.MapList.GetPicturePoint(this.mapDoc, ref result);
			return result;
		}
		public DOUBLEPOINT GetMapPoint()
		{
			DOUBLEPOINT result = default(DOUBLEPOINT);
			this.MapList.GetMapPoint(this.mapTask, ref result);
			return result;
		}
		public DOUBLEPOINT GetPlanePoint()
		{
			DOUBLEPOINT result = default(DOUBLEPOINT);
			this.MapList.GetPlanePoint(this.mapTask, ref result);
			return result;
		}
		public DOUBLEPOINT GetGeoPoint()
		{
			DOUBLEPOINT result = default(DOUBLEPOINT);
			this.MapList.GetGeoPoint(this.mapDoc, ref result);
			return result;
		}
		public Int32 IsGeoSupported()
		{
			return this.MapList.IsGeoSupported(this.mapTask);
		}

		/// <summary>
		/// This overload is valid only after HPConvert is loaded. It throws for an export that does not
		/// exist.
		/// </summary>
		public Delegate LoadFunction(string name, Type t)
		{
			return Marshal.GetDelegateForFunctionPointer(ImpClass.GetProcAddress(HPConvert, name), t);
		}

		public Delegate LoadFunction(IntPtr hLibrary, string name, Type t)
		{
			return Marshal.GetDelegateForFunctionPointer(ImpClass.GetProcAddress(hLibrary, name), t);
		}
		#region интерфейсы для отображения информационных панелей:
		/// <summary>
		/// Создание задачи панели
		/// </summary>
		/// <param name="number">number – номер панели, когда он не равен 0</param>
		/// <returns>Если Функция возвращает значение отличное от 0, то происходит процесс создания панели</returns>
		public virtual Int32 CreateTaskPanel(Int32 number)
		{
			return 0;
		}
		public Int32 CreatePanel(IntPtr hInst, string name, Int32 panelId)
		{
			if (MainWindowHandle != System.IntPtr.Zero)
			{
				// The host returns the panel number, with 0 meaning failure. hInst goes in wParam
				// and panelId in lParam.
				Int32 panel = (Int32)this.MainMessage(ImpClass.AW_CREATEPANEL, hInst, (IntPtr)panelId);
				if (panel != 0)
				{
					IntPtr panel_handle = GetPanelHandle(panel);
					if (panel_handle != IntPtr.Zero)
					{
						ImpClass.SetWindowText(panel_handle, name);
					}
				}
				return panel;
			}
			return 0;
		}
		//Функция добавляет функциональную кнопку в панель инструментов.
		//panelID - номер панели инструментов;
		//bmp - изображение (32x32);
		//command - номер команды;
		//after - подлежит ли перерисовке после выполнения команды. Возвращает NULL при неудаче.
		public static IntPtr InsertButton(Int32 panelID, Bitmap bmp, Int32 command, Int32 after = 0)
		{
			// This method is static and relies on MainWindowHandle, so it works only after some
			// PanTask constructor has set that handle.
			if (MainWindowHandle == IntPtr.Zero) //если хэндл окна нулевой, то кнопку вставить нельзя
			{
				return IntPtr.Zero;
			}
			//если хэндл не нулевой, значит окно существует и в него можно вставить кнопку
			var buttoninfo = new BUTTONINFO(); //создаем структуру с нужными нам полями
			buttoninfo.Init(); //заполняем структуру
			buttoninfo.Command = command;
			if (bmp != null)
			{
				buttoninfo.BitmapIdent = bmp.GetHbitmap(); //получение дескриптора битового изображения (с его помощью можно манипулировать изображением).
			}
			buttoninfo.Sibling = after;
			var result = IntPtr.Zero;
			// The structure is copied to unmanaged memory only for the duration of SendMessage.
			// SendMessage returns after the window has handled the message, so the buffer can be
			// freed in finally.
			IntPtr intptr = Marshal.AllocHGlobal(Marshal.SizeOf(buttoninfo));
			try
			{
				Marshal.StructureToPtr(buttoninfo, intptr, false);
				result = ImpClass.SendMessage(Message.Create(MainWindowHandle, ImpClass.AW_INSERTBUTTON, (IntPtr)panelID, intptr));
			}
			finally
			{
				Marshal.FreeHGlobal(intptr);
			}
			return result;
		}
		//Процедура вставки элемента управления в панель через интерфейсную часть.
		//panelID - идентификатор панели;
		//hwnd - хэндл элемента управления;
		//ctrlId - идентификатор элемента управления;
		//after - номер выше стоящего элемента управления.
		public IntPtr InsertControl(Int32 panelID, IntPtr hwnd, IntPtr ctrlId, Int32 after = 0)
		{
			if (MainWindowHandle == IntPtr.Zero)
			{
				return IntPtr.Zero;
			}
			CONTRINFO contrinfo = default(CONTRINFO);
			contrinfo.CtrlId = ctrlId;
			contrinfo.hWindow = hwnd;
			contrinfo.Sibling = after;
			IntPtr intptr = Marshal.AllocHGlobal(Marshal.SizeOf(contrinfo));
			IntPtr result;
			try
			{
				Marshal.StructureToPtr(contrinfo, intptr, false);
				result = ImpClass.SendMessage(Message.Create(MainWindowHandle, ImpClass.AW_INSERTCONTROL, (IntPtr)panelID, intptr));
			}
			finally
			{
				Marshal.FreeHGlobal(intptr);
			}
			return result;
		}
		//Метод добавляет панель в интерфейсную часть окна. 
		//panelID - номер панели in;
		//rect - структура, описывающая прямоугольник, занимаемый панелью in;
		//position - алигмент (позиция) панели in;
		//layout - параметр, показывающий, где лучше разместить панель in.
		public IntPtr MovePanel(Int32 panelID, ref RECT rect, Int32 position, Int32 layout = 1)
		{
			if (MainWindowHandle == IntPtr.Zero)
			{
				return IntPtr.Zero;
			}
			var panelpos = new PANELPOS();
			panelpos.Rect = rect;
			panelpos.Position = position;
			panelpos.Layout = layout;
			IntPtr intptr = Marshal.AllocHGlobal(Marshal.SizeOf(panelpos));
			IntPtr result;
			try
			{
				Marshal.StructureToPtr(panelpos, intptr, false);
				result = ImpClass.SendMessage(Message.Create(MainWindowHandle, ImpClass.AW_MOVEPANEL, (IntPtr)panelID, intptr));
			}
			finally
			{
				Marshal.FreeHGlobal(intptr);
			}
			return result;
		}
		//Процедура удаления кнопки из панели инструментов через интерфейсную часть.
		//panelID – номер панели инструментов; 
		//command – номер удаляемой команды. 
		//Возвращает 1 при успехе или NULL в случае неудачи.
		public static IntPtr DeleteButton(Int32 panelID, IntPtr command)
		{
			if (MainWindowHandle == IntPtr.Zero)
			{
				return IntPtr.Zero;
			}
			return ImpClass.SendMessage(Message.Create(MainWindowHandle, ImpClass.AW_DELETEBUTTON, (IntPtr)panelID, command));
		}
		//Процедура изменения изображения кнопки через интерфейсную часть.
		//panelID - номер панели инструментов;
		//command - номер команды;
		//bmpFace - изображение.
		public IntPtr SetButtonFace(Int32 panelID, Int32 command, Bitmap bmpFace)
		{
			if (MainWindowHandle == IntPtr.Zero)
			{
				return IntPtr.Zero;
			}
			// Init is not called here, unlike in InsertButton, so the fields not set below keep
			// their default values.
			var buttoninfo = new BUTTONINFO();
			buttoninfo.Command = command;
			buttoninfo.BitmapIdent = bmpFace.GetHbitmap();
			buttoninfo.Sibling = 0;
			IntPtr intptr = Marshal.AllocHGlobal(Marshal.SizeOf(buttoninfo));
			IntPtr result;
			try
			{
				Marshal.StructureToPtr(buttoninfo, intptr, false);
				result = ImpClass.SendMessage(Message.Create(MainWindowHandle, ImpClass.AW_SETBUTTONFACE, (IntPtr)panelID, intptr));
			}
			finally
			{
				Marshal.FreeHGlobal(intptr);
			}
			return result;
		}
		//Функция получения хэндла окна панели.
		//panelID – идентификатор панели; 
		public static IntPtr GetPanelHandle(Int32 panelID)
		{
			// There is no zero-handle check here or in ShowPanel; the message is sent to whatever
			// MainWindowHandle holds.
			return ImpClass.SendMessage(Message.Create(MainWindowHandle, ImpClass.AW_GETPANELHANDLE, (IntPtr)panelID, IntPtr.Zero));
		}

		//Процедура возвращения окна панели на экран через интерфейсную часть. 
		//panelID – идентификатор панели; 
		//show – показать или скрыть (по умолчанию 1, показать). 
		public IntPtr ShowPanel(IntPtr panelID, Int32 show = 1)
		{
			return ImpClass.SendMessage(Message.Create(MainWindowHandle, ImpClass.AW_SHOWPANEL, panelID, (IntPtr)show));
		}
		//Функции для возможности закрытия панелей:
		//Функция определения, возможности закрытия панели:
		public virtual Int32 PanelCanClose(Int32 panelID)
		{
			// Only this task's own panel with a live action is checked. Every other panel may
			// always close.
			if (panelID == PanelIdent() && this.FAction != null)
			{ //если выполняется условие, то
				if (this.FAction.CanClose() == 0) //если действие закрыть нельзя, то
				{
					return 0;
				}
				DestroyAction(0);
			}
			return 1;
		}

		//Процедура вызова после закрытия панели:
		public virtual void PanelClosed(Int32 panelID)
		{

		}
		//Функция определения возможности вызова всплывающего меню
		public virtual Int32 PanelRightUp(Int32 panelID, Point point)
		{
			return 0;
		}
		#endregion
		#endregion

		#region nested types

		//Поле с делегатами
		public delegate void TCommandFunc();
		public delegate void TCommandFuncWithIdent(Int32 aIdent);
		#endregion
	}
}

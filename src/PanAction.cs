using AppComHelper;
using System;
using System.ComponentModel;
using System.Drawing;

namespace IxroTor
{
	/// <summary>
	/// A user action of a PanTask. It copies the task's window and map handle at construction, and
	/// registers itself with the host through ActList.CreateAction.
	/// </summary>
	public class PanAction : IDisposable
	{
		protected PanTask ActionTask;
		protected Int32 ActionIdent;
		/// <summary>
		/// This handle is static, so it is shared by every PanAction. Creating a second action
		/// replaces the handle of the first, and GetActionHandle on any instance returns the
		/// latest.
		/// </summary>
		public static Int32 HAction;
		protected PanWindow MapWindow;
		protected Int32 HMap;
		private bool disposed;
		private Component component = new Component();

		//Инициализация объекта. 
		//Это обязательная процедура при создании экземпляра
		public PanAction(PanTask task, Int32 ident)
		{
			// A null task or ident 0 leaves the action unbound and unregistered. Close, Quit,
			// Restart and SetTaskAction then do nothing.
			if (task == null || ident == 0)
			{
				return;
			}
			this.ActionTask = task;
			this.ActionIdent = ident;
			this.MapWindow = this.ActionTask.MapWindow;
			this.HMap = this.ActionTask.HMap;
			HAction = this.ActionTask.ActList.CreateAction(this.ActionTask.GetTaskIdent(), this, ident); //вызов функции из PConvert.dll

		}
		//Функция, задачей которой является очистка памяти. 
		/// <summary>
		/// Деструктор
		/// используется для освобождения ресурсов вместе с методом System.GC.SuppressFinalize()
		/// </summary>
		~PanAction()
		{
			Dispose(false);
		}
		//используется для освобождения ресурсов и не зависит от объекта, возможно освобождение ресурсов без деструктора
		public void Dispose()
		{
			// The task's reference is cleared first so the task no longer holds a disposed action.
			if (this.ActionTask != null)
			{
				this.ActionTask.FAction = null;
			}
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.Collect();
		}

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

		//Процедура, которая связана с процедурой Comment. 
		public virtual void Setup()
		{
			// Setup and ResetMessage both route to Comment, so overriding Comment changes both.
			Comment();
		}

		//Процедура выбора объекта; 
		//Возвращает режим выбора объекта в панорамном окне
		public virtual Int32 GetSelectObjectType()
		{
			return 1;
		}

		//Процедура регистрации действия панорамной задачи. 
		public virtual void SetTaskAction()
		{
			if (this.ActionTask != null)
			{
				this.ActionTask.FAction = this;
			}
		}

		//Процедура очистки действия панорамной задачи. 
		public virtual void ClearTaskAction()
		{
			if (this.ActionTask != null)
			{
				// Only the shared handle is cleared. The task's FAction still points at this
				// action.
				HAction = 0;
			}
		}

		/// <summary>
		/// First tests the given object. Otherwise it searches the objects of this map's own site
		/// under the cursor's plane point. A match is selected in the map window, and aObj is
		/// reused as the search result.
		/// </summary>
		public bool SearchObjectInSegment(Int32 aObj, string SegmentName, Int32[] Excodes)
		{
			if (this.IsSearchObject(aObj, SegmentName, Excodes))
			{
				return true;
			}
			// The same handle is passed as map and site, so the context covers this map's own
			// site.
			Int32 sel = MapAccess.mapCreateSiteSelectContext(HMap, HMap);
			try
			{
				// All localisations are turned off first; the switch then turns back on only the
				// ones wanted for the current MSF.GetVP. Any other value leaves none enabled.
				MapAccess.mapSelectLocal(sel, OBJLOCAL.ALL, 0);
				switch (MSF.GetVP)
				{
					case VP.EX:
						MapAccess.mapSelectLocal(sel, OBJLOCAL.SQUARE, 1);
						MapAccess.mapSelectLocal(sel, OBJLOCAL.LINE, 1);
						MapAccess.mapSelectLocal(sel, OBJLOCAL.POINT, 1);
						break;
					case VP.MM3:
					case VP.MM4:
						MapAccess.mapSelectLocal(sel, OBJLOCAL.SQUARE, 1);
						break;
				}
				// The search frame is built from the current plane point, so results depend on
				// where the cursor was.
				DFrame frame = new DFrame(this.GetPlanePoint());
				SEEKTYPE seek = SEEKTYPE.FIRST;
				while (MapAccess.mapWhatObjectBySelect(HMap, aObj, ref frame, sel, seek, PPLACE.PLANE) != 0)
				{
					seek = SEEKTYPE.NEXT;
					// Objects that belong to another site are skipped even if they match.
					if (MapAccess.mapGetObjectSiteIdent(HMap, aObj) == HMap && IsSearchObject(aObj, SegmentName, Excodes))
					{
						return true;
					}
				}
			}
			finally
			{
				MapAccess.mapDeleteSelectContext(sel);
			}
			return false;
		}

		/// <summary>
		/// Has the side effect of selecting a matching object in the map window. A segment-name
		/// match is tested before the codes.
		/// </summary>
		private bool IsSearchObject(Int32 aObj, string SegmentName, Int32[] Excodes)
		{
			// A null or empty name skips the name test.
			if (!String.IsNullOrEmpty(SegmentName) && MapAccess.netSegmentName(aObj) == SegmentName)
			{
				this.MapWindow.SetSelectObject(aObj);
				return true;
			}

			// A null code list skips the code test, and an empty list matches nothing.
			if (Excodes != null)
			{
				for (Int32 i = 0; i < Excodes.Length; i++)
				{
					if (MapAccess.mapObjectExcode(aObj) == Excodes[i])
					{
						this.MapWindow.SetSelectObject(aObj);
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Устанавливает описатель действия панорамной задачи
		/// </summary>
		/// <param name="action"></param>
		/// <returns> Описатель действия панорамной задачи</returns>
		public Int32 SetActionHandle(Int32 action)
		{
			PanAction.HAction = action;
			return GetActionHandle();
		}
		/// <summary>
		/// Получение описателя действия панорамной задачи
		/// </summary>
		/// <returns>Вовзращает описатель действия панорамной задачи</returns>
		public Int32 GetActionHandle()
		{
			return PanAction.HAction;
		}

		/// <summary>
		/// Процедура вызова контекстной справки
		/// </summary>
		public virtual void CallHelp()
		{
			ActionTask.CallHelp(Ident()); //вызов контекстной справки
		}

		/// <summary>
		/// Функция возможности закрытия действия.
		/// </summary>
		/// <returns>Возвращает 1, если действие можно закрыть.</returns>
		public virtual Int32 CanClose()
		{
			return 1;
		}

		/// <summary>
		/// Функция, определяющая, можно ли перезапускать действие.
		/// </summary>
		/// <returns>Возвращает 1, если действие можно запускать.</returns>
		public virtual Int32 CanRestartByButton()
		{
			return 0;
		}

		/// <summary>
		/// Функция, возвращающая идентификатор действия.
		/// </summary>
		/// <returns>Идентификатор действия.</returns>
		public virtual Int32 Ident()
		{
			return ActionIdent;
		}

		/// <summary>
		/// Уведомление об отмене действия.
		/// Может быть переопределен в порожденном классе - потомке
		/// </summary>
		public virtual void CancelNotify()
		{

		}
		//объединение обязательных процедур и функций для всех классов задач и действий

		public PanTask Task()
		{
			return this.ActionTask;
		}
		public void Close()
		{
			if (ActionTask != null)
			{
				this.ActionTask.CloseAction(this.Ident());
			}
		}
		public void Quit()
		{
			if (this.ActionTask != null)
			{
				this.ActionTask.DestroyAction(this.Ident());
			}
		}
		public void Restart()
		{
			if (this.ActionTask != null)
			{
				this.ActionTask.RestartAction(this.Ident());
			}
		}
		public DOUBLEPOINT GetMapWindowPoint()
		{
			DOUBLEPOINT result = default(DOUBLEPOINT);
			this.ActionTask.MapList.GetMapWindowPoint(this.ActionTask.mapDoc, ref result);
			return result;
		}
		//Функции для получения информации об окне карты:
		public IntPtr GetMapWindowHandle()
		{
			return this.MapWindow.GetHandle();
		}
		public RECT GetMapWindowClientRect()
		{
			RECT result = default(RECT);
			this.ActionTask.MapList.GetClientRect(this.ActionTask.mapDoc, ref result);
			return result;
		}

		//Функции динамического действия панорамной задачи
		//Функция и процедуры, связанные с динамическим действием панорамной задачи в панорамном окне:
		//Процедура, информирующая об изменении
		public virtual void ChangeData()
		{
		}
		/// <summary>
		/// Функция возможности выбора объекта, выбираемого курсором на карте
		/// </summary>
		/// <returns>Возвращает 1, если объект выбрать можно</returns>
		public virtual Int32 CanSelectObject()
		{
			return 1;
		}
		/// <summary>
		/// Функция возможности добавления объекта в группу 
		/// </summary>
		/// <param name="hObj"> объект</param>
		/// <returns> Возвращает 1, если объект добавить в группу можно</returns>
		public virtual Int32 CanSelectThisObject(Int32 hObj)
		{
			return 1;
		}

		/// <summary>
		/// Функция возможности объединения выделенных объектов
		/// </summary>
		/// <param name="hObj"> объект</param>
		/// <returns> Возвращает 1, если объекты объединить можно</returns>
		public virtual Int32 CanUnionGroupData(Int32 hObj)
		{
			return 1;
		}

		/// <summary>
		/// Фиксация изменений
		/// //Функция вызывается при закрытии действия панорамной задачи (процедурами CLOSE и DESTROY) в том случае, 
		/// //если есть указанные изменения, то при необходимости пользователь может их зафиксировать или отменить
		/// </summary>
		/// <returns> Процедура зафиксирует изменения сделанные в рамках задачи</returns>
		public virtual Int32 Commit()
		{
			return 0;
		}
		/// <summary>
		/// Вызывается после внесения выбранного объекта в группу
		/// </summary>
		/// <param name="hObj">объект</param>
		/// <returns> Процедура вызывается после того, как выбранный с помощью курсора объект должен быть перенесен в группу,
		/// а так же при перемещении этого объекта на карте.Если процедура возвращает 1,
		/// то объект перенесен в группу; в противном случае выполняется вызов функции PANCANSELECTTHISOBJECT</returns>
		public virtual Int32 SelectObject(Int32 hObj)
		{
			return 0;
		}
		/// <summary>
		/// Отмена изменений
		/// </summary>
		/// <returns> Если в действии панорамной задачи есть изменения, то процедура их отменяет</returns>
		public virtual Int32 Revert()
		{
			return 0;
		}
		/// <summary>
		/// В случае нажатия клавиши клавиатуры
		/// </summary>
		/// <param name="key">Код виртуальной клавиши</param>
		/// <param name="repeatCount">Счетчик повторений</param>
		/// <param name="flags">Флаги</param>
		/// <returns>Процедура вызывается при нажатии клавиши клавиатуры для обработки в дальнейшем.
		/// Если Возвращает 1, значит это событие обработано и оснований для дальнейшей обработки нет</returns>
		public virtual Int32 KeyDown(UInt32 key, UInt32 repeatCount, UInt32 flags)
		{
			return 0;
		}
		/// <summary>
		/// В случае нажатия кнопки мыши Возвращает 1, значит это событие обработано и оснований для дальнейшей обработки нет
		/// </summary>
		/// <param name="modKeys">Клавиши-модификаторы «Shift», «Ctrl» и «Alt»</param>
		/// <param name="point">Координаты точки нажатия кнопки мыши на экран</param>
		/// <returns>Процедура вызывается для обработки нажатия левой (правой) кнопки мыши.</returns>
		public virtual Int32 LeftDown(uint modKeys, Point point)
		{
			return 0;
		}
		/// <summary>
		/// Данные процедуры, относящиеся к группе процедур инициализации.
		/// Процедура, вызываемая в случае отпускания кнопки мыши. 
		/// Процедура вызывается для обработки отпускания левой ( правой). 
		/// </summary>
		/// <param name="modKeys">Клавиши-модификаторы «Shift», «Ctrl» и «Alt»</param>
		/// <param name="point"></param>
		/// <returns></returns>
		public virtual Int32 LeftUp(UInt32 modKeys, Point point)
		{
			return 0;
		}
		/// <summary>
		/// Процедура, вызываемая в случае перемещения мыши в активной панорамной задаче.
		/// Процедура вызывается для обработки движения мыши.
		/// </summary>
		/// <param name="modKeys">Клавиши-модификаторы «Shift», «Ctrl» и «Alt»</param>
		/// <param name="point"></param>
		/// <returns></returns>
		public virtual Int32 Move(UInt32 modKeys, Point point)
		{
			return 0;
		}
		/// <summary>
		/// Процедура вызывается для обработки нажатия правой кнопки мыши.
		/// </summary>
		/// <param name="modKeys">Ключи</param>
		/// <param name="point">Координаты точки</param>
		/// <returns></returns>
		public virtual Int32 RightDown(UInt32 modKeys, ref Point point)
		{
			return 0;
		}
		public virtual Int32 RightUp(UInt32 modKeys, Point point)
		{
			return 0;
		}

		/// <summary>
		/// Метод – обработчик сообщения для отображения на экране плавающего меню в случае нажатия правой клавиши мыши
		/// </summary>
		/// <param name="hmenu">Описатель меню</param>
		/// <returns>Если Функция возвращает 1, то системой создается в памяти плавающее меню и отображается на экране</returns>
		public Int32 CallPopupMenu(IntPtr hmenu)
		{
			//создание экземпляра класса плавующего меню, хэндл которого передается в функцию
			MENU Menu = new MENU(hmenu);
			// The host's menu handle is wrapped and handed on. The base CallRightMenu returns 0,
			// so no menu is shown unless it is overridden.
			return this.CallRightMenu(Menu);
		}

		public virtual Int32 CallRightMenu(MENU Menu)
		{
			return 0;
		}

		/// <summary>
		/// Процедура обработки сообщения WM_PAINT.
		/// Когда вызывается процедура Paint, то перерисовка сигнализируется системой сообщением WM_PAINT.
		/// </summary>
		/// <param name="dc">Класс контекста отображения</param>
		/// <param name="erase">Признак стирания фона</param>
		/// <param name="rect">Описывает перерисовываемую область</param>
		/// <returns> Если Метод возвращает 1, значит перерисовали сами, 0 – перерисовать по умолчанию </returns>
		public virtual Int32 Paint(HDC dc, Int32 erase, ref RECT rect)
		{
			return 0;
		}

		/// Используется для обнуления данных и пользовательского интерфейса
		public virtual void ResetMessage()
		{
			Comment();
		}

		/// <summary>
		/// Выводит в информационную строку значение переменной
		/// </summary>
		public virtual void Comment()
		{
		}

		/// <summary>
		/// Обработчик сообщения простоя программы
		/// </summary>
		/// <param name="count">Количество вызовов обработчика WM_IDLE при бездействии программы</param>
		public virtual void IdleAction(Int32 count)
		{
		} //процедура вызывается при бездействии программы.

		public Point GetPicturePoint()
		{
			return this.ActionTask.GetPicturePoint();
		}

		public DOUBLEPOINT GetMapPoint()
		{
			return this.ActionTask.GetMapPoint();
		}
		public DOUBLEPOINT GetPlanePoint()
		{
			return this.ActionTask.GetPlanePoint();
		}
		public DOUBLEPOINT GetGeoPoint()
		{
			return this.ActionTask.GetGeoPoint();
		}
		public Int32 IsGeoSupported()
		{
			return this.ActionTask.IsGeoSupported();
		}

	}
}

using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace IxroTor
{
    public struct TEXT
    {
        /// <summary>
        /// ByValTStr marshals this field as a fixed inline buffer of 128 characters. A longer
        /// command text is truncated on the way back to the host.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string text;

        public TEXT(string text)
        {
            this.text = text;
        }
    }

    public static class utsExpPanTask
    {
        public static void IndorSoftPluginInfo(out nint LicenseId, out nint Name, out nint Description, out nint Copyright, out nint RequiredPlugins, out nint ImageIndex, out nint Options)
        {
            LicenseId = IntPtr.Zero;
            // Each string is allocated in unmanaged memory with StringToHGlobalUni and is not
            // freed here. The receiver owns it and must release it with FreeHGlobal. Fields with
            // nothing to report are returned as zero pointers.
            Name = Marshal.StringToHGlobalUni("WebIndorSoft_ASKI");
            Description = Marshal.StringToHGlobalUni("Модуль для Кадастровых инженеров");
            Copyright = Marshal.StringToHGlobalUni("Иванов Пётр Сергеевич");
            RequiredPlugins = IntPtr.Zero;
            ImageIndex = IntPtr.Zero;
            Options = IntPtr.Zero;
        }

        public static bool IndorSoftPluginInit([MarshalAs(UnmanagedType.IDispatch)]object app)
        {
            try
            {
                // If the ProgID is not registered, GetTypeFromProgID returns null and
                // CreateInstance throws. Both cases end in the catch and return false.
                var indor = Type.GetTypeFromProgID("IndorGIS.Application");
                // The instance is created only to prove the COM class can be activated. It is then
                // discarded.
                Activator.CreateInstance(indor);
                return true;
            }
            catch
            {
                MessageBox.Show("Не установлено IndorGIS.Application");
                return false;
            }
        }

        public static void IndorSoftPluginHelp()
        {
        }

        public static void IndorSoftPluginAbout()
        {
        }

        public static void IndorSoftPluginDone(bool SystemFinish)
        {
            MessageBox.Show("Test");
        }

        /// <summary>
        /// Удаляет задачу панели.
        /// </summary>
        /// <param name="htask">Адрес задачи панели.</param>
        public static void utsDeletePanTask(HPANTASK htask)
        {
            //Закрывает открытые документы и удаляет задачу
            if (htask.task != null && ExpTask.ListMyTask != null)
            {
                for (int i = 0; i < ExpTask.ListMyTask.Count; i++)
                {
                    if (ExpTask.ListMyTask[i] == htask.task)
                    {
                        //закрытие связанного приложения, если оно открыто
                        if (ExpTask.ListMyTask[i].FAction != null) ExpTask.ListMyTask[i].FAction.Quit();
                        //удаляем временные файлы
                        if (ExpTask.ListMyTask.Count == 1)
                        {
                            // Temp files are cleaned and panel 0 closed only when this is the last
                            // open task, since other tasks may still share them. This has to run
                            // before Dispose and RemoveAt, while the task object is still alive.
                            ExpTask.ListMyTask[i].MSFClean();
                            ExpTask.ListMyTask[i].PanelClosed(0);
                        }
                        //удаляем задачу
                        ExpTask.ListMyTask[i].Dispose();
                        ExpTask.ListMyTask.RemoveAt(i);
                        // Once the last task is gone, all static ExpTask state goes back to its
                        // defaults, so the next task starts with no certificate, connection test
                        // or directories left over from the old session.
                        if (ExpTask.ListMyTask.Count == 0)
                        {
                            ExpTask.Empty = false;
                            ExpTask.Checked = false;
                            ExpTask.certs = null;
                            ExpTask.cert = null;
                            ExpTask.selectedCert = false;
                            ExpTask.TestConnection = false;
                            ExpTask.TempDirectory = String.Empty;
                            ExpTask.MainDllDirectory = String.Empty;
                            ExpTask.DllDirectory = String.Empty;
                        }
                    }
                }
            }
            // An empty list is replaced by null. Every reader of ListMyTask therefore has to
            // handle null as well as an empty list.
            if (ExpTask.ListMyTask != null && ExpTask.ListMyTask.Count == 0)
                ExpTask.ListMyTask = null;
        }

        /// <summary>
        /// Вызов системы помощи.
        /// </summary>
        /// <param name="htask">Адрес задачи панели.</param>
        /// <param name="comid">Идентификатор команды.</param>
        public static void utsCallHelpByIdent(HPANTASK htask, int comid)
        {
            if (htask.task != null)
                htask.task.CallHelp(comid);
        }

        /// <summary>
        /// Запускает пользовательскую команду панели.
        /// <param name="htask">Адрес задачи панели.</param>
        /// <param name="comid">Идентификатор команды.</param>
        /// <param name="run">Режим использования команды.</param>
        /// <returns>
        /// Код состояния.
        ///     Код (hex)           Действие
        ///     0x00000000          Ничего не выполняется,
        ///     0x00000001 (bit0)   Выполняется,
        ///     0x00000002 (bit1)   Нужно активизировать главное окно.
        /// </returns>
        /// </summary>
        public static int utsGetAction(HPANTASK htask, int comid, int run)
        {
            if (htask.task != null)
                return htask.task.GetAction(comid, run);
            return 0;
        }

        /// <summary>
        /// Возвращает возможность запуска команды по команде навигатора на определенный момент.
        /// <param name="htask">Адрес задачи панели.</param>
        /// <param name="comid">Идентификатор команды.</param>
        /// <param name="text">Высвечиваемый текст команды.</param>
        /// <returns>
        /// Битовая маска: 1 - включено, 2 - нажатое состояние, 4 - отжатое состояние.
        /// </returns>
        /// </summary>
        public static int utsEnableAction(HPANTASK htask, int comid, ref TEXT text)
        {
            int run = 0;
            if (htask.task != null)
            {
                // Bit 1 is set for Check > 0 and bit 2 for Check == 0, so a negative Check sets
                // neither. For example, Enable true with Check 1 gives 3, Enable false with Check
                // 0 gives 4, and Enable false with Check -1 gives 0.
                TCommandEnabler ce = new TCommandEnabler(comid);
                htask.task.EnableAction(ref ce);
                if (ce.Enable) run |= 1;
                if (ce.Check > 0) run |= 2;
                if (ce.Check == 0) run |= 4;
                // The caller's text is overwritten only when at least one bit is set. When the
                // result is 0 the buffer keeps what the host passed in.
                if (run != 0)
                {
                    text.text = ce.Text;
                }
                return run;
            }
            return 0;
        }

        /// <summary>
        /// "Провентиливает" сообщения навигатора.
        /// <param name="htask">Адрес задачи панели.</param>
        /// <param name="message">Сообщение.</param>
        /// <param name="wparam">Байт слова - параметр сообщения.</param>
        /// <param name="lparam">Долговое слово - параметр сообщения.</param>
        /// <param name="retcode">Возвращаемое значение.</param>
        /// <returns>
        /// 0   Сообщение не обработано, нужна дальнейшая обработка,
        /// 1   Сообщение обработано, дальнейшая обработка не нужна.
        /// </returns>
        /// </summary>
        public static int utsPrepareMessage(HPANTASK htask, IntPtr message, IntPtr wparam, IntPtr lparam, ref int retcode)
        {
            if (htask.task != null)
                return htask.task.PrepareMessage(message, wparam, lparam, ref retcode);
            return 0;
        }

        /// <summary>
        /// Изменение компонента формы для задачи панели.
        /// </summary>
        /// <param name="htask">Адрес задачи панели.</param>
        /// <param name="hwnd"></param>
        public static void utsSetFocus(HPANTASK htask, IntPtr hwnd)
        {
            if (htask.task != null)
                htask.task.SetFocus(hwnd);
        }

        /// <summary>
        /// Создание задачи панели.
        /// <param name="htask">AНомер задачи панели.</param>
        /// <param name="number"></param>
        /// <returns>
        /// 1 - успешно, 0 - ошибка
        /// </returns>
        /// </summary>
        public static int utsCreateTaskPanel(HPANTASK htask, int number)
        {
            if (htask.task != null)
                return htask.task.CreateTaskPanel(number);
            return 0;
        }

        /// <summary>
        /// Изменение данных о проекте для карты.
        /// <param name="htask">Адрес задачи панели.</param>
        /// </summary>
        public static void utsChangeData(HPANTASK htask)
        {
            if (htask.task != null)
            {
                htask.task.ChangeData();
                if (htask.task.FAction != null) htask.task.FAction.ChangeData();
            }
        }

        /// <summary>
        /// Изменение размеров панели.
        /// <param name="htask">Адрес задачи панели.</param>
        /// <param name="width">Ширина в пикселах.</param>
        /// <param name="height">Высота в пикселах.</param>
        /// </summary>
        public static void utsChangeMainSize(HPANTASK htask, int width, int height)
        {
            if (htask.task != null)
                htask.task.ChangeMainSize(width, height);
        }

        /// <summary>
        /// Корректирует состояние закладок.
        /// <param name="htask">Адрес задачи панели.</param>
        /// </summary>
        public static void utsAdjustData(HPANTASK htask)
        {
            if (htask.task != null)
                htask.task.AdjustData();
        }

        /// <summary>
        /// Команда закладки контента.
        /// <param name="htask">Адрес задачи панели.</param>
        /// <param name="changeinfo">Информация о событии.</param>
        /// </summary>
        public static void utsChangeObject(HPANTASK htask, ref CHANGEINFO changeinfo)
        {
            if (htask.task != null)
                htask.task.ChangeObject(ref changeinfo);
        }

        /// <summary>
        /// Иммеет ли смысл рисовать кадр информационной визуализации.
        /// <param name="htask">Адрес задачи панели.</param>
        /// </summary>
        public static int utsIsChangeObjectActive(HPANTASK htask)
        {
            if (htask.task != null)
                return htask.task.IsChangeObjectActive();
            return 0;
        }

        /// <summary>
        /// Изменение языка.
        /// <param name="htask">Адрес задачи панели.</param>
        /// <param name="parm">Структура для обмена данными между задачей панели и панелью. Для задачи панели параметр базовый</param>
        /// </summary>
        public static void utsChangeLanguage(HPANTASK htask, ref TASKPARM parm)
        {
            if (htask.task != null)
                htask.task.ChangeLanguage(ref parm);
        }

        /// <summary>
        /// Ориентация Значение полученное в результате выполнения задачи.
        /// <param name="htask">Адрес задачи панели.</param>
        /// </summary>
        public static int utsPanelIdent(HPANTASK htask)
        {
            if (htask.task != null)
                return htask.task.PanelIdent();
            return 0;            
        }

        /// <summary>
        /// Устанавливает является ли задача панели многодокументной.
        /// <param name="htask">Адрес задачи панели.</param>
        /// </summary>
        public static int utsIsMultiDocTask(HPANTASK htask)
        {
            if (htask.task != null)
                return htask.task.IsMultiDocTask();
            return 0;
        }

        /// <summary>
        /// Трактует нажатие клавиши.
        /// <param name="htask">Адрес задачи панели.</param>
        /// <param name="key">Код нажатой клавиши.</param>
        /// <param name="repeatCount">Значение, указывающее сколько раз сообщение повторилось.
        ///      Когда пользователь удерживает нажатой клавишу, указанное значение увеличиваается на единицу. Диапазон от 0 до 232-1.</param>
        /// <param name="flags">Флаг сообщения.</param>
        /// </summary>
        public static int utsTaskKeyDown(HPANTASK htask, uint key, uint repeatCount, uint flags)
        {
            if (htask.task != null)
                return htask.task.KeyDown(key, repeatCount, flags);
            // Unlike the other forwarders, this one returns 1 rather than 0 when there is no task.
            return 1;
        }

        /// <summary>
        /// Enables (1) or disables (0) an app element. Возможно ли закрытие панели.
        /// <param name="htask">Адрес задачи панели.</param>
        /// <param name="panelID">Идентификатор панели.</param>
        /// </summary>
        public static int utsPanelCanClose(HPANTASK htask, int panelID)
        {
            if (htask.task != null)
                return htask.task.PanelCanClose(panelID);
            return 0;
        }

        /// <summary>
        /// Удаление панельки.
        /// <param name="htask">Адрес задачи панели.</param>
        /// <param name="panelID">Идентификатор панели.</param>
        /// </summary>
        public static void utsPanelClosed(HPANTASK htask, int panelID)
        {
            if (htask.task != null)
                htask.task.PanelClosed(panelID);
        }
    }
}

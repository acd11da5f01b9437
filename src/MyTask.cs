/*
 * Hosts a map-application task that puts a main button panel and five toggled secondary panels on
 * the map window. It turns button presses into work on boundary plans, technical plans and zone
 * maps. The constructor does one-time setup of settings, registration and the database connection,
 * then builds PACH, which most handlers copy into MSF.ACH before opening a form. The host calls
 * GetAction to run or probe a command id and EnableAction to label and check it; GetAction either
 * calls a Cm method at once or installs a map-picking action in FAction. Panel ids and the plan in
 * work (MSF.Ground, MSF.TechPlan, MSF.Zones) are static, so every panel method and form sees the
 * same values.
 */
using AppComHelper;
using MainDll;
using MainDll.general;
using MainDll.MP;
using MainDll.TP;
using Proj4Net;
using IxroTor.Properties;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace IxroTor
{
    /// <summary>
    /// Inherits the map handle HMap, the window MapWindow, the current picking action FAction and
    /// the command helpers CheckCommand, CheckAction, RestartAction, CreatePanel, MovePanel and
    /// Quit from PanTask. Every command id handled here must appear both in GetAction's switch and,
    /// to get a caption, in EnableAction's switch for the right panel mode.
    /// </summary>
    public class MyTask : PanTask, IDisposable
    {
        #region Идентификаторы задач панелей
        /// <summary>
        /// Panel ids returned by CreatePanel, where 0 means the panel is not open. They are static,
        /// so they are shared by every MyTask instance. The panel toggle methods set them when a
        /// panel is created and reset them to 0 after sending TM_KILLPANEL. PanelClosed with id 0
        /// resets all of them. A maintainer adding a panel must add its id here, reset it in
        /// PanelClosed and, if icon sizes matter, refresh its buttons in SettingMenuItem_Click.
        /// </summary>
        public static int MainPanelID = 0;
        public static int DraftsPanelID = 0;
        public static int MPPanelID = 0;
        public static int EditPanelID = 0;
        public static int TPPanelID = 0;
        public static int ImpExpPanelID = 0;
        public static int KPPanelID = 0;
        #endregion
        #region Состояние панелей 0 - не открыта, 1 - открыта
        public static int[] PanelState = new int[4];
        #endregion
        #region Панель MainPanel
        /// <summary>
        /// Наименования кнопок
        /// </summary>
        public static int[] MainButtonArray = new int[]
            {
                CMB_MP,
                CMB_TP,
                CMB_KP,
                CMB_EDIT,
                CMB_EXPORT,
                CMB_DATABASE,
                CMB_SEARCH,
                CMB_INFOTASK,
                CMB_CLOSE
            };

        /// <summary>
        /// Подсказки к кнопкам
        /// </summary>
        public static string[] MainButtonArrayName = new string[]
            {
                "Межевой план",
                "Технический план",
                "Карта (план)",
                "Редактор",
                "Импорт/Экспорт",
                "База данных",
                "Поиск объекта",
                "Информация о задаче",
                "Закрыть"
            };
        #endregion
        #region Панель Сохранить...
        /// <summary>
        /// Наименования кнопок
        /// </summary>
        public static int[] DraftsButtonArray = new int[]
            {
                CMB_SAVE,
                CMB_CANCEL
            };

        /// <summary>
        /// Подсказки к кнопкам
        /// </summary>
        public static string[] DraftsButtonArrayName = new string[]
            {
                "Сохранить",
                "Отмена"
            };
        #endregion
        #region Панель "межевой план"
        /// <summary>
        /// Наименования кнопок
        /// </summary>
        public static int[] MPButtonArray = new int[]
            {
                CMB_MP_U,
                CMB_MP_WEB
            };

        /// <summary>
        /// Подсказки к кнопкам
        /// </summary>
        public static string[] MPButtonArrayName = new string[]
            {
                "Земельный участок",
                "Проверить стадию выполнения электронных заявок"
            };
        #endregion
        #region Панель "Карта (план)"
        /// <summary>
        /// Наименования кнопок
        /// </summary>
        public static int[] KPButtonArray = new int[]
            {
                CMB_KP_Z,
                CMB_KP_B
            };

        /// <summary>
        /// Подсказки к кнопкам
        /// </summary>
        public static string[] KPButtonArrayName = new string[]
            {
                "Зоны",
                "Границы"
            };
        #endregion
        #region Панель "Редактирование"
        /// <summary>
        /// Наименования кнопок
        /// </summary>
        public static int[] EditButtonArray = new int[]
            {
                CMB_EDIT_MERGE,
                CMB_EDIT_DIVIDE
            };

        /// <summary>
        /// Подсказки к кнопкам
        /// </summary>
        public static string[] EditButtonArrayName = new string[]
            {
                "Объединить в многоконтурный",
                "Разделить многоконтурный"
            };
        #endregion
        #region Панель "Технический план"
        /// <summary>
        /// Наименования кнопок
        /// </summary>
        public static int[] TPButtonArray = new int[]
            {
                CMB_TP_B,
                CMB_TP_C,
                CMB_TP_U,
                CMB_TP_F, 
                CMB_TP_P,
                CMB_TP_WEB,
                CMB_TP_IA
            };

        /// <summary>
        /// Подсказки к кнопкам
        /// </summary>
        public static string[] TPButtonArrayName = new string[]
            {
                "Объект капитального строительства",
                "Сооружение",
                "Объект незавершенного строительства",
                "Помещение",
                "Техпланы",
                "Проверить стадию выполнения электронных заявок",
                "Акты обследования"
            };
        #endregion
        #region Панель "Импорт/Экспорт"
        /// <summary>
        /// Наименования кнопок
        /// </summary>
        public static int[] ImpExpButtonArray = new int[]
            {
                CMB_EXPORT_GKN,
                CMB_EXPORT_XML,
                CMB_EXPORT_WEB
            };

        /// <summary>
        /// Подсказки к кнопкам
        /// </summary>
        public static string[] ImpExpButtonArrayName = new string[]
            {
                "Запрос сведений ГКН",
                "Импорт кадастровой выписки",
                "Проверить стадию выполнения электронных заявок"
            };
        #endregion
        #region Константы панелей задачи Task
        /// <summary> Идентификатор задачи в панелях
        /// <remarks>Идентификатор задачи в панелях</remarks>
        /// </summary>
        public const int IDT_USERTASK = 5920;
        /// <summary> Идентификатор панели
        /// <remarks>Идентификатор панели 
        /// MainPanel</remarks>
        /// </summary>
        public const int CM_IDTMAINPANEL = 5921;
        /// <summary> Идентификатор кнопки "стартовая"
        /// <remarks>Идентификатор кнопки "стартовая"</remarks>
        /// </summary>
        public const int CMB_START = 5949;
        /// <summary> Идентификатор кнопки сохранить
        /// <remarks>Идентификатор кнопки сохранить</remarks>
        /// </summary>
        public const int CMB_DRAFTSAVE = 5951;
        /// <summary> Идентификатор кнопки "Межевой план"
        /// <remarks>Идентификатор кнопки "Межевой план"</remarks>
        /// </summary>
        public const int CMB_MP = 5922;
        /// <summary> Идентификатор кнопки "Тех. план"
        /// <remarks>Идентификатор кнопки "Тех. план"</remarks>
        /// </summary>
        public const int CMB_TP = 5923;
        /// <summary> Идентификатор кнопки "карта (план)"
        /// <remarks>Идентификатор кнопки "Карта (план)"</remarks>
        /// </summary>
        public const int CMB_KP = 5925;
        /// <summary> Идентификатор кнопки "База Данных"
        /// <remarks>Идентификатор кнопки "База Данных"</remarks>
        /// </summary>
        public const int CMB_DATABASE = 5946;
        /// <summary> Идентификатор кнопки "поиск"
        /// <remarks>Идентификатор кнопки "Поиск"</remarks>
        /// </summary>
        public const int CMB_SEARCH = 5926;
        /// <summary> Идентификатор кнопки "импорт/экспорт"
        /// <remarks>Идентификатор кнопки "Импорт/Экспорт"</remarks>
        /// </summary>
        public const int CMB_EXPORT = 5924;
        /// <summary> Идентификатор кнопки "информация о задаче"
        /// <remarks>Идентификатор кнопки "Информация о задаче"</remarks>
        /// </summary>
        public const int CMB_INFOTASK = 5927;

        /// <summary> Идентификатор кнопки "Выделить объекты на карте"
        /// <remarks>Идентификатор кнопки "Выделить объекты на карте"</remarks>
        /// </summary>
        public const int CMB_SELECT_OBJECTS = 5951;

        /// <summary> Идентификатор кнопки "Выделить контура на карте"
        /// <remarks>Идентификатор кнопки "Выделить контура на карте"</remarks>
        /// </summary>
        public const int CMB_SELECT_CONTOURS = 5952;

        /// <summary> Идентификатор кнопки "межевой план - участок"
        /// <remarks>Идентификатор кнопки "межевой план - участок"</remarks>
        /// </summary>
        public const int CMB_MP_U = 5928;
        /// <summary> Идентификатор кнопки "проверить стадию выполнения электронных заявок"
        /// <remarks>Идентификатор кнопки "проверить стадию выполнения электронных заявок"</remarks>
        /// </summary>
        public const int CMB_MP_WEB = 5932;

        /// <summary> Идентификатор кнопки "Объект капитального строительства"
        /// <remarks>Идентификатор кнопки "Объект капитального строительства"</remarks>
        /// </summary>
        public const int CMB_TP_B = 5933;
        /// <summary> Идентификатор кнопки "Сооружение"
        /// <remarks>Идентификатор кнопки "Сооружение"</remarks>
        /// </summary>
        public const int CMB_TP_C = 5940;
        /// <summary> Идентификатор кнопки "объект незавершенного строительства"
        /// <remarks>Идентификатор кнопки "объект незавершенного строительства"</remarks>
        /// </summary>
        public const int CMB_TP_U = 5941;
        /// <summary> Идентификатор кнопки "помещение"
        /// <remarks>Идентификатор кнопки "помещение"</remarks>
        /// </summary>
        public const int CMB_TP_F = 5942;
        /// <summary> Идентификатор кнопки "техпланы"
        /// <remarks>Идентификатор кнопки "техпланы"</remarks>
        /// </summary>
        public const int CMB_TP_P = 5944;
        /// <summary> Идентификатор кнопки "проверить стадию выполнения электронных заявок"
        /// <remarks>Идентификатор кнопки "проверить стадию выполнения электронных заявок"</remarks>
        /// </summary>
        public const int CMB_TP_WEB = 5945;
        /// <summary> Идентификатор кнопки "акты обследования"
        /// <remarks>Идентификатор кнопки "акты обследования"</remarks>
        /// </summary>
        public const int CMB_TP_IA = 5950;

        /// <summary> Идентификатор кнопки "зоны"
        /// <remarks>Идентификатор кнопки "зоны"</remarks>
        /// </summary>
        public const int CMB_KP_Z = 5947;
        /// <summary> Идентификатор кнопки "границы"
        /// <remarks>Идентификатор кнопки "границы"</remarks>
        /// </summary>
        public const int CMB_KP_B = 5948;

        /// <summary> Идентификатор кнопки "редактирование"
        /// <remarks>Идентификатор кнопки "редактирование"</remarks>
        /// </summary>
        public const int CMB_EDIT = 5943;
        /// <summary> Идентификатор кнопки "Объединить в многоконтурный объект"
        /// <remarks>Идентификатор кнопки "Объединить в многоконтурный объект"</remarks>
        /// </summary>
        public const int CMB_EDIT_MERGE = 5930;
        /// <summary> Идентификатор кнопки "Разделить многоконтурный объект"
        /// <remarks>Идентификатор кнопки "Разделить многоконтурный объект"</remarks>
        /// </summary>
        public const int CMB_EDIT_DIVIDE = 5931;

        /// <summary> Идентификатор кнопки "запрос сведений ГКН"
        /// <remarks>Идентификатор кнопки "запрос сведений ГКН"</remarks>
        /// </summary>
        public const int CMB_EXPORT_GKN = 5934;
        /// <summary> Идентификатор кнопки "импорт кадастровой выписки"
        /// <remarks>Идентификатор кнопки "импорт кадастровой выписки"</remarks>
        /// </summary>
        public const int CMB_EXPORT_XML = 5935;
        /// <summary> Идентификатор кнопки "проверить стадию выполнения электронных заявок"
        /// <remarks>Идентификатор кнопки "проверить стадию выполнения электронных заявок"</remarks>
        /// </summary>
        public const int CMB_EXPORT_WEB = 5936;

        /// <summary> Идентификатор кнопки "закрыть"
        /// <remarks>Идентификатор кнопки "закрыть"</remarks>
        /// </summary>
        public const int CMB_CLOSE = 5937;

        /// <summary> Идентификатор кнопки "сохранить"
        /// <remarks>Идентификатор кнопки "сохранить"</remarks>
        /// </summary>
        public const int CMB_SAVE = 5938;

        /// <summary> Идентификатор кнопки "отмена"
        /// <remarks>Идентификатор кнопки "отмена"</remarks>
        /// </summary>
        public const int CMB_CANCEL = 5939;
        #endregion
        /// <summary> Сообщение закрытия панели
        /// </summary>
        private const int TM_KILLPANEL = 1611;
        /// <summary>
        /// Helper built in the constructor from the engineer's certificate. It is null when
        /// registration, the certificate or the engine is missing. Most form-opening handlers copy
        /// it into MSF.ACH first, and many dereference PACH.Enginer directly, so those handlers
        /// need a task whose constructor succeeded.
        /// </summary>
        public PanAppComHelper PACH;
        /// <summary>
        /// Map object handle stored by SetObject together with ObjKey, the key that
        /// MapAccess.mapObjectKey returns for it.
        /// </summary>
        public int HObj;
        public int ObjKey;
        /// <summary>
        /// Key that StartAction passes with MSF.TempPath to MPLF.MapDeleteFile before it reopens
        /// sites.
        /// </summary>
        public string typemap;
        public int HSite;
        /// <summary>
        /// Sites to reopen. StartAction reopens them once and then sets this to null.
        /// </summary>
        public object[] HMaps;
        /// <summary>
        /// Tab to select when a plan form opens. The tech plan, boundary plan and both zone forms
        /// share it. Each CallFrm method lowers it to the last tab when the form has fewer tabs,
        /// and the lowered value is kept for later forms. For example, 6 with a 4-tab form becomes
        /// 3.
        /// </summary>
        public int FormTabControlIndex = 0;

        /// <summary>
        /// Both start as Guid.Empty in the constructor. CmObjMer uses a local of the same name, not
        /// this field.
        /// </summary>
        public Guid ObjectGUID;
        public Guid SubObjectGUID;
        /// <summary>
        /// True until the constructor has built PACH with a non-null engine. Every early return and
        /// every caught exception in the constructor leaves it true, so callers can use it to tell
        /// a usable task from a failed one.
        /// </summary>
        public bool Empty;
        /// <summary>
        /// Chooses which command set EnableAction answers: true gives the main panel buttons, false
        /// gives only the Save and Cancel pair. StartAction sets it back to true.
        /// </summary>
        public bool VisibleMainPanel
        {
            get => visibleMainPanel;
            set => visibleMainPanel = value;
        }
        private bool visibleMainPanel;
        #region наименования панелей
        /// <summary>
        /// Panel captions passed to CreatePanel. NameMainPanelRu is also the task name returned by
        /// Name(). The MP, KP, Edit, TP and ImpExp names double as captions of the main panel's
        /// group buttons in EnableAction.
        /// </summary>
        public const string NameMainPanelRu = "модуль АС-КИ";
        public const string NameDraftsPanelRu = "Сохранить...";
        public const string NameMPPanelRu = "Межевой план";
        public const string NameKPPanelRu = "Зоны и границы";
        public const string NameEditPanelRu = "Редактор";
        public const string NameTPPanelRu = "Технический план";
        public const string NameImpExpPanelRu = "Импорт/Экспорт";
        #endregion
        /// <summary>
        /// Does all one-time setup only while the static ExpTask.TestConnection is false. Once a
        /// database test passes, that flag is set and later instances skip straight to building
        /// PACH. Any exception is caught at the end, so construction itself does not throw.
        /// </summary>
        public MyTask(IntPtr mapdoc, TASKPARM parm, String pathname)
            : base(mapdoc, parm, pathname)
        {
            ObjectGUID = Guid.Empty;
            SubObjectGUID = Guid.Empty;
            // Empty starts true so that every return and exception below leaves the task marked
            // unusable until PACH is built successfully.
            Empty = true;
            visibleMainPanel = true;
            try
            {
                if (!ExpTask.TestConnection)
                {
                    // Temp, main and log paths are written to the shared MSF statics, so
                    // everything that later uses MSF sees this task's directories.
                    MSF.TempPath = ExpTask.TempDirectory;
                    MSF.MainPath = ExpTask.MainDllDirectory;
                    string user = WindowsIdentity.GetCurrent().Name.Replace("\\", "_");
                    MSF.LogFile = string.Concat(MSF.MainPath, "stat_", user, "_pan.log");
                    TYPESETTING.Version = "S";
                    string host = MSF.ConvertToString(MSF.GetSetting("HOST"));
                    // A port that converts to 0 is treated below as no port configured, in the
                    // same way as an empty host.
                    int port = MSF.ConvertToInt32(MSF.GetSetting("PORT"));
                    MSF.RegKey = MSF.ConvertToString(MSF.GetSetting("REGKEY"));
                    MSF.RegType = MSF.ConvertToString(MSF.GetSetting("REGTYPE"));
                    MSF.AssemblyVersion = AssemblyVersion;
                    MSF.AssemblyProduct = AssemblyProduct;
                    // The check object is created only when both registration values are present.
                    // Otherwise GetCHKEmpty stays true and the settings dialog opens below.
                    if (!string.IsNullOrEmpty(MSF.RegKey) && !string.IsNullOrEmpty(MSF.RegType))
                    {
                        MSF.CreateCHK(host, port);
                    }
                    // Any missing piece (no check object, empty host or port 0) opens the settings
                    // form modally. Afterwards the registration key and type are read again so the
                    // check below sees what the user entered.
                    if (MSF.GetCHKEmpty() || string.IsNullOrEmpty(host) || port == 0)
                    {
                        using (FrmSettingModule frm = new FrmSettingModule(ExpTask.certs, false))
                        {
                            frm.ShowDialog();
                        }
                        MSF.RegKey = MSF.ConvertToString(MSF.GetSetting("REGKEY"));
                        MSF.RegType = MSF.ConvertToString(MSF.GetSetting("REGTYPE"));
                    }
                    // Registration is checked again after the dialog. If it is still missing, the
                    // code logs, leaves Empty true and returns before any database work, so PACH
                    // stays null.
                    if (MSF.GetCHKEmpty())
                    {
                        MSF.logWriter("Незарегистрированная версия, для регистрации подключите интернет");
                        Empty = true;
                        return;
                    }
                    // SetRegType runs before the database test. A passing test sets
                    // ExpTask.TestConnection, which makes every later constructor skip this whole
                    // block.
                    MSF.SetRegType();
                    if (MSF.TestMySqlConnection())
                    {
                        ExpTask.TestConnection = true;
                        string assemblyVersionPath = string.Empty;
                        // NewVersion fills assemblyVersionPath by ref. The notice appears only
                        // when it returns true and the text is not empty.
                        if (MSF.NewVersion(ref assemblyVersionPath))
                        {
                            if (!string.IsNullOrEmpty(assemblyVersionPath))
                            {
                                MessageBox.Show(string.Format("Вышла новая версия Stat-{0}", assemblyVersionPath));
                            }
                        }
                        // The reference tables are loaded only after the connection test has
                        // passed, so they are never read from a database that could not be
                        // reached.
                        MSF.TableRosreestr();
                        MSF.fillByTables("");
                    }
                    else
                    {
                        // With no database, the code logs and returns with Empty true.
                        // TestConnection stays false, so the next construction tries the whole
                        // setup again.
                        MSF.logWriter("Отсутствует подключение к Базе данных");
                        Empty = true;
                        return;
                    }
                    // A setting of exactly 1 stores documents under the configured path. Any other
                    // value, including a missing one that converts to 0, sets SavePath to null.
                    if (MSF.ConvertToInt32(MSF.GetSetting(TYPESETTING.SAVEDOCUMENTS)) == 1)
                    {
                        MSF.SavePath = MSF.ConvertToString(MSF.GetSetting(TYPESETTING.PATHDOCUMENTS));
                    }
                    else
                    {
                        MSF.SavePath = null;
                    }
                    // ICO picks the icon set for every panel: 0 uses the resources with 48 in
                    // their names, 1 those with 24 and 2 those with 36. Any other value inserts no
                    // icon buttons in CreateTaskPanel or the panel toggles.
                    MSF.ICO = MSF.ConvertToInt32(MSF.GetSetting("ICO"));
                    // Shared formats: dates as dd.MM.yyyy, times as HH:mm:ss in 24-hour form, and
                    // a dot as the decimal separator, so 12.5 prints as "12.5" under any culture
                    // that uses these objects.
                    MSF.dtfi.ShortDatePattern = "dd.MM.yyyy";
                    MSF.dtfi.ShortTimePattern = "HH:mm:ss";
                    MSF.nfi.NumberDecimalSeparator = ".";
                }
                // Runs on every construction, not only the first. An engine and PACH are built
                // only when registration exists, a certificate is set and the connection test has
                // passed at some point.
                if (!MSF.GetCHKEmpty() && ExpTask.cert != null)
                {
                    if (ExpTask.TestConnection)
                    {
                        ClassEngine enginer = new ClassEngine(ExpTask.cert);
                        // The validity text is only logged when non-empty, and it does not block
                        // creation of PACH.
                        string dateValidity = MSF.GetDateValidity();
                        if (!string.IsNullOrEmpty(dateValidity))
                        {
                            MSF.logWriter(dateValidity);
                        }
                        PACH = new PanAppComHelper(this, enginer);
                        // This is the only place Empty becomes false. A PACH whose Enginer is null
                        // is discarded so that later null checks on PACH catch it.
                        Empty = PACH.Enginer == null;
                        if (Empty)
                        {
                            PACH = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged under "MyTask" and the object stays constructed, with
                // Empty true unless PACH had already been built.
                MSF.WriteError("MyTask", ex);
            }
        }

        /// <summary>
        /// Finalizer path of the dispose pattern: it calls the inherited Dispose with false.
        /// </summary>
        ~MyTask()
        {
            Dispose(false);
        }

        #region функции задачи
        /// <summary>
        /// Task name shown by the host; it is the same text as the main panel caption.
        /// </summary>
        public override string Name()
        {
            return NameMainPanelRu;
        }

        /// <summary>
        /// Returns the static main panel id, which is 0 while no main panel is open.
        /// </summary>
        public override int PanelIdent()
        {
            return MainPanelID;
        }

        /// <summary>
        /// Remembers a map object handle and its key from MapAccess.mapObjectKey, so later code can
        /// refer to the object either way.
        /// </summary>
        public void SetObject(int aObj)
        {
            HObj = aObj;
            ObjKey = MapAccess.mapObjectKey(aObj);
        }

        /// <summary>
        /// Maps a command id to its handler. With run &gt; 0 the action-style commands first create
        /// a new picking action in FAction; with run 0, as EnableAction probes, they pass the
        /// current FAction to CheckAction. Command-style ids always wrap the Cm method in a
        /// TCommandFunc. Ids not listed return 0, which EnableAction treats as unknown on the main
        /// panel.
        /// </summary>
        public override int GetAction(int comid, int run = 1)
        {
            switch (comid)
            {
                case CMB_START:
                    // CMB_START is the command that StartAction restarts; its handler CmStart
                    // reopens whichever plan is in work.
                    return CheckCommand(run, new TCommandFunc(CmStart));
                case CMB_DRAFTSAVE:
                    // This id starts selection of objects on the map through
                    // TMyActionSelectObjectsOnMap; StartSelectObjectsOnMap restarts it.
                    if (run > 0)
                    {
                        FAction = new TMyActionSelectObjectsOnMap(this, comid);
                    }
                    return CheckAction(run, FAction);
                case CMB_SELECT_CONTOURS:
                    if (run > 0)
                    {
                        FAction = new TMyActionSelectContoursOnMap(this, comid);
                    }
                    return CheckAction(run, FAction);
                case CMB_MP:
                    // The five group buttons (MP, TP, KP, EDIT, EXPORT) run the panel toggles, so
                    // a second press closes the panel the first press opened.
                    return CheckCommand(run, new TCommandFunc(CmMPPanel));
                case CMB_TP:
                    return CheckCommand(run, new TCommandFunc(CmTPPanel));
                case CMB_KP:
                    return CheckCommand(run, new TCommandFunc(CmKPPanel));
                case CMB_EDIT:
                    return CheckCommand(run, new TCommandFunc(CmEditPanel));
                case CMB_EXPORT:
                    return CheckCommand(run, new TCommandFunc(CmImpExpPanel));
                case CMB_DATABASE:
                    return CheckCommand(run, new TCommandFunc(CmDirect));
                case CMB_SEARCH:
                    return CheckCommand(run, new TCommandFunc(CmSearch));
                case CMB_INFOTASK:
                    return CheckCommand(run, new TCommandFunc(CmInfoTask));
                case CMB_CLOSE:
                    return CheckCommand(run, new TCommandFunc(CmClose));
                // Building, construction and unfinished-object buttons start picking actions; the
                // picked object is then presumably resolved by the action, and CheckObjectTP is
                // the method here that turns a map object into a tech plan.
                case CMB_TP_B:
                    if (run > 0)
                    {
                        FAction = new TMyActionSelectTP_B(this, comid);
                    }
                    return CheckAction(run, FAction);
                case CMB_TP_C:
                    if (run > 0)
                    {
                        FAction = new TMyActionSelectTP_C(this, comid);
                    }
                    return CheckAction(run, FAction);
                case CMB_TP_U:
                    if (run > 0)
                    {
                        FAction = new TMyActionSelectTP_U(this, comid);
                    }
                    return CheckAction(run, FAction);
                case CMB_TP_F:
                    // Flats, tech plans, request check and acts run as plain commands that open
                    // dialogs, with no picking action.
                    return CheckCommand(run, new TCommandFunc(CmFlat));
                case CMB_TP_P:
                    return CheckCommand(run, new TCommandFunc(CmTP));
                case CMB_TP_WEB:
                    return CheckCommand(run, new TCommandFunc(CmCheckETP));
                case CMB_TP_IA:
                    return CheckCommand(run, new TCommandFunc(CmIA));
                case CMB_MP_U:
                    if (run > 0)
                    {
                        // The parcel button starts a picking action for the boundary plan;
                        // GetGroundID and CheckObjectMP are the methods here that turn a picked
                        // object into a plan.
                        FAction = new TMyActionSelectMP(this, comid);
                    }
                    return CheckAction(run, FAction);
                case CMB_MP_WEB:
                    return CheckCommand(run, new TCommandFunc(CmCheckEMP));
                case CMB_KP_Z:
                    if (run > 0)
                    {
                        // Only the zones button starts a picking action; the boundaries button
                        // opens the tzone dictionary through CmBound.
                        FAction = new TMyActionSelectZONES(this, comid);
                    }
                    return CheckAction(run, FAction);
                case CMB_KP_B:
                    return CheckCommand(run, new TCommandFunc(CmBound));
                case CMB_EDIT_MERGE:
                    // With objects already selected on the map, merging runs at once through
                    // CmObjMer. Otherwise a contour-picking action starts so the user selects
                    // first. Because the choice depends on the current selection, a probe from
                    // EnableAction with run 0 can take either branch.
                    if (MapAccess.mapGetTotalSelectFlag(HMap) != 0)
                    {
                        return CheckCommand(run, new TCommandFunc(CmObjMer));
                    }
                    else
                    {
                        if (run > 0)
                        {
                            FAction = new TMyActionSelectContoursMerge(this, comid);
                        }
                        return CheckAction(run, FAction);
                    }
                case CMB_EDIT_DIVIDE:
                    if (run > 0)
                    {
                        // Dividing always starts a picking action, whatever is selected.
                        FAction = new TMyActionSelectContoursDivide(this, comid);
                    }
                    return CheckAction(run, FAction);
                case CMB_EXPORT_XML:
                    // Import of XML and the GKN request menu are plain commands; the check of GKN
                    // requests opens the request queue viewer.
                    return CheckCommand(run, new TCommandFunc(CmObjXML));
                case CMB_EXPORT_GKN:
                    return CheckCommand(run, new TCommandFunc(CmGKN));
                case CMB_EXPORT_WEB:
                    return CheckCommand(run, new TCommandFunc(CmCheckGKN));
                default:
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Fills the caption, enabled state and pressed state for one command. A lost database
        /// connection closes the task here. On the main panel, a command that GetAction does not
        /// handle is reported as 0 before any text is set.
        /// </summary>
        public override int EnableAction(ref TCommandEnabler ce)
        {
            // Checked first, so the task quits on the next button refresh after MSF reports the
            // loss; the rest of this call still runs and fills the caption.
            if (MSF.LostConnection)
            {
                Quit();
            }

            // Probing with run 0 skips every run > 0 branch in GetAction, so no new picking action
            // is created here. Ids that GetAction does not list, such as CMB_SAVE, fail this test
            // on the main panel.
            if (visibleMainPanel && GetAction(ce.Ident, 0) == 0)
            {
                return 0;
            }
            if (visibleMainPanel) // главная панель
            {
                switch (ce.Ident)
                {
                    // Fixed captions: each single command is enabled unconditionally and given its
                    // text. The TP and import/export items reuse the tooltip arrays by index, so
                    // reordering TPButtonArrayName or ImpExpButtonArrayName changes these
                    // captions.
                    case CMB_START:
                        ce.Enable = true;
                        ce.SetText("Стартовая");
                        return 1;
                    case CMB_DRAFTSAVE:
                        ce.Enable = true;
                        ce.SetText("Выделить объекты на карте");
                        return 1;
                    case CMB_SELECT_CONTOURS:
                        ce.Enable = true;
                        ce.SetText("Выделить контура на карте");
                        return 1;
                    case CMB_DATABASE:
                        ce.Enable = true;
                        ce.SetText("Справочники");
                        return 1;
                    case CMB_INFOTASK:
                        ce.Enable = true;
                        ce.SetText("Информация");
                        return 1;
                    case CMB_EXPORT_GKN:
                        ce.Enable = true;
                        ce.SetText(ImpExpButtonArrayName[0]);
                        return 1;
                    case CMB_EXPORT_XML:
                        ce.Enable = true;
                        ce.SetText("Импорт сведений ГКН в XML формате");
                        return 1;
                    case CMB_TP_B:
                        ce.Enable = true;
                        ce.SetText(TPButtonArrayName[0]);
                        return 1;
                    case CMB_TP_C:
                        ce.Enable = true;
                        ce.SetText(TPButtonArrayName[1]);
                        return 1;
                    case CMB_TP_U:
                        ce.Enable = true;
                        ce.SetText(TPButtonArrayName[2]);
                        return 1;
                    case CMB_TP_F:
                        ce.Enable = true;
                        ce.SetText(TPButtonArrayName[3]);
                        return 1;
                    case CMB_TP_P:
                        ce.Enable = true;
                        ce.SetText(TPButtonArrayName[4]);
                        return 1;
                    case CMB_TP_WEB:
                        ce.Enable = true;
                        ce.SetText(TPButtonArrayName[5]);
                        return 1;
                    case CMB_TP_IA:
                        ce.Enable = true;
                        ce.SetText(TPButtonArrayName[6]);
                        return 1;
                    // The group buttons stay pressed while FAction reports one of their panel's
                    // command ids and are released otherwise. For example, an active CMB_MP_U
                    // action keeps CMB_MP pressed while CMB_TP, CMB_KP, CMB_EDIT and CMB_EXPORT
                    // are released on their own refreshes. With no action at all, every group
                    // button is released.
                    case CMB_TP: // Техпланы
                        ce.Enable = true;
                        if (FAction != null)
                        {
                            if (FAction.Ident() == CMB_TP_B || FAction.Ident() == CMB_TP_C || FAction.Ident() == CMB_TP_U || FAction.Ident() == CMB_TP_F || FAction.Ident() == CMB_TP_P || FAction.Ident() == CMB_TP_IA || FAction.Ident() == CMB_TP_WEB)
                            {
                                MapWindow.PressButton(ce.Ident);
                                ce.Check = 1;
                            }
                            else
                            {
                                MapWindow.ReleaseButton(ce.Ident);
                                ce.Check = 0;
                            }
                        }
                        else
                        {
                            MapWindow.ReleaseButton(ce.Ident);
                            ce.Check = 0;
                        }
                        // The caption is the panel name constant, so the button text and the panel
                        // title always match.
                        ce.SetText(NameTPPanelRu);
                        return 1;
                    case CMB_MP:
                        ce.Enable = true;
                        if (FAction != null)
                        {
                            if (FAction.Ident() == CMB_MP_U || FAction.Ident() == CMB_MP_WEB)
                            {
                                MapWindow.PressButton(ce.Ident);
                                ce.Check = 1;
                            }
                            else
                            {
                                MapWindow.ReleaseButton(ce.Ident);
                                ce.Check = 0;
                            }
                        }
                        else
                        {
                            MapWindow.ReleaseButton(ce.Ident);
                            ce.Check = 0;
                        }
                        ce.SetText(NameMPPanelRu);
                        return 1;
                    case CMB_KP:
                        ce.Enable = true;
                        if (FAction != null)
                        {
                            if (FAction.Ident() == CMB_KP_Z || FAction.Ident() == CMB_KP_B)
                            {
                                MapWindow.PressButton(ce.Ident);
                                ce.Check = 1;
                            }
                            else
                            {
                                MapWindow.ReleaseButton(ce.Ident);
                                ce.Check = 0;
                            }
                        }
                        else
                        {
                            MapWindow.ReleaseButton(ce.Ident);
                            ce.Check = 0;
                        }
                        ce.SetText(NameKPPanelRu);
                        return 1;
                    case CMB_EDIT:
                        ce.Enable = true;
                        if (FAction != null)
                        {
                            if (FAction.Ident() == CMB_EDIT_MERGE || FAction.Ident() == CMB_EDIT_DIVIDE)
                            {
                                MapWindow.PressButton(ce.Ident);
                                ce.Check = 1;
                            }
                            else
                            {
                                MapWindow.ReleaseButton(ce.Ident);
                                ce.Check = 0;
                            }
                        }
                        else
                        {
                            MapWindow.ReleaseButton(ce.Ident);
                            ce.Check = 0;
                        }
                        ce.SetText(NameEditPanelRu);
                        return 1;
                    case CMB_EXPORT:
                        ce.Enable = true;
                        if (FAction != null)
                        {
                            if (FAction.Ident() == CMB_EXPORT_WEB || FAction.Ident() == CMB_EXPORT_XML || FAction.Ident() == CMB_EXPORT_GKN)
                            {
                                MapWindow.PressButton(ce.Ident);
                                ce.Check = 1;
                            }
                            else
                            {
                                MapWindow.ReleaseButton(ce.Ident);
                                ce.Check = 0;
                            }
                        }
                        else
                        {
                            MapWindow.ReleaseButton(ce.Ident);
                            ce.Check = 0;
                        }
                        ce.SetText(NameImpExpPanelRu);
                        return 1;
                    case CMB_SEARCH:
                        ce.Enable = true;
                        ce.SetText("Поиск");
                        return 1;
                    case CMB_EXPORT_WEB:
                        ce.Enable = true;
                        ce.SetText(ImpExpButtonArrayName[2]);
                        return 1;
                    case CMB_MP_U:
                        ce.Enable = true;
                        ce.SetText("Земельный участок");
                        return 1;
                    case CMB_EDIT_MERGE:
                        ce.Enable = true;
                        ce.SetText("Объединить в многоконтурный");
                        return 1;
                    case CMB_EDIT_DIVIDE:
                        ce.Enable = true;
                        ce.SetText("Разделить многоконтурный");
                        return 1;
                    case CMB_MP_WEB:
                        ce.Enable = true;
                        ce.SetText("Проверить стадию выполнения электронных заявок");
                        return 1;
                    case CMB_KP_Z:
                        ce.Enable = true;
                        ce.SetText("Зоны");
                        return 1;
                    case CMB_KP_B:
                        ce.Enable = true;
                        ce.SetText("Границы");
                        return 1;
                    // Close explicitly clears its checked state so it never shows as pressed.
                    case CMB_CLOSE:
                        ce.Check = 0;
                        ce.Enable = true;
                        ce.SetText("Закрыть");
                        return 1;
                }
            }
            else // панель сохранения
            {
                // With the main panel hidden, only Save and Cancel are answered; every other id
                // falls through to 0.
                switch (ce.Ident)
                {
                    case CMB_SAVE:
                        ce.Enable = true;
                        ce.SetText("Сохранить");
                        return 1;
                    case CMB_CANCEL:
                        ce.Enable = true;
                        ce.SetText("Отмена");
                        return 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Panel id 0 closes the whole task UI: every open panel gets TM_KILLPANEL and its static
        /// id is zeroed, starting with the main panel. Any other id only gets the message, and its
        /// static id field keeps its value; the toggle methods also test GetPanelState, so that
        /// panel can still be reopened.
        /// </summary>
        public override void PanelClosed(int panelID)
        {
            if (panelID == 0)
            {
                if (MainPanelID != 0)
                {
                    // The message carries the panel id as wParam and zero as lParam.
                    MainMessage(TM_KILLPANEL, (IntPtr)MainPanelID, IntPtr.Zero);
                }
                MainPanelID = 0;
                if (MPPanelID != 0)
                {
                    MainMessage(TM_KILLPANEL, (IntPtr)MPPanelID, IntPtr.Zero);
                }
                MPPanelID = 0;
                if (KPPanelID != 0)
                {
                    MainMessage(TM_KILLPANEL, (IntPtr)KPPanelID, IntPtr.Zero);
                }
                KPPanelID = 0;
                if (TPPanelID != 0)
                {
                    MainMessage(TM_KILLPANEL, (IntPtr)TPPanelID, IntPtr.Zero);
                }
                TPPanelID = 0;
                if (ImpExpPanelID != 0)
                {
                    MainMessage(TM_KILLPANEL, (IntPtr)ImpExpPanelID, IntPtr.Zero);
                }
                ImpExpPanelID = 0;
                if (EditPanelID != 0)
                {
                    MainMessage(TM_KILLPANEL, (IntPtr)EditPanelID, IntPtr.Zero);
                }
                EditPanelID = 0;
                if (DraftsPanelID != 0)
                {
                    MainMessage(TM_KILLPANEL, (IntPtr)DraftsPanelID, IntPtr.Zero);
                }
                DraftsPanelID = 0;
            }
            else
            {
                // Only the given panel is closed; the static ids are left as they are.
                MainMessage(TM_KILLPANEL, (IntPtr)panelID, IntPtr.Zero);
                panelID = 0;
            }
        }

        /// <summary>
        /// Passes straight through to MSF.MSFClean for callers that hold only the task.
        /// </summary>
        public void MSFClean()
        {
            MSF.MSFClean();
        }

        /// <summary>
        /// Creates the single main panel. It returns 0 when a main panel already exists or creation
        /// fails, and 1 once the buttons are placed and the panel is docked. The number argument
        /// goes straight to CreatePanel.
        /// </summary>
        public override int CreateTaskPanel(int number)
        {
            if (MainPanelID != 0)
            {
                return 0;
            }

            MainPanelID = CreatePanel(MapWindow.GetHandle(), NameMainPanelRu, number);
            if (MainPanelID == 0)
            {
                return 0;
            }
            #region кнопки MainPanel
            // The first three group buttons (MP, TP, KP) are inserted only when MSF.AccessCHK
            // accepts their command id, so a rejected command simply gets no button. An ICO
            // outside 0 to 2 inserts none of them.
            switch (MSF.ICO)
            {
                case 0:
                    if (MSF.AccessCHK(MainButtonArray[0]))
                    {
                        PanTask.InsertButton(MainPanelID, Resources.mp48, MainButtonArray[0], 0);
                    }
                    if (MSF.AccessCHK(MainButtonArray[1]))
                    {
                        PanTask.InsertButton(MainPanelID, Resources.poks48, MainButtonArray[1], 0);
                    }
                    if (MSF.AccessCHK(MainButtonArray[2]))
                    {
                        PanTask.InsertButton(MainPanelID, Resources.karta_plan48, MainButtonArray[2], 0);
                    }
                    break;
                case 1:
                    if (MSF.AccessCHK(MainButtonArray[0]))
                    {
                        PanTask.InsertButton(MainPanelID, Resources.mp24, MainButtonArray[0], 0);
                    }
                    if (MSF.AccessCHK(MainButtonArray[1]))
                    {
                        PanTask.InsertButton(MainPanelID, Resources.poks24, MainButtonArray[1], 0);
                    }
                    if (MSF.AccessCHK(MainButtonArray[2]))
                    {
                        PanTask.InsertButton(MainPanelID, Resources.karta_plan24, MainButtonArray[2], 0);
                    }
                    break;
                case 2:
                    if (MSF.AccessCHK(MainButtonArray[0]))
                    {
                        PanTask.InsertButton(MainPanelID, Resources.mp36, MainButtonArray[0], 0);
                    }
                    if (MSF.AccessCHK(MainButtonArray[1]))
                    {
                        PanTask.InsertButton(MainPanelID, Resources.poks36, MainButtonArray[1], 0);
                    }
                    if (MSF.AccessCHK(MainButtonArray[2]))
                    {
                        PanTask.InsertButton(MainPanelID, Resources.karta_plan36, MainButtonArray[2], 0);
                    }
                    break;
                default:
                    break;
            }

            // The remaining six buttons (edit, import/export, database, search, info, close) are
            // inserted without an access check, in MainButtonArray order and in the same size set.
            switch (MSF.ICO)
            {
                case 0:
                    PanTask.InsertButton(MainPanelID, Resources.Edit48, MainButtonArray[3], 0);
                    PanTask.InsertButton(MainPanelID, Resources.ImpExp48, MainButtonArray[4], 0);
                    PanTask.InsertButton(MainPanelID, Resources.Database48, MainButtonArray[5], 0);
                    PanTask.InsertButton(MainPanelID, Resources.Search48, MainButtonArray[6], 0);
                    PanTask.InsertButton(MainPanelID, Resources.Info48, MainButtonArray[7], 0);
                    PanTask.InsertButton(MainPanelID, Resources.Close48, MainButtonArray[8], 0);
                    break;
                case 1:
                    PanTask.InsertButton(MainPanelID, Resources.Edit24, MainButtonArray[3], 0);
                    PanTask.InsertButton(MainPanelID, Resources.ImpExp24, MainButtonArray[4], 0);
                    PanTask.InsertButton(MainPanelID, Resources.Database24, MainButtonArray[5], 0);
                    PanTask.InsertButton(MainPanelID, Resources.Search24, MainButtonArray[6], 0);
                    PanTask.InsertButton(MainPanelID, Resources.Info24, MainButtonArray[7], 0);
                    PanTask.InsertButton(MainPanelID, Resources.Close24, MainButtonArray[8], 0);
                    break;
                case 2:
                    PanTask.InsertButton(MainPanelID, Resources.Edit36, MainButtonArray[3], 0);
                    PanTask.InsertButton(MainPanelID, Resources.import_export36, MainButtonArray[4], 0);
                    PanTask.InsertButton(MainPanelID, Resources.Database36, MainButtonArray[5], 0);
                    PanTask.InsertButton(MainPanelID, Resources.Search36, MainButtonArray[6], 0);
                    PanTask.InsertButton(MainPanelID, Resources.Info36, MainButtonArray[7], 0);
                    PanTask.InsertButton(MainPanelID, Resources.Close36, MainButtonArray[8], 0);
                    break;
                default:
                    break;
            }
            #endregion

            // Dock state 2 with an all-zero rectangle; the secondary panels pass the same state
            // but with left = 1.
            int dockstate = 2;
            RECT rect = new RECT();
            MovePanel(MainPanelID, ref rect, dockstate, 1);
            return 1;
        }

        /// <summary>
        /// Opens the save form modeless, so this returns at once while the form stays open. The map
        /// window is refreshed right after Show.
        /// </summary>
        public void CmDraftsPanel(VP vp,MainDll.MP.DraftMP dmp)
        {
            FrmDraftSave frm = new FrmDraftSave(this, vp, dmp);
            frm.Show();
            MapWindow.UpdateWindow();
        }

        /// <summary>
        /// Toggles the boundary plan panel. When it is open (non-zero id and a non-zero
        /// GetPanelState), it is closed, any running picking action is stopped and the main panel's
        /// MP button is released. Otherwise the panel is created and filled. A failed CreatePanel
        /// leaves MPPanelID at 0 and returns.
        /// </summary>
        public void CmMPPanel()
        {
            if (MPPanelID != 0 && MapWindow.GetPanelState(MPPanelID) != (IntPtr)0)
            {
                MainMessage(TM_KILLPANEL, (IntPtr)MPPanelID, IntPtr.Zero);
                if (FAction != null)
                {
                    FAction.Quit();
                }
                MPPanelID = 0;
                MapWindow.ReleaseButton(CMB_MP);
                return;
            }
            MPPanelID = CreatePanel(MapWindow.GetHandle(), NameMPPanelRu, 0);
            if (MPPanelID == 0)
            {
                return;
            }
            #region кнопки MPPanel
            switch (MSF.ICO)
            {
                case 0:
                    PanTask.InsertButton(MPPanelID, Resources.ground48, MPButtonArray[0], 0);
                    // An entry with no image and id 0 goes between the parcel button and the
                    // request-check button.
                    PanTask.InsertButton(MPPanelID, null, 0, 0);
                    PanTask.InsertButton(MPPanelID, Resources.Web48, MPButtonArray[1], 0);
                    break;
                case 1:
                    PanTask.InsertButton(MPPanelID, Resources.ground24, MPButtonArray[0], 0);
                    PanTask.InsertButton(MPPanelID, null, 0, 0);
                    PanTask.InsertButton(MPPanelID, Resources.Web24, MPButtonArray[1], 0);
                    break;
                case 2:
                    PanTask.InsertButton(MPPanelID, Resources.ground36, MPButtonArray[0], 0);
                    PanTask.InsertButton(MPPanelID, null, 0, 0);
                    PanTask.InsertButton(MPPanelID, Resources.Web36, MPButtonArray[1], 0);
                    break;
                default:
                    break;
            }
            #endregion

            // Docked like the other secondary panels, with left = 1 in the rectangle.
            int dockstate = 2;
            RECT rect = new RECT() { left = 1 };
            MovePanel(MPPanelID, ref rect, dockstate, 1);
        }

        /// <summary>
        /// Same toggle as CmMPPanel for the zones panel. Only the zones button (KPButtonArray[0])
        /// is placed, so CMB_KP_B is reached from the main panel's command set, not from a button
        /// here.
        /// </summary>
        public void CmKPPanel()
        {
            if (KPPanelID != 0 && MapWindow.GetPanelState(KPPanelID) != (IntPtr)0)
            {
                MainMessage(TM_KILLPANEL, (IntPtr)KPPanelID, IntPtr.Zero);
                if (FAction != null)
                {
                    FAction.Quit();
                }
                KPPanelID = 0;
                MapWindow.ReleaseButton(CMB_KP);
                return;
            }
            KPPanelID = CreatePanel(MapWindow.GetHandle(), NameKPPanelRu, 0);
            if (KPPanelID == 0)
            {
                return;
            }
            #region кнопки KPPanel
            switch (MSF.ICO)
            {
                case 0:
                    PanTask.InsertButton(KPPanelID, Resources.karta_plan48, KPButtonArray[0], 0);
                    break;
                case 1:
                    PanTask.InsertButton(KPPanelID, Resources.karta_plan24, KPButtonArray[0], 0);
                    break;
                case 2:
                    PanTask.InsertButton(KPPanelID, Resources.karta_plan36, KPButtonArray[0], 0);
                    break;
                default:
                    break;
            }
            #endregion

            int dockstate = 2;
            RECT rect = new RECT() { left = 1 };
            MovePanel(KPPanelID, ref rect, dockstate, 1);
        }

        /// <summary>
        /// Same toggle for the editor panel, which gets the merge and divide buttons.
        /// </summary>
        public void CmEditPanel()
        {
            if (EditPanelID != 0 && MapWindow.GetPanelState(EditPanelID) != (IntPtr)0)
            {
                MainMessage(TM_KILLPANEL, (IntPtr)EditPanelID, IntPtr.Zero);
                if (FAction != null)
                {
                    FAction.Quit();
                }
                EditPanelID = 0;
                MapWindow.ReleaseButton(CMB_EDIT);
                return;
            }
            EditPanelID = CreatePanel(MapWindow.GetHandle(), NameEditPanelRu, 0);
            if (EditPanelID == 0)
            {
                return;
            }
            #region кнопки Create
            switch (MSF.ICO)
            {
                case 0:
                    PanTask.InsertButton(EditPanelID, Resources.Add48, EditButtonArray[0], 0);
                    PanTask.InsertButton(EditPanelID, Resources.Stop48, EditButtonArray[1], 0);
                    break;
                case 1:
                    PanTask.InsertButton(EditPanelID, Resources.Add24, EditButtonArray[0], 0);
                    PanTask.InsertButton(EditPanelID, Resources.Stop24, EditButtonArray[1], 0);
                    break;
                case 2:
                    PanTask.InsertButton(EditPanelID, Resources.Add36, EditButtonArray[0], 0);
                    PanTask.InsertButton(EditPanelID, Resources.Stop36, EditButtonArray[1], 0);
                    break;
                default:
                    break;
            }
            #endregion

            int dockstate = 2;
            RECT rect = new RECT() { left = 1 };
            MovePanel(EditPanelID, ref rect, dockstate, 1);
        }

        /// <summary>
        /// Same toggle, except that TPPanelID is zeroed before the action is stopped. Only
        /// TPButtonArray entries 0, 4, 5 and 6 (building, tech plans, request check, acts) are
        /// placed, with an empty entry between each pair.
        /// </summary>
        public void CmTPPanel()
        {
            if (TPPanelID != 0 && MapWindow.GetPanelState(TPPanelID) != (IntPtr)0)
            {
                MainMessage(TM_KILLPANEL, (IntPtr)TPPanelID, IntPtr.Zero);
                TPPanelID = 0;
                if (FAction != null)
                {
                    FAction.Quit();
                }
                MapWindow.ReleaseButton(CMB_TP);
                return;
            }

            TPPanelID = CreatePanel(MapWindow.GetHandle(), NameTPPanelRu, 0);
            if (TPPanelID == 0)
            {
                return;
            }
            #region кнопки TPPanel
            switch (MSF.ICO)
            {
                case 0:
                    PanTask.InsertButton(TPPanelID, Resources.oks48, TPButtonArray[0], 0);
                    PanTask.InsertButton(TPPanelID, null, 0, 0);
                    PanTask.InsertButton(TPPanelID, Resources.Package48, TPButtonArray[4], 0);
                    PanTask.InsertButton(TPPanelID, null, 0, 0);
                    PanTask.InsertButton(TPPanelID, Resources.Web48, TPButtonArray[5], 0);
                    PanTask.InsertButton(TPPanelID, null, 0, 0);
                    PanTask.InsertButton(TPPanelID, Resources.Act48, TPButtonArray[6], 0);
                    break;
                case 1:
                    PanTask.InsertButton(TPPanelID, Resources.oks24, TPButtonArray[0], 0);
                    PanTask.InsertButton(TPPanelID, null, 0, 0);
                    PanTask.InsertButton(TPPanelID, Resources.Package24, TPButtonArray[4], 0);
                    PanTask.InsertButton(TPPanelID, null, 0, 0);
                    PanTask.InsertButton(TPPanelID, Resources.Web24, TPButtonArray[5], 0);
                    PanTask.InsertButton(TPPanelID, null, 0, 0);
                    PanTask.InsertButton(TPPanelID, Resources.Act24, TPButtonArray[6], 0);
                    break;
                case 2:
                    PanTask.InsertButton(TPPanelID, Resources.oks36, TPButtonArray[0], 0);
                    PanTask.InsertButton(TPPanelID, null, 0, 0);
                    PanTask.InsertButton(TPPanelID, Resources.Package36, TPButtonArray[4], 0);
                    PanTask.InsertButton(TPPanelID, null, 0, 0);
                    PanTask.InsertButton(TPPanelID, Resources.Web36, TPButtonArray[5], 0);
                    PanTask.InsertButton(TPPanelID, null, 0, 0);
                    PanTask.InsertButton(TPPanelID, Resources.Act36, TPButtonArray[6], 0);
                    break;
                default:
                    break;
            }
            #endregion

            int dockstate = 2;
            RECT rect = new RECT() { left = 1 };
            MovePanel(TPPanelID, ref rect, dockstate, 1);
        }

        /// <summary>
        /// Same toggle for import/export, using an if-chain instead of a switch; all three buttons
        /// are placed with empty entries between them.
        /// </summary>
        public void CmImpExpPanel()
        {
            if (ImpExpPanelID != 0 && MapWindow.GetPanelState(ImpExpPanelID) != (IntPtr)0)
            {
                MainMessage(TM_KILLPANEL, (IntPtr)ImpExpPanelID, IntPtr.Zero);
                if (FAction != null)
                {
                    FAction.Quit();
                }
                ImpExpPanelID = 0;
                MapWindow.ReleaseButton(CMB_EXPORT);
                return;
            }
            ImpExpPanelID = CreatePanel(MapWindow.GetHandle(), NameImpExpPanelRu, 0);
            if (ImpExpPanelID == 0)
            {
                return;
            }
            #region кнопки PanelIdent
            if (MSF.ICO == 0)
            {
                PanTask.InsertButton(ImpExpPanelID, Resources.gkn48, ImpExpButtonArray[0], 0);
                PanTask.InsertButton(ImpExpPanelID, null, 0, 0);
                PanTask.InsertButton(ImpExpPanelID, Resources.xml48, ImpExpButtonArray[1], 0);
                PanTask.InsertButton(ImpExpPanelID, null, 0, 0);
                PanTask.InsertButton(ImpExpPanelID, Resources.Web48, ImpExpButtonArray[2], 0);
            }
            else if (MSF.ICO == 1)
            {
                PanTask.InsertButton(ImpExpPanelID, Resources.gkn24, ImpExpButtonArray[0], 0);
                PanTask.InsertButton(ImpExpPanelID, null, 0, 0);
                PanTask.InsertButton(ImpExpPanelID, Resources.xml24, ImpExpButtonArray[1], 0);
                PanTask.InsertButton(ImpExpPanelID, null, 0, 0);
                PanTask.InsertButton(ImpExpPanelID, Resources.Web24, ImpExpButtonArray[2], 0);
            }
            else if (MSF.ICO == 2)
            {
                PanTask.InsertButton(ImpExpPanelID, Resources.gkn36, ImpExpButtonArray[0], 0);
                PanTask.InsertButton(ImpExpPanelID, null, 0, 0);
                PanTask.InsertButton(ImpExpPanelID, Resources.xml36, ImpExpButtonArray[1], 0);
                PanTask.InsertButton(ImpExpPanelID, null, 0, 0);
                PanTask.InsertButton(ImpExpPanelID, Resources.Web36, ImpExpButtonArray[2], 0);
            }
            #endregion

            int dockstate = 2;
            RECT rect = new RECT() { left = 1 };
            MovePanel(ImpExpPanelID, ref rect, dockstate, 1);

        }

        /// <summary>
        /// Reopens the plan in work (MSF.GetVP): the boundary plan, the tech plan or the zones,
        /// whatever other plans are still loaded. If none is loaded, nothing opens.
        /// </summary>
        public void CmStart()
        {
            // Most form-opening handlers here copy PACH into MSF.ACH first, so the shared helper
            // points at this task before any plan form runs.
            MSF.ACH = PACH;
            // The branches are checked in order: boundary plan, then tech plan, then zones. The
            // zones form opens with isSave false here, while CmSearch opens it with true.
            if (MSF.GetVP == VP.Ground)
            {
                CallFrmMegPlan();
            }
            else if (MSF.GetVP == VP.TechPlan)
            {
                CallFrmTechPlan();
            }
            else if (MSF.Zones != null)
            {
                CallFrmKartaPlan(false);
            }
        }

        /// <summary>
        /// Builds a fresh context menu on each call and shows it at the cursor. Its entries cover
        /// module settings, the engineer, library, sites, news, clients, the document dictionaries,
        /// permitted use, the СРЗУ на КПТ dictionary, source data, symbol templates and file
        /// signing. Parent entries such as Документы, Исходные данные, the template entries and
        /// Подписать файлы ЭЦП get no click handler; only their sub-items act.
        /// </summary>
        public void CmDirect()
        {
            #region меню
            ContextMenuStrip mainMenu = new ContextMenuStrip();

            ToolStripMenuItem settingMenuItem = new ToolStripMenuItem("Настройки модуля");
            settingMenuItem.Click += SettingMenuItem_Click;

            ToolStripMenuItem engineMenuItem = new ToolStripMenuItem("Кадастровый инженер");
            engineMenuItem.Click += EngineMenuItem_Click;

            ToolStripMenuItem libraryMenuItem = new ToolStripMenuItem("Библиотека");
            libraryMenuItem.Click += LibraryMenuItem_Click;

            ToolStripMenuItem sitesMenuItem = new ToolStripMenuItem("Сайты");
            sitesMenuItem.Click += SitesMenuItem_Click;

            ToolStripMenuItem newsMenuItem = new ToolStripMenuItem("Новости");
            newsMenuItem.Click += NewsMenuItem_Click;

            ToolStripMenuItem utilizationMenuItem = new ToolStripMenuItem("Разрешенное использование");
            utilizationMenuItem.Click += UtilizationMenuItem_Click;

            ToolStripMenuItem clientMenuItem = new ToolStripMenuItem("Заказчики");
            clientMenuItem.Click += ClientMenuItem_Click;

            // Submenu parents are added to the menu first and filled afterwards, in the block
            // after the top-level Add calls.
            ToolStripMenuItem docMenuItem = new ToolStripMenuItem("Документы");
            #region подменю
            ToolStripMenuItem documentsMenuItem = new ToolStripMenuItem("Документы");
            documentsMenuItem.Click += documentsMenuItem_Click;

            ToolStripMenuItem DocNameMenuItem = new ToolStripMenuItem("Наименование документа");
            DocNameMenuItem.Click += DocNameMenuItem_Click;

            ToolStripMenuItem IssueOrganMenuItem = new ToolStripMenuItem("Организация выдавшая документ, автор документа");
            IssueOrganMenuItem.Click += IssueOrganMenuItem_Click;
            #endregion

            ToolStripMenuItem dataMenuItem = new ToolStripMenuItem("Исходные данные");
            #region подменю
            ToolStripMenuItem geodesicNetworkMenuItem = new ToolStripMenuItem("Пункты геодезической сети");
            geodesicNetworkMenuItem.Click += GeoBasesMenuItem_Click;

            ToolStripMenuItem CoordinateSystemsMenuItem = new ToolStripMenuItem("Системы координат");
            CoordinateSystemsMenuItem.Click += CoordSysMenuItem_Click;

            ToolStripMenuItem FormulaMenuItem = new ToolStripMenuItem("Формулы");
            FormulaMenuItem.Click += FormulaMenuItem_Click;

            ToolStripMenuItem DeviceKitMenuItem = new ToolStripMenuItem("Комплект приборов");
            DeviceKitMenuItem.Click += DeviceKitMenuItem_Click;
            #endregion

            ToolStripMenuItem srzuonkptMenuItem = new ToolStripMenuItem("СРЗУ на КПТ");
            srzuonkptMenuItem.Click += srzuonkptMenuItem_Click;

            ToolStripMenuItem templatMenuItem = new ToolStripMenuItem("Шаблоны условных обозначений");
            #region подменю
            ToolStripMenuItem TempMPMenuItem = new ToolStripMenuItem(NameMPPanelRu);
            #region подменю
            ToolStripMenuItem TempMPAddMenuItem = new ToolStripMenuItem("Загрузить");
            TempMPAddMenuItem.Click += TempMPAddMenuItem_Click;
            ToolStripMenuItem TempMPEditMenuItem = new ToolStripMenuItem("Редактировать");
            TempMPEditMenuItem.Click += TempMPEditMenuItem_Click;
            #endregion

            ToolStripMenuItem TempTPMenuItem = new ToolStripMenuItem("Техничекий план");
            #region подменю
            ToolStripMenuItem TempTPAddMenuItem = new ToolStripMenuItem("Загрузить");
            TempTPAddMenuItem.Click += TempTPAddMenuItem_Click;
            ToolStripMenuItem TempTPEditMenuItem = new ToolStripMenuItem("Редактировать");
            TempTPEditMenuItem.Click += TempTPEditMenuItem_Click;
            #endregion

            ToolStripMenuItem TempKPMenuItem = new ToolStripMenuItem("Карта (план)");
            #region подменю
            ToolStripMenuItem TempKPAddMenuItem = new ToolStripMenuItem("Загрузить");
            TempKPAddMenuItem.Click += TempKPAddMenuItem_Click;
            ToolStripMenuItem TempKPEditMenuItem = new ToolStripMenuItem("Редактировать");
            TempKPEditMenuItem.Click += TempKPEditMenuItem_Click;
            #endregion

            ToolStripMenuItem ClipMenuItem = new ToolStripMenuItem("Clip");
            ClipMenuItem.Click += ClipMenuItem_Click;
            #endregion
            #endregion

            ToolStripMenuItem SignMenuItem = new ToolStripMenuItem("Подписать файлы ЭЦП");
            #region подменю
            ToolStripMenuItem SignFileMenuItem = new ToolStripMenuItem("Файл");
            SignFileMenuItem.Click += SignFileMenuItem_Click;

            ToolStripMenuItem SignPathMenuItem = new ToolStripMenuItem("Файлы в папке");
            SignPathMenuItem.Click += SignPathMenuItem_Click;
            #endregion

            ToolStripMenuItem writeSignaturesMenuItem = new ToolStripMenuItem("записать подписи в семантику");
            writeSignaturesMenuItem.Click += WriteSignaturesToSemantics_Click;

            ToolStripMenuItem checkSelectedObject = new ToolStripMenuItem("Проверить выделенные объекты");
            checkSelectedObject.Click += CheckSelectedObject_Click;

            ToolStripMenuItem setUpMapsMenuItem = new ToolStripMenuItem("настроить карты");
            setUpMapsMenuItem.Click += SetUpMapsMenuItem_Click;

            ToolStripMenuItem resetMapsMenuItem = new ToolStripMenuItem("сбросить настройки карт");
            resetMapsMenuItem.Click += ResetMapsMenuItem_Click;

            ToolStripMenuItem createKmlMenuItem = new ToolStripMenuItem("создать kml");
            createKmlMenuItem.Click += CreateKML_Click;

            mainMenu.Items.Add(settingMenuItem);
            mainMenu.Items.Add(new ToolStripSeparator());
            mainMenu.Items.Add(engineMenuItem);
            mainMenu.Items.Add(new ToolStripSeparator());
            mainMenu.Items.Add(libraryMenuItem);
            mainMenu.Items.Add(sitesMenuItem);
            mainMenu.Items.Add(newsMenuItem);
            mainMenu.Items.Add(new ToolStripSeparator());
            mainMenu.Items.Add(clientMenuItem);
            mainMenu.Items.Add(docMenuItem);
            mainMenu.Items.Add(utilizationMenuItem);
            mainMenu.Items.Add(srzuonkptMenuItem);
            mainMenu.Items.Add(dataMenuItem);
            mainMenu.Items.Add(templatMenuItem);
            mainMenu.Items.Add(SignMenuItem);

            #region подменю
            docMenuItem.DropDownItems.Add(documentsMenuItem);
            docMenuItem.DropDownItems.Add(DocNameMenuItem);
            docMenuItem.DropDownItems.Add(IssueOrganMenuItem);

            dataMenuItem.DropDownItems.Add(geodesicNetworkMenuItem);
            dataMenuItem.DropDownItems.Add(CoordinateSystemsMenuItem);
            dataMenuItem.DropDownItems.Add(FormulaMenuItem);
            dataMenuItem.DropDownItems.Add(new ToolStripSeparator());
            dataMenuItem.DropDownItems.Add(DeviceKitMenuItem);

            templatMenuItem.DropDownItems.Add(TempMPMenuItem);
            templatMenuItem.DropDownItems.Add(TempTPMenuItem);
            templatMenuItem.DropDownItems.Add(TempKPMenuItem);

            TempMPMenuItem.DropDownItems.Add(TempMPAddMenuItem);
            TempMPMenuItem.DropDownItems.Add(TempMPEditMenuItem);

            TempTPMenuItem.DropDownItems.Add(TempTPAddMenuItem);
            TempTPMenuItem.DropDownItems.Add(TempTPEditMenuItem);

            TempKPMenuItem.DropDownItems.Add(TempKPAddMenuItem);
            TempKPMenuItem.DropDownItems.Add(TempKPEditMenuItem);

            SignMenuItem.DropDownItems.Add(SignFileMenuItem);
            SignMenuItem.DropDownItems.Add(SignPathMenuItem);
            #endregion

            mainMenu.Show(Cursor.Position);  // меню в стандартном месте
        }
        /// <summary>
        /// Removes near-duplicate neighbouring points from every selected object and reports the
        /// count. Within each contour, point j-1 is compared with j for j from 1 to the point
        /// count. On the first pair closer than 0.03 on both axes, j-1 is marked and the loop
        /// stops, so one run removes at most one point per contour. For example, points (0,0),
        /// (0.01,0.02), (5,5) lose point 0.
        /// </summary>
        private void CheckSelectedObject_Click(object sender, EventArgs e)
        {
            int sum = 0;
            // One object handle serves as the seek cursor for all selected objects and is freed in
            // finally even if a map call throws.
            int objH = MapAccess.mapCreateObject(HMap, 1, KIND.IDFLOAT2, 0);
            try
            {
                for (SEEKTYPE stype = SEEKTYPE.FIRST; MapAccess.mapTotalSeekObject(HMap, objH, stype) != 0; stype = SEEKTYPE.NEXT)
                {
                    for (int i = 0; i < MapAccess.mapPolyCount(objH); i++)
                    {
                        List<int> duplicates = new List<int>();
                        for (int j = 1; j <= MapAccess.mapPointCount(objH, i); j++)
                        {
                            if (Math.Abs(MapAccess.mapXPlane(objH, j - 1, i) - MapAccess.mapXPlane(objH, j, i)) < 0.03 &&
                                Math.Abs(MapAccess.mapYPlane(objH, j - 1, i) - MapAccess.mapYPlane(objH, j, i)) < 0.03)
                            {
                                sum++;
                                duplicates.Add(j - 1);
                                break;
                            }
                        }
                        // Deleting from the highest index down keeps the lower indices valid while
                        // points are removed.
                        duplicates.Reverse();
                        foreach (int j in duplicates)
                        {
                            MapAccess.mapDeletePointPlane(objH, j, i);
                        }
                    }
                    // Each selected object is committed, whether or not a point was removed.
                    MapAccess.mapCommitObject(objH);
                }
            }
            finally
            {
                MapAccess.mapFreeObject(objH);
            }
            // No message is shown when nothing was removed.
            if (sum > 0)
            {
                MessageBox.Show(string.Format("Всего удалено {0} повторяющихся точек", sum));
            }
        }

        /// <summary>
        /// Posts the form body to the public cadastral map's feature search, with tolerance 5 and
        /// limit 0 in the query string and a fixed text filter, and returns the response text from
        /// MSF.PostRequest.
        /// </summary>
        public static string PostRequest(string postData)
        {
            string URI = string.Format("https://pkk5.rosreestr.ru/api/features/2?text={0}&tolerance={1}&limit={2}", "В границах объектов пользователя", 5, 0);
            return MSF.PostRequest(URI, postData);
        }

        /// <summary>
        /// For each selected object whose search finds cadastral numbers, writes its layer name and
        /// its sorted numbers into Квартала.txt in the chosen folder. Each outline is converted
        /// from the local plane system to WGS84 degrees, wrapped as a one-polygon
        /// GeometryCollection, serialized and sent through PostRequest. A cancelled folder dialog
        /// returns before any work.
        /// </summary>
        private void CreateKML_Click(object sender, EventArgs e)
        {
            string path = string.Empty;
            using (FolderBrowserDialog folder = new FolderBrowserDialog() { SelectedPath = "G:\\Дела\\Охранные_зоны\\брянск\\Карта\\ЗМР\\" })
            {
                if (folder.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                // A trailing backslash is added so the file name can be appended directly below.
                path = folder.SelectedPath + @"\";
            }

            CoordinateTransformFactory ctFact = new CoordinateTransformFactory();
            CoordinateReferenceSystemFactory crsFactory = new CoordinateReferenceSystemFactory();
            // Several systems are registered with the factory, but only the one returned into cs2
            // is used as the source of the transform below.
            crsFactory.CreateFromParameters("МСК-32 зона2", "+proj=tmerc +lat_0=0 +lon_0=35.48333333333 +k=1 +x_0=2250000 +y_0=-5412900.56 +ellps=krass +towgs84=23.57,-140.95,-79.8,0,0.35,0.79,-0.22 +units=m +no_defs");
            crsFactory.CreateFromParameters("МСК-32 зона 1", "+proj=tmerc +lat_0=0 +lon_0=32.48333333333 +k=1 +x_0=1250000 +y_0=-5412900.56 +ellps=krass +towgs84=23.57,-140.95,-79.8,0,0.35,0.79,-0.22 +units=m +no_defs");
            crsFactory.CreateFromParameters("МСК-40 зона 1", "+proj=tmerc +lat_0=0 +lon_0=35.48333333333 +k=1 +x_0=1250000 +y_0=-5612900.566 +ellps=krass +towgs84=23.57,-140.95,-79.8,0,0.35,0.79,-0.22 +units=m +no_defs");
            CoordinateReferenceSystem cs2 = crsFactory.CreateFromParameters("МСК-46 зона 1", "+proj=tmerc +lat_0=0 +lon_0=35.48333333333 +k=1 +x_0=1250000 +y_0=-5312900.566 +ellps=krass +towgs84=23.57,-140.95,-79.8,0,0.35,0.79,-0.22 +units=m +no_defs");
            CoordinateReferenceSystem csWGS = crsFactory.CreateFromParameters("", "+title=long/lat:WGS84 +proj=longlat +ellps=WGS84 +datum=WGS84 +units=degrees");
            CoordinateTransform transform = ctFact.CreateTransform(cs2, csWGS);
            List<List<string>> kvs = new List<List<string>>(); List<string> kvn = new List<string>();

            // With nothing selected, the method returns without writing a file.
            if (MapAccess.mapTotalSeekObjectCount(HMap) != 0)
            {
                int objH = MapAccess.mapCreateObject(HMap, 1, KIND.IDFLOAT2, 0);
                try
                {
                    for (SEEKTYPE stype = SEEKTYPE.FIRST; MapAccess.mapTotalSeekObject(HMap, objH, stype) != 0; stype = SEEKTYPE.NEXT)
                    {
                        string name = string.Empty;
                        int n = MapAccess.mapSemanticAmount(objH);
                        for (int i = 0; i < n; i++)
                        {
                            string ns = MapAccess.netSemanticValue(objH, i);
                            // The layer name comes from any semantic value containing
                            // IAPPCOM.STR_LAYER, with leading '!' and spaces trimmed and the
                            // marker removed. A later match overwrites an earlier one, and with no
                            // match the name stays empty.
                            if (ns.Contains(IAPPCOM.STR_LAYER))
                            {
                                name = ns.TrimStart('!', ' ').Replace(IAPPCOM.STR_LAYER, "");
                            }
                        }
                        // Each character invalid in a file name becomes '_', e.g. a:b?c becomes
                        // a_b_c.
                        foreach (char invalidChar in Path.GetInvalidFileNameChars())
                        {
                            name = name.Replace(invalidChar, '_'); // Note that we use an underscore here - you could just strip the characters instead.
                        }
                        JsonFeaturesRequest.Welcome jsonobj = new JsonFeaturesRequest.Welcome();
                        jsonobj.Type = "GeometryCollection";
                        jsonobj.Geometries = new List<JsonFeaturesRequest.Geometry>();
                        JsonFeaturesRequest.Geometry g = new JsonFeaturesRequest.Geometry();
                        g.Type = "Polygon";
                        g.Coordinates = new List<List<List<double>>>();

                        g.Bbox = new List<double>();
                        // The bounding box is built from the frame corners (X1,Y1) and (X2,Y2).
                        // Each corner is transformed and rounded to 9 decimals and added as the
                        // latitude and longitude values.
                        MainDll.general.ClassBorder Border = MPLF.CreateMultiContour(objH, false);
                        // Plane X is put into latitude and Y into longitude, and Transform2 takes
                        // them in the order (longitude, latitude), so Y is the first input.
                        double latitude = Border.Frame.X1;
                        double longitude = Border.Frame.Y1;
                        transform.Transform2(ref longitude, ref latitude); //latitude = Yp; longitude = Xp
                        g.Bbox.Add(Math.Round(latitude, 9)); g.Bbox.Add(Math.Round(longitude, 9));
                        latitude = Border.Frame.X2;
                        longitude = Border.Frame.Y2;
                        transform.Transform2(ref longitude, ref latitude); //latitude = Yp; longitude = Xp
                        g.Bbox.Add(Math.Round(latitude, 9)); g.Bbox.Add(Math.Round(longitude, 9));

                        // Each contour becomes one coordinate ring made of the points of all its
                        // polygons in order, each stored as a [latitude, longitude] pair rounded
                        // to 9 decimals.
                        foreach (MainDll.general.ClassContour contour in Border.Contours)
                        {
                            List<List<double>> lst2 = new List<List<double>>();
                            foreach (MainDll.general.ClassPolygon polygon in contour.Polygons)
                            {
                                foreach (MainDll.general.ClassPoint point in polygon.Points)
                                {
                                    latitude = point.Coord.X;
                                    longitude = point.Coord.Y;
                                    transform.Transform2(ref longitude, ref latitude); //latitude = Yp; longitude = Xp
                                    List<double> lst1 = new List<double>();
                                    lst1.Add(Math.Round(latitude, 9));
                                    lst1.Add(Math.Round(longitude, 9));
                                    lst2.Add(lst1);
                                }
                            }
                            g.Coordinates.Add(lst2);
                        }
                        jsonobj.Geometries.Add(g);
                        string sq = MSF.JsonSerialize(jsonobj);
                        // The body asks for all hits (skip 0, limit 0) with tolerance 5 in user
                        // objects, with the serialized geometry as sq. The JSON response is read
                        // back as JsonFeaturesResponse.Welcome.
                        JsonFeaturesResponse.Welcome res = (JsonFeaturesResponse.Welcome)MSF.JsonDeserialize(PostRequest(string.Format("skip=0&limit=0&tolerance=5&source=&searchInUserObjects=true&sq={0}", sq)), typeof(JsonFeaturesResponse.Welcome));

                        List<string> kvc = new List<string>();
                        // Cadastral numbers are kept only when the response status is 200. An
                        // object with no numbers is left out of the file entirely, name included.
                        if (res.Status == 200L)
                        {
                            foreach (JsonFeaturesResponse.Feature f in res.Features)
                            {
                                kvc.Add(f.Attrs.Cn);
                            }
                        }
                        if (kvc.Count > 0)
                        {
                            kvc.Sort();
                            kvs.Add(kvc);
                            kvn.Add(name);
                        }
                    }
                    // For each object, the output is a name line followed by a line with the
                    // numbers joined by "; ". For example, name Z1 with numbers [b, a] writes
                    // "Z1", then "a; b".
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < kvs.Count; i++)
                    {
                        sb.AppendLine(kvn[i]);
                        for (int j = 0; j < kvs[i].Count; j++)
                        {
                            if (j == 0)
                            { sb.Append(kvs[i][j]); }
                            else
                            { sb.AppendFormat("; {0}", kvs[i][j]); }
                        }
                        sb.AppendLine();
                    }
                    // The file is overwritten on each run. With selected objects but no hits it is
                    // written empty.
                    File.WriteAllText(path + "Квартала.txt", sb.ToString());
                }
                finally
                {
                    MapAccess.mapFreeObject(objH);
                }
            }
        }

        /// <summary>
        /// Sites whose file name contains "-36" get brightness 6 and view order 0, and all others
        /// get brightness 0 and view order 1. Brightness is set by the site ident h, while view
        /// order is set by the 1-based position i.
        /// </summary>
        private void SetUpMapsMenuItem_Click(object sender, EventArgs e)
        {
            int ns = MapAccess.mapGetSiteCount(HMap);
            for (int i = 1; i <= ns; i++)
            {
                int h = MapAccess.mapGetSiteIdent(HMap, i);
                string name = Path.GetFileName(MapAccess.netGetSiteFileName(HMap, h));
                if (name.Contains("-36"))
                {
                    MapAccess.mapSetSiteBright(HMap, h, 6);
                    MapAccess.mapSetSiteViewOrder(HMap, i, 0);
                }
                else
                {
                    MapAccess.mapSetSiteBright(HMap, h, 0);
                    MapAccess.mapSetSiteViewOrder(HMap, i, 1);
                }
            }
        }
        /// <summary>
        /// Sets every site back to brightness 0 and view order 1, the values
        /// SetUpMapsMenuItem_Click gives to non-matching sites.
        /// </summary>
        private void ResetMapsMenuItem_Click(object sender, EventArgs e)
        {
            int ns = MapAccess.mapGetSiteCount(HMap);
            // Site positions are 1-based, as in SetUpMapsMenuItem_Click, and each site's ident is
            // looked up from its position before brightness is set.
            for (int i = 1; i <= ns; i++)
            {
                int h = MapAccess.mapGetSiteIdent(HMap, i);
                {
                    MapAccess.mapSetSiteBright(HMap, h, 0);
                    MapAccess.mapSetSiteViewOrder(HMap, i, 1);
                }
            }
        }
        /// <summary>
        /// For each selected object with TITLE locality, copies its text into semantic 9 and
        /// commits. Objects with empty text or another locality are left unchanged.
        /// </summary>
        private void WriteSignaturesToSemantics_Click(object sender, EventArgs e)
        {
            if (MapAccess.mapTotalSeekObjectCount(HMap) != 0)
            {
                int objH = MapAccess.mapCreateObject(HMap, 1, KIND.IDFLOAT2, 0);
                try
                {
                    for (SEEKTYPE stype = SEEKTYPE.FIRST; MapAccess.mapTotalSeekObject(HMap, objH, stype) != 0; stype = SEEKTYPE.NEXT)
                    {
                        if (MapAccess.mapObjectLocal(objH) == OBJLOCAL.TITLE)
                        {
                            string name = MapAccess.netGetText(objH, 255, 0);
                            if (!string.IsNullOrEmpty(name))
                            {
                                MapAccess.mapSemanticUpdate(objH, 9, name);
                                MapAccess.mapCommitObject(objH);
                            }
                        }
                    }
                }
                finally
                {
                    MapAccess.mapFreeObject(objH);
                }
            }
        }
        /// <summary>
        /// Signs every file in the chosen folder with the engineer's certificate through
        /// MSF.SignFiles and reports one overall result. Cancelling the dialog does nothing.
        /// </summary>
        private void SignPathMenuItem_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    if (MSF.SignFiles(PACH.Enginer.X509Cert, dlg.SelectedPath))
                    {
                        MessageBox.Show("Операция успешно завершена");
                    }
                    else
                    {
                        MessageBox.Show("Операция завершена с ошибкой");
                    }
                }
            }

        }
        /// <summary>
        /// Signs each selected file in turn. A failure does not stop the loop; it only switches the
        /// final message to the error text, so one bad file among many still gives one error
        /// message.
        /// </summary>
        private void SignFileMenuItem_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog() { Multiselect = true })
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    bool signed = true;
                    foreach (string file in dlg.FileNames)
                    {
                        if (!MSF.SignFile(PACH.Enginer.X509Cert, file))
                        {
                            signed = false;
                        }
                    }
                    if (signed)
                    {
                        MessageBox.Show("Операция успешно завершена");
                    }
                    else
                    {
                        MessageBox.Show("Операция завершена с ошибкой");
                    }
                }
            }
        }
        /// <summary>
        /// Stores the chosen .odt as the boundary plan symbol template. Any tfile row with that
        /// name is deleted first and then one row is inserted, so this path leaves one row per
        /// template name.
        /// </summary>
        private void TempMPAddMenuItem_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog() { Filter = "Файл условных обозначений|*.odt", Multiselect = false })
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    string fileName = "symbolsMP.odt";
                    MSF.ExecNonQuery("delete from tfile where name = :0", fileName);
                    MSF.ExecNonQuery("insert into tfile (name, body) values (:0, :1)", fileName, MSF.FileToBlob(dlg.FileName));
                }
            }
        }
        /// <summary>
        /// Extracts the stored boundary plan template to the temp folder, waits while the window
        /// found for it is enabled, then offers to write the edited file back. The wait polls once
        /// a second on the calling thread, so the map window does not respond until then.
        /// </summary>
        private void TempMPEditMenuItem_Click(object sender, EventArgs e)
        {
            string str = MSF.SaveFileFromBD(MSF.TempPath, "symbolsMP.odt");
            if (!string.IsNullOrEmpty(str) && File.Exists(str))
            {
                IntPtr HWND = MSF.GetWindowHandle("symbolsMP", ".odt");
                while (GetWindows.IsWindowEnabled(HWND))
                {
                    Thread.Sleep(1000);
                }
                if (MessageBox.Show("Сохранить изменения в БД?", "Сохранение...", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    MSF.ExecNonQuery("update tfile set body = :1 where name = :0", "symbolsMP.odt", MSF.FileToBlob(str));
                }
                // The temp copy is deleted whether or not the user chose to save, and focus then
                // returns to the main map window.
                File.Delete(str);
                GetWindows.SetForegroundWindow(MapWindow.HMainWindow);
            }
            else
            {
                // When no template could be extracted, this falls back to the load dialog for the
                // same template.
                TempMPAddMenuItem_Click(sender, e);
            }
        }
        /// <summary>
        /// Same delete-then-insert upload as the boundary plan template, under the name
        /// symbolsTP.odt.
        /// </summary>
        private void TempTPAddMenuItem_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog() { Filter = "Файл условных обозначений|*.odt", Multiselect = false })
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    string fileName = "symbolsTP.odt";
                    MSF.ExecNonQuery("delete from tfile where name = :0", fileName);
                    MSF.ExecNonQuery("insert into tfile (name, body) values (:0, :1)", fileName, MSF.FileToBlob(dlg.FileName));
                }
            }
        }
        /// <summary>
        /// Same extract, wait, save-back cycle as TempMPEditMenuItem_Click, for the tech plan
        /// template.
        /// </summary>
        private void TempTPEditMenuItem_Click(object sender, EventArgs e)
        {
            string str = MSF.SaveFileFromBD(MSF.TempPath, "symbolsTP.odt");
            if (!string.IsNullOrEmpty(str) && File.Exists(str))
            {
                IntPtr HWND = MSF.GetWindowHandle("symbolsTP", ".odt");
                while (GetWindows.IsWindowEnabled(HWND))
                {
                    Thread.Sleep(1000);
                }
                if (MessageBox.Show("Сохранить изменения в БД?", "Сохранение...", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    MSF.ExecNonQuery("update tfile set body = :1 where name = :0", "symbolsTP.odt", MSF.FileToBlob(str));
                }
                File.Delete(str);
                GetWindows.SetForegroundWindow(MapWindow.HMainWindow);
            }
            else
            {
                // With no stored tech plan template, the load dialog opens instead.
                TempTPAddMenuItem_Click(sender, e);
            }
        }
        /// <summary>
        /// Same delete-then-insert upload, under the name symbolsKP.odt.
        /// </summary>
        private void TempKPAddMenuItem_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog() { Filter = "Файл условных обозначений|*.odt", Multiselect = false })
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    string fileName = "symbolsKP.odt";
                    MSF.ExecNonQuery("delete from tfile where name = :0", fileName);
                    MSF.ExecNonQuery("insert into tfile (name, body) values (:0, :1)", fileName, MSF.FileToBlob(dlg.FileName));
                }
            }
        }
        /// <summary>
        /// Same extract, wait, save-back cycle for the map (plan) template; the temp file is
        /// removed afterwards.
        /// </summary>
        private void TempKPEditMenuItem_Click(object sender, EventArgs e)
        {
            string str = MSF.SaveFileFromBD(MSF.TempPath, "symbolsKP.odt");
            if (!string.IsNullOrEmpty(str) && File.Exists(str))
            {
                IntPtr HWND = MSF.GetWindowHandle("symbolsKP", ".odt");
                while (GetWindows.IsWindowEnabled(HWND))
                {
                    Thread.Sleep(1000);
                }
                if (MessageBox.Show("Сохранить изменения в БД?", "Сохранение...", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    MSF.ExecNonQuery("update tfile set body = :1 where name = :0", "symbolsKP.odt", MSF.FileToBlob(str));
                }
                File.Delete(str);
                GetWindows.SetForegroundWindow(MapWindow.HMainWindow);
            }
            else
            {
                // With no stored map template, the load dialog opens instead.
                TempKPAddMenuItem_Click(sender, e);
            }
        }
        /// <summary>
        /// Opens the news form modeless; no reference is kept, so each click opens another form.
        /// </summary>
        private void NewsMenuItem_Click(object sender, EventArgs e)
        {
            FormNews frm = new FormNews();
            frm.Show();
        }
        /// <summary>
        /// Opens the sites form modeless, like the news form.
        /// </summary>
        private void SitesMenuItem_Click(object sender, EventArgs e)
        {
            FormSites frm = new FormSites();
            frm.Show();
        }
        /// <summary>
        /// Opens the library form modeless, like the news form.
        /// </summary>
        private void LibraryMenuItem_Click(object sender, EventArgs e)
        {
            FormLibrary frm = new FormLibrary();
            frm.Show();
        }
        //Выполняет Boolean операции
        private void ClipMenuItem_Click(object sender, EventArgs e)
        {
            // Needs MSF.Ground with at least two parcels. It runs difference, intersection, union
            // and xor of parcel 0 against parcel 1 and places each result on the plan as a parcel
            // whose layer name names the operation. If the clipping wrapper reports Empty, only a
            // log line is written.
            using (GpcWrapper gpc = new GpcWrapper())
            {
                if (!gpc.Empty)
                {
                    // A fresh semantic list is built for each result, so each object gets exactly
                    // its own type and layer name.
                    List<SEMANTIC> Sem = new List<SEMANTIC>();
                    Sem.Add(new SEMANTIC(SemanticType.ssType, ObjType.otParcel));
                    Sem.Add(new SEMANTIC(SemanticType.ssLayerName, "Difference"));
                    PACH.CreateObjectOnPlan(gpc.Clip(GpcOperation.Difference, MSF.Ground.Parcels[0].Border, MSF.Ground.Parcels[1].Border), Sem, false);
                    Sem = new List<SEMANTIC>();
                    Sem.Add(new SEMANTIC(SemanticType.ssType, ObjType.otParcel));
                    Sem.Add(new SEMANTIC(SemanticType.ssLayerName, "Intersection"));
                    PACH.CreateObjectOnPlan(gpc.Clip(GpcOperation.Intersection, MSF.Ground.Parcels[0].Border, MSF.Ground.Parcels[1].Border), Sem, false);
                    Sem = new List<SEMANTIC>();
                    Sem.Add(new SEMANTIC(SemanticType.ssType, ObjType.otParcel));
                    Sem.Add(new SEMANTIC(SemanticType.ssLayerName, "Union"));
                    PACH.CreateObjectOnPlan(gpc.Clip(GpcOperation.Union, MSF.Ground.Parcels[0].Border, MSF.Ground.Parcels[1].Border), Sem, false);
                    Sem = new List<SEMANTIC>();
                    Sem.Add(new SEMANTIC(SemanticType.ssType, ObjType.otParcel));
                    Sem.Add(new SEMANTIC(SemanticType.ssLayerName, "XOr"));
                    PACH.CreateObjectOnPlan(gpc.Clip(GpcOperation.Xor, MSF.Ground.Parcels[0].Border, MSF.Ground.Parcels[1].Border), Sem, false);
                }
                else
                {
                    MSF.logWriter("Ошибка GpcWrapper (gpc.dll)");
                }
            }
        }

        /// <summary>
        /// Opens the module settings and, if the icon size setting changed, swaps the button faces
        /// on the main panel and on each open secondary panel to the new size set.
        /// </summary>
        private void SettingMenuItem_Click(object sender, EventArgs e)
        {
            MSF.ACH = PACH;
            int ICO = MSF.ICO;
            using (FrmSettingModule frm = new FrmSettingModule(ExpTask.certs, true))
            {
                frm.ShowDialog();
            }
            // Nothing is redrawn when ICO is unchanged, even if other settings were edited. A new
            // value outside 0 to 2 also redraws nothing.
            if (ICO != MSF.ICO)
            {
                if (MSF.ICO == 1)
                { //MainPanel
                    SetButtonFace(MyTask.MainPanelID, MainButtonArray[0], Resources.mp24);
                    SetButtonFace(MyTask.MainPanelID, MainButtonArray[1], Resources.tp24);
                    SetButtonFace(MyTask.MainPanelID, MainButtonArray[2], Resources.karta_plan24);
                    SetButtonFace(MyTask.MainPanelID, MainButtonArray[3], Resources.Edit24);
                    SetButtonFace(MyTask.MainPanelID, MainButtonArray[4], Resources.ImpExp24);
                    SetButtonFace(MyTask.MainPanelID, MainButtonArray[5], Resources.Database24);
                    SetButtonFace(MyTask.MainPanelID, MainButtonArray[6], Resources.Search24);
                    SetButtonFace(MyTask.MainPanelID, MainButtonArray[7], Resources.Info24);
                    SetButtonFace(MyTask.MainPanelID, MainButtonArray[8], Resources.Close24);
                    // Secondary panels are updated only while open, i.e. while their static id is
                    // non-zero.
                    if (MyTask.MPPanelID != 0) //MPPanel
                    {
                        SetButtonFace(MyTask.MPPanelID, MPButtonArray[0], Resources.ground24);
                        SetButtonFace(MyTask.MPPanelID, MPButtonArray[1], Resources.Web24);
                    }
                    if (MyTask.KPPanelID != 0) //KPPanel
                    {
                        SetButtonFace(MyTask.KPPanelID, KPButtonArray[0], Resources.ground24);
                        SetButtonFace(MyTask.KPPanelID, KPButtonArray[1], Resources.Web24);
                    }
                    if (MyTask.EditPanelID != 0) //EditPanel
                    {
                        SetButtonFace(MyTask.EditPanelID, EditButtonArray[0], Resources.Add24);
                        SetButtonFace(MyTask.EditPanelID, EditButtonArray[1], Resources.Stop24);
                    }
                    if (MyTask.TPPanelID != 0)//TPPanel
                    {
                        SetButtonFace(MyTask.TPPanelID, TPButtonArray[0], Resources.building24);
                        SetButtonFace(MyTask.TPPanelID, TPButtonArray[1], Resources.constraction24);
                        SetButtonFace(MyTask.TPPanelID, TPButtonArray[2], Resources.Uncompleted24);
                        SetButtonFace(MyTask.TPPanelID, TPButtonArray[3], Resources.Flat24);
                        SetButtonFace(MyTask.TPPanelID, TPButtonArray[4], Resources.Package24);
                        SetButtonFace(MyTask.TPPanelID, TPButtonArray[5], Resources.Web24);
                    }
                    if (MyTask.ImpExpPanelID != 0)  //Импорт-Экспорт
                    {
                        SetButtonFace(MyTask.ImpExpPanelID, ImpExpButtonArray[0], Resources.gkn24);
                        SetButtonFace(MyTask.ImpExpPanelID, ImpExpButtonArray[1], Resources.xml24);
                        SetButtonFace(MyTask.ImpExpPanelID, ImpExpButtonArray[2], Resources.Web24);
                    }
                }
                else if (MSF.ICO == 0)
                { //MainPanel
                    SetButtonFace(MyTask.MainPanelID, MainButtonArray[0], Resources.mp48);
                    SetButtonFace(MyTask.MainPanelID, MainButtonArray[1], Resources.tp48);
                    SetButtonFace(MyTask.MainPanelID, MainButtonArray[2], Resources.karta_plan48);
                    SetButtonFace(MyTask.MainPanelID, MainButtonArray[3], Resources.Edit48);
                    SetButtonFace(MyTask.MainPanelID, MainButtonArray[4], Resources.ImpExp48);
                    SetButtonFace(MyTask.MainPanelID, MainButtonArray[5], Resources.Database48);
                    SetButtonFace(MyTask.MainPanelID, MainButtonArray[6], Resources.Search48);
                    SetButtonFace(MyTask.MainPanelID, MainButtonArray[7], Resources.Info48);
                    SetButtonFace(MyTask.MainPanelID, MainButtonArray[8], Resources.Close48);
                    if (MyTask.MPPanelID != 0) //MPPanel
                    {
                        SetButtonFace(MyTask.MPPanelID, MPButtonArray[0], Resources.ground48);
                        SetButtonFace(MyTask.MPPanelID, MPButtonArray[1], Resources.Web48);
                    }
                    if (MyTask.KPPanelID != 0) //KPPanel
                    {
                        SetButtonFace(MyTask.KPPanelID, KPButtonArray[0], Resources.ground48);
                        SetButtonFace(MyTask.KPPanelID, KPButtonArray[1], Resources.Web48);
                    }
                    if (MyTask.EditPanelID != 0) //EditPanel
                    {
                        SetButtonFace(MyTask.EditPanelID, EditButtonArray[0], Resources.Add48);
                        SetButtonFace(MyTask.EditPanelID, EditButtonArray[1], Resources.Stop48);
                    }
                    if (MyTask.TPPanelID != 0)//TPPanel
                    {
                        SetButtonFace(MyTask.TPPanelID, TPButtonArray[0], Resources.building48);
                        SetButtonFace(MyTask.TPPanelID, TPButtonArray[1], Resources.constraction48);
                        SetButtonFace(MyTask.TPPanelID, TPButtonArray[2], Resources.Uncompleted48);
                        SetButtonFace(MyTask.TPPanelID, TPButtonArray[3], Resources.Flat48);
                        SetButtonFace(MyTask.TPPanelID, TPButtonArray[4], Resources.Package48);
                        SetButtonFace(MyTask.TPPanelID, TPButtonArray[5], Resources.Web48);
                    }
                    if (MyTask.ImpExpPanelID != 0)  //Импорт-Экспорт
                    {
                        SetButtonFace(MyTask.ImpExpPanelID, ImpExpButtonArray[0], Resources.gkn48);
                        SetButtonFace(MyTask.ImpExpPanelID, ImpExpButtonArray[1], Resources.xml48);
                        SetButtonFace(MyTask.ImpExpPanelID, ImpExpButtonArray[2], Resources.Web48);
                    }
                }
                else if (MSF.ICO == 2)
                { //MainPanel
                    SetButtonFace(MyTask.MainPanelID, MainButtonArray[0], Resources.mp36);
                    SetButtonFace(MyTask.MainPanelID, MainButtonArray[1], Resources.tp36);
                    SetButtonFace(MyTask.MainPanelID, MainButtonArray[2], Resources.karta_plan36);
                    SetButtonFace(MyTask.MainPanelID, MainButtonArray[3], Resources.Edit36);
                    SetButtonFace(MyTask.MainPanelID, MainButtonArray[4], Resources.import_export36);
                    SetButtonFace(MyTask.MainPanelID, MainButtonArray[5], Resources.Database36);
                    SetButtonFace(MyTask.MainPanelID, MainButtonArray[6], Resources.Search36);
                    SetButtonFace(MyTask.MainPanelID, MainButtonArray[7], Resources.Info36);
                    SetButtonFace(MyTask.MainPanelID, MainButtonArray[8], Resources.Close36);
                    if (MyTask.MPPanelID != 0) //MPPanel
                    {
                        SetButtonFace(MyTask.MPPanelID, MPButtonArray[0], Resources.ground36);
                        SetButtonFace(MyTask.MPPanelID, MPButtonArray[1], Resources.Web36);
                    }
                    if (MyTask.KPPanelID != 0) //KPPanel
                    {
                        SetButtonFace(MyTask.KPPanelID, KPButtonArray[0], Resources.ground36);
                        SetButtonFace(MyTask.KPPanelID, KPButtonArray[1], Resources.Web36);
                    }
                    if (MyTask.EditPanelID != 0) //EditPanel
                    {
                        SetButtonFace(MyTask.EditPanelID, EditButtonArray[0], Resources.Add36);
                        SetButtonFace(MyTask.EditPanelID, EditButtonArray[1], Resources.Stop36);
                    }
                    if (MyTask.TPPanelID != 0)//TPPanel
                    {
                        SetButtonFace(MyTask.TPPanelID, TPButtonArray[0], Resources.building36);
                        SetButtonFace(MyTask.TPPanelID, TPButtonArray[1], Resources.constraction36);
                        SetButtonFace(MyTask.TPPanelID, TPButtonArray[2], Resources.Uncompleted36);
                        SetButtonFace(MyTask.TPPanelID, TPButtonArray[3], Resources.Flat36);
                        SetButtonFace(MyTask.TPPanelID, TPButtonArray[4], Resources.Package36);
                        SetButtonFace(MyTask.TPPanelID, TPButtonArray[5], Resources.Web36);
                    }
                    if (MyTask.ImpExpPanelID != 0)  //Импорт-Экспорт
                    {
                        SetButtonFace(MyTask.ImpExpPanelID, ImpExpButtonArray[0], Resources.gkn36);
                        SetButtonFace(MyTask.ImpExpPanelID, ImpExpButtonArray[1], Resources.xml36);
                        SetButtonFace(MyTask.ImpExpPanelID, ImpExpButtonArray[2], Resources.Web36);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the generic dictionary form on table tclient. Its title is the clicked item's
        /// text, since a ToolStripMenuItem's ToString returns its Text.
        /// </summary>
        private void ClientMenuItem_Click(object sender, EventArgs e)
        {
            MSF.ACH = PACH;
            using (FormManual frm = new FormManual(sender.ToString(), "tclient"))
            {
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Dictionary form on table tdocname, titled with the menu text.
        /// </summary>
        private void DocNameMenuItem_Click(object sender, EventArgs e)
        {
            MSF.ACH = PACH;
            using (FormManual frm = new FormManual(sender.ToString(), "tdocname"))
            {
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Dictionary form on table tdocissueorgan, titled with the menu text.
        /// </summary>
        private void IssueOrganMenuItem_Click(object sender, EventArgs e)
        {
            MSF.ACH = PACH;
            using (FormManual frm = new FormManual(sender.ToString(), "tdocissueorgan"))
            {
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Returns silently when no engineer exists, since the form is built from PACH.Enginer.
        /// </summary>
        private void EngineMenuItem_Click(object sender, EventArgs e)
        {
            if (PACH?.Enginer == null)
            {
                return;
            }
            MSF.ACH = PACH;
            using (FormEngine frm = new FormEngine(PACH.Enginer))
            {
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Dictionary form on table tutilization_doc.
        /// </summary>
        private void UtilizationMenuItem_Click(object sender, EventArgs e)
        {
            MSF.ACH = PACH;
            using (FormManual frm = new FormManual(sender.ToString(), "tutilization_doc"))
            {
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Opens the geodetic base form modally after pointing MSF.ACH at this task.
        /// </summary>
        private void GeoBasesMenuItem_Click(object sender, EventArgs e)
        {
            MSF.ACH = PACH;
            using (FrmGeoBases frm = new FrmGeoBases())
            {
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Dictionary form on table tcoordsystem.
        /// </summary>
        private void CoordSysMenuItem_Click(object sender, EventArgs e)
        {
            MSF.ACH = PACH;
            using (FormManual frm = new FormManual(sender.ToString(), "tcoordsystem"))
            {
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Dictionary form on table tformula.
        /// </summary>
        private void FormulaMenuItem_Click(object sender, EventArgs e)
        {
            MSF.ACH = PACH;
            using (FormManual frm = new FormManual(sender.ToString(), "tformula"))
            {
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Dictionary form on table topred, titled with the sender's text.
        /// </summary>
        private void OpredMenuItem_Click(object sender, EventArgs e)
        {
            MSF.ACH = PACH;
            using (FormManual frm = new FormManual(sender.ToString(), "topred"))
            {
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Dictionary form on table tdevicekit_v3.
        /// </summary>
        private void DeviceKitMenuItem_Click(object sender, EventArgs e)
        {
            MSF.ACH = PACH;
            using (FormManual frm = new FormManual(sender.ToString(), "tdevicekit_v3"))
            {
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Dictionary form on table tdocument with the default mode.
        /// </summary>
        private void documentsMenuItem_Click(object sender, EventArgs e)
        {
            MSF.ACH = PACH;
            using (FormManual frm = new FormManual(sender.ToString(), "tdocument"))
            {
                frm.ShowDialog();
            }
        }
        /// <summary>
        /// Same table as the documents dictionary, opened with mode argument 2.
        /// </summary>
        private void srzuonkptMenuItem_Click(object sender, EventArgs e)
        {
            MSF.ACH = PACH;
            using (FormManual frm = new FormManual(sender.ToString(), "tdocument", 2))
            {
                frm.ShowDialog();
            }
        }
        /// <summary>
        /// The search dialog returns the found object in frm.OBJ on DialogResult.Yes. Its type
        /// decides which shared MSF slot is set and which form opens; zone maps open with isSave
        /// true here. Any other result, or an object of another type, opens nothing.
        /// </summary>
        public void CmSearch()
        {
            MSF.ACH = PACH;
            using (FrmSearch frm = new FrmSearch())
            {
                if (frm.ShowDialog() == DialogResult.Yes)
                {
                    #region меп
                    // Setting the MSF slot first lets the opened form read the found plan from the
                    // shared state.
                    if (frm.OBJ is ClassGround)
                    {
                        MSF.Ground = frm.OBJ as ClassGround;
                        if (MSF.Ground != null)
                        {
                            CallFrmMegPlan();
                        }
                    }
                    #endregion
                    #region тп
                    else if (frm.OBJ is MainDll.TP.ClassTP)
                    {
                        MSF.TechPlan = frm.OBJ as MainDll.TP.ClassTP;
                        if (MSF.TechPlan != null)
                        {
                            CallFrmTechPlan();
                        }
                    }
                    #endregion
                    #region кп
                    else if (frm.OBJ is MainDll.KP.ClassZones)
                    {
                        MSF.Zones = frm.OBJ as MainDll.KP.ClassZones;
                        if (MSF.Zones != null)
                        {
                            CallFrmKartaPlan(true);
                        }
                    }
                    #endregion
                }
            }
        }

        public void CmInfoTask()
        {
            using (AboutBox1 frm = new AboutBox1(AssemblyTitle, AssemblyCopyright))
            {
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Uses the title attribute when it is present and non-empty. Otherwise it uses the
        /// assembly file name without extension, e.g. a CodeBase ending in /IxroTor.dll gives
        /// IxroTor.
        /// </summary>
        public string AssemblyTitle
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    if (!string.IsNullOrEmpty(titleAttribute.Title))
                    {
                        return titleAttribute.Title;
                    }
                }
                return Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        public string AssemblyVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }
        /// <summary>
        /// Empty string when the product attribute is absent; the constructor passes the result to
        /// MSF.
        /// </summary>
        public string AssemblyProduct
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length == 0)
                {
                    return string.Empty;
                }
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }
        public string AssemblyCopyright
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length == 0)
                {
                    return string.Empty;
                }
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }

        //Объединить в многоконтурный участок
        public void CmObjMer()
        {
            // Needs a selection. Yes tags every selected object with one new GUID as the object id
            // (a multi-contour object), and No tags them with it as the part id. Each object gets
            // a running index 1, 2, 3 and so on. Cancel leads to the merge-into-one question
            // below.
            if (MapAccess.mapTotalSeekObjectCount(HMap) != 0)
            {
                DialogResult result = MessageBox.Show("Для создания \"Многоконтурного\" объекта нажмите \"Да\"\n\nДля создания \"Многоконтурной\" части нажмите \"Нет\"\n\nИначе нажмите \"Отмена\"\n", "Внимание!!!", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                if (result != DialogResult.Cancel)
                {
                    bool flagMulti = result == DialogResult.Yes;
                    int objH = MapAccess.mapCreateObject(HMap, 1, KIND.IDFLOAT2, 0);
                    try
                    {
                        // One GUID is shared by all selected objects in this run. This local hides
                        // the ObjectGUID field.
                        Guid ObjectGUID = Guid.NewGuid();
                        int sem_ind = 0;
                        for (SEEKTYPE stype = SEEKTYPE.FIRST; MapAccess.mapTotalSeekObject(HMap, objH, stype) != 0; stype = SEEKTYPE.NEXT)
                        {
                            if (flagMulti)
                            {
                                MPLF.SetSemantic(objH, ObjType.otNone, 0, ObjectGUID, Guid.Empty, Guid.Empty, ++sem_ind);
                            }
                            else
                            {
                                MPLF.SetSemantic(objH, ObjType.otNone, 0, Guid.Empty, ObjectGUID, Guid.Empty, ++sem_ind);
                            }
                        }
                    }
                    finally
                    {
                        MapAccess.mapFreeObject(objH);
                    }
                }
                else if (MessageBox.Show("Объединить в \"Общий\" объект?", "Внимание!!!", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                {
                    // Merging into a single object: the excode and locality come from the first
                    // selected object, all borders are merged, the originals are optionally
                    // deleted and a new object is built from the merged polygons.
                    int excode = 0;
                    OBJLOCAL ol = OBJLOCAL.ALL;
                    // Needs at least two selected objects; with only one, nothing happens after
                    // the question.
                    if (MapAccess.mapTotalSeekObjectCount(HMap) > 1)
                    {
                        MainDll.general.ClassBorder ClipBorder = new MainDll.general.ClassBorder();
                        int objH = MapAccess.mapCreateObject(HMap, 1, KIND.IDFLOAT2, 0);
                        try
                        {
                            for (SEEKTYPE stype = SEEKTYPE.FIRST; MapAccess.mapTotalSeekObject(HMap, objH, stype) != 0; stype = SEEKTYPE.NEXT)
                            {
                                if (excode == 0)
                                    excode = MapAccess.mapObjectExcode(objH);
                                if (ol == OBJLOCAL.ALL)
                                    ol = MapAccess.mapObjectLocal(objH);
                                ClipBorder.Merge(MPLF.CreateMultiContour(objH, false));
                            }
                        }
                        finally
                        {
                            MapAccess.mapFreeObject(objH);
                        }

                        // Deletion happens after the borders have been read into ClipBorder, so
                        // the merged geometry survives the removal of the originals.
                        if (MessageBox.Show("Удалить \"Одиночные\" объекты?", "Внимание!!!", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                        {
                            objH = MapAccess.mapCreateObject(HMap, 1, KIND.IDFLOAT2, 0);
                            try
                            {
                                for (SEEKTYPE stype = SEEKTYPE.FIRST; MapAccess.mapTotalSeekObject(HMap, objH, stype) != 0; stype = SEEKTYPE.NEXT)
                                {
                                    MapAccess.mapDeleteObject(objH);
                                }
                            }
                            finally
                            {
                                MapAccess.mapFreeObject(objH);
                            }
                        }

                        // An empty merge result creates no object, even if the originals were
                        // deleted.
                        if (!ClipBorder.Empty)
                        {
                            objH = MapAccess.mapCreateObject(HMap, 1, KIND.IDFLOAT2, 0);
                            try
                            {
                                int subject = 0;
                                // Polygon k goes into subject k. The points of polygon 0 fill
                                // subject 0, and after every polygon but the last a new subject is
                                // created. For example, 3 polygons give subjects 0, 1 and 2 with
                                // two mapCreateSubject calls.
                                for (int iCnt = 0; iCnt < ClipBorder.PolyCount; iCnt++)
                                {
                                    for (int iPnt = 0; iPnt < ClipBorder.Polys[iCnt].PointCount; iPnt++)
                                    {
                                        MapAccess.mapAppendPointPlane(objH, ClipBorder.Polys[iCnt].Points[iPnt].Coord, subject);
                                    }

                                    if (iCnt < ClipBorder.PolyCount - 1)
                                    {
                                        MapAccess.mapCreateSubject(objH);
                                        subject++;
                                    }
                                }
                                // The new object is registered as an area object with the first
                                // object's excode, which stays 0 if none was read, and is then
                                // committed.
                                MapAccess.mapRegisterObject(objH, excode, OBJLOCAL.SQUARE);
                                MapAccess.mapCommitObject(objH);
                            }
                            finally
                            {
                                MapAccess.mapFreeObject(objH);
                            }
                        }
                    }
                }
            }
        }

        //Проверить стадию выполнения электронных заявок МП
        public void CmCheckEMP()
        {
            // Request queue viewer for boundary plan submissions, built from the engineer held by
            // PACH.
            MSF.ACH = PACH;
            using (MainDll.WebClient.FormWebClientEvents frm = new MainDll.WebClient.FormWebClientEvents(PACH.Enginer, ReqType.Queue_MP))
            {
                frm.ShowDialog();
            }
        }

        //Проверить стадию выполнения электронных заявок ТП
        public void CmCheckETP()
        {
            // Request queue viewer for tech plan submissions.
            MSF.ACH = PACH;
            using (MainDll.WebClient.FormWebClientEvents frm = new MainDll.WebClient.FormWebClientEvents(PACH.Enginer, ReqType.Queue_TP))
            {
                frm.ShowDialog();
            }
        }

        //Импортировать с кадастровые сведения ГКН в XML формате
        public void CmObjXML()
        {
            // Imports one or more cadastral XML files and gathers cadastral records, other objects
            // and building sources. It unites the frames of every non-empty border and centres the
            // map point selection on the result. Any exception is logged under "CmObjXML".
            try
            {
                MSF.ACH = PACH;
                using (OpenFileDialog dlg = new OpenFileDialog()
                {
                    Filter = "Сведения ГКН в XML формате|*.xml",
                    Multiselect = true
                })
                {
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        // ClassWait is held for the whole import and disposed at the end of the
                        // block.
                        using (new ClassWait())
                        {
                            List<MainDll.general.ClassCadastral> Cadastral = new List<MainDll.general.ClassCadastral>();
                            List<MainDll.general.ClassOtherObject> OtherObject = new List<MainDll.general.ClassOtherObject>();
                            List<MainDll.TP.ClassSourceOKS> Sources = new List<MainDll.TP.ClassSourceOKS>();
                            DFrame frame = new DFrame();
                            foreach (string file in dlg.FileNames)
                            {
                                MainDll.XML.Import_GKN GKN = new MainDll.XML.Import_GKN(file);
                                GKN.ImportFromXML(true);
                                // Null or empty lists from a file are skipped, so one file without
                                // a section does not stop the others.
                                if (GKN.Cadastrals != null && GKN.Cadastrals.Count > 0)
                                {
                                    Cadastral.AddRange(GKN.Cadastrals);
                                }
                                if (GKN.OtherObject != null && GKN.OtherObject.Count > 0)
                                {
                                    OtherObject.AddRange(GKN.OtherObject);
                                }
                                if (GKN.Sources != null && GKN.Sources.Count > 0)
                                {
                                    Sources.AddRange(GKN.Sources);
                                }
                            }
                            if (Cadastral.Count > 0)
                            {
                                foreach (MainDll.general.ClassCadastral item in Cadastral)
                                {
                                    if (!item.Border.Empty)
                                    {
                                        frame.Unite(item.Border.Frame);
                                    }
                                }
                            }
                            if (OtherObject.Count > 0)
                            {
                                foreach (MainDll.general.ClassOtherObject item in OtherObject)
                                {
                                    if (!item.Border.Empty)
                                    {
                                        frame.Unite(item.Border.Frame);
                                    }
                                }
                            }
                            if (Sources.Count > 0)
                            {
                                foreach (MainDll.TP.ClassSourceOKS item in Sources)
                                {
                                    if (!item.Border.Empty)
                                    {
                                        // Sources call DraftFromPlane(true) before their frame
                                        // joins the union; cadastral records and other objects are
                                        // used as read.
                                        item.DraftFromPlane(true);
                                        frame.Unite(item.Border.Frame);
                                    }
                                }
                            }

                            // If no file gave a non-empty border, the frame stays empty and the
                            // map is not moved.
                            if (!frame.Empty)
                            {
                                PACH.SelectPointOnPlan(frame.Centre);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MSF.WriteError("CmObjXML", ex);
            }
        }

        //Запросы ГКН
        public void CmGKN()
        {
            #region меню
            // Shows a four-item request menu at the cursor. Each item opens its own request form
            // and then the sending form.
            ContextMenuStrip mainMenu = new ContextMenuStrip();

            ToolStripMenuItem kvzuMenuItem = new ToolStripMenuItem("Кадастровая выписка ЗУ");
            kvzuMenuItem.Click += kvzuMenuItem_Click;

            ToolStripMenuItem kpzuMenuItem = new ToolStripMenuItem("Кадастровый паспорт");
            kpzuMenuItem.Click += kpzuMenuItem_Click;

            ToolStripMenuItem kszuMenuItem = new ToolStripMenuItem("Справка о кадастровой стоимости ЗУ");
            kszuMenuItem.Click += kszuMenuItem_Click;

            ToolStripMenuItem kptMenuItem = new ToolStripMenuItem("Кадастровый план территории");
            kptMenuItem.Click += kptMenuItem_Click;

            mainMenu.Items.Add(kvzuMenuItem);
            mainMenu.Items.Add(kpzuMenuItem);
            mainMenu.Items.Add(kszuMenuItem);
            mainMenu.Items.Add(kptMenuItem);

            mainMenu.Show(Cursor.Position);  // меню в стандартном месте
            #endregion
        }
        //Кадастровый план территории
        private void kptMenuItem_Click(object sender, EventArgs e)
        {
            // On OK, packs the request type, GknType.gt_kpt_v05, and the zip file name and number
            // from the form into a ClassRequestTemp, then opens the sending form with it.
            using (MainDll.WebClient.FormRequestKPT frm = new MainDll.WebClient.FormRequestKPT(PACH.Enginer))
            {
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    MainDll.WebClient.ClassRequestTemp tmp = new MainDll.WebClient.ClassRequestTemp();
                    tmp.Type = ReqType.Request_GKN;
                    tmp.Gkn = GknType.gt_kpt_v05;
                    tmp.ZipFileName = frm.FileName;
                    tmp.Number = frm.Number;
                    using (MainDll.WebClient.FrmWebClientRequest frmWeb = new MainDll.WebClient.FrmWebClientRequest(PACH.Enginer, tmp))
                    {
                        frmWeb.ShowDialog();
                    }
                }
            }
        }
        //Справка о кадастровой стоимости ЗУ
        private void kszuMenuItem_Click(object sender, EventArgs e)
        {
            // Same flow with GknType.gt_voks_v10 and the cadastral value request form.
            using (MainDll.WebClient.FormRequestKS frm = new MainDll.WebClient.FormRequestKS(PACH.Enginer))
            {
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    MainDll.WebClient.ClassRequestTemp tmp = new MainDll.WebClient.ClassRequestTemp();
                    tmp.Type = ReqType.Request_GKN;
                    tmp.Gkn = GknType.gt_voks_v10;
                    tmp.ZipFileName = frm.FileName;
                    tmp.Number = frm.Number;
                    using (MainDll.WebClient.FrmWebClientRequest frmWeb = new MainDll.WebClient.FrmWebClientRequest(PACH.Enginer, tmp))
                    {
                        frmWeb.ShowDialog();
                    }
                }
            }
        }
        //Кадастровый паспорт ЗУ
        private void kpzuMenuItem_Click(object sender, EventArgs e)
        {
            // Same flow with GknType.gt_kpzu_v05 and the passport request form.
            using (MainDll.WebClient.FormRequestKP frm = new MainDll.WebClient.FormRequestKP(PACH.Enginer))
            {
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    MainDll.WebClient.ClassRequestTemp tmp = new MainDll.WebClient.ClassRequestTemp();
                    tmp.Type = ReqType.Request_GKN;
                    tmp.Gkn = GknType.gt_kpzu_v05;
                    tmp.ZipFileName = frm.FileName;
                    tmp.Number = frm.Number;
                    using (MainDll.WebClient.FrmWebClientRequest frmWeb = new MainDll.WebClient.FrmWebClientRequest(PACH.Enginer, tmp))
                    {
                        frmWeb.ShowDialog();
                    }
                }
            }
        }
        //Кадастровая выписка ЗУ
        private void kvzuMenuItem_Click(object sender, EventArgs e)
        {
            // Same flow with GknType.gt_kvzu_v10; this one passes an extra argument 0 to the
            // sending form.
            using (MainDll.WebClient.FormRequestKV frm = new MainDll.WebClient.FormRequestKV(PACH.Enginer))
            {
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    MainDll.WebClient.ClassRequestTemp tmp = new MainDll.WebClient.ClassRequestTemp();
                    tmp.Type = ReqType.Request_GKN;
                    tmp.Gkn = GknType.gt_kvzu_v10;
                    tmp.ZipFileName = frm.FileName;
                    tmp.Number = frm.Number;
                    using (MainDll.WebClient.FrmWebClientRequest frmWeb = new MainDll.WebClient.FrmWebClientRequest(PACH.Enginer, tmp, 0))
                    {
                        frmWeb.ShowDialog();
                    }
                }
            }
        }
        //Проверить стадию выполнения электронных заявок ГКН
        public void CmCheckGKN()
        {
            // Request queue viewer for GKN requests; unlike the MP and TP viewers, it does not set
            // MSF.ACH first.
            using (MainDll.WebClient.FormWebClientEvents frm = new MainDll.WebClient.FormWebClientEvents(PACH.Enginer, ReqType.Request_GKN))
            {
                frm.ShowDialog();
            }
        }
        //Помещения
        public void CmFlat()
        {
            // Opens the tproperty dictionary with mode 0 under the title Помещения. CmTP and CmIA
            // open the same table with the default mode and with mode 2.
            MSF.ACH = PACH;
            using (FormManual frm = new FormManual("Помещения", "tproperty", 0))
            {
                frm.ShowDialog();
            }
        }

        //Техпланы
        public void CmTP()
        {
            // tproperty dictionary with the default mode, titled Техпланы.
            MSF.ACH = PACH;
            using (FormManual frm = new FormManual("Техпланы", "tproperty"))
            {
                frm.ShowDialog();
            }
        }

        //Актов обследования
        public void CmIA()
        {
            // tproperty dictionary with mode 2, titled Акты обследования.
            MSF.ACH = PACH;
            using (FormManual frm = new FormManual("Акты обследования", "tproperty", 2))
            {
                frm.ShowDialog();
            }
        }

        //Границ
        public void CmBound()
        {
            // tzone dictionary titled Границы.
            MSF.ACH = PACH;
            using (FormManual frm = new FormManual("Границы", "tzone"))
            {
                frm.ShowDialog();
            }
        }

        //Закрыть
        private void CmClose()
        {
            // Quit is wrapped so that a failure while closing is logged under "CmClose" instead of
            // reaching the host.
            try
            {
                Quit();
            }
            catch (Exception e)
            {
                MSF.WriteError("CmClose", e);
            }
        }

        /// <summary>
        /// Resets the map for a new session. It deletes the temp map file for typemap, makes the
        /// map's own site editable and visible, reopens the sites in HMaps, clears the selection,
        /// shows the main panel and restarts CMB_START, which GetAction routes to CmStart.
        /// </summary>
        public void StartAction()
        {
            MPLF.MapDeleteFile(MSF.TempPath, typemap);
            // Each flag is changed only when it is off; HMap is passed as both the map and the
            // site.
            if (MapAccess.mapGetSiteEditFlag(HMap, HMap) == 0)
            {
                MapAccess.mapSetSiteEditFlag(HMap, HMap, 1);
            }
            if (MapAccess.mapGetSiteViewFlag(HMap, HMap) == 0)
            {
                MapAccess.mapSetSiteViewFlag(HMap, HMap, 1);
            }
            MPLF.OpenSiteForMap(HMap, HMaps);
            HMaps = null;
            // The selection is cleared before the restart, so CMB_EDIT_MERGE afterwards starts a
            // contour-picking action instead of merging at once.
            MapWindow.ClearSelect();
            visibleMainPanel = true;
            RestartAction(CMB_START);
            MapWindow.UpdateWindow();
        }

        /// <summary>
        /// Restarts the map object selection action registered under CMB_DRAFTSAVE.
        /// </summary>
        public void StartSelectObjectsOnMap()
        {
            RestartAction(CMB_DRAFTSAVE);
        }
        /// <summary>
        /// Restarts the contour selection action registered under CMB_SELECT_CONTOURS.
        /// </summary>
        public void StartSelectContoursOnMap()
        {
            RestartAction(CMB_SELECT_CONTOURS);
        }

        /// <summary>
        /// Writes the tech plan id and the parent GUID onto the object, then returns its existing
        /// sub-object GUID, or a new one when the semantic is missing or does not parse (text "abc"
        /// is replaced). The object is committed, so repeated calls keep returning the same sub
        /// GUID.
        /// </summary>
        public Guid GetSubObjectGUID(int aObj, int tpID, Guid objGuid)
        {
            MapAccess.mapSemanticUpdate(aObj, MSF.miTechPlanID, tpID.ToString());
            MapAccess.mapSemanticUpdate(aObj, MSF.miParID(MSF.semVersion), objGuid.ToString());
            Guid gid = Guid.Empty;
            int sem1 = MapAccess.mapSemanticNumber(aObj, MSF.miSubParID(MSF.semVersion));
            if (sem1 == 0 || !Guid.TryParse(MapAccess.netSemanticValue(aObj, sem1), out gid))
            {
                gid = Guid.NewGuid();
                MapAccess.mapSemanticUpdate(aObj, MSF.miSubParID(MSF.semVersion), gid.ToString());
            }
            MapAccess.mapCommitObject(aObj);
            return gid;
        }
        /// <summary>
        /// Writes the tech plan id and returns the object GUID already stored on the object, or a
        /// new one written in its place when it is missing or unparsable; the object is committed
        /// either way.
        /// </summary>
        public Guid GetObjectGUID(int aObj, int tpID)
        {
            MapAccess.mapSemanticUpdate(aObj, MSF.miTechPlanID, tpID.ToString());
            Guid gid = Guid.Empty;
            int sem1 = MapAccess.mapSemanticNumber(aObj, MSF.miParID(MSF.semVersion));
            if (sem1 == 0 || !Guid.TryParse(MapAccess.netSemanticValue(aObj, sem1), out gid))
            {
                gid = Guid.NewGuid();
                MapAccess.mapSemanticUpdate(aObj, MSF.miParID(MSF.semVersion), gid.ToString());
            }
            MapAccess.mapCommitObject(aObj);
            return gid;
        }

        /// <summary>
        /// Returns the tech plan row id for a map object. It uses the id stored in its semantic if
        /// the tproperty row exists, returns 0 if that row is missing, or creates a new row after
        /// the user picks object and work type. o and w are set only on the new-row path, which
        /// CheckObjectTP uses to tell new from existing.
        /// </summary>
        public int GetTechPlanID(int aObj, ref ObjType o, ref WorkTypeTP w)
        {
            #region Получение TechPlanID
            int id = 0;
            int sem1 = MapAccess.mapSemanticNumber(aObj, MSF.miTechPlanID);
            // A semantic holding 0 falls through to the new-row path below, like a missing one.
            if (sem1 > 0)
            {
                id = MapAccess.netSemanticLongValue(aObj, sem1);
                if (MSF.SelectObjByID("ID", "tproperty", id) == null)
                {
                    if (MSF.IsConnect)
                    {
                        MSF.logWriter(string.Format("Запись ID = {0} в БД отсутствует", id));
                    }
                    else
                    {
                        MSF.logWriter("Подключение к БД отсутствует");
                    }
                    return 0;
                }
            }
            #endregion
            if (id == 0)
            {
                #region опредение типа объекта тп
                ObjType objType = ObjType.otNone;
                int ExCode = MapAccess.mapObjectExcode(aObj);
                // Excodes not listed leave the type as otNone, which is passed to the form as its
                // starting choice.
                switch (ExCode)
                {
                    case 20000001:
                        objType = ObjType.otBuildRecord;// строение
                        break;
                    case 20001001:
                        objType = ObjType.otConstructionRecord; //сооружение
                        break;
                    case 20002001:
                        objType = ObjType.otUndoneRecord; //незаконченный объект
                        break;
                }
                #endregion
                using (FormGetPropertyType frm = new FormGetPropertyType(objType))
                {
                    #region определение вида работ
                    // Cancel returns 0 and leaves o and w unchanged.
                    if (frm.ShowDialog() == DialogResult.OK)
                    {
                        o = frm.objType;
                        w = frm.workType;
                        // The insert returns the new sequence id. It stores the engineer's SNILS
                        // and the chosen object type as its int value.
                        id = MSF.SelectSeq("insert into tproperty (SNILS, TYPE) values (:0, :1)"
                                , PACH.Enginer.ShotSnils
                                , (int)o);
                    }
                    #endregion
                }
            }
            return id;
        }

        /// <summary>
        /// Loads or creates the tech plan for a picked object in MSF.TechPlan. Default o and w
        /// (otNone, ppNone) mean an existing plan is loaded. Any other pair means a new plan is set
        /// up with one building, construction or unfinished object keyed by the map object's GUID,
        /// then saved. A zero id leaves MSF.TechPlan untouched.
        /// </summary>
        public void CheckObjectTP(int aObj)
        {
            WorkTypeTP w = WorkTypeTP.ppNone;
            ObjType o = ObjType.otNone;
            int TechPlanID = GetTechPlanID(aObj, ref o, ref w);
            if (TechPlanID != 0)
            {
                MSF.ACH = PACH;
                using (new ClassWait())
                {
                    // Both must still be the defaults set above; a chosen type with ppNone work
                    // still takes the new-plan branch.
                    if (o == ObjType.otNone && w == WorkTypeTP.ppNone)
                    {
                        MSF.TechPlan = MainDll.TP.ClassTP.Create(TechPlanID, true);
                    }
                    else
                    {
                        #region инициализация
                        MSF.TechPlan = new MainDll.TP.ClassTP();
                        MSF.TechPlan.NewInit(TechPlanID, PACH.Enginer.ShotSnils, o, w);

                        Guid GUID = GetObjectGUID(aObj, TechPlanID);
                        switch (o)
                        {
                            case ObjType.otBuildRecord:
                                MainDll.TP.ClassBuilding build = new MainDll.TP.ClassBuilding(MSF.TechPlan.ID, GUID);
                                MSF.TechPlan.Buildings.Add(build);
                                // After Add, the object is found again by GUID and initialised
                                // through the list entry with the work type.
                                int nBuild = MSF.TechPlan.GetIndexByGuid(build.GUID);
                                MSF.TechPlan.Buildings[nBuild].NewInit(w);
                                break;
                            case ObjType.otConstructionRecord:
                                MainDll.TP.ClassConstruction construct = new MainDll.TP.ClassConstruction(MSF.TechPlan.ID, GUID);
                                MSF.TechPlan.Constructions.Add(construct);
                                int nConstruct = MSF.TechPlan.GetIndexByGuid(construct.GUID);
                                MSF.TechPlan.Constructions[nConstruct].NewInit(w);
                                break;
                            case ObjType.otUndoneRecord:
                                MainDll.TP.ClassUncompleted uncompleted = new MainDll.TP.ClassUncompleted(MSF.TechPlan.ID, GUID);
                                MSF.TechPlan.Uncompleteds.Add(uncompleted);
                                int nUncompleted = MSF.TechPlan.GetIndexByGuid(uncompleted.GUID);
                                MSF.TechPlan.Uncompleteds[nUncompleted].NewInit(w);
                                break;
                        }
                        #endregion
                        // The new plan is saved at once, so its row and object exist in the
                        // database before any form opens.
                        MSF.TechPlan.Save();
                    }
                }

                // A plan without an engine belongs to another engineer; it is dropped and logged
                // so that no form opens on it.
                if (MSF.TechPlan != null && MSF.TechPlan.Engine == null)
                {
                    MSF.TechPlan = null;
                    MSF.logWriter("Данный Технический план выполнен другим Кадастровым Инженером");
                }
            }
        }

        /// <summary>
        /// Opens the tech plan form on FormTabControlIndex, lowered to the last tab when too large.
        /// It returns true after the form closes and false if anything throws.
        /// </summary>
        public bool CallFrmTechPlan()
        {
            try
            {
                using (MainDll.FormTP frm = new MainDll.FormTP())
                {
                    // For example, index 7 with 5 tabs: 8 > 5, so the index becomes 4 and stays 4
                    // for later forms.
                    if (FormTabControlIndex + 1 > frm.tabControl.TabCount)
                    {
                        FormTabControlIndex = frm.tabControl.TabCount - 1;
                    }
                    frm.tabControl.SelectTab(FormTabControlIndex);
                    frm.ShowDialog();
                    return true;
                }
            }
            catch (Exception e)
            {
                MSF.WriteError("CallFrmTechPlan", e);
                return false;
            }
        }

        /// <summary>
        /// Same as GetSubObjectGUID, but the boundary plan id is stored under miGroundID.
        /// </summary>
        public Guid GetSubParcelGUID(int aObj, int mpID, Guid objGuid)
        {
            MapAccess.mapSemanticUpdate(aObj, MSF.miGroundID, mpID.ToString());
            MapAccess.mapSemanticUpdate(aObj, MSF.miParID(MSF.semVersion), objGuid.ToString());
            Guid gid = Guid.Empty;
            int sem1 = MapAccess.mapSemanticNumber(aObj, MSF.miSubParID(MSF.semVersion));
            if (sem1 == 0 || !Guid.TryParse(MapAccess.netSemanticValue(aObj, sem1), out gid))
            {
                gid = Guid.NewGuid();
                MapAccess.mapSemanticUpdate(aObj, MSF.miSubParID(MSF.semVersion), gid.ToString());
            }
            MapAccess.mapCommitObject(aObj);
            return gid;
        }
        /// <summary>
        /// Same as GetObjectGUID, with the boundary plan id stored under miGroundID and the parcel
        /// GUID under miParID.
        /// </summary>
        public Guid GetParcelGUID(int aObj, int mpID)
        {
            MapAccess.mapSemanticUpdate(aObj, MSF.miGroundID, mpID.ToString());
            Guid gid = Guid.Empty;
            int sem1 = MapAccess.mapSemanticNumber(aObj, MSF.miParID(MSF.semVersion));
            if (sem1 == 0 || !Guid.TryParse(MapAccess.netSemanticValue(aObj, sem1), out gid))
            {
                gid = Guid.NewGuid();
                MapAccess.mapSemanticUpdate(aObj, MSF.miParID(MSF.semVersion), gid.ToString());
            }
            MapAccess.mapCommitObject(aObj);
            return gid;
        }

        /// <summary>
        /// Finds the boundary plan row for an object. It tries the ground id semantic first, then
        /// the older parcel id semantic through tparcel.GROUND_ID; the second path sets ver4. A
        /// stored ground id with no row returns 0, while finding no id at all creates a new row and
        /// sets isNew.
        /// </summary>
        public int GetGroundID(int aObj, ref bool isNew, ref bool ver4)
        {
            int id = 0;
            #region Получение GroundID
            int sem1 = MapAccess.mapSemanticNumber(aObj, MSF.miGroundID);
            if (sem1 > 0)
            {
                id = MapAccess.netSemanticLongValue(aObj, sem1);
                if (MSF.SelectObjByID("ID", "tground", id) == null)
                {
                    if (MSF.IsConnect)
                    {
                        MSF.logWriter(string.Format("Запись ID = {0} в БД отсутствует", id));
                    }
                    else
                    {
                        MSF.logWriter("Подключение к БД отсутствует");
                    }
                    return 0;
                }
            }
            else
            {
                // For example, with no ground semantic but old parcel 15 whose tparcel row names
                // ground 7, id 7 is checked in tground and ver4 becomes true. If tparcel gives no
                // positive id, a new ground row is made below.
                sem1 = MapAccess.mapSemanticNumber(aObj, MSF.miOldParID);
                if (sem1 > 0)
                {
                    long parID = MapAccess.netSemanticLongValue(aObj, sem1);
                    id = MSF.SelectInt32("select GROUND_ID from tparcel where ID = :0", parID);
                    if (id > 0)
                    {
                        if (MSF.SelectObjByID("ID", "tground", id) == null)
                        {
                            if (MSF.IsConnect)
                            {
                                MSF.logWriter(string.Format("Запись ID = {0} в БД отсутствует", id));
                            }
                            else
                            {
                                MSF.logWriter("Подключение к БД отсутствует");
                            }
                            return 0;
                        }
                        ver4 = true;
                    }
                    else
                    {
                        id = 0;
                        if (MSF.IsConnect)
                        {
                            MSF.logWriter(string.Format("Запись ID = {0} в БД отсутствует", parID));
                        }
                        else
                        {
                            MSF.logWriter("Подключение к БД отсутствует");
                        }
                    }
                }
            }
            #endregion
            // Reached when no semantic gave an id; a new tground row carrying the engineer's SNILS
            // is inserted and its sequence id returned.
            if (id == 0)
            {
                isNew = true;
                id = MSF.SelectSeq("insert into tground (SNILS) values (:0)", PACH.Enginer.ShotSnils);
            }
            return id;
        }

        /// <summary>
        /// Sets MSF.Ground for a picked object. New plans get one parcel, or for a part a fresh
        /// parent parcel plus the part, and are saved. Existing plans are loaded, then upgraded
        /// from version 4 or have their GUIDs rewritten when found through the older parcel id.
        /// MSF.Ground is null after any failure.
        /// </summary>
        public void CheckObjectMP(int aObj, ObjType type)
        {
            try
            {
                // Cleared first so that a failed lookup never leaves the previous plan in place.
                MSF.Ground = null;
                bool isNew = false;
                bool ver4 = false;
                int GroundID = GetGroundID(aObj, ref isNew, ref ver4);
                if (GroundID == 0)
                {
                    return;
                }

                MSF.ACH = PACH;
                using (new ClassWait())
                {
                    if (isNew)
                    {
                        MSF.Ground = new MainDll.MP.ClassGround();
                        MSF.Ground.NewInit(GroundID, PACH.Enginer.ShotSnils);
                        switch (type)
                        {
                            case ObjType.otParcel:
                                Guid GUID = GetParcelGUID(aObj, MSF.Ground.ID);
                                ClassParcel parcel = new ClassParcel(MSF.Ground.ID, GUID);
                                MSF.Ground.Parcels.Add(parcel);
                                break;
                            case ObjType.otSubParcel:
                                // A part needs an owner: a new parent GUID is made and written
                                // with the part's GUID onto the object, and parcel 0 is created
                                // for it to hold the part.
                                Guid parGUID = Guid.NewGuid();
                                Guid subGUID = GetSubParcelGUID(aObj, MSF.Ground.ID, parGUID);
                                ClassParcel par = new ClassParcel(MSF.Ground.ID, parGUID);
                                MSF.Ground.Parcels.Add(par);
                                //SubParcels
                                ClassSubParcel subParcel = new ClassSubParcel(MSF.Ground.ID, parGUID, subGUID);
                                MSF.Ground.Parcels[0].SubParcels.Add(subParcel); //owner
                                break;
                        }
                        MSF.Ground.Save();
                    }
                    else
                    {
                        MSF.Ground = MainDll.MP.ClassGround.Create(GroundID, true);
                        if (MSF.Ground != null)
                        {
                            // A version-4 plan is upgraded; an upgrade that leaves Version at 0
                            // aborts with no plan.
                            if (MSF.Ground.Version == 4)
                            {
                                MSF.Ground.UpdateVersion();
                                if (MSF.Ground.Version == 0)
                                {
                                    MSF.Ground = null;
                                    return;
                                }
                            }
                            else if (ver4)
                            {
                                // Plans reached through the older parcel id have every parcel
                                // GUID, and every part GUID where parts exist, updated through
                                // MSF.ACH.
                                for (int i = 0; i < MSF.Ground.Parcels.Count; i++)
                                {
                                    MSF.ACH.UpdateParcelGUID(MSF.Ground.Parcels[i]);
                                    if (MSF.Ground.Parcels[i].SubParcelsSpecified)
                                    {
                                        for (int j = 0; j < MSF.Ground.Parcels[i].SubParcels.Count; j++)
                                        {
                                            MSF.ACH.UpdateSubParcelGUID(MSF.Ground.Parcels[i].SubParcels[j]);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // A plan without an engine belongs to another engineer; it is dropped and logged.
                if (MSF.Ground != null && MSF.Ground.Engine == null)
                {
                    MSF.Ground = null;
                    MSF.logWriter("Данный Межевой план выполнен другим Кадастровым Инженером");
                }
            }
            catch (Exception e)
            {
                MSF.WriteError("CheckObjectMP", e);
            }
        }

        /// <summary>
        /// Opens the boundary plan form with the same tab lowering as CallFrmTechPlan. It returns
        /// true after the form closes and false on an exception.
        /// </summary>
        public bool CallFrmMegPlan()
        {
            try
            {
                using (MainDll.MP.FormMegPlan frm = new MainDll.MP.FormMegPlan())
                {
                    if (FormTabControlIndex + 1 > frm.tabControl.TabCount)
                    {
                        FormTabControlIndex = frm.tabControl.TabCount - 1;
                    }
                    frm.tabControl.SelectTab(FormTabControlIndex);
                    frm.ShowDialog();
                    return true;
                }
            }
            catch (Exception e)
            {
                MSF.WriteError("CallFrmMegPlan", e);
                return false;
            }
        }

        /// <summary>
        /// Writes the zone map id, then returns the contour GUID already on the object, or a new
        /// one written in its place when it is missing or unparsable, and commits.
        /// </summary>
        public Guid GetZoneConturGUID(int aObj, int zonesID)
        {
            MapAccess.mapSemanticUpdate(aObj, MSF.miZONESID, zonesID.ToString());
            Guid gid = Guid.Empty;
            int sem1 = MapAccess.mapSemanticNumber(aObj, MSF.miZoneGUID);
            if (sem1 == 0 || !Guid.TryParse(MapAccess.netSemanticValue(aObj, sem1), out gid))
            {
                gid = Guid.NewGuid();
                MapAccess.mapSemanticUpdate(aObj, MSF.miZoneGUID, gid.ToString());
            }
            MapAccess.mapCommitObject(aObj);
            return gid;
        }

        /// <summary>
        /// Returns the zone map id stored on the object if its tzone row exists, or 0 if the row is
        /// missing. With no stored id and an engineer certificate, it asks for the zone type and
        /// inserts a new row; choosing no type returns 0. Without a certificate, a missing id
        /// returns 0.
        /// </summary>
        public int GetZoneID(int aObj, ref bool isNew, ref ZoneType type)
        {
            int id = 0;
            #region Получение ZoneID
            int sem1 = MapAccess.mapSemanticNumber(aObj, MSF.miZONESID);
            if (sem1 > 0)
            {
                id = MapAccess.netSemanticLongValue(aObj, sem1);
                if (MSF.SelectObjByID("ID", "tzone", id) == null)
                {
                    if (MSF.IsConnect)
                    {
                        MSF.logWriter(string.Format("Запись ID = {0} в БД отсутствует", id));
                    }
                    else
                    {
                        MSF.logWriter("Подключение к БД отсутствует");
                    }
                    return 0;
                }
            }
            #endregion
            // isNew is set before the dialog, so a cancelled choice returns 0 with isNew already
            // true.
            if (PACH.Enginer.X509Cert != null && id == 0)
            {
                isNew = true;
                using (MainDll.KP.FormTypeZones frm = new MainDll.KP.FormTypeZones())
                {
                    if (frm.ShowDialog() == DialogResult.OK && frm.type != ZoneType.znNone)
                    {
                        type = frm.type;
                    }
                }
                if (type == ZoneType.znNone)
                {
                    return 0;
                }
                // The new row carries only the engineer's SNILS; the zone type goes to
                // ClassZones.Create through the ref argument.
                id = MSF.SelectSeq("insert into tzone (SNILS) values (:0)", PACH.Enginer.ShotSnils);
                // Writes the new zone ID, plus X and Y semantics set to "0", onto the object, and
                // repeats until the zone ID semantic can be read back. An insert that returned 0,
                // or a zone ID that the object's classifier does not take, leaves the loop at
                // once, and 0 is returned.
                do
                {
                    if (id == 0)
                    {
                        break;
                    }
                    if (MapAccess.mapAppendSemantic(aObj, MSF.miZONESID, id.ToString()) == 0)
                    {
                        id = 0;
                        break;
                    }
                    MapAccess.mapAppendSemantic(aObj, MSF.miXID, "0");
                    MapAccess.mapAppendSemantic(aObj, MSF.miYID, "0");
                    MapAccess.mapCommitObject(aObj);
                } while (MapAccess.mapSemanticNumber(aObj, MSF.miZONESID) == 0);
            }
            return id;
        }

        /// <summary>
        /// Turns the picked object into a zone map and returns it when it has an engine. New maps
        /// also become MSF.Zones and get the contour GUID semantics. It returns null on a missing
        /// id, a read failure, another engineer's map or an exception.
        /// </summary>
        public MainDll.KP.ClassZones CheckObjectKP(int aObj)
        {
            try
            {
                bool isNew = false;
                ZoneType type = ZoneType.znNone;
                int ZonesID = GetZoneID(aObj, ref isNew, ref type);
                if (ZonesID != 0)
                {
                    MSF.ACH = PACH;
                    MainDll.KP.ClassZones Zones = null;
                    using (new ClassWait())
                    {
                        // Create gets the id, the new flag and the chosen type together.
                        Zones = MainDll.KP.ClassZones.Create(ZonesID, isNew, type);
                        // The picked object becomes zone 0 of a new map.
                        if (isNew)
                        {
                            MSF.Zones = Zones;
                            PACH.ZoneAppendSemantic(GetZoneConturGUID(aObj, ZonesID), aObj);
                        }
                    }
                    // The engine check runs for both new and existing maps; a new map without an
                    // engine still stays in MSF.Zones.
                    if (Zones != null)
                    {
                        if (Zones.Engine != null)
                        {
                            return Zones;
                        }
                        MSF.logWriter("Данный Карта(план) выполнен другим Кадастровым Инженером");
                    }
                    else
                    {
                        MSF.logWriter("Ошибка чтения из Базы Данных");
                    }
                }
            }
            catch (Exception e)
            {
                MSF.WriteError("CheckObjectKP", e);
            }
            return null;
        }

        /// <summary>
        /// MSF.Zone takes precedence and opens the single-zone form; otherwise MSF.Zones opens the
        /// zones-to-GKN form. Each lowers FormTabControlIndex like the other plan forms. With
        /// neither set, nothing opens and true is still returned.
        /// </summary>
        public bool CallFrmKartaPlan(bool isSave)
        {
            try
            {
                MSF.ACH = PACH;
                if (MSF.Zone != null)
                {
                    using (MainDll.KP.FormZone frm = new MainDll.KP.FormZone(isSave))
                    {
                        if (FormTabControlIndex + 1 > frm.tabControl.TabCount)
                        {
                            FormTabControlIndex = frm.tabControl.TabCount - 1;
                        }
                        frm.tabControl.SelectTab(FormTabControlIndex);
                        frm.ShowDialog();
                    }
                }
                else if (MSF.Zones != null)
                {
                    using (MainDll.KP.FormZoneToGKN frm = new MainDll.KP.FormZoneToGKN(isSave))
                    {
                        if (FormTabControlIndex + 1 > frm.tabControl.TabCount)
                        {
                            FormTabControlIndex = frm.tabControl.TabCount - 1;
                        }
                        frm.tabControl.SelectTab(FormTabControlIndex);
                        frm.ShowDialog();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                MSF.WriteError("CallFrmKartaPlan", e);
                return false;
            }
        }

        /// <summary>
        /// Static wrapper that shows a plain message box with the given text.
        /// </summary>
        internal static void MessageBoxShow(string name)
        {
            MessageBox.Show(name);
        }

        /// <summary>
        /// A null or empty name counts as available. Otherwise the name must equal an installed
        /// printer exactly (string.Equals is ordinal and case-sensitive). A Win32Exception while
        /// listing printers is shown and gives false.
        /// </summary>
        private bool EnablePrinter(string printer)
        {
            try
            {
                if (string.IsNullOrEmpty(printer))
                {
                    return true;
                }
                foreach (string item in PrinterSettings.InstalledPrinters)
                {
                    if (printer.Equals(item))
                    {
                        return true;
                    }
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Packs the channels as 0x00BBGGRR, each cut to its low byte: RGB(255, 128, 0) = 255 +
        /// 128·256 = 33023, and RGB(256, 0, 0) gives 0.
        /// </summary>
        public int RGB(int r, int g, int b)
        {
            return (byte)r | ((byte)g << 8) | ((byte)b << 16);
        }
        #endregion
    }
}

/*
 * Entry points the host calls to create the task panel and to learn its name, panel count and
 * buttons. CreatePanTask prepares the environment on each call: it writes missing native libraries
 * from embedded resources, runs a .NET Framework check once, and picks a signing certificate,
 * either the one whose subject is remembered in the registry or one chosen in a dialog. It then
 * hooks AssemblyResolve so managed dependencies load from embedded resources, and builds a MyTask
 * whose ident is handed back to the host. Embedded blobs are decrypted with a key built by mkey
 * from the file or assembly name, then inflated. The static flags and the selected certificate
 * persist between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;

using System.Data;
using System.Data.SqlClient;
using ICSharpCode.SharpZipLib.Zip;


using System.Diagnostics;
using Microsoft.Win32;

namespace IxroTor
{
	public static class ExpTask
	{
        /// <summary>
        /// Created on the first successful task and only appended to here; utsExpPanAction walks it
        /// to find the task owning an action.
        /// </summary>
        public static List<MyTask> ListMyTask = null;
        public static string TempDirectory = string.Empty;
        public static string DllDirectory = string.Empty;
        public static string MainDllDirectory = string.Empty;
        /// <summary>
        /// certs caches the store scan, cert is the chosen certificate (the assembly resolver
        /// refuses to load anything while it is null), and selectedCert records that selection was
        /// already attempted, so later calls skip the scan and the dialog.
        /// </summary>
        public static X509Certificate2[] certs = null;
        public static X509Certificate2 cert = null;
        public static bool selectedCert = false;
        public static bool TestConnection = false;
        /// <summary>
        /// Empty turns true once a MyTask reports itself empty; from then on CreatePanTask skips
        /// all work and returns zero. Checked marks the framework check as done.
        /// </summary>
        public static bool Empty = false;
        public static bool Checked = false;

		// 1. Получение версии интерфейса(функции обязательные для интерфейса).
		public static int GetInterfaceVersion()
		{
			return 0;
		}
        //2. Создание панели с которой принцепиально работает пользователь
        public static IntPtr CreatePanTask(IntPtr aMapDoc, ref TASKPARM aParm, String aPathName)
        {
            try
            {
                // The three native libraries are written next to the host executable, each only if
                // the file is absent; a false result (writing without administrator rights) aborts
                // with zero.
                DllDirectory = System.Windows.Forms.Application.StartupPath + "\\";
                if (!OtherLoadLibrary(DllDirectory + "PConvert.dll", Properties.Resources.PConvert_dll))
                {
                    return IntPtr.Zero;
                }
                if (!OtherLoadLibrary(DllDirectory + "gpc.dll", Properties.Resources.gpc_dll))
                {
                    return IntPtr.Zero;
                }
                if (!OtherLoadLibrary(DllDirectory + "msvcr71.dll", Properties.Resources.msvcr71_dll))
                {
                    return IntPtr.Zero;
                }

                if (!Checked)
                {
                    // The flag is set before the check runs, so a failed check is not repeated:
                    // the next call goes straight on as if it had passed.
                    Checked = true;
                    if (!CheckFramework()) // Проверка  установленных версий Framework
                    {
                        return IntPtr.Zero;
                    }
                }

                if (!Empty) 
                {
                    if(!selectedCert)
                    {
                        if (certs == null)
                        {
                            certs = ExistsAndValidationCert();
                        }
                        // Set before the dialog appears; only a cancelled dialog resets it, so the
                        // next call asks again, while the "not found" path leaves it set.
                        selectedCert = true;
                        if (certs != null)
                        {
                            cert = null;
                            // ENGINE holds a certificate subject; the match is an exact,
                            // case-sensitive string comparison against each cached certificate.
                            Object s = ExpTask.GetSetting("ENGINE");
                            if (s != null)
                            {
                                String name = s.ToString();
                                if (!String.IsNullOrEmpty(name))
                                {
                                    foreach (X509Certificate2 c in certs)
                                    {
                                        if (c.Subject.Equals(name))
                                        {
                                            cert = c;
                                            break;
                                        }
                                    }
                                }
                                // A remembered subject that matches none of the certificates, or
                                // is empty, is deleted so it is not tried again; the dialog then
                                // asks for a choice.
                                if (cert == null)
                                {
                                    ExpTask.SetSetting("ENGINE", null);
                                }
                            }
                            if (cert == null)
                            {
                                using (FrmSelectCertEngine f = new FrmSelectCertEngine(certs))
                                {
                                    if (f.ShowDialog() == DialogResult.OK)
                                    {
                                        cert = f.Cert;
                                    }
                                    else
                                    {
                                        selectedCert = false;
                                        return IntPtr.Zero;
                                    }
                                }
                            }
                        }
                        else
                        {
                            MessageBox.Show("ЭЦП Кадастрового инженера не найдено, работа завершена");
                            return IntPtr.Zero;
                        }
                    }
                    // Reached on later calls when an earlier selection ended without a
                    // certificate, or when the dialog returned OK with no certificate set.
                    if (cert == null)
                    {
                        MessageBox.Show("ЭЦП Кадастрового инженера не выбрана, работа завершена");
                        return IntPtr.Zero;
                    }

                    //Подстановка недостающих сборок
                    AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(AppDomain_AssemblyResolve);
                    // Removing first keeps exactly one subscription however often CreatePanTask
                    // runs.
                    AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AppDomain_AssemblyResolve);

                    //Подготовка временной папки
                    TempDirectory = Path.GetTempPath() + "ASKI\\";
                    if (!Directory.Exists(TempDirectory))
                    {
                        Directory.CreateDirectory(TempDirectory);
                    }
                    OtherLoadLibrary(TempDirectory + "ConsoleOO2PDF.exe", Properties.Resources.ConsoleOO2PDF_exe);

                    // Получение  путя к Dll. 
                    MainDllDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\";
                    
                    // Only a non-empty task is kept and its ident returned; an empty one is
                    // disposed and blocks every later call through the Empty flag.
                    MyTask m = new MyTask(aMapDoc, aParm, aPathName);
                    if (!m.Empty)
                    {
                        if (ListMyTask == null)
                        {
                            ListMyTask = new List<MyTask>();
                        }
                        ListMyTask.Add(m);
                        return m.GetTaskIdent(); // В случае нормального выполнения возвращаем идентификатор задачи.
                    }
                    else
                    {
                        Empty = true;
                        if (m != null)
                        {
                            m.Dispose();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is shown with the message and the failing method, and the method
                // falls through to return zero.
                MessageBox.Show(String.Format("CreatePanTask: {0} - {1}", e.Message, e.TargetSite));
            }
            return IntPtr.Zero; // При ошибке возвращаем NULL
        }



		// 3. Получение имени задачи, отображаемое в менеджере задач
		public static String userGetTaskName(int alanguage)
        {
            return "модуль АС-КИ";
        }

		// 4. Получение количества панелей управления, реализуемых задачей.
		public static int userGetPanelCount()
        {
            return 1;
        }

        // 5. Получение имени панелей управления, реализуемых задачей.
        public static String userGetPanelName(int apanel, int alanguage)
        {
            return "модуль АС-КИ";
        }

		// 6. Получение количества кнопок на панели
		public static int userGetPanelButtonCount(int apanel)
        {
            // userGetPanelButtonResID and userGetPanelButtonName take 1-based button numbers:
            // number 1 reads index 0, and a number above this count throws.
            return MyTask.MainButtonArray.Length; //  Количество кнопок.
        }

        // 7. Получение иконок для кнопок
        public static int userGetPanelButtonResID(int anumber, int apanel)
        {
            return MyTask.MainButtonArray[anumber - 1]; // Идентификатор ресурса иконки кнопки.
        }

        // 8. Получение подсказок к кнопкам.
        public static String userGetPanelButtonName(int anumber, int apanel, int alanguage)
        {
            return MyTask.MainButtonArrayName[anumber - 1]; // Подсказка для кнопки.
        }


        //.1. Запись \ Чтение настроек из  реестра HKEY_LOCAL_MACHINE\SOFTWARE
        private static Object GetSetting(String SettingName)
        {
            // Reads a value under HKLM\SOFTWARE\AS-KI; returns null when either the key or the
            // value is missing.
            RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\AS-KI");
            if (rk != null)
            {
                using (rk)
                    return rk.GetValue(SettingName, null);
            }
            return null;
        }

        public static void SetSetting(String SettingName, Object Setting)
        {
            // The key is created if needed; a null Setting deletes the value and does nothing if
            // it is already absent.
            RegistryKey rk = Registry.LocalMachine.CreateSubKey("SOFTWARE\\AS-KI");
            if (Setting != null)
            {
                // Kind follows the exact runtime type: string, int or byte[]; any other type is
                // written with Unknown and left to the registry API to convert.
                RegistryValueKind kind = RegistryValueKind.Unknown;
                if (Setting.GetType() == typeof(string))
                {
                    kind = RegistryValueKind.String;
                }
                if (Setting.GetType() == typeof(int))
                {
                    kind = RegistryValueKind.DWord;
                }
                if (Setting.GetType() == typeof(byte[]))
                {
                    kind = RegistryValueKind.Binary;
                }
                rk.SetValue(SettingName, Setting, kind);
            }
            else
            {
                rk.DeleteValue(SettingName, false);
            }
            rk.Close();
        }
        //.1. Подстановка недостающих ссылок в памяти
        private static Assembly AppDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Nothing is resolved before a certificate is chosen; returning null lets the runtime
            // report the load failure as usual.
            if (cert != null)
            {
                if (!String.IsNullOrEmpty(args.Name))
                {
                    string assemblyName = args.Name.Split(',')[0].Trim();
                    string assemblyVersion = args.Name.Contains(",") ? args.Name.Split(',')[1].Trim() : "";

                    // MainDll must carry the same version as this assembly; the SharpZipLib and
                    // the two Devart assemblies are accepted at any version.
                    if (assemblyName.Equals("MainDll") && assemblyVersion.Contains(Assembly.GetExecutingAssembly().GetName().Version.ToString()))
                    {
                        return MyLoadLibrary(assemblyName, Properties.Resources.MainDll_dll);
                    }
                    else if (assemblyName.Equals("CryptDll") && assemblyVersion.Contains("2.0.0.2")) //Crypt.dll
                    {
                        return MyLoadLibrary(assemblyName, Properties.Resources.CryptDll_dll);
                    }
                    else if (assemblyName.Equals("HeshKey") && assemblyVersion.Contains("2.0.0.2"))
                    {
                        return MyLoadLibrary(assemblyName, Properties.Resources.HeshKey_dll);
                    }
                    else if (assemblyName.Equals("AODL") && assemblyVersion.Contains("2.0.0.2"))
                    {
                        return MyLoadLibrary(assemblyName, Properties.Resources.AODL_dll);
                    }
                    else if (assemblyName.Equals("ICSharpCode.SharpZipLib"))
                    {
                        return MyLoadLibrary(assemblyName, Properties.Resources.ICSharpCode_SharpZipLib_dll,false);
                    }
                    else if (assemblyName.Equals("Devart.Data"))
                    {
                        return MyLoadLibrary(assemblyName, Properties.Resources.Devart_Data_dll,false);
                    }
                    else if (assemblyName.Equals("Devart.Data.MySql"))
                    {
                        return MyLoadLibrary(assemblyName, Properties.Resources.Devart_Data_MySql_dll,false);
                    }
                    else if (assemblyName.Equals("Proj4Net") && assemblyVersion.Contains("1.0.0.0")) 
                    {
                        return MyLoadLibrary(assemblyName, Properties.Resources.Proj4Net_dll, false);
                    }
                    else if (assemblyName.Equals("GeoAPI") && assemblyVersion.Contains("1.7.3.0"))
                    {
                        return MyLoadLibrary(assemblyName, Properties.Resources.GeoAPI_dll, false);
                    }
                    else if (assemblyName.Equals("Newtonsoft.Json") && assemblyVersion.Contains("7.0.0.0"))
                    {
                        return MyLoadLibrary(assemblyName, Properties.Resources.Newtonsoft_Json_dll, false);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns false only when a native library must be written without administrator rights;
        /// an existing file or null bytes returns true without writing anything.
        /// </summary>
        private static bool OtherLoadLibrary(string fileName, Byte[] BytesDll)
        {
            if (!File.Exists(fileName) && BytesDll != null)
            {
                // These three files go into the host's startup folder, so writing them needs an
                // elevated process.
                if (fileName.Contains("PConvert.dll") || fileName.Contains("gpc.dll") || fileName.Contains("msvcr71.dll"))
                {
                    WindowsIdentity id = WindowsIdentity.GetCurrent();
                    WindowsPrincipal prin = new WindowsPrincipal(id);
                    if (!prin.IsInRole(WindowsBuiltInRole.Administrator))
                    {
                        MessageBox.Show("Запустите программу от имени администратора");
                        return false;
                    }
                }
                using (RijndaelManaged myRijndael = new RijndaelManaged())
                {
                    myRijndael.BlockSize = 128;
                    myRijndael.Mode = CipherMode.ECB;
                    // Key and IV are the same 16 bytes, built from the file name without
                    // extension; for example "gpc.dll" gives the key for "gpc". ECB mode does not
                    // use the IV.
                    myRijndael.IV = myRijndael.Key = mkey(Path.GetFileNameWithoutExtension(fileName));
                    using (FileStream fs = new FileStream(fileName, FileMode.Create))
                    {
                        using (MemoryStream m = new MemoryStream(BytesDll))
                        {
                            using (CryptoStream cs = new CryptoStream(m, myRijndael.CreateDecryptor(), CryptoStreamMode.Read))
                            {
                                using (DeflateStream ds = new DeflateStream(cs, CompressionMode.Decompress))
                                {
                                    using (BinaryReader br = new BinaryReader(ds))
                                    {
                                        List<byte> bRed = new List<byte>();
                                        // Bytes are read one at a time until ReadByte throws at
                                        // the end of the inflated stream; that exception is the
                                        // loop's only exit.
                                        while (true)
                                        {
                                            try
                                            {
                                                bRed.Add(br.ReadByte());
                                            }
                                            catch
                                            {
                                                break;
                                            }
                                        }
                                        fs.Write(bRed.ToArray(), 0, bRed.Count);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Writes the bytes unchanged, with no decryption, and never overwrites an existing file.
        /// </summary>
        public static void OtherSaveFile(string fileName, Byte[] BytesDll)
        {
            if (!File.Exists(fileName))
            {
                if (BytesDll != null)
                {
                    using (FileStream fs = new FileStream(fileName, FileMode.Create))
                    {
                        fs.Write(BytesDll, 0, BytesDll.Length);
                    }
                }
            }
        }

        /// <summary>
        /// Same decryption and inflation as OtherLoadLibrary, but keyed by the assembly name as
        /// passed and loaded straight into memory instead of written to disk.
        /// </summary>
        private static Assembly MyLoadLibrary(string fileName, Byte[] BytesDll, bool test = true)
        {
            if (BytesDll != null)
            {
                using (RijndaelManaged myRijndael = new RijndaelManaged())
                {
                    myRijndael.BlockSize = 128;
                    myRijndael.Mode = CipherMode.ECB;
                    myRijndael.IV = myRijndael.Key = mkey(fileName);
                    using (MemoryStream m = new MemoryStream(BytesDll))
                    {
                        using (CryptoStream cs = new CryptoStream(m, myRijndael.CreateDecryptor(), CryptoStreamMode.Read))
                        {
                            using (DeflateStream ds = new DeflateStream(cs, CompressionMode.Decompress))
                            {
                                using (BinaryReader br = new BinaryReader(ds))
                                {
                                    List<byte> bRed = new List<byte>();
                                    while (true)
                                    {
                                        try
                                        {
                                            bRed.Add(br.ReadByte());
                                        }
                                        catch
                                        {
                                            break;
                                        }
                                    }
                                    return Assembly.Load(bRed.ToArray());
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }
     
        /// <summary>
        /// Folds the UTF-8 bytes of the name into 16 bytes by XOR: byte i goes to position i mod
        /// 16, so a 20-byte name puts bytes 16–19 over positions 0–3, and a name shorter than 16
        /// bytes leaves the remaining positions zero.
        /// </summary>
        private static Byte[] mkey(string skey)
        {
            Byte[] bkey = Encoding.UTF8.GetBytes(skey);
            Byte[] nkey = new Byte[16];
            for (int i = 0; i < bkey.Length; i++)
            {
                nkey[i % 16] ^= bkey[i];
            }
            return nkey;
        }

        /// <summary>
        /// Scans the current user's personal store and keeps certificates whose enhanced key usage
        /// list holds this exact OID; one that lists it twice is added twice.
        /// </summary>
        private static X509Certificate2[] ExistsAndValidationCert()
        {
            X509Store store = new X509Store(StoreName.My);
            try
            {
                List<X509Certificate2> certs = new List<X509Certificate2>();
                store.Open(OpenFlags.ReadOnly);
                foreach (X509Certificate2 cert in store.Certificates)
                {
                    foreach (X509Extension extension in cert.Extensions)
                    {
                        if (extension is X509EnhancedKeyUsageExtension)
                        {
                            foreach (Oid o in (extension as X509EnhancedKeyUsageExtension).EnhancedKeyUsages)
                            {
                                if (o.Value == "1.2.643.5.1.24.2.1.3.1")
                                {
                                    certs.Add(cert);
                                }
                            }
                        }
                    }
                }
                // An empty result becomes null, which CreatePanTask reports as no certificate
                // found.
                return certs.Count > 0 ? certs.ToArray() : null;
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// Requires Install = 1 under the 3.5 key and then under the first of four 4.x keys that
        /// exists; a missing key or any other value opens a download page and returns false.
        /// </summary>
        private static bool CheckFramework()
        {
            string registry_key = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5";
            RegistryKey key = Registry.LocalMachine.OpenSubKey(registry_key);
            if (key != null)
            {
                int installed = (int)key.GetValue("Install");
                key.Close();
                if (installed != 1)
                {
                    Process.Start("http://www.microsoft.com/ru-ru/download/details.aspx?id=21");
                    return false;
                }
            }
            else
            {
                Process.Start("http://www.microsoft.com/ru-ru/download/details.aspx?id=21");
                return false;
            }
            // Keys are tried in order: v4.0\Client, v4.0\Full, v4\Client, v4\Full, and only the
            // first one that exists is checked.
            registry_key = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4.0\Client";
            key = Registry.LocalMachine.OpenSubKey(registry_key);
            if (key == null)
            {
                registry_key = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4.0\Full";
                key = Registry.LocalMachine.OpenSubKey(registry_key);
                if (key == null)
                {
                    registry_key = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Client";
                    key = Registry.LocalMachine.OpenSubKey(registry_key);
                    if (key == null)
                    {
                        registry_key = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";
                        key = Registry.LocalMachine.OpenSubKey(registry_key);
                    }
                }
            }
            if (key != null)
            {
                int installed = (int)key.GetValue("Install");
                key.Close();
                if (installed != 1)
                {
                    Process.Start("http://www.microsoft.com/ru-ru/download/details.aspx?id=17718");
                    return false;
                }
            }
            else
            {
                Process.Start("http://www.microsoft.com/ru-ru/download/details.aspx?id=17718");
                return false;
            }

            return true;
        }
	}
}

// MSF: the module's shared state, settings, log, conversions, files and signing.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using MainDll;
using MainDll.KP;
using MainDll.MP;
using MainDll.TP;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace AppComHelper
{
	public static partial class MSF
	{
		private const string SettingsKey = "SOFTWARE\\AS-KI";
		// Settings of the database connection that have a value when the registry has none.
		private static readonly Dictionary<string, object> defaults = new Dictionary<string, object>
		{
			{ "DBNAME", "aski" }, { "DBUSER", "aski" }, { "DBPASSWORD", "aski" }
		};

		public static string TempPath;
		public static string MainPath;
		public static string SavePath;
		public static string LogFile;
		public static string AssemblyVersion;
		public static string AssemblyProduct;
		public static string RegKey;
		public static string RegType;
		public static int ICO;
		public static DateTimeFormatInfo dtfi = new DateTimeFormatInfo();
		public static NumberFormatInfo nfi = new NumberFormatInfo();
		public static IAppComHelper ACH;

		#region план в работе
		private static VP last = (VP)(-1);
		private static ClassGround ground;
		private static ClassTP techPlan;
		private static ClassZones zones;
		private static ClassZone zone;

		public static ClassGround Ground { get { return ground; } set { ground = value; Opened(value, VP.Ground); } }
		public static ClassTP TechPlan { get { return techPlan; } set { techPlan = value; Opened(value, VP.TechPlan); } }
		public static ClassZones Zones { get { return zones; } set { zones = value; Opened(value, VP.Zones); } }
		public static ClassZone Zone { get { return zone; } set { zone = value; Opened(value, VP.Zone); } }

		private static void Opened(object plan, VP vp)
		{
			if (plan != null)
				last = vp;
		}

		private static object Plan(VP vp)
		{
			return vp == VP.Ground ? ground : vp == VP.TechPlan ? techPlan : vp == VP.Zones ? zones : vp == VP.Zone ? (object)zone : null;
		}

		/// <summary>
		/// The kind of the plan in work: the one opened last while it is still open, else a zone before
		/// the zones, the technical plan and the boundary plan; (VP)(-1) when none is open.
		/// </summary>
		public static VP GetVP
		{
			get
			{
				if (Plan(last) != null)
					return last;
				foreach (VP vp in new[] { VP.Zone, VP.Zones, VP.TechPlan, VP.Ground })
					if (Plan(vp) != null)
						return vp;
				return (VP)(-1);
			}
		}
		#endregion

		#region семантики объектов карты
		// The codes MPLF and PanAppComHelper write: 34008 plan id of buildings, 34009 of parcels,
		// 34005/34006 object and part GUIDs, 34007 contour GUID, 34301 zones id with 34001/34002 zone
		// and contour index, 34100 parcel id of the older versions.
		public const int semVersion = 5;
		public const int miTechPlanID = 34008;
		public const int miGroundID = 34009;
		public const int miZONESID = 34301;
		public const int miZoneGUID = 34007;
		public const int miXID = 34001;
		public const int miYID = 34002;
		public const int miOldParID = 34100;

		// Only the semantic version 5 is known, so every version gets its codes.
		public static int miParID(int version)
		{
			return 34005;
		}

		public static int miSubParID(int version)
		{
			return 34006;
		}
		#endregion

		#region настройки
		/// <summary>
		/// A setting of HKLM\SOFTWARE\AS-KI (where ExpTask keeps its own), or its default, or null.
		/// </summary>
		public static object GetSetting(string name)
		{
			object value = null;
			using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(SettingsKey))
			{
				if (rk != null)
					value = rk.GetValue(name, null);
			}
			if (value == null)
				defaults.TryGetValue(name, out value);
			return value;
		}

		/// <summary>
		/// Writes a setting; null deletes it.
		/// </summary>
		public static void SetSetting(string name, object value)
		{
			using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(SettingsKey))
			{
				if (value != null)
					rk.SetValue(name, value);
				else
					rk.DeleteValue(name, false);
			}
		}
		#endregion

		#region журнал
		public static void logWriter(string message, bool show = false)
		{
			try
			{
				if (!string.IsNullOrEmpty(LogFile))
					File.AppendAllText(LogFile, string.Format("{0:dd.MM.yyyy HH:mm:ss} {1}{2}", DateTime.Now, message, Environment.NewLine), Encoding.UTF8);
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
			if (show)
				MessageBox.Show(message, AssemblyProduct);
		}

		public static void WriteError(string where, Exception ex, bool show = false)
		{
			logWriter(string.Format("{0}: {1}{2}{3}", where, ex.Message, Environment.NewLine, ex.StackTrace));
			if (show)
				MessageBox.Show(string.Format("{0}: {1}", where, ex.Message), AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public static DialogResult ShowMessage(string text, string caption, MessageBoxButtons buttons)
		{
			return MessageBox.Show(text, caption, buttons);
		}
		#endregion

		#region преобразования
		/// <summary>
		/// Numbers are rounded, text is read with a dot or a comma; null, DBNull and anything else give 0.
		/// </summary>
		public static int ConvertToInt32(object value)
		{
			try
			{
				if (value is string s)
					return Convert.ToInt32(double.Parse(s.Trim().Replace(',', '.'), CultureInfo.InvariantCulture));
				return Convert.ToInt32(value, CultureInfo.InvariantCulture);
			}
			catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
			{
				return 0;
			}
		}

		public static decimal ConvertToDecimal(object value)
		{
			try
			{
				if (value is string s)
					return decimal.Parse(s.Trim().Replace(',', '.'), CultureInfo.InvariantCulture);
				return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
			}
			catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
			{
				return 0;
			}
		}

		/// <summary>
		/// null and DBNull give an empty string.
		/// </summary>
		public static string ConvertToString(object value)
		{
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// A blob as it is; null, DBNull and other values give null.
		/// </summary>
		public static byte[] ConvertToBytes(object value)
		{
			return value as byte[];
		}

		public static string JsonSerialize(object obj)
		{
			return JsonConvert.SerializeObject(obj);
		}

		public static object JsonDeserialize(string json, Type type)
		{
			return JsonConvert.DeserializeObject(json, type);
		}

		/// <summary>
		/// The object as XML, gzip-compressed when zip is set and as base64 text when base64 is set; null on error.
		/// </summary>
		public static byte[] SerializeObj2XML(object obj, bool zip, bool base64)
		{
			try
			{
				using (MemoryStream ms = new MemoryStream())
				{
					XmlSerializer xs = new XmlSerializer(obj.GetType());
					if (zip)
					{
						using (GZipStream gz = new GZipStream(ms, CompressionMode.Compress, true))
							xs.Serialize(gz, obj);
					}
					else
						xs.Serialize(ms, obj);
					return base64 ? Encoding.ASCII.GetBytes(Convert.ToBase64String(ms.ToArray())) : ms.ToArray();
				}
			}
			catch (Exception ex)
			{
				WriteError("SerializeObj2XML", ex);
				return null;
			}
		}

		/// <summary>
		/// Reverse of SerializeObj2XML with the same flags; null on error.
		/// </summary>
		public static object DeserializeXML2Obj(byte[] body, Type type, bool zip, bool base64)
		{
			try
			{
				byte[] xml = base64 ? Convert.FromBase64String(Encoding.ASCII.GetString(body)) : body;
				using (Stream s = zip ? (Stream)new GZipStream(new MemoryStream(xml), CompressionMode.Decompress) : new MemoryStream(xml))
					return new XmlSerializer(type).Deserialize(s);
			}
			catch (Exception ex)
			{
				WriteError("DeserializeXML2Obj", ex);
				return null;
			}
		}
		#endregion

		#region файлы
		/// <summary>
		/// The file's bytes, or null when it cannot be read.
		/// </summary>
		public static byte[] FileToBlob(string fileName)
		{
			try
			{
				return File.ReadAllBytes(fileName);
			}
			catch (Exception ex)
			{
				WriteError("FileToBlob", ex);
				return null;
			}
		}

		/// <summary>
		/// Writes data to the file; false when data is null or the file cannot be written.
		/// </summary>
		public static bool SaveFile(string fileName, byte[] data)
		{
			if (data == null)
				return false;
			try
			{
				File.WriteAllBytes(fileName, data);
				return true;
			}
			catch (Exception ex)
			{
				WriteError("SaveFile", ex);
				return false;
			}
		}

		/// <summary>
		/// Removes the module's temporary files; the converter (*.exe) stays for the next start.
		/// </summary>
		public static void MSFClean()
		{
			if (string.IsNullOrEmpty(TempPath) || !Directory.Exists(TempPath))
				return;
			foreach (string file in Directory.GetFiles(TempPath, "*", SearchOption.AllDirectories))
			{
				if (Path.GetExtension(file).ToLowerInvariant() == ".exe")
					continue;
				try
				{
					File.Delete(file);
				}
				catch (Exception ex)
				{
					logWriter(string.Format("MSFClean: {0}", ex.Message));
				}
			}
		}

		/// <summary>
		/// Opens TempPath\name+ext in its program and returns the window whose title names the file,
		/// waiting up to 30 seconds for it; IntPtr.Zero when none shows.
		/// </summary>
		public static IntPtr GetWindowHandle(string name, string ext)
		{
			try
			{
				Process.Start(Path.Combine(TempPath, name + ext));
				for (int i = 0; i < 60; i++)
				{
					Thread.Sleep(500);
					foreach (Process p in Process.GetProcesses())
					{
						try
						{
							if (p.MainWindowHandle != IntPtr.Zero && p.MainWindowTitle.Contains(name))
								return p.MainWindowHandle;
						}
						catch (InvalidOperationException)
						{
						}
					}
				}
			}
			catch (Exception ex)
			{
				WriteError("GetWindowHandle", ex);
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Posts form data and returns the answer's text; an empty string on error.
		/// </summary>
		public static string PostRequest(string uri, string data)
		{
			try
			{
				using (WebClient wc = new WebClient { Encoding = Encoding.UTF8 })
				{
					wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
					return wc.UploadString(uri, data);
				}
			}
			catch (Exception ex)
			{
				WriteError("PostRequest", ex);
				return string.Empty;
			}
		}
		#endregion

		#region подпись
		/// <summary>
		/// Writes the detached CMS signature of the file beside it as file.sig.
		/// </summary>
		public static bool SignFile(X509Certificate2 cert, string file)
		{
			try
			{
				SignedCms cms = new SignedCms(new ContentInfo(File.ReadAllBytes(file)), true);
				cms.ComputeSignature(new CmsSigner(cert));
				File.WriteAllBytes(file + ".sig", cms.Encode());
				return true;
			}
			catch (Exception ex)
			{
				WriteError("SignFile", ex);
				return false;
			}
		}

		/// <summary>
		/// Signs every file of the folder that is not a signature itself; true when all were signed.
		/// </summary>
		public static bool SignFiles(X509Certificate2 cert, string path)
		{
			bool signed = true;
			foreach (string file in Directory.GetFiles(path))
			{
				if (!file.EndsWith(".sig", StringComparison.OrdinalIgnoreCase) && !SignFile(cert, file))
					signed = false;
			}
			return signed;
		}
		#endregion

		#region листы
		/// <summary>
		/// The sheet in millimetres.
		/// </summary>
		public static Size GetPaperSize(CustomPaperSize ps, CustomPaperOrientation po)
		{
			Size size;
			switch (ps)
			{
				case CustomPaperSize.A0:
					size = new Size(841, 1189);
					break;
				case CustomPaperSize.A1:
					size = new Size(594, 841);
					break;
				case CustomPaperSize.A2:
					size = new Size(420, 594);
					break;
				case CustomPaperSize.A3:
					size = new Size(297, 420);
					break;
				default:
					size = new Size(210, 297);
					break;
			}
			return po == CustomPaperOrientation.Land ? new Size(size.Height, size.Width) : size;
		}

		/// <summary>
		/// The drawing field of the sheet in millimetres: inside the frame, 20 mm at the left and 5 mm at the other edges.
		/// </summary>
		public static Size GetSize(CustomPaperSize ps, CustomPaperOrientation po)
		{
			Size size = GetPaperSize(ps, po);
			return new Size(size.Width - 25, size.Height - 10);
		}
		#endregion
	}
}

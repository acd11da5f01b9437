// MSF: the registration check by the maker's licence server.
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace AppComHelper
{
	public static partial class MSF
	{
		/// <summary>
		/// A registration the licence server granted.
		/// </summary>
		private class CHK
		{
			public string Type;
			public string Validity;
			public int[] Commands;
		}

		// The RSA public key (XML) that the server's answers are signed for. It is the maker's and is not
		// served, so no answer verifies and every check is refused.
		private static readonly string MakerKey = string.Empty;
		private static CHK chk;

		/// <summary>
		/// Asks the licence server at host:port for the registration of RegKey and RegType.
		/// Request, one line: CHK, type, key, product, version, tab-separated. Answer, one line:
		/// OK, type, validity, the allowed commands (comma-separated) and the base64 signature of the
		/// first four fields; or NO and the reason.
		/// </summary>
		public static void CreateCHK(string host, int port)
		{
			chk = null;
			try
			{
				using (TcpClient client = new TcpClient())
				{
					if (!client.ConnectAsync(host, port).Wait(5000))
						throw new TimeoutException(string.Format("{0}:{1}", host, port));
					NetworkStream stream = client.GetStream();
					stream.ReadTimeout = 5000;
					byte[] request = Encoding.UTF8.GetBytes(string.Join("\t", "CHK", RegType, RegKey, AssemblyProduct, AssemblyVersion) + "\n");
					stream.Write(request, 0, request.Length);
					string[] answer = (new StreamReader(stream, Encoding.UTF8).ReadLine() ?? string.Empty).Split('\t');
					if (answer.Length == 5 && answer[0] == "OK" && Verify(string.Join("\t", answer, 0, 4), answer[4]))
						chk = new CHK { Type = answer[1], Validity = answer[2], Commands = answer[3].Split(',').Select(c => ConvertToInt32(c)).ToArray() };
					else
						logWriter(string.Format("Регистрация отклонена: {0}", answer[0] == "NO" && answer.Length > 1 ? answer[1] : "ответ сервера не подтвержден"));
				}
			}
			catch (Exception ex)
			{
				logWriter(string.Format("Сервер регистрации недоступен: {0}", ex.GetBaseException().Message));
			}
		}

		private static bool Verify(string data, string signature)
		{
			if (MakerKey.Length == 0)
				return false;
			try
			{
				using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
				{
					rsa.FromXmlString(MakerKey);
					return rsa.VerifyData(Encoding.UTF8.GetBytes(data), "SHA256", Convert.FromBase64String(signature));
				}
			}
			catch (FormatException)
			{
				return false;
			}
		}

		/// <summary>
		/// True while no registration was granted.
		/// </summary>
		public static bool GetCHKEmpty()
		{
			return chk == null;
		}

		/// <summary>
		/// Takes the registration type the server granted.
		/// </summary>
		public static void SetRegType()
		{
			if (chk == null)
				return;
			RegType = chk.Type;
			SetSetting("REGTYPE", RegType);
		}

		/// <summary>
		/// The granted registration allows the command.
		/// </summary>
		public static bool AccessCHK(int command)
		{
			return chk != null && chk.Commands.Contains(command);
		}

		/// <summary>
		/// The validity of the granted registration for the log; empty without one.
		/// </summary>
		public static string GetDateValidity()
		{
			return chk == null ? string.Empty : string.Format("Регистрация действительна до {0}", chk.Validity);
		}
	}
}

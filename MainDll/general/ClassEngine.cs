// The cadastral engineer as the subject of his certificate names him.
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace MainDll.general
{
	public class ClassEngine
	{
		public X509Certificate2 X509Cert { get; private set; }
		/// <summary>
		/// СНИЛС as 123-456-789 01.
		/// </summary>
		public string SNILS { get; private set; }
		/// <summary>
		/// СНИЛС as its 11 digits, the way the plans keep it.
		/// </summary>
		public string ShotSnils { get; private set; }
		public string FIO { get; private set; }
		public string Email { get; private set; }

		public ClassEngine(X509Certificate2 cert)
		{
			X509Cert = cert;
			ShotSnils = new string(Field("SNILS", "OID.1.2.643.100.3").Where(char.IsDigit).ToArray());
		}

		/// <summary>
		/// No certificate or no СНИЛС in its subject.
		/// </summary>
		public bool Empty
		{
			get { return X509Cert == null || ShotSnils.Length != 11; }
		}

		/// <summary>
		/// Reads the engineer's name and e-mail from the certificate's subject.
		/// </summary>
		public void Init()
		{
			SNILS = string.Format("{0}-{1}-{2} {3}", ShotSnils.Substring(0, 3), ShotSnils.Substring(3, 3), ShotSnils.Substring(6, 3), ShotSnils.Substring(9));
			FIO = string.Join(" ", Field("SN"), Field("G")).Trim();
			if (FIO.Length == 0)
				FIO = X509Cert.GetNameInfo(X509NameType.SimpleName, false);
			Email = Field("E");
		}

		/// <summary>
		/// The value of the first subject attribute named one of names; empty without one.
		/// </summary>
		private string Field(params string[] names)
		{
			if (X509Cert == null)
				return string.Empty;
			foreach (string line in X509Cert.SubjectName.Decode(X500DistinguishedNameFlags.UseNewLines).Split('\n'))
			{
				int eq = line.IndexOf('=');
				if (eq > 0 && names.Contains(line.Substring(0, eq).Trim()))
					return line.Substring(eq + 1).Trim().Trim('"');
			}
			return string.Empty;
		}
	}
}

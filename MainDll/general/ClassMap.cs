// A drawing of a plan kept as the files of its map site (.sit, .sda, .shd, .sse and the classifier), and the survey network map of a plan.
using System.IO;
using AppComHelper;

namespace MainDll.general
{
	public class ClassMap
	{
		private static readonly string[] exts = { ".sit", ".sda", ".shd", ".sse" };

		public string Type { get; set; }
		public byte[] Sit { get; set; }
		public byte[] Sda { get; set; }
		public byte[] Shd { get; set; }
		public byte[] Sse { get; set; }
		public string Rsc_Name { get; set; }
		public byte[] Rsc { get; set; }

		public bool Empty => Sit == null || Sit.Length == 0;

		public ClassMap()
		{
		}

		/// <summary>
		/// The map of row id of tmap; n > 0 numbers the part of a drawing in its file names.
		/// </summary>
		public ClassMap(int id, string name, int n)
		{
			Type = name + Part(n);
			object[] row = MSF.SelectColums("select sit, sda, shd, sse from tmap where id = :0", id);
			if (row != null)
				Set(i => MSF.ConvertToBytes(row[i]));
		}

		/// <summary>
		/// The map site files of the given type in the temp folder, and the classifier file rsc the site is drawn with.
		/// </summary>
		public ClassMap(string type, int n, string rsc = null)
		{
			Type = type + Part(n);
			Set(i => File.Exists(MSF.TempPath + Type + exts[i]) ? File.ReadAllBytes(MSF.TempPath + Type + exts[i]) : null);
			if (File.Exists(rsc))
			{
				Rsc_Name = Path.GetFileName(rsc);
				Rsc = File.ReadAllBytes(rsc);
			}
		}

		private static string Part(int n)
		{
			return n > 0 ? n.ToString() : "";
		}

		private void Set(System.Func<int, byte[]> read)
		{
			Sit = read(0);
			Sda = read(1);
			Shd = read(2);
			Sse = read(3);
		}

		/// <summary>
		/// Writes the site files (and the classifier, if kept) into dir; false when there is no map.
		/// </summary>
		public bool SaveFile(string dir, int n)
		{
			if (Empty)
				return false;
			Directory.CreateDirectory(dir);
			byte[][] data = { Sit, Sda, Shd, Sse };
			for (int i = 0; i < exts.Length; i++)
				if (data[i] != null)
					File.WriteAllBytes(dir + Type + Part(n) + exts[i], data[i]);
			if (Rsc != null && !string.IsNullOrEmpty(Rsc_Name))
				File.WriteAllBytes(dir + Rsc_Name, Rsc);
			return true;
		}

		public void DeleteFile()
		{
			foreach (string ext in exts)
				File.Delete(MSF.TempPath + Type + ext);
		}
	}

	/// <summary>
	/// The survey network map (row of tsgp) that a plan draws its geodesic scheme from.
	/// </summary>
	public class ClassSGP
	{
		public int ID { get; set; }

		public bool Empty => ID == 0;

		/// <summary>
		/// The map written to the temp folder; its .sit file.
		/// </summary>
		public string FileName => MSF.ACH.SaveSGPMap(ID);
	}
}

// Типы и перечисления интерфейса карты (mapacces.dll), которые передаются в MapAccess
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace IxroTor
{
	public enum KIND { IDFLOAT2 = 1, IDDOUBLE2 = 2 }

	public enum OBJLOCAL { ALL = -1, LINE = 0, SQUARE = 1, POINT = 2, TITLE = 3 }

	public enum SEEKTYPE { FIRST = 0, NEXT = 1 }

	public enum PPLACE { MAP = 1, PLANE = 2 }

	public enum SemHow { CMEQUAL = 1, CMBAD = 2, CMAND = 3 }

	public enum MAPTYPE { LARGESCALE = 1 }

	// FA, FW и UNIW - поля IMGTEXT: их размеры задают раскладку (FA 2 байта, FW 4, UNIW 1)
	public enum FA : short { CENTER = 1, MIDDLE = 2 }

	public enum FW { }

	public enum UNIW : byte { }

	/// <summary>
	/// VT has no named members either, so any value used with it is a cast int.
	/// </summary>
	public enum VT { }

	public enum IMG
	{
		EMPTY = 0, TEXT = 1, LINE = 2, DOT = 3, DONTCARE = 4, POLYLINE = 5, POLYGON = 6, POINTTEXT = 7,
		PARALLELTEXT = 8, SQUARE = 9, SQUARECROSS = 10, MARK = 11, SQUAREMARK = 12, WATERMARK = 13,
		CIRCLE = 14, MULTIDOT = 15, MULTIMARK = 16, MULTISQUAREMARK = 17, HIDDENLINE = 18, DECORATELINE = 19,
		DRAW = 20, DOTSHIFT = 21, VECTOREX = 22, TEMPLATE = 23, TRUETYPE = 24, TRUETEXT = 25, HATCHSQUARE = 26,
		SQUAREGLASS = 27, ANNULOID = 28, VECTOREXTURN = 29, DECORATE = 30, DASH = 31, LINESHIFT = 32,
		VECTORTEXT = 33, VECTORNODE = 34, THICKENLINE = 35, MIDDLETHICKENLINE = 36, NODETEXT = 37,
		GRAPHICMARK = 38, HATCHSQUARESHIFT = 39, POLYGONGLASS = 40, LINEGLASS = 41, DOTGLASS = 42,
		MULTIMARKGLASS = 43, VECTORGRADIENT = 44, VECTORMIX = 45, DRAWMIX = 46, DOCITEM = 47, PERCENT = 48,
		LIBRARY = 49, LCLASSIF = 50, LMASK = 51, VECTORMIXDIRECT = 52, LONG = 53, OBJECT = 54
	}

	/// <summary>
	/// Fields marshal in declaration order. With the default Ansi character set, MapName is a
	/// 256-byte inline buffer, and a longer name is cut to fit together with its terminating zero.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct CREATESITE
	{
		public int Length;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		public string MapName;
		public MAPTYPE MapType;
		public int MaterialProjection;
		public int Scale;
		public double FirstMainParallel;
		public double SecondMainParallel;
		public double AxisMeridian;
		public double MainPointParallel;
	}

	/// <summary>
	/// Заголовок изображения внутри IMGDRAW/IMGDRAWTEXT: длина и номер функции отображения
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct IMGDECOR
	{
		/// <summary>
		/// These fields are private and set nowhere in this code, so they hold only what was copied
		/// into the struct from native memory, or zero for a default value.
		/// </summary>
		private int Length;
		private int Number;

		/// <summary>
		/// This is a plain cast with no range check, so a Number outside IMG, say 99, gives (IMG)99
		/// rather than an error.
		/// </summary>
		public IMG Type()
		{
			return (IMG)this.Number;
		}

		/// <summary>
		/// Builds three lines with AppendLine. Number goes through Type(), so 1 prints as TEXT and
		/// an undefined 99 prints as 99.
		/// </summary>
		public string GetParametrs()
		{
			StringBuilder builder = new StringBuilder();
			builder.AppendLine("IMGDECOR");
			builder.AppendLine($"Length = {this.Length}");
			builder.AppendLine($"Number = {this.Type()}");
			return builder.ToString();
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct RSCOBJECT
	{
		public int Length;
		/// <summary>
		/// Like MapName above, Name is an inline 32-byte buffer inside the struct.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		public string Name;
	}

	// Шрифт Win32
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	public struct LOGFONT
	{
		/// <summary>
		/// The layout is five ints, eight bytes, then a 32-byte face name, which is the Win32
		/// LOGFONTA layout; its face buffer holds 31 characters and a zero.
		/// </summary>
		public int lfHeight, lfWidth, lfEscapement, lfOrientation, lfWeight;
		public byte lfItalic, lfUnderline, lfStrikeOut, lfCharSet, lfOutPrecision, lfClipPrecision, lfQuality, lfPitchAndFamily;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		public string lfFaceName;
	}

	public struct HDC
	{
		/// <summary>
		/// The only field is a pointer-sized handle, so by value the struct marshals like a native
		/// handle.
		/// </summary>
		private IntPtr handle;
	}

	// Параметры функций MapAccess, которые модуль не вызывает
	public struct CREATESITEEX { }
	public struct CREATEPLANE { }
	public struct LISTREGISTER { }
	public struct MAPREGISTEREX { }
	public struct METAFILEBUILDPARM { }
	public struct METAFILEBUILDPARMEX { }
	public struct PAINTPARM { }
	public struct RGBQUAD { }
	public struct BITMAPINFOHEADER { }
	public struct BITMAPINFO { }
	public struct RscSemantic { }
}

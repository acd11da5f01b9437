/*
 * Command state laid out sequentially with 4-byte packing; the text is marshalled as an inline
 * buffer of 128 Unicode characters rather than as a pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace IxroTor
{
	[StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
	public struct TCommandEnabler
	{
		int id;
		bool enable;
		int check;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
		string text;
 
		public TCommandEnabler(int Id)
		{
			// Check starts at -1, separate from the values 0 and 1, and Enable starts false.
			enable = false; check = -1; id = Id;
			text = "";
		}
 
		public bool Enable { get { return enable; } set { enable = value; } }
		public int Check { get { return check; } set { check = value; } }
		public int Ident { get { return id; } }
 
		public string SetText(String newtext)
		{
			// An empty string and any other value both end up stored as given, so in practice this
			// just assigns the text and returns it.
			if (newtext != "")
			{
				text = newtext;
			}
			else { text = ""; }
			return text;
		}
		public string Text { get { return text; } }
	}
}

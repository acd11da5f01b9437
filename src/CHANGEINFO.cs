/*
 * Holds integer and pointer fields as a plain value type; Init resets every field to zero.
 */
using System;


namespace IxroTor
{
	public struct CHANGEINFO
	{
		public int SITEH;
		public int List;
		public IntPtr TypeOb;
		public IntPtr Maskarray;
		public int Key;		
		public int ObjectList;
 
		public void Init()
		{
			List = 0;
			SITEH = 0;
			TypeOb = IntPtr.Zero;
			Maskarray = IntPtr.Zero;
			Key = 0;
			ObjectList = 0;
		}
	}
}

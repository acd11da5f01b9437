// Objects of the state cadastre that a plan refers to: registered parcels with their parts, and other registered objects.
using System.Collections.Generic;
using AppComHelper;

namespace MainDll.general
{
	public class ClassCadastral
	{
		public ParcelType Type { get; set; }
		public string Number { get; set; }
		public ClassBorder Border { get; set; } = new ClassBorder();
		public List<ClassSubCadastral> SubCadastrals { get; set; } = new List<ClassSubCadastral>();

		public ClassCadastral()
		{
		}

		public ClassCadastral(ParcelType type, string number, ClassBorder border)
		{
			Type = type;
			Number = number;
			Border = border;
		}

		public ClassSubCadastral GetSubCadastralByNumber(int number)
		{
			return SubCadastrals.Find(s => s.Index == number);
		}
	}

	/// <summary>
	/// A registered part "Number/Index" of a parcel.
	/// </summary>
	public class ClassSubCadastral
	{
		public string Number { get; set; }
		public int Index { get; set; }
		public ClassBorder Border { get; set; } = new ClassBorder();

		public ClassSubCadastral()
		{
		}

		public ClassSubCadastral(string number, int index, ClassBorder border)
		{
			Number = number;
			Index = index;
			Border = border;
		}
	}

	/// <summary>
	/// A registered object that is not a parcel or a building (a cadastral block, a zone, a boundary).
	/// </summary>
	public class ClassOtherObject
	{
		public string Number { get; }
		public ClassBorder Border { get; }

		public ClassOtherObject(string number, ClassBorder border)
		{
			Number = number;
			Border = border;
		}
	}
}

// A point of the geodesic network used by a plan: its name, plane coordinates, whether it is a strong point and whether the survey was made from it.
using AppComHelper;

namespace MainDll.general
{
	public class ClassGeodesic
	{
		public string PName { get; set; }
		public DOUBLEPOINT Ord { get; set; }
		public bool Strong { get; set; }
		public bool Survey { get; set; }
	}
}

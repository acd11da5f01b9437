// MSF: borders made of rings and the overlaps of a boundary plan's parcels.
using System.Collections.Generic;
using System.Linq;
using MainDll.general;
using MainDll.MP;

namespace AppComHelper
{
	public static partial class MSF
	{
		/// <summary>
		/// The parts of a parcel that lie on another parcel.
		/// </summary>
		public class ClassIntersection
		{
			public List<ClassSructure> Structures = new List<ClassSructure>();
		}

		/// <summary>
		/// One part: the other parcel's definition and the centre where it is labelled.
		/// </summary>
		public class ClassSructure
		{
			public string Definition;
			public DOUBLEPOINT Centre;
		}

		/// <summary>
		/// Overlaps of the ground's parcels, each pair once: [0] the number of parts, [1] the parts by the
		/// definition of the first parcel of the pair. null when the clipping is not available.
		/// </summary>
		public static object[] Intersection(ClassGround ground)
		{
			Dictionary<string, ClassIntersection> result = new Dictionary<string, ClassIntersection>();
			int count = 0;
			List<ClassParcel> parcels = ground.Parcels.Where(p => p.BorderSpecified).ToList();
			using (GpcWrapper gpc = new GpcWrapper())
			{
				if (gpc.Empty)
					return null;
				for (int i = 0; i < parcels.Count; i++)
				{
					for (int j = i + 1; j < parcels.Count; j++)
					{
						foreach (ClassContour part in gpc.Clip(GpcOperation.Intersection, parcels[i].Border, parcels[j].Border).Contours)
						{
							if (part.Empty)
								continue;
							string key = parcels[i].Definition ?? string.Empty;
							ClassIntersection item;
							if (!result.TryGetValue(key, out item))
								result.Add(key, item = new ClassIntersection());
							item.Structures.Add(new ClassSructure { Definition = parcels[j].Definition, Centre = part.Frame.Centre });
							count++;
						}
					}
				}
			}
			return new object[] { count, result };
		}

		/// <summary>
		/// Groups area rings into contours: a ring inside an even number of others starts a contour, the
		/// others are holes of the innermost ring that holds them. The contours keep the order of their outer rings.
		/// </summary>
		public static ClassBorder GetMultiContourByPolys(List<ClassPolygon> polys)
		{
			List<ClassContour> contours = new List<ClassContour>();
			Dictionary<ClassPolygon, ClassContour> outers = new Dictionary<ClassPolygon, ClassContour>();
			List<ClassPolygon> sorted = polys.Where(p => p.PointCount > 0).OrderByDescending(p => System.Math.Abs(p.Area2())).ToList();
			for (int i = 0; i < sorted.Count; i++)
			{
				ClassPolygon parent = null;
				for (int k = i - 1; k >= 0 && parent == null; k--)
				{
					if (Inside(sorted[k], sorted[i].Points[0].Coord))
						parent = sorted[k];
				}
				if (parent != null && outers.ContainsKey(parent))
				{
					outers[parent].Polygons.Add(sorted[i]);
				}
				else
				{
					ClassContour contour = new ClassContour(sorted[i]);
					outers.Add(sorted[i], contour);
					contours.Add(contour);
				}
			}
			return new ClassBorder(contours.OrderBy(c => polys.IndexOf(c.Polygons[0])).ToList());
		}

		private static bool Inside(ClassPolygon poly, DOUBLEPOINT p)
		{
			bool inside = false;
			for (int i = 0, j = poly.Points.Count - 1; i < poly.Points.Count; j = i++)
			{
				DOUBLEPOINT a = poly.Points[i].Coord, b = poly.Points[j].Coord;
				if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X)
					inside = !inside;
			}
			return inside;
		}
	}
}

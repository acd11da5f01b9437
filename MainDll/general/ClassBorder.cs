// Plan geometry: a border of contours, a contour of rings (the first outer, the rest holes), a ring of points.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using AppComHelper;

namespace MainDll.general
{
	public class ClassBorder
	{
		public List<ClassContour> Contours { get; set; } = new List<ClassContour>();

		/// <summary>
		/// Geometry print taken when a drawing was saved; IsChange compares it with the present one.
		/// </summary>
		[Browsable(false)]
		public int Stamp { get; set; }

		public ClassBorder()
		{
		}

		public ClassBorder(List<ClassContour> contours)
		{
			Contours = contours;
		}

		public int ContourCount => Contours.Count;
		public bool Empty => Contours.All(c => c.Empty);
		[XmlIgnore]
		public List<ClassPolygon> Polys => Contours.SelectMany(c => c.Polygons).ToList();
		public int PolyCount => Polys.Count;
		public DFrame Frame => FrameOf(Points);
		public bool IsChange => Stamp != Print();

		internal IEnumerable<ClassPoint> Points => Polys.SelectMany(p => p.Points);

		internal int Print()
		{
			int h = 17;
			foreach (ClassPoint p in Points)
				h = h * 31 + p.Coord.X.GetHashCode() * 7 + p.Coord.Y.GetHashCode();
			return h;
		}

		public ClassContour GetContourByGuid(Guid guid)
		{
			return Contours.Find(c => c.GUID == guid);
		}

		/// <summary>
		/// Unites the other border with this one (shared boundaries dissolve).
		/// </summary>
		public void Merge(ClassBorder other)
		{
			if (other == null || other.Empty)
				return;
			if (Empty)
				Contours = other.Contours;
			else
				using (GpcWrapper gpc = new GpcWrapper())
					Contours = gpc.Clip(GpcOperation.Union, this, other).Contours;
		}

		internal static DFrame FrameOf(IEnumerable<ClassPoint> points)
		{
			DFrame f = new DFrame();
			bool first = true;
			foreach (ClassPoint p in points)
			{
				DOUBLEPOINT c = p.Coord;
				if (first)
					f = new DFrame(c);
				f.X1 = Math.Min(f.X1, c.X);
				f.Y1 = Math.Min(f.Y1, c.Y);
				f.X2 = Math.Max(f.X2, c.X);
				f.Y2 = Math.Max(f.Y2, c.Y);
				first = false;
			}
			return f;
		}
	}

	public class ClassContour
	{
		public Guid GUID { get; set; } = Guid.NewGuid();
		public LandType LType { get; set; }
		public List<ClassPolygon> Polygons { get; set; } = new List<ClassPolygon>();

		public ClassContour()
		{
		}

		public ClassContour(ClassPolygon polygon)
		{
			Polygons.Add(polygon);
		}

		public ClassContour(List<ClassPolygon> polygons)
		{
			Polygons = polygons;
		}

		public bool Empty => Polygons.All(p => p.PointCount == 0);
		public int PolyCount => Polygons.Count;
		public DFrame Frame => ClassBorder.FrameOf(Polygons.SelectMany(p => p.Points));

		/// <summary>
		/// One point makes a point contour, a closed ring an area, anything else a line.
		/// </summary>
		public ContourType TypeContour
		{
			get
			{
				List<ClassPoint> pts = Polygons.Count > 0 ? Polygons[0].Points : new List<ClassPoint>();
				if (pts.Count == 1)
					return ContourType.Point;
				return pts.Count > 3 && pts[0].Coord.Equals(pts[pts.Count - 1].Coord) ? ContourType.Square : ContourType.Line;
			}
		}
	}

	public class ClassPolygon
	{
		public List<ClassPoint> Points { get; set; } = new List<ClassPoint>();

		public int PointCount => Points.Count;
		public int VertexCount => Points.Count;

		/// <summary>
		/// Doubled signed area, positive for a clockwise ring on the map (X north, Y east).
		/// </summary>
		internal double Area2()
		{
			double s = 0;
			for (int i = 0; i < Points.Count; i++)
			{
				DOUBLEPOINT a = Points[i].Coord, b = Points[(i + 1) % Points.Count].Coord;
				s += a.X * b.Y - b.X * a.Y;
			}
			return s;
		}

		public void SetDirection(DIRECTION direction)
		{
			if (Area2() > 0 != (direction == DIRECTION.Clockwise))
				Points.Reverse();
		}
	}

	public class ClassPoint
	{
		public DOUBLEPOINT Coord { get; set; }
		public PointType Type { get; set; }

		public ClassPoint()
		{
		}

		public ClassPoint(DOUBLEPOINT coord)
		{
			Coord = coord;
		}

		public DOUBLEPOINT PointInc(double dx, double dy)
		{
			return Coord.PointInc(dx, dy);
		}
	}
}

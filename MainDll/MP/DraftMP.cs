// The data of a plan's drawing made from its borders: numbered points with their labels, border edges, area contours and titles.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AppComHelper;
using MainDll.general;
using MainDll.KP;
using MainDll.TP;

namespace MainDll.MP
{
	public class DraftMP
	{
		private readonly ClassGround ground;
		private readonly ClassTP techPlan;
		// vertices and edges of the registered borders, and what is drawn already
		private readonly HashSet<(long, long)> known = new HashSet<(long, long)>(), points = new HashSet<(long, long)>();
		private readonly HashSet<((long, long), (long, long))> knownEdges = new HashSet<((long, long), (long, long))>(), edges = new HashSet<((long, long), (long, long))>();
		private int scale, newCount, oldCount;

		public Dictionary<int, PointDraft> PointNT { get; } = new Dictionary<int, PointDraft>();
		public List<EdgeDraft> ListEdge { get; } = new List<EdgeDraft>();
		public List<SquareDraft> ListSquare { get; } = new List<SquareDraft>();
		public List<TitleDraft> ListTitle { get; } = new List<TitleDraft>();
		public ClassZone Zone { get; }
		public ClassZones zones { get; }
		public bool isCreate { get; private set; }

		public DraftMP(ClassGround ground)
		{
			this.ground = ground;
		}

		public DraftMP(ClassTP techPlan)
		{
			this.techPlan = techPlan;
		}

		public DraftMP(ClassZone zone)
		{
			Zone = zone;
		}

		public DraftMP(ClassZones zones)
		{
			this.zones = zones;
		}

		/// <summary>
		/// Parcels with new boundaries, parts with their own, the registered parcels around with their numbers.
		/// </summary>
		public void CreateDraftMP(int scale, ProgressBar progressBar)
		{
			Begin(scale, ground.Cadastrals.Select(c => c.Border));
			foreach (ClassParcel p in Step(progressBar, ground.Parcels))
			{
				Add(p.Border, EdgeType.New, p.Definition, false);
				foreach (ClassSubParcel s in p.SubParcels)
					Add(s.Border, EdgeType.Pzu, s.FullDefinition, false);
			}
			foreach (ClassCadastral c in ground.Cadastrals)
				Refer(c.Border, c.Number);
			isCreate = true;
		}

		/// <summary>
		/// The objects' contours, the parent parcels with their numbers.
		/// </summary>
		public void CreateDraftTP(int scale, ProgressBar progressBar)
		{
			Begin(scale, techPlan.Parents.Select(c => c.Border));
			foreach (ClassBorder b in Step(progressBar, techPlan.ObjectBorders))
				Add(b, EdgeType.New, null, true);
			foreach (ClassCadastral c in techPlan.Parents)
				Refer(c.Border, c.Number);
			isCreate = true;
		}

		public void CreateDraftZone(int scale, ProgressBar progressBar)
		{
			Zones(scale, progressBar, new List<ClassZone> { Zone });
		}

		public void CreateDraftZones(int scale, ProgressBar progressBar)
		{
			Zones(scale, progressBar, zones.Zones);
		}

		private void Zones(int scale, ProgressBar progressBar, List<ClassZone> list)
		{
			Begin(scale, new ClassBorder[0]);
			foreach (ClassZone z in Step(progressBar, list))
				Add(z.Border, EdgeType.New, "Зона " + (z.Index + 1), false);
			isCreate = true;
		}

		private void Begin(int scale, IEnumerable<ClassBorder> registered)
		{
			this.scale = scale;
			newCount = oldCount = 0;
			PointNT.Clear();
			ListEdge.Clear();
			ListSquare.Clear();
			ListTitle.Clear();
			points.Clear();
			edges.Clear();
			known.Clear();
			knownEdges.Clear();
			foreach (ClassBorder b in registered)
				foreach (var (a, c) in Edges(b))
				{
					known.Add(K(a));
					known.Add(K(c));
					knownEdges.Add(E(a, c));
				}
		}

		private static IEnumerable<T> Step<T>(ProgressBar progressBar, List<T> items)
		{
			progressBar.Minimum = 0;
			progressBar.Value = 0;
			progressBar.Maximum = items.Count;
			foreach (T item in items)
			{
				yield return item;
				progressBar.Value++;
			}
		}

		/// <summary>
		/// A plan's own border: its points, its edges (those on a registered border are existing), or its contours as areas.
		/// </summary>
		private void Add(ClassBorder border, EdgeType type, string title, bool square)
		{
			foreach (ClassContour c in border.Contours)
			{
				DOUBLEPOINT centre = c.Frame.Centre;
				Title(title, ExistenceType.New, centre);
				if (square)
					ListSquare.Add(new SquareDraft { Contour = c, Type = type });
				foreach (ClassPoint p in c.Polygons.SelectMany(p => p.Points))
					Point(p.Coord, centre);
			}
			if (!square)
				foreach (var (a, b) in Edges(border))
					Edge(a, b, knownEdges.Contains(E(a, b)) ? EdgeType.Existing : type);
		}

		private void Refer(ClassBorder border, string number)
		{
			if (!border.Empty)
				Title(number, ExistenceType.Existing, border.Frame.Centre);
			foreach (var (a, b) in Edges(border))
				Edge(a, b, EdgeType.Rprmzu);
		}

		private void Title(string text, ExistenceType type, DOUBLEPOINT at)
		{
			if (!string.IsNullOrEmpty(text))
				ListTitle.Add(new TitleDraft(text, type, new EDGE(at, at), type == ExistenceType.New ? 40105001 : 40105002));
		}

		/// <summary>
		/// A point on a registered border is an existing one ("1", "2"...), any other a new one ("н1", "н2"...); the label stands 4 mm of the sheet off the point, away from the contour's centre.
		/// </summary>
		private void Point(DOUBLEPOINT p, DOUBLEPOINT centre)
		{
			if (!points.Add(K(p)))
				return;
			bool old = known.Contains(K(p));
			double dx = p.X - centre.X, dy = p.Y - centre.Y, len = Math.Sqrt(dx * dx + dy * dy), d = 4.0 * scale / 1000;
			if (len == 0)
			{
				dx = dy = 1;
				len = Math.Sqrt(2);
			}
			PointNT.Add(PointNT.Count + 1, new PointDraft
			{
				Definition = old ? (++oldCount).ToString() : "н" + ++newCount,
				Type = old ? PointType.Existing : PointType.Pzu,
				Point = p,
				DefPoint = p.PointInc(dx / len * d, dy / len * d),
				Excode = old ? 40102002 : 40102001,
				DefExcode = old ? 40104002 : 40101003
			});
		}

		private void Edge(DOUBLEPOINT a, DOUBLEPOINT b, EdgeType type)
		{
			if (edges.Add(E(a, b)))
				ListEdge.Add(new EdgeDraft { Edge = new EDGE(a, b), Type = type, Excode = type == EdgeType.New ? 40103001 : type == EdgeType.Existing ? 40103002 : type == EdgeType.Pzu ? 40103004 : 40103003 });
		}

		private static IEnumerable<(DOUBLEPOINT, DOUBLEPOINT)> Edges(ClassBorder border)
		{
			foreach (ClassPolygon p in border.Polys)
				for (int i = 0; i + 1 < p.Points.Count; i++)
					if (K(p.Points[i].Coord) != K(p.Points[i + 1].Coord))
						yield return (p.Points[i].Coord, p.Points[i + 1].Coord);
		}

		/// <summary>
		/// Gives the points of the borders the types the drawing found for them.
		/// </summary>
		internal static void SetTypes(IEnumerable<ClassBorder> borders, Dictionary<int, PointDraft> points)
		{
			var types = new Dictionary<(long, long), PointType>();
			foreach (PointDraft d in points.Values)
				types[K(d.Point)] = d.Type;
			foreach (ClassPoint p in borders.SelectMany(b => b.Points))
				if (types.TryGetValue(K(p.Coord), out PointType t))
					p.Type = t;
		}

		private static (long, long) K(DOUBLEPOINT p)
		{
			return ((long)Math.Round(p.X * 100), (long)Math.Round(p.Y * 100));
		}

		private static ((long, long), (long, long)) E(DOUBLEPOINT a, DOUBLEPOINT b)
		{
			return K(a).CompareTo(K(b)) < 0 ? (K(a), K(b)) : (K(b), K(a));
		}
	}
}

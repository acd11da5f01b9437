// Polygon clipping of borders with holes (difference, intersection, xor, union), in managed code in place of gpc.dll.
using System;
using System.Collections.Generic;
using System.Linq;
using AppComHelper;

namespace MainDll.general
{
	public enum GpcOperation
	{
		Difference,
		Intersection,
		Xor,
		Union
	}

	public class GpcWrapper : IDisposable
	{
		/// <summary>
		/// One directed edge of an input ring. Owner is 0 for the subject and 1 for the clip; Cuts
		/// holds positions t along A→B with their points, starting with (0, A) and (1, B) and
		/// growing with each crossing.
		/// </summary>
		private class Seg
		{
			public DOUBLEPOINT A, B;
			public int Owner;
			public List<(double t, DOUBLEPOINT p)> Cuts;
		}

		// Segments of the current clip; null once disposed.
		private List<Seg> segs = new List<Seg>();
		/// <summary>
		/// All ring coordinates are taken relative to this point, and Poly hands the same offsets
		/// to PointInc when it builds the result.
		/// </summary>
		private DOUBLEPOINT origin;

		/// <summary>
		/// True only after Dispose; Clip must not be called then, because segs.Clear() needs the
		/// list.
		/// </summary>
		public bool Empty => segs == null;

		public void Dispose()
		{
			segs = null;
		}

		public ClassBorder Clip(GpcOperation op, ClassBorder subject, ClassBorder clip)
		{
			// Segments left from an earlier call are dropped, so one instance can run several
			// clips in turn.
			segs.Clear();
			// The first point of the subject, or of the clip when the subject has none; with no
			// points at all, origin is the default DOUBLEPOINT.
			origin = subject.Points.Concat(clip.Points).Select(p => p.Coord).FirstOrDefault();
			List<List<DOUBLEPOINT>>[] rings = { Rings(subject, 0), Rings(clip, 1) };
			// Every pair of segments is tested, in quadratic time, and each crossing adds a cut to
			// both segments, including pairs from the same area.
			for (int i = 0; i < segs.Count; i++)
				for (int j = i + 1; j < segs.Count; j++)
					Cross(segs[i], segs[j]);

			// The segments cut at every crossing give the edges, kept by the side of the other area they lie on.
			var edges = new List<(DOUBLEPOINT a, DOUBLEPOINT b, int o)>();
			foreach (Seg s in segs)
			{
				// After sorting by t, each pair of neighbouring cuts becomes an edge; pieces whose
				// two ends round to the same key are dropped as having no length.
				var c = s.Cuts.OrderBy(x => x.t).ToList();
				for (int k = 0; k + 1 < c.Count; k++)
					if (K(c[k].p) != K(c[k + 1].p))
						edges.Add((c[k].p, c[k + 1].p, s.Owner));
			}
			// One set per owner of directed edges, keyed by rounded endpoints, to find boundary
			// pieces that lie on top of each other.
			var keys = new[] { new HashSet<((long, long), (long, long))>(), new HashSet<((long, long), (long, long))>() };
			foreach (var e in edges)
				keys[e.o].Add((K(e.a), K(e.b)));

			var sel = new List<(DOUBLEPOINT a, DOUBLEPOINT b)>();
			foreach (var e in edges)
			{
				var k = (K(e.a), K(e.b));
				// The same edge run in the opposite direction.
				var r = (k.Item2, k.Item1);
				// an edge shared by two contours of one area is inside it
				if (keys[e.o].Contains(r))
					continue;
				// Where the two boundaries overlap, only the subject's copy can be kept, so each
				// shared piece appears once: running the same way it is kept for Union and
				// Intersection, running the opposite way for Difference, and for Xor it is always
				// dropped.
				bool same = keys[1 - e.o].Contains(k), opp = keys[1 - e.o].Contains(r);
				if (same || opp)
				{
					if (e.o == 0 && (same ? op == GpcOperation.Union || op == GpcOperation.Intersection : op == GpcOperation.Difference))
						sel.Add((e.a, e.b));
					continue;
				}
				// The midpoint decides the side for the whole edge, since the edge has no
				// crossings left inside it.
				bool inside = Inside(new DOUBLEPOINT((e.a.X + e.b.X) / 2, (e.a.Y + e.b.Y) / 2), rings[1 - e.o]);
				bool keep = true, rev = false;
				// Union keeps the edges outside the other area and Intersection those inside it.
				// Difference keeps subject edges outside the clip and clip edges inside the
				// subject, the latter reversed so they bound the result the right way. Xor keeps
				// every edge and reverses those lying inside the other area.
				switch (op)
				{
					case GpcOperation.Union:
						keep = !inside;
						break;
					case GpcOperation.Intersection:
						keep = inside;
						break;
					case GpcOperation.Difference:
						keep = inside == (e.o == 1);
						rev = e.o == 1;
						break;
					default:
						rev = inside;
						break;
				}
				if (keep)
					sel.Add(rev ? (e.b, e.a) : (e.a, e.b));
			}
			// The kept edges are chained into rings, and the rings are sorted into outer contours
			// and holes.
			return Build(Link(sel), subject);
		}

		/// <summary>
		/// Polygon 0 of each contour is its outer ring and the others are holes. Repeated points on
		/// the 1e-4 grid, a closing point equal to the first and rings under 3 points are dropped.
		/// For orientation, the square (0,0),(0,1),(1,1),(1,0) has Area2 −2, so as polygon 0 it
		/// gets reversed.
		/// </summary>
		private List<List<DOUBLEPOINT>> Rings(ClassBorder border, int owner)
		{
			var list = new List<List<DOUBLEPOINT>>();
			foreach (ClassContour c in border.Contours)
				for (int i = 0; i < c.Polygons.Count; i++)
				{
					var ring = new List<DOUBLEPOINT>();
					foreach (ClassPoint p in c.Polygons[i].Points)
					{
						DOUBLEPOINT q = new DOUBLEPOINT(p.Coord.X - origin.X, p.Coord.Y - origin.Y);
						if (ring.Count == 0 || K(ring[ring.Count - 1]) != K(q))
							ring.Add(q);
					}
					if (ring.Count > 1 && K(ring[0]) == K(ring[ring.Count - 1]))
						ring.RemoveAt(ring.Count - 1);
					if (ring.Count < 3)
						continue;
					// the outer ring keeps the area on its left, the holes on their right
					if (Area2(ring) > 0 != (i == 0))
						ring.Reverse();
					list.Add(ring);
					// The last edge wraps from the final point back to the first.
					for (int k = 0; k < ring.Count; k++)
					{
						DOUBLEPOINT a = ring[k], b = ring[(k + 1) % ring.Count];
						segs.Add(new Seg { A = a, B = b, Owner = owner, Cuts = new List<(double, DOUBLEPOINT)> { (0, a), (1, b) } });
					}
				}
			return list;
		}

		/// <summary>
		/// Solves A + u·r = C + v·q for the two segments, where d is the cross product r × q; the
		/// test on d is scaled by both lengths, so it does not depend on how long the segments are.
		/// </summary>
		private static void Cross(Seg s, Seg t)
		{
			double rx = s.B.X - s.A.X, ry = s.B.Y - s.A.Y, qx = t.B.X - t.A.X, qy = t.B.Y - t.A.Y;
			double wx = t.A.X - s.A.X, wy = t.A.Y - s.A.Y;
			double d = rx * qy - ry * qx, lr = Math.Sqrt(rx * rx + ry * ry), lq = Math.Sqrt(qx * qx + qy * qy);
			// Not parallel: the crossing must lie within both segments, with 1e-9 slack. A
			// parameter near 0 or 1 snaps to the existing endpoint, so a shared vertex gets
			// exactly the same coordinates on both segments.
			if (Math.Abs(d) > 1e-12 * lr * lq)
			{
				double u = (wx * qy - wy * qx) / d, v = (wx * ry - wy * rx) / d;
				if (u < -1e-9 || u > 1 + 1e-9 || v < -1e-9 || v > 1 + 1e-9)
					return;
				DOUBLEPOINT p = Math.Abs(v) < 1e-9 ? t.A : Math.Abs(v - 1) < 1e-9 ? t.B : Math.Abs(u) < 1e-9 ? s.A : Math.Abs(u - 1) < 1e-9 ? s.B : new DOUBLEPOINT(s.A.X + u * rx, s.A.Y + u * ry);
				Cut(s, p);
				Cut(t, p);
			}
			else if (Math.Abs(wx * ry - wy * rx) < 1e-6 * lr)
			{
				// Parallel and on one line (t.A lies within 1e-6 of the line through s): each
				// segment is cut at the other's endpoints, and Cut ignores those that fall
				// outside.
				Cut(s, t.A);
				Cut(s, t.B);
				Cut(t, s.A);
				Cut(t, s.B);
			}
		}

		/// <summary>
		/// Projects p onto the segment to get t; only points strictly inside are added, because the
		/// ends are already present as 0 and 1.
		/// </summary>
		private static void Cut(Seg s, DOUBLEPOINT p)
		{
			double rx = s.B.X - s.A.X, ry = s.B.Y - s.A.Y;
			double t = ((p.X - s.A.X) * rx + (p.Y - s.A.Y) * ry) / (rx * rx + ry * ry);
			if (t > 0 && t < 1)
				s.Cuts.Add((t, p));
		}

		/// <summary>
		/// Chains the kept edges into closed rings, turning as far left as possible where rings touch.
		/// </summary>
		private static List<List<DOUBLEPOINT>> Link(List<(DOUBLEPOINT a, DOUBLEPOINT b)> sel)
		{
			// Maps each rounded start point to the indices of the edges that leave it.
			var outs = sel.Select((e, i) => (k: K(e.a), i)).ToLookup(x => x.k, x => x.i);
			bool[] used = new bool[sel.Count];
			var res = new List<List<DOUBLEPOINT>>();
			for (int i = 0; i < sel.Count; i++)
			{
				var ring = new List<DOUBLEPOINT>();
				// Follows unused edges from edge i until one ends at i's start. A walk that gets
				// stuck (next is -1) is dropped, and its edges stay marked as used.
				for (int cur = i; cur >= 0 && !used[cur];)
				{
					used[cur] = true;
					ring.Add(sel[cur].a);
					if (K(sel[cur].b) == K(sel[i].a))
					{
						res.Add(ring);
						break;
					}
					double dx = sel[cur].b.X - sel[cur].a.X, dy = sel[cur].b.Y - sel[cur].a.Y, best = double.MinValue;
					int next = -1;
					foreach (int c in outs[K(sel[cur].b)])
					{
						double ex = sel[c].b.X - sel[c].a.X, ey = sel[c].b.Y - sel[c].a.Y;
						// Signed angle from the current direction to the candidate, found with
						// atan2(cross, dot): heading east, a candidate going north gives π/2 and
						// one going south −π/2, so the northern edge is taken.
						double turn = Math.Atan2(dx * ey - dy * ex, dx * ex + dy * ey);
						if (!used[c] && turn > best)
						{
							best = turn;
							next = c;
						}
					}
					cur = next;
				}
			}
			return res;
		}

		private ClassBorder Build(List<List<DOUBLEPOINT>> rings, ClassBorder subject)
		{
			// Counterclockwise rings become outer contours, ordered from the smallest area up, so
			// a hole is given to the smallest outer ring that contains its first point.
			var outer = rings.Where(r => Area2(r) > 0).OrderBy(Area2).ToList();
			var contours = outer.Select(r => new ClassContour(Poly(r, DIRECTION.Left))).ToList();
			foreach (ClassContour c in contours)
				c.LType = subject.Contours.Count > 0 ? subject.Contours[0].LType : LandType.None;
			foreach (var hole in rings.Where(r => Area2(r) <= 0))
			{
				// A hole whose first point lies in no outer ring is dropped.
				int n = outer.FindIndex(r => Inside(hole[0], new List<List<DOUBLEPOINT>> { r }));
				if (n >= 0)
					contours[n].Polygons.Add(Poly(hole, DIRECTION.Right));
			}
			return new ClassBorder(contours);
		}

		private ClassPolygon Poly(List<DOUBLEPOINT> ring, DIRECTION direction)
		{
			ClassPolygon poly = new ClassPolygon();
			// The ring is closed by repeating its first point, and each point is rounded with
			// Round(2) after the origin offsets are applied.
			foreach (DOUBLEPOINT p in ring.Concat(new[] { ring[0] }))
				poly.Points.Add(new ClassPoint(p.PointInc(origin.X, origin.Y).Round(2)));
			poly.SetDirection(direction);
			return poly;
		}

		/// <summary>
		/// Even-odd ray test over all rings together, so a point in a hole counts as outside. The Y
		/// test skips horizontal edges, which also keeps the division from reaching zero.
		/// </summary>
		private static bool Inside(DOUBLEPOINT p, List<List<DOUBLEPOINT>> rings)
		{
			bool inside = false;
			foreach (var r in rings)
				for (int i = 0, j = r.Count - 1; i < r.Count; j = i++)
					if ((r[i].Y > p.Y) != (r[j].Y > p.Y) && p.X < (r[j].X - r[i].X) * (p.Y - r[i].Y) / (r[j].Y - r[i].Y) + r[i].X)
						inside = !inside;
			return inside;
		}

		/// <summary>
		/// Shoelace sum giving twice the signed area: positive for counterclockwise rings with Y
		/// pointing up, and −2 for the square shown at Rings.
		/// </summary>
		private static double Area2(List<DOUBLEPOINT> r)
		{
			double s = 0;
			for (int i = 0; i < r.Count; i++)
				s += r[i].X * r[(i + 1) % r.Count].Y - r[(i + 1) % r.Count].X * r[i].Y;
			return s;
		}

		/// <summary>
		/// Rounds to a 1e-4 grid, so (1.00004, 2) and (1.0, 2) both give (10000, 20000) and count
		/// as the same point.
		/// </summary>
		private static (long, long) K(DOUBLEPOINT p)
		{
			return ((long)Math.Round(p.X * 1e4), (long)Math.Round(p.Y * 1e4));
		}
	}
}

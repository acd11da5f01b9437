// Plane geometry of the helper library: points, frames and edges in map metres (X north, Y east).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using MainDll.general;

namespace AppComHelper
{
	[StructLayout(LayoutKind.Sequential)]
	public struct DOUBLEPOINT
	{
		public double X;
		public double Y;

		public DOUBLEPOINT(double x, double y)
		{
			X = x;
			Y = y;
		}

		public bool Empty
		{
			get { return X == 0 && Y == 0; }
		}

		public DOUBLEPOINT PointInc(double dx, double dy)
		{
			return new DOUBLEPOINT(X + dx, Y + dy);
		}

		public DOUBLEPOINT Round(int digits)
		{
			return new DOUBLEPOINT(Math.Round(X, digits), Math.Round(Y, digits));
		}

		/// <summary>
		/// Frame of a sheet (size in mm) at the scale 1:scale, centred on the point; the sheet width runs along Y.
		/// </summary>
		public DFrame GetFrameFromSheet(Size sheet, int scale)
		{
			double h = sheet.Height * (double)scale / 2000.0;
			double w = sheet.Width * (double)scale / 2000.0;
			return new DFrame(X - h, Y - w, X + h, Y + w);
		}
	}

	public struct DOUBLEPOINT3D
	{
		public double X;
		public double Y;
		public double Z;

		public DOUBLEPOINT3D(double x, double y, double z)
		{
			X = x;
			Y = y;
			Z = z;
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct DFrame
	{
		public double X1;
		public double Y1;
		public double X2;
		public double Y2;

		public DFrame(double x1, double y1, double x2, double y2)
		{
			X1 = x1;
			Y1 = y1;
			X2 = x2;
			Y2 = y2;
		}

		public DFrame(DOUBLEPOINT point) : this(point.X, point.Y, point.X, point.Y)
		{
		}

		public bool Empty
		{
			get { return X1 == 0 && Y1 == 0 && X2 == 0 && Y2 == 0; }
		}

		public double Width
		{
			get { return Y2 - Y1; }
		}

		public double Height
		{
			get { return X2 - X1; }
		}

		public DOUBLEPOINT Centre
		{
			get { return new DOUBLEPOINT((X1 + X2) / 2, (Y1 + Y2) / 2); }
		}

		public DOUBLEPOINT TopLeft()
		{
			return new DOUBLEPOINT(X2, Y1);
		}

		public DFrame GetFrameFromSheet(Size sheet, int scale)
		{
			return Centre.GetFrameFromSheet(sheet, scale);
		}

		/// <summary>
		/// The frame grown by k mm in all at the scale 1:scale.
		/// </summary>
		public DFrame Expand(double k, int scale)
		{
			double d = k * scale / 2000.0;
			return new DFrame(X1 - d, Y1 - d, X2 + d, Y2 + d);
		}

		public void Unite(DFrame frame)
		{
			if (frame.Empty)
				return;
			if (Empty)
			{
				this = frame;
				return;
			}
			X1 = Math.Min(X1, frame.X1);
			Y1 = Math.Min(Y1, frame.Y1);
			X2 = Math.Max(X2, frame.X2);
			Y2 = Math.Max(Y2, frame.Y2);
		}
	}

	public struct EDGE
	{
		public DOUBLEPOINT point1;
		public DOUBLEPOINT point2;

		public EDGE(DOUBLEPOINT p1, DOUBLEPOINT p2)
		{
			point1 = p1;
			point2 = p2;
		}

		public double Lenght
		{
			get { return Math.Sqrt((point2.X - point1.X) * (point2.X - point1.X) + (point2.Y - point1.Y) * (point2.Y - point1.Y)); }
		}

		public List<ClassPoint> Points
		{
			get { return new List<ClassPoint> { new ClassPoint(point1), new ClassPoint(point2) }; }
		}
	}

	public static class Geometry
	{
		/// <summary>
		/// Directional angle in radians, 0..2π, counted from X (north) towards Y (east), of the first point seen
		/// from the second: FormAddition passes a number label, then its point, and puts the label that way.
		/// </summary>
		public static double GetDirectionalAngle(DOUBLEPOINT to, DOUBLEPOINT from)
		{
			double a = Math.Atan2(to.Y - from.Y, to.X - from.X);
			return a < 0 ? a + 2 * Math.PI : a;
		}
	}
}

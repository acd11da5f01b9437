/*
 * Converts geodetic coordinates between the WGS84 ellipsoid (a = 6378137) and the Krasovsky
 * ellipsoid of SK-42 (a = 6378245). SK42toWGS84toSK42 gives Molodensky-style shifts of latitude,
 * longitude and height for given origin shifts dx, dy, dz. MySK42andWGS84 goes through geocentric
 * XYZ: BLH to XYZ on one ellipsoid, a seven-parameter similarity step whose shifts, rotations and
 * scale are held in SysWGS84, then iterative XYZ back to BLH on the other. ParamsSys holds one
 * ellipsoid plus those seven parameters, and can derive them from two point pairs, invert them, or
 * be averaged with others.
 */
using System;
using System.Collections.Generic;
using AppComHelper;

namespace IxroTor
{
    #region SK42toWGS84toSK42
    internal class SK42toWGS84toSK42
    {
        /// <summary>
        /// Arcseconds per radian (180·3600/π); a radian value times ro and divided by 3600 gives
        /// degrees.
        /// </summary>
        const double ro = 206264.80624709636;
        const double deg_rad = Math.PI / 180;
        /// <summary>
        /// Sys1 is the WGS84 ellipsoid and Sys2 the Krasovsky one; da, de2 and df are Sys2 minus
        /// Sys1 and sa, se2 their means, so the shifts run from Sys1 to Sys2.
        /// </summary>
        public ParamsSys Sys1 = new ParamsSys(6378137, 0.0033528106647474805);
        public ParamsSys Sys2 = new ParamsSys(6378245, 0.003352329869259135);
        private double da
        {
            get { return Sys2.a - Sys1.a; }
        }
        private double de2
        {
            get { return Sys2.e2 - Sys1.e2; }
        }
        private double sa
        {
            get { return ((Sys2.a + Sys1.a) / 2.0); }
        }
        private double se2
        {
            get { return ((Sys2.e2 + Sys1.e2) / 2.0); }
        }
        private double df
        {
            get { return Sys2.f - Sys1.f; }
        }
        public double Sys2_Sys1_Lat(double Bd, double Ld, double H)
        {
            return Bd;
        }
        public double Sys1_Sys2_Lat(double Bd, double Ld, double H)
        {
            return Bd;
        }
        public double Sys2_Sys1_Long(double Bd, double Ld, double H)
        {
            return Ld;
        }
        public double Sys1_Sys2_Long(double Bd, double Ld, double H)
        {
            return Ld;
        }
        private double Sin(double a)
        {
            return Math.Sin(a);
        }
        private double Cos(double a)
        {
            return Math.Cos(a);
        }
        /// <summary>
        /// Latitude shift in degrees for a point at Bd, Ld (degrees) and height H, with origin
        /// shifts in metres. M and N are the meridian and prime-vertical radii on the mean
        /// ellipsoid; the bracket is in metres, dividing by M+H makes it radians, and ro/3600 turns
        /// that into degrees.
        /// </summary>
        public double dB(double Bd, double Ld, double H, double dx, double dy, double dz)
        {
            double B = Bd * deg_rad;
            double L = Ld * deg_rad;
            double w2 = 1 - se2 * Math.Pow(Math.Sin(B), 2);
            double M = sa * (1 - se2) / Math.Pow(Math.Sqrt(w2), 3);
            double N = sa / Math.Sqrt(w2);
            return (-dx * Sin(B) * Cos(L) - dy * Sin(B) * Sin(L) + dz * Cos(B) + da * (N * Sys1.e2 * Sin(B) * Cos(B)) / Sys1.a + df * (M / (1 - Sys1.f) + N * (1 - Sys1.f)) * Sin(B) * Cos(B)) * ro / (M + H) / 3600;
        }
        /// <summary>
        /// Longitude shift in degrees by the same route as dB, divided by (N+H)·cos B; at B = ±90°
        /// cos B is zero and the result is infinite or NaN.
        /// </summary>
        public double dL(double Bd, double Ld, double H, double dx, double dy, double dz)
        {
            double B = Bd * deg_rad;
            double L = Ld * deg_rad;
            double w2 = 1 - se2 * Math.Pow(Math.Sin(B), 2);
            double N = sa / Math.Sqrt(w2);
            return (-dx * Sin(L) + dy * Cos(L)) * ro / ((N + H) * Cos(B)) / 3600;
        }
        /// <summary>
        /// Height shift in metres, not degrees.
        /// </summary>
        public double dH(double Bd, double Ld, double H, double dx, double dy, double dz)
        {
            double B = Bd * deg_rad;
            double L = Ld * deg_rad;
            double w = Math.Sqrt(1 - se2 * Math.Pow(Math.Sin(B), 2));
            double N = sa / w;
            return dx * Cos(B) * Cos(L) + dy * Cos(B) * Sin(L) + dz * Sin(B) - da * (Sys1.a / N) + df * (1 - Sys1.f) * N * Math.Pow(Sin(B), 2);
        }
    }
    internal class ParamsSys
    {
        /// <summary>
        /// a is the semi-major axis in metres and f the flattening; dx, dy, dz are shifts in
        /// metres, wx, wy, wz rotations in radians, and m the scale as a plain fraction.
        /// </summary>
        public double a, f, dx, dy, dz, wx, wy, wz, m;

        public ParamsSys()
        {
        }
        public ParamsSys(double a, double f)
        {
            this.a = a;
            this.f = f;
        }
        // m/ppm, то, что до нулевой точки
        public void AddTransform(double dx, double dy, double dz, double wx, double wy, double wz, double m)
        {
            this.dx = dx;
            this.dy = dy;
            this.dz = dz;
            double ro = 206264.80624709636;
            this.wx = wx / ro;
            this.wy = wy / ro;
            this.wz = wz / ro;
            this.m = m / 1000000;
        }
        public ParamsSys(double a, double f, double dx, double dy, double dz, double wx, double wy, double wz, double m)
        {
            this.a = a;
            this.f = f;
            this.dx = dx;
            this.dy = dy;
            this.dz = dz;
            this.wx = wx / 206264.806;
            this.wy = wy / 206264.806;
            this.wz = wz / 206264.806;
            this.m = m / 1000000;
        }
        /// <summary>
        /// First eccentricity squared from the flattening: f = 1/298.257 gives e2 ≈ 0.00669.
        /// </summary>
        public double e2
        {
            get { return f * (2 - f); }
        }
        /// <summary>
        /// Fills this object with the reverse of other's transform in linear form: other's shift is
        /// rotated by its small angles and scaled by 1+m, then the angles and scale change sign; a
        /// and f are left as they were.
        /// </summary>
        public void TransformFromOther(ParamsSys other)
        {
            dx = (1 + other.m) * (other.dx + other.wz * other.dy - other.wy * other.dz);
            dy = (1 + other.m) * (-other.wz * other.dx + other.dy + other.wx * other.dz);
            dz = (1 + other.m) * (other.wy * other.dx - other.wx * other.dy + other.dz);
            wx = -other.wx;
            wy = -other.wy;
            wz = -other.wz;
            m = -other.m;
        }

        /// <summary>
        /// Derives the seven parameters from the same two points in both systems. Scale comes from
        /// the ratio of the distances between them, rounded to 8 digits minus 1, so 1000.001 m
        /// against 1000 m gives m = 1e-6. Each rotation is the atan of a cross-product component
        /// over the squared baseline length in that plane, and the shifts make the first point map
        /// exactly.
        /// </summary>
        public void ParamsSysBy2Coord(DOUBLEPOINT3D sk1p1, DOUBLEPOINT3D sk1p2, DOUBLEPOINT3D sk2p1, DOUBLEPOINT3D sk2p2)
        {
            DOUBLEPOINT3D L1 = new DOUBLEPOINT3D(sk1p1.X - sk1p2.X, sk1p1.Y - sk1p2.Y, sk1p1.Z - sk1p2.Z);
            DOUBLEPOINT3D L2 = new DOUBLEPOINT3D(sk2p1.X - sk2p2.X, sk2p1.Y - sk2p2.Y, sk2p1.Z - sk2p2.Z);
            m = Math.Round(Math.Sqrt(L2.X * L2.X + L2.Y * L2.Y + L2.Z * L2.Z) / Math.Sqrt(L1.X * L1.X + L1.Y * L1.Y + L1.Z * L1.Z), 8) - 1;

            // If the first baseline has no extent in a plane (for example L1.Y and L1.Z both zero)
            // the divisor is zero and the angle comes out NaN or ±π/2.
            double a1 = (L2.Y * L1.Z - L1.Y * L2.Z) / (L1.Y * L1.Y + L1.Z * L1.Z);
            double a2 = (L2.Z * L1.X - L1.Z * L2.X) / (L1.Z * L1.Z + L1.X * L1.X);
            double a3 = (L2.X * L1.Y - L1.X * L2.Y) / (L1.X * L1.X + L1.Y * L1.Y);

            wx = Math.Atan(a1);
            wy = Math.Atan(a2);
            wz = Math.Atan(a3);

            // k is the full rotation matrix built from the three angles; only the first point pair
            // feeds the shift.
            double k11 = Math.Cos(wy) * Math.Cos(wz);
            double k12 = Math.Cos(wy) * Math.Sin(wz);
            double k13 = -Math.Sin(wy);
            double k21 = Math.Sin(wx) * Math.Sin(wy) * Math.Cos(wz) - Math.Cos(wx) * Math.Sin(wz);
            double k22 = Math.Sin(wx) * Math.Sin(wy) * Math.Sin(wz) + Math.Cos(wx) * Math.Cos(wz);
            double k23 = Math.Sin(wx) * Math.Cos(wy);
            double k31 = Math.Cos(wx) * Math.Sin(wy) * Math.Cos(wz) + Math.Sin(wx) * Math.Sin(wz);
            double k32 = Math.Cos(wx) * Math.Sin(wy) * Math.Sin(wz) - Math.Sin(wx) * Math.Cos(wz);
            double k33 = Math.Cos(wx) * Math.Cos(wy);

            dx = sk2p1.X - (1 + m) * (k11 * sk1p1.X + k12 * sk1p1.Y + k13 * sk1p1.Z);
            dy = sk2p1.Y - (1 + m) * (k21 * sk1p1.X + k22 * sk1p1.Y + k23 * sk1p1.Z);
            dz = sk2p1.Z - (1 + m) * (k31 * sk1p1.X + k32 * sk1p1.Y + k33 * sk1p1.Z);
        }
        /// <summary>
        /// Reports the scale back in ppm and the angles in arcseconds, with m and the shifts
        /// rounded to 2 digits.
        /// </summary>
        public string ParamsStr()
        {
            double ro = 206264.80624709636;
            return string.Format("m = {0}; dx = {1}; dy = {2}; dz = {3}; wx = {4}; wy = {5}; wz = {6};\n", Math.Round(m * 1000000, 2), Math.Round(dx, 2), Math.Round(dy, 2), Math.Round(dz, 2), wx * ro, wy * ro, wz * ro);
        }
    }

    /// <summary>
    /// SysWGS84 carries the seven parameters for both XYZ directions, while SysSK42 only supplies
    /// its ellipsoid. Until they are set, those parameters are zero and the XYZ steps leave points
    /// unchanged.
    /// </summary>
    internal class MySK42andWGS84
    {
        const double ro = 206264.80624709636;
        const double deg_rad = Math.PI / 180;
        public ParamsSys SysWGS84 = new ParamsSys(6378137, 0.0033528106647474805);
        public ParamsSys SysSK42 = new ParamsSys(6378245, 0.003352329869259135);
        /// <summary>
        /// Filled only by BLHSK42toBLHWGS84, one point each per call, with the geocentric
        /// coordinates before and after the XYZ step; nothing here clears them.
        /// </summary>
        public List<DOUBLEPOINT3D> SK42 = new List<DOUBLEPOINT3D>();
        public List<DOUBLEPOINT3D> WGS84 = new List<DOUBLEPOINT3D>();

        private double da
        {
            get { return SysSK42.a - SysWGS84.a; }
        }
        private double df
        {
            get { return SysSK42.f - SysWGS84.f; }
        }
        private double N1(double B)
        {
            return SysWGS84.a / Math.Sqrt(1 - SysWGS84.e2 * Math.Pow(Math.Sin(B), 2));
        }
        private double N2(double B)
        {
            return SysSK42.a / Math.Sqrt(1 - SysSK42.e2 * Math.Pow(Math.Sin(B), 2));
        }

        /// <summary>
        /// The ref arguments are overwritten in place: longitude and latitude in degrees and height
        /// in metres go in, and X, Y, Z in metres come out. Example: 0°, 0°, H = 0 gives X =
        /// 6378137, Y = 0, Z = 0.
        /// </summary>
        public void BLHtoXYZWGS84(ref double Lon_X, ref double Lat_Y, ref double H_Z)
        {
            double B = Lat_Y * deg_rad;
            double L = Lon_X * deg_rad;
            double N = N1(B);
            double X = (N + H_Z) * Math.Cos(B) * Math.Cos(L);
            double Y = (N + H_Z) * Math.Cos(B) * Math.Sin(L);
            double Z = (N * (1 - SysWGS84.e2) + H_Z) * Math.Sin(B);
            Lon_X = X;
            Lat_Y = Y;
            H_Z = Z;
        }
        /// <summary>
        /// Same as BLHtoXYZWGS84 on the Krasovsky ellipsoid, with N computed inline.
        /// </summary>
        public void BLHtoXYZSK42(ref double Lon_X, ref double Lat_Y, ref double H_Z)
        {
            double B = Lat_Y * deg_rad;
            double L = Lon_X * deg_rad;
            double N = SysSK42.a / Math.Sqrt(1 - SysSK42.e2 * Math.Pow(Math.Sin(B), 2));
            double X = (N + H_Z) * Math.Cos(B) * Math.Cos(L);
            double Y = (N + H_Z) * Math.Cos(B) * Math.Sin(L);
            double Z = (N * (1 - SysSK42.e2) + H_Z) * Math.Sin(B);
            Lon_X = X;
            Lat_Y = Y;
            H_Z = Z;
        }
        /// <summary>
        /// Linear small-angle inverse of XYZSK42toXYZWGS84: scale 1−m, opposite rotation signs and
        /// the shift subtracted. Copies are taken first because X, Y and Z are overwritten one
        /// after another.
        /// </summary>
        public void XYZWGS84toXYZSK42(ref double X, ref double Y, ref double Z)
        {
            double X_ = X;
            double Y_ = Y;
            double Z_ = Z;
            X = X_ * (1 - SysWGS84.m) + Y_ * (-SysWGS84.wz) + Z_ * (SysWGS84.wy) - SysWGS84.dx;
            Y = X_ * (SysWGS84.wz) + Y_ * (1 - SysWGS84.m) + Z_ * (-SysWGS84.wx) - SysWGS84.dy;
            Z = X_ * (-SysWGS84.wy) + Y_ * (SysWGS84.wx) + Z_ * (1 - SysWGS84.m) - SysWGS84.dz;
        }
        /// <summary>
        /// SK-42 XYZ to WGS84 XYZ with the small-angle rotation matrix, scale 1+m and the shift
        /// added.
        /// </summary>
        public void XYZSK42toXYZWGS84(ref double X, ref double Y, ref double Z)
        {
            double X_ = X;
            double Y_ = Y;
            double Z_ = Z;
            X = X_ * (1 + SysWGS84.m) + Y_ * (SysWGS84.wz) + Z_ * (-SysWGS84.wy) + SysWGS84.dx;
            Y = X_ * (-SysWGS84.wz) + Y_ * (1 + SysWGS84.m) + Z_ * (SysWGS84.wx) + SysWGS84.dy;
            Z = X_ * (SysWGS84.wy) + Y_ * (-SysWGS84.wx) + Z_ * (1 + SysWGS84.m) + SysWGS84.dz;
        }
        /// <summary>
        /// Inverse of BLHtoXYZSK42: longitude comes out in degrees in [0, 360), latitude in degrees
        /// and height in metres.
        /// </summary>
        public void XYZSK42toBLH(ref double X_Lon, ref double Y_Lat, ref double Z_H)
        {
            double B, L, H;
            double P = Math.Sqrt(X_Lon * X_Lon + Y_Lat * Y_Lat);
            // On the Z axis longitude is undefined and set to 0, and latitude is ±90° by the sign
            // of Z.
            if (P == 0)
            {
                B = ((Z_H < 0) ? -1 : 1) * Math.PI / 2;
                L = 0;
                H = Z_H * Math.Sin(B) - SysSK42.a * Math.Sqrt(1 - SysSK42.e2 * Math.Pow(Math.Sin(B), 2));
            }
            else
            {
                if (Y_Lat == 0)
                {
                    L = (X_Lon > 0) ? 0 : Math.PI;
                }
                else
                {
                    // Asin gives 0..π/2, and the signs of X and Y pick the quadrant. Example: X =
                    // −1, Y = 1 gives L_ = π/4 and L = 3π/4 (135°); X = 1, Y = −1 gives 7π/4
                    // (315°).
                    double L_ = Math.Abs(Math.Asin(Y_Lat / P));
                    if (Y_Lat > 0)
                    {
                        L = (X_Lon > 0) ? L_ : Math.PI - L_;
                    }
                    else
                    {
                        L = (X_Lon > 0) ? (Math.PI * 2 - L_) : Math.PI + L_;
                    }
                }
                // On the equatorial plane latitude is 0 and height is the distance from the axis
                // minus a.
                if (Z_H == 0)
                {
                    B = 0;
                    H = P - SysSK42.a;
                }
                else
                {
                    // c is the geocentric latitude and b the correction towards geodetic latitude,
                    // repeated until b changes by no more than 3e-8 rad (about 0.006").
                    double r = Math.Sqrt(X_Lon * X_Lon + Y_Lat * Y_Lat + Z_H * Z_H);
                    double c = Math.Asin(Z_H / r);
                    double p = SysSK42.e2 * SysSK42.a / (2 * r);
                    double b = 0;
                    double g1;
                    double B_1 = 0;
                    double t;
                    do
                    {
                        B_1 = c + b;
                        g1 = Math.Asin(p * Math.Sin(2 * B_1) / Math.Sqrt(1 - SysSK42.e2 * Math.Pow(Math.Sin(B_1), 2)));
                        t = Math.Abs(g1 - b);
                        b = g1;
                    }
                    while (t > 3e-8);

                    B = B_1;
                    // Height from the converged B: the point projected onto the normal, minus
                    // a·√(1−e2·sin²B).
                    H = P * Math.Cos(B) + Z_H * Math.Sin(B) - SysSK42.a * Math.Sqrt(1 - SysSK42.e2 * Math.Pow(Math.Sin(B), 2));
                }
            }
            Y_Lat = B / deg_rad;
            X_Lon = L / deg_rad;
            Z_H = H;
        }
        /// <summary>
        /// Same steps as XYZSK42toBLH, on the WGS84 ellipsoid.
        /// </summary>
        public void XYZWGS84toBLH(ref double X_Lon, ref double Y_Lat, ref double Z_H)
        {
            double B, L, H;
            double P = Math.Sqrt(X_Lon * X_Lon + Y_Lat * Y_Lat);
            if (P == 0)
            {
                B = ((Z_H < 0) ? -1 : 1) * Math.PI / 2;
                L = 0;
                H = Z_H * Math.Sin(B) - SysWGS84.a * Math.Sqrt(1 - SysWGS84.e2 * Math.Pow(Math.Sin(B), 2));
            }
            else
            {
                if (Y_Lat == 0)
                {
                    L = (X_Lon > 0) ? 0 : Math.PI;
                }
                else
                {
                    double L_ = Math.Abs(Math.Asin(Y_Lat / P));
                    if (Y_Lat > 0)
                    {
                        L = (X_Lon > 0) ? L_ : Math.PI - L_;
                    }
                    else
                    {
                        L = (X_Lon > 0) ? (Math.PI * 2 - L_) : Math.PI + L_;
                    }
                }
                if (Z_H == 0)
                {
                    B = 0;
                    H = P - SysWGS84.a;
                }
                else
                {
                    double r = Math.Sqrt(X_Lon * X_Lon + Y_Lat * Y_Lat + Z_H * Z_H);
                    double c = Math.Asin(Z_H / r);
                    double p = SysWGS84.e2 * SysWGS84.a / (2 * r);
                    double b = 0;
                    double g1;
                    double B_1 = 0;
                    double t;
                    do
                    {
                        B_1 = c + b;
                        g1 = Math.Asin(p * Math.Sin(2 * B_1) / Math.Sqrt(1 - SysWGS84.e2 * Math.Pow(Math.Sin(B_1), 2)));
                        t = Math.Abs(g1 - b);
                        b = g1;
                    }
                    while (t > 3e-8);

                    B = B_1;
                    H = P * Math.Cos(B) + Z_H * Math.Sin(B) - SysWGS84.a * Math.Sqrt(1 - SysWGS84.e2 * Math.Pow(Math.Sin(B), 2));
                }
            }
            Y_Lat = B / deg_rad;
            X_Lon = L / deg_rad;
            Z_H = H;
        }
        /// <summary>
        /// WGS84 geodetic to SK-42 geodetic through XYZ; the ref arguments end as SK-42 longitude,
        /// latitude and height.
        /// </summary>
        public void BLHWGS84toBLHSK42(ref double Lon, ref double Lat, ref double H)
        {
            BLHtoXYZWGS84(ref Lon, ref Lat, ref H);
            XYZWGS84toXYZSK42(ref Lon, ref Lat, ref H);
            XYZSK42toBLH(ref Lon, ref Lat, ref H);
        }
        /// <summary>
        /// Reverse chain; unlike BLHWGS84toBLHSK42, it also records the two intermediate XYZ points
        /// in SK42 and WGS84.
        /// </summary>
        public void BLHSK42toBLHWGS84(ref double Lon, ref double Lat, ref double H)
        {
            BLHtoXYZSK42(ref Lon, ref Lat, ref H);
            SK42.Add(new DOUBLEPOINT3D(Lon, Lat, H));
            XYZSK42toXYZWGS84(ref Lon, ref Lat, ref H);
            WGS84.Add(new DOUBLEPOINT3D(Lon, Lat, H));
            XYZWGS84toBLH(ref Lon, ref Lat, ref H);
        }
        /// <summary>
        /// Averages the seven parameters, but not a or f, over the list: dx values 10 and 20 give
        /// 15. The first item is itself the accumulator, so ps[0] is changed and returned; a
        /// one-item list returns that item unchanged and an empty list returns null.
        /// </summary>
        public static ParamsSys DeltaParams(List<ParamsSys> ps)
        {
            if (ps.Count == 0) return null;
            if (ps.Count == 1) return ps[0];
            ParamsSys result = null;
            foreach (var item in ps)
            {
                if (result == null)
                {
                    result = item;
                    continue;
                }
                result.m += item.m;
                result.dx += item.dx;
                result.dy += item.dy;
                result.dz += item.dz;
                result.wx += item.wx;
                result.wy += item.wy;
                result.wz += item.wz;
            }
            result.m /= ps.Count;
            result.dx /= ps.Count;
            result.dy /= ps.Count;
            result.dz /= ps.Count;
            result.wx /= ps.Count;
            result.wy /= ps.Count;
            result.wz /= ps.Count;
            return result;
        }
    }
    #endregion
}

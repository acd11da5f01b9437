/*
 * Converts coordinates between geodetic degrees and plane metres with series expansions around an
 * origin held in the instance. Static helpers convert between degrees and spherical Mercator
 * metres, and format degrees as degrees, minutes and seconds. Three estimators derive parameters
 * for carrying 3D points from one coordinate system (SK1) into another (SK2). MetToDeg and
 * DegToMet share lat_0, lon_0, x_0 and y_0 set by the constructor, and each undoes the other's
 * offsets. Each estimator builds a least-squares system from the matching point lists, solves it
 * through the Matrix helpers, shows intermediate matrices in modal message boxes, and returns null
 * when the lists differ in length or too few points pass its length filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace IxroTor
{
    /// <summary>
    /// Instances carry one projection origin, and only MetToDeg and DegToMet read it; every other
    /// member is static.
    /// </summary>
    internal class ConvertCoord
    {
        /// <summary>
        /// Origin latitude in degrees. DegToMet subtracts it from the input latitude before
        /// converting to radians, and MetToDeg adds it back afterwards, so both series run on
        /// latitude relative to this value.
        /// </summary>
        public double lat_0;
        /// <summary>
        /// Central longitude in degrees; the offset from it drives the east-west terms of both
        /// series.
        /// </summary>
        public double lon_0;
        /// <summary>
        /// DegToMet adds this to the east-west ordinate, and MetToDeg subtracts it from point.Y.
        /// </summary>
        public double x_0;
        /// <summary>
        /// DegToMet adds this to the meridian value, and MetToDeg subtracts it from point.X.
        /// </summary>
        public double y_0;
        public double k = 1;

        public ConvertCoord(double lat_0, double lon_0, double x_0, double y_0, double k = 1)
        {
            this.lat_0 = lat_0;
            this.lon_0 = lon_0;
            this.k = k;
            this.x_0 = x_0;
            this.y_0 = y_0;
        }

        /// <summary>
        /// Inverse of DegToMet. point.X is the north value and point.Y the east value, and the
        /// result holds longitude in X and latitude in Y, both in degrees. Example: (y_0, x_0)
        /// gives xi = 0, lat_foot = 0 and eta = 0, so both corrections vanish and the result is
        /// (lon_0, lat_0).
        /// </summary>
        public AppComHelper.DOUBLEPOINT MetToDeg(AppComHelper.DOUBLEPOINT point)
        {
            double rad_to_geo = 180d / Math.PI;
            // Dividing the north distance by a constant radius gives a first angle in radians,
            // which the next line refines into the footpoint latitude with a sine series.
            double xi = (point.X - y_0) / (6367558.4968d);
            double lat_foot = xi + Math.Sin(2 * xi) * (0.0025258868500d - 0.0000149186d * Math.Pow(Math.Sin(xi), 2) + 0.00000011904d * Math.Pow(Math.Sin(xi), 4));
            // The east offset is divided by the radius of the parallel at the footpoint latitude,
            // which gives eta in radians.
            double eta = (point.Y - x_0) / (6378245d * Math.Cos(lat_foot));

            // The whole correction carries a factor eta squared, so points mirrored across the
            // central meridian get the same latitude, and a point on it keeps lat_foot unchanged.
            double lat_corr = (-1) * Math.Pow(eta, 2) * Math.Sin(2 * lat_foot) * (0.251684631d - 0.003369263d * Math.Pow(Math.Sin(lat_foot), 2) + 0.000011276d * Math.Pow(Math.Sin(lat_foot), 4) - Math.Pow(eta, 2) * (0.10500614d - 0.04559916d * Math.Pow(Math.Sin(lat_foot), 2) + 0.00228901 * Math.Pow(Math.Sin(lat_foot), 4) - 0.000029870 * Math.Pow(Math.Sin(lat_foot), 6) - Math.Pow(eta, 2) * (0.042858d - 0.025318d * Math.Pow(Math.Sin(lat_foot), 2) + 0.014346d * Math.Pow(Math.Sin(lat_foot), 4) - 0.001264d * Math.Pow(Math.Sin(lat_foot), 6) - Math.Pow(eta, 2) * (0.01672d - 0.00630d * Math.Pow(Math.Sin(lat_foot), 2) + 0.01188d * Math.Pow(Math.Sin(lat_foot), 4) - 0.00328d * Math.Pow(Math.Sin(lat_foot), 6)))));

            // This is a nested polynomial in eta squared times eta, so the longitude offset
            // changes sign with the east offset and is 0 when point.Y equals x_0.
            double lon_cent = eta * (1 - 0.0033467108d * Math.Pow(Math.Sin(lat_foot), 2) - 0.0000056002d * Math.Pow(Math.Sin(lat_foot), 4) - 0.0000000187d * Math.Pow(Math.Sin(lat_foot), 6) - Math.Pow(eta, 2) * (0.16778975d + 0.16273586d * Math.Pow(Math.Sin(lat_foot), 2) - 0.00052490d * Math.Pow(Math.Sin(lat_foot), 4) - 0.00000846d * Math.Pow(Math.Sin(lat_foot), 6) - Math.Pow(eta, 2) * (0.0420025d + 0.1487407d * Math.Pow(Math.Sin(lat_foot), 2) + 0.005942d * Math.Pow(Math.Sin(lat_foot), 4) - 0.000015d * Math.Pow(Math.Sin(lat_foot), 6) - Math.Pow(eta, 2) * (0.01225d + 0.09477d * Math.Pow(Math.Sin(lat_foot), 2) + 0.03282d * Math.Pow(Math.Sin(lat_foot), 4) - 0.00034d * Math.Pow(Math.Sin(lat_foot), 6) - Math.Pow(eta, 2) * (0.0038d + 0.0524d * Math.Pow(Math.Sin(lat_foot), 2) + 0.0482d * Math.Pow(Math.Sin(lat_foot), 4) + 0.0032d * Math.Pow(Math.Sin(lat_foot), 6))))));

            // Radians are converted to degrees, then the origin is added back; longitude goes
            // first to match the input layout of DegToMet.
            return new AppComHelper.DOUBLEPOINT(rad_to_geo * lon_cent + lon_0, rad_to_geo * (lat_foot + lat_corr) + lat_0);
        }

        /// <summary>
        /// Takes longitude in point.X and latitude in point.Y, both in degrees. Returns the
        /// meridian value plus y_0 in X and the east-west value plus x_0 in Y, the layout MetToDeg
        /// reads. Example: (lon_0, lat_0) gives lon_cent = lat_cent = 0, so x1n = 0, y1n = 0 and
        /// the result is (y_0, x_0).
        /// </summary>
        public AppComHelper.DOUBLEPOINT DegToMet(AppComHelper.DOUBLEPOINT point)
        {
            // Проекция координат x, y на плоскости - перевод сферических координат в плоские.
            // Проекция для перевода геодезических координат (широта B, долгота L) в плоские прямоугольные
            // длина дуги меридиана Xdm считается от экватора на север (в пределах РФ положительная)
            // ординаты точек (Yrm - расстояние в положительном направлении) считаются от осевого меридиана
            // В результате каждой зоны формируется своя прямоугольная система координат с абсциссами (x), направленными вдоль меридианов к северу,
            // и ординатами (y), направленными вдоль параллелей к востоку (Восточное направление – прямое)
            // + добавляются ложные постоянные x_0=0 и y_0=азовая ординта (к примеру, 500 000 м)
            double geo_to_rad = Math.PI / 180d;
            double lon_cent = geo_to_rad * (point.X - lon_0);
            double lat_cent = geo_to_rad * (point.Y - lat_0);
            // The arc term is linear in lat_cent, and the bracket is a polynomial in lon_cent
            // squared, so an equal offset east or west of lon_0 changes x1n by the same amount.
            double x1n = 6367558.4968d * lat_cent -
                Math.Sin(2 * lat_cent) * (16002.89d + 66.9607d * Math.Pow(Math.Sin(lat_cent), 2) + 0.3515d * Math.Pow(Math.Sin(lat_cent), 4) - Math.Pow(lon_cent, 2) * (1594561.25d + 5336.535d *
                Math.Pow(Math.Sin(lat_cent), 2) + 26.790d * Math.Pow(Math.Sin(lat_cent), 4) + 0.149d * Math.Pow(Math.Sin(lat_cent), 6) + Math.Pow(lon_cent, 2) * (672483.4d - 811219.9d *
                Math.Pow(Math.Sin(lat_cent), 2) + 5420d * Math.Pow(Math.Sin(lat_cent), 4) - 10.6d * Math.Pow(Math.Sin(lat_cent), 6) + Math.Pow(lon_cent, 2) * (278194d - 830174d * Math.Pow(Math.Sin(lat_cent), 2) +
                572434d * Math.Pow(Math.Sin(lat_cent), 4) - 16010d * Math.Pow(Math.Sin(lat_cent), 6) + Math.Pow(lon_cent, 2) * (109500d - 574700d * Math.Pow(Math.Sin(lat_cent), 2) +
                863700d * Math.Pow(Math.Sin(lat_cent), 4) - 398600d * Math.Pow(Math.Sin(lat_cent), 6))))));

            // lon_cent is a leading factor here, so y1n changes sign with the longitude offset and
            // is exactly 0 on the central longitude.
            double y1n = lon_cent * Math.Cos(lat_cent) * (6378245d + 21346.1415d * Math.Pow(Math.Sin(lat_cent), 2) + 107.159d * Math.Pow(Math.Sin(lat_cent), 4) + 0.5977d * Math.Pow(Math.Sin(lat_cent), 6) + Math.Pow(lon_cent, 2) * (1070204.16d - 2136826.66d * Math.Pow(Math.Sin(lat_cent), 2) + 17.98d * Math.Pow(Math.Sin(lat_cent), 4) - 11.99d * Math.Pow(Math.Sin(lat_cent), 6) + Math.Pow(lon_cent, 2) * (270806d - 1523417d * Math.Pow(Math.Sin(lat_cent), 2) + 1327645d * Math.Pow(Math.Sin(lat_cent), 4) - 21701d * Math.Pow(Math.Sin(lat_cent), 6) + Math.Pow(lon_cent, 2) * (79690d - 866190d * Math.Pow(Math.Sin(lat_cent), 2) + 1730360d * Math.Pow(Math.Sin(lat_cent), 4) - 945460d * Math.Pow(Math.Sin(lat_cent), 6)))));

            // The false offsets are added crosswise, y_0 to the meridian value and x_0 to the
            // east-west value, and MetToDeg removes them in the same crosswise way.
            return new AppComHelper.DOUBLEPOINT(x1n + y_0, y1n + x_0);
        }
        // перевод градусов в dms: (**)*pow(60, 2) + (**)*pow(60, 1) + (**)*pow(60, 0)
        public static string DegOfString(double deg, string text)
        {
            // The sign is printed once before the parts of the absolute value, so -0.5 becomes
            // -0°30'. Example: 55.7558 gives 55°, then 45.348' gives 45, then 20.88", printed as
            // 55°45'20.88" followed by text.
            string sign = deg < 0 ? "-" : "";
            deg = Math.Abs(deg);
            // The value is already non-negative, so the floor never rounds whole degrees up:
            // 55.9999 still gives 55.
            int grad = AppComHelper.MSF.ConvertToInt32(Math.Floor(deg));
            double minuta = (deg - grad) * 60;
            int minuta_int = AppComHelper.MSF.ConvertToInt32(Math.Floor(minuta));
            double sekunda = (minuta - minuta_int) * 60;
            // Index 4 puts the sign first; minutes are padded to two digits, seconds get two
            // decimals in the shared number format, and text follows last.
            return string.Format("{4}{0}°{1}'{2}\"{3}", grad, minuta_int.ToString("00"), sekunda.ToString("F2", AppComHelper.MSF.nfi), text, sign);
        }

        /// <summary>
        /// Converts spherical Mercator metres to degrees in place, on a sphere of radius 6378137 m.
        /// Input that already fits degree ranges (|x| &lt; 180 and |y| &lt; 90) is returned
        /// untouched, so a call on degrees does nothing, and metre values that small are also left
        /// unconverted.
        /// </summary>
        public static void ToGeographic(ref double mercatorX_lon, ref double mercatorY_lat)
        {
            if (Math.Abs(mercatorX_lon) < 180 && Math.Abs(mercatorY_lat) < 90)
                return;
            // 20037508.34278920 is π times 6378137, the x of longitude 180; a value beyond it in
            // either coordinate leaves both untouched.
            if (Math.Abs(mercatorX_lon) > 20037508.34278920 || Math.Abs(mercatorY_lat) > 20037508.34278920)
                return;

            double DEG2RAD = Math.PI / 180;

            double DatumRadius = 6378137;
            double longitude = mercatorX_lon / DatumRadius / DEG2RAD;
            // Wraps the longitude into [-180, 180). Example: x = π·6378137 gives 180°, turns = 1,
            // and the result is -180.
            double turns = Math.Floor((longitude + 180) / 360);
            // Inverse of the Mercator latitude formula: y = 0 gives π/2 − 2·atan(1) = 0, and a
            // growing y moves the result toward π/2.
            double latitude = (Math.PI / 2) - (2 * Math.Atan(Math.Exp(-mercatorY_lat / DatumRadius)));
            mercatorX_lon = longitude - (turns * 360);
            mercatorY_lat = latitude / DEG2RAD;
        }

        /// <summary>
        /// Converts degrees to spherical Mercator metres in place, and leaves both values untouched
        /// when |longitude| &gt; 180 or |latitude| &gt; 90, so metre input passes through. The
        /// bounds are inclusive here, while ToGeographic treats exactly 180 or 90 as metres.
        /// </summary>
        public static void ToWebMercator(ref double mercatorX_lon, ref double mercatorY_lat)
        {
            if (Math.Abs(mercatorX_lon) > 180 || Math.Abs(mercatorY_lat) > 90)
                return;

            // 0.017453292519943295 is π/180, so longitude 180 gives 6378137·π ≈ 20037508.34 m.
            double x = 6378137.0 * (mercatorX_lon * 0.017453292519943295);
            double lat_rad = mercatorY_lat * 0.017453292519943295;

            mercatorX_lon = x;
            // Half the log of (1 + sin φ)/(1 − sin φ) equals ln tan(π/4 + φ/2), the same value
            // lat2y_m returns. Latitude 0 gives 0, and the value grows without bound as latitude
            // nears ±90.
            mercatorY_lat = 6378137.0 / 2.0 * Math.Log((1.0 + Math.Sin(lat_rad)) / (1.0 - Math.Sin(lat_rad)));
        }

        public static double deg2rad(double d)
        {
            return d * Math.PI / 180;
        }
        public static double rad2deg(double d)
        {
            return d * 180 / Math.PI;
        }

        /// <summary>
        /// Inverse of lat2y_m: y = 0 gives 2·atan(1) − π/2 = 0 degrees. Unlike ToGeographic, there
        /// is no range check here.
        /// </summary>
        public static double y2lat_m(double y)
        {
            return rad2deg(2 * Math.Atan(Math.Exp(y / 6378137.0)) - (Math.PI / 2));
        }
        /// <summary>
        /// Linear in x with no wrapping, so 2·20037508.34 m gives 360 degrees, not 0.
        /// </summary>
        public static double x2lon_m(double x)
        {
            return rad2deg(x / 6378137.0);
        }

        /// <summary>
        /// Latitude 0 gives ln tan(π/4) = ln 1 = 0; the value grows without bound toward ±90.
        /// </summary>
        public static double lat2y_m(double lat)
        {
            return 6378137.0 * Math.Log(Math.Tan(Math.PI / 4 + deg2rad(lat) / 2));
        }

        /// <summary>
        /// Linear with no wrapping: longitude 180 gives about 20037508.34 m, and 360 gives twice
        /// that.
        /// </summary>
        public static double lon2x_m(double lon)
        {
            return deg2rad(lon) * 6378137.0;
        }



        /// <summary>
        /// Estimates three rotation angles from consecutive point pairs and averages a scale delta
        /// and a translation. Each pair i, i+1 that passes the length filter adds its own delta to
        /// scale_list. It also adds three equations in the rotations only, written for point i+1
        /// relative to point 0, so the translation cancels. Needs at least three kept pairs, hence
        /// four points, and returns {dX, dY, dZ, Qx, Qy, Qz, scale} with the angles in radians and
        /// the scale as a delta.
        /// </summary>
        public static double[] GetParametrs3(List<AppComHelper.DOUBLEPOINT3D> SK1, List<AppComHelper.DOUBLEPOINT3D> SK2)
        {
            if (SK1.Count != SK2.Count)
            {
                return null;
            }
            int pointCount = SK1.Count;

            var A_list = new List<double[]>();
            var dL_list = new List<double[]>();

            // расчет масштаба
            List<double> scale_list = new List<double>();
            // Pairs are consecutive, i with i+1, so n points give n − 1 candidate pairs.
            for (int i = 0; i < pointCount - 1; i++)
            {
                AppComHelper.DOUBLEPOINT3D Line1 = new AppComHelper.DOUBLEPOINT3D(SK1[i].X - SK1[i + 1].X, SK1[i].Y - SK1[i + 1].Y, SK1[i].Z - SK1[i + 1].Z);
                AppComHelper.DOUBLEPOINT3D Line2 = new AppComHelper.DOUBLEPOINT3D(SK2[i].X - SK2[i + 1].X, SK2[i].Y - SK2[i + 1].Y, SK2[i].Z - SK2[i + 1].Z);
                // scale_calc is the SK2 distance over the SK1 distance less one, the scale delta.
                double Line2_3D = Line2.X * Line2.X + Line2.Y * Line2.Y + Line2.Z * Line2.Z;
                double Line1_3D = Line1.X * Line1.X + Line1.Y * Line1.Y + Line1.Z * Line1.Z;
                double scale_calc = Math.Round(Math.Sqrt(Line2_3D) / Math.Sqrt(Line1_3D), 8) - 1;
                // The delta is never below -1, so this keeps pairs whose SK2 length is at most
                // twice the SK1 length. Coincident points give NaN or infinity, fail both
                // comparisons and are dropped rather than throwing.
                if (scale_calc >= -1 && scale_calc <= 1)
                {
                    scale_list.Add(scale_calc);
                    // These three rows are the cross-product form of a small rotation applied to
                    // the offset of point i+1 from point 0, one row per axis, with the X, Y and Z
                    // angles in the three columns.
                    A_list.Add(new double[]{
                    0,
                    -(SK1[i + 1].Z - SK1[0].Z),
                    SK1[i + 1].Y - SK1[0].Y,
                });
                    A_list.Add(new double[]{
                    SK1[i + 1].Z - SK1[0].Z,
                    0,
                    -(SK1[i + 1].X - SK1[0].X),
                });
                    A_list.Add(new double[]{
                    -(SK1[i + 1].Y - SK1[0].Y),
                    SK1[i + 1].X - SK1[0].X,
                    0,
                });

                    // The scale part is moved to the observation side using this pair's own delta.
                    dL_list.Add(new double[] { (SK2[i + 1].X - SK1[i + 1].X) - (SK2[0].X - SK1[0].X) - (SK1[i + 1].X - SK1[0].X) * scale_calc });
                    dL_list.Add(new double[] { (SK2[i + 1].Y - SK1[i + 1].Y) - (SK2[0].Y - SK1[0].Y) - (SK1[i + 1].Y - SK1[0].Y) * scale_calc });
                    dL_list.Add(new double[] { (SK2[i + 1].Z - SK1[i + 1].Z) - (SK2[0].Z - SK1[0].Z) - (SK1[i + 1].Z - SK1[0].Z) * scale_calc });
                }
            }
            // Each kept pair adds three rows, so this returns null unless at least three pairs
            // were kept.
            if (A_list.Count < 9)
            {
                return null;
            }
            var A = Matrix.CollectMatrix(A_list);
            var dL = Matrix.CollectMatrix(dL_list);

            // The weight matrix comes from the observation vector and is used directly;
            // GetParametrs inverts its counterpart before use.
            var weight_matrix = Matrix.WeightMatrix(dL);

            var AtW = Matrix.Multiplication(Matrix.Transpose(A), weight_matrix);

            var AtWA = Matrix.Clone(Matrix.Multiplication(AtW, A));
            // invert works through ref, so from here on AtWA holds the inverse of the normal
            // matrix.
            Matrix.invert(ref AtWA);

            var AtWL = Matrix.Multiplication(AtW, dL);

            // X = (AᵀWA)⁻¹·AᵀW·dL, the weighted least-squares solution, with one row per column of
            // A: three here.
            var X = Matrix.Multiplication(AtWA, AtWL);

            // MessageBox.Show is modal, so the method waits here until the box is closed.
            MessageBox.Show("X:" + "\n" + Matrix.ShowMatrix(X));

            double[] X_array = new double[X.GetLength(0)];
            for (int i = 0; i < X_array.Length; i++)
            {
                X_array[i] = X[i, 0];
            }

            double Qx = X_array[0];
            double Qy = X_array[1];
            double Qz = X_array[2];

            // Rotation matrix built from the angles in radians. With all three at 0 it is the
            // identity, and the translation below reduces to SK2 − (1 + scale)·SK1.
            double A11r = Math.Cos(Qy) * Math.Cos(Qz);
            double A12r = Math.Cos(Qy) * Math.Sin(Qz);
            double A13r = -Math.Sin(Qy);
            double A21r = Math.Sin(Qx) * Math.Sin(Qy) * Math.Cos(Qz) - Math.Cos(Qx) * Math.Sin(Qz);
            double A22r = Math.Sin(Qx) * Math.Sin(Qy) * Math.Sin(Qz) + Math.Cos(Qx) * Math.Cos(Qz);
            double A23r = Math.Sin(Qx) * Math.Cos(Qy);
            double A31r = Math.Cos(Qx) * Math.Sin(Qy) * Math.Cos(Qz) + Math.Sin(Qx) * Math.Sin(Qz);
            double A32r = Math.Cos(Qx) * Math.Sin(Qy) * Math.Sin(Qz) - Math.Sin(Qx) * Math.Cos(Qz);
            double A33r = Math.Cos(Qx) * Math.Cos(Qy);

            // Mean of the kept pairs' deltas; scale_list has at least three entries, because each
            // kept pair also added three rows.
            double scale = scale_list.Sum() / scale_list.Count;

            var dX_list = new List<double>();
            var dY_list = new List<double>();
            var dZ_list = new List<double>();
            // Applies the same filter again, so exactly the pairs kept above give a translation
            // estimate, each taken from point i of its pair.
            for (int i = 0; i < pointCount - 1; i++)
            {
                AppComHelper.DOUBLEPOINT3D Line1 = new AppComHelper.DOUBLEPOINT3D(SK1[i].X - SK1[i + 1].X, SK1[i].Y - SK1[i + 1].Y, SK1[i].Z - SK1[i + 1].Z);
                AppComHelper.DOUBLEPOINT3D Line2 = new AppComHelper.DOUBLEPOINT3D(SK2[i].X - SK2[i + 1].X, SK2[i].Y - SK2[i + 1].Y, SK2[i].Z - SK2[i + 1].Z);
                double Line2_3D = Line2.X * Line2.X + Line2.Y * Line2.Y + Line2.Z * Line2.Z;
                double Line1_3D = Line1.X * Line1.X + Line1.Y * Line1.Y + Line1.Z * Line1.Z;
                double scale_calc = Math.Round(Math.Sqrt(Line2_3D) / Math.Sqrt(Line1_3D), 8) - 1;
                if (scale_calc >= -1 && scale_calc <= 1)
                {
                    // Each estimate is the SK2 point minus the scaled, rotated SK1 point. Example:
                    // with zero angles, scale 0.0001, SK1.X = 1000 and SK2.X = 1050.1, the result
                    // is 1050.1 − 1.0001·1000 = 50.0.
                    dX_list.Add(SK2[i].X - (1 + scale) * ((A11r * SK1[i].X + A12r * SK1[i].Y + A13r * SK1[i].Z)));
                    dY_list.Add(SK2[i].Y - (1 + scale) * ((A21r * SK1[i].X + A22r * SK1[i].Y + A23r * SK1[i].Z)));
                    dZ_list.Add(SK2[i].Z - (1 + scale) * ((A31r * SK1[i].X + A32r * SK1[i].Y + A33r * SK1[i].Z)));
                    A_list.Add(new double[] {
                        0,
                        -(SK1[i + 1].Z - SK1[0].Z),
                        SK1[i + 1].Y - SK1[0].Y,
                        SK1[i + 1].X - SK1[0].X,
                    });
                    A_list.Add(new double[] {
                        SK1[i + 1].Z - SK1[0].Z,
                        0,
                        -(SK1[i + 1].X - SK1[0].X),
                        SK1[i + 1].Y - SK1[0].Y,
                    });
                    A_list.Add(new double[]{
                        -(SK1[i + 1].Y - SK1[0].Y),
                        SK1[i + 1].X - SK1[0].X,
                        0,
                        SK1[i + 1].Z - SK1[0].Z,
                    });

                    dL_list.Add(new double[] { (SK2[i + 1].X - SK1[i + 1].X) - (SK2[0].X - SK1[0].X) });
                    dL_list.Add(new double[] { (SK2[i + 1].Y - SK1[i + 1].Y) - (SK2[0].Y - SK1[0].Y) });
                    dL_list.Add(new double[] { (SK2[i + 1].Z - SK1[i + 1].Z) - (SK2[0].Z - SK1[0].Z) });
                }
            }

            // Each list holds one entry per kept pair, at least three here, so the means never
            // divide by zero.
            double dX = dX_list.Sum() / dX_list.Count;
            double dY = dY_list.Sum() / dY_list.Count;
            double dZ = dZ_list.Sum() / dZ_list.Count;

            return new double[] { dX, dY, dZ, Qx, Qy, Qz, scale };
        }

        /// <summary>
        /// Вычисление параметров преобразования
        /// </summary>
        /// <param name="SK1">Список точек в исходной СК</param>
        /// <param name="SK2">Спист точек в конечной СК</param>
        /// <returns>
        /// 0) X;
        /// 1) Y;
        /// 2) Z;
        /// 3) фи;
        /// 4) омега;
        /// 5) каппа;
        /// 6) дельта из средней геометрической (1+дельта = масштаб)
        /// </returns>
        public static double[] GetParametrs2(List<AppComHelper.DOUBLEPOINT3D> SK1, List<AppComHelper.DOUBLEPOINT3D> SK2)
        {
            // Unlike GetParametrs3, this pairs every point with point 0, and the scale delta is a
            // fourth unknown of the least-squares system rather than a mean of pair ratios.
            if (SK1.Count != SK2.Count)
            {
                return null;
            }
            int pointCount = SK1.Count;

            var A_list = new List<double[]>();
            var dL_list = new List<double[]>();

            // расчет масштаба
            for (int i = 1; i < pointCount; i++)
            {
                AppComHelper.DOUBLEPOINT3D Line1 = new AppComHelper.DOUBLEPOINT3D(SK1[0].X - SK1[i].X, SK1[0].Y - SK1[i].Y, SK1[0].Z - SK1[i].Z);
                AppComHelper.DOUBLEPOINT3D Line2 = new AppComHelper.DOUBLEPOINT3D(SK2[0].X - SK2[i].X, SK2[0].Y - SK2[i].Y, SK2[0].Z - SK2[i].Z);
                double Line2_3D = Line2.X * Line2.X + Line2.Y * Line2.Y + Line2.Z * Line2.Z;
                double Line1_3D = Line1.X * Line1.X + Line1.Y * Line1.Y + Line1.Z * Line1.Z;
                double scale_calc = Math.Round(Math.Sqrt(Line2_3D) / Math.Sqrt(Line1_3D), 8) - 1;
                // The ratio here only decides whether point i takes part; its value is not stored.
                if (scale_calc >= -1 && scale_calc <= 1)
                {
                    // The columns are the three rotations and then the scale, whose coefficient is
                    // the offset of point i from point 0 on that axis.
                    A_list.Add(new double[] {
                        0,
                        -(SK1[i].Z - SK1[0].Z),
                        SK1[i].Y - SK1[0].Y,
                        SK1[i].X - SK1[0].X,
                    });
                    A_list.Add(new double[] {
                        SK1[i].Z - SK1[0].Z,
                        0,
                        -(SK1[i].X - SK1[0].X),
                        SK1[i].Y - SK1[0].Y,
                    });
                    A_list.Add(new double[]{
                        -(SK1[i].Y - SK1[0].Y),
                        SK1[i].X - SK1[0].X,
                        0,
                        SK1[i].Z - SK1[0].Z,
                    });

                    // Subtracting point 0's shift from point i's removes the translation from the
                    // observations.
                    dL_list.Add(new double[] { (SK2[i].X - SK1[i].X) - (SK2[0].X - SK1[0].X) });
                    dL_list.Add(new double[] { (SK2[i].Y - SK1[i].Y) - (SK2[0].Y - SK1[0].Y) });
                    dL_list.Add(new double[] { (SK2[i].Z - SK1[i].Z) - (SK2[0].Z - SK1[0].Z) });
                }
            }
            // At least three points besides point 0 must pass the filter, so four points in all.
            if (A_list.Count < 9)
            {
                return null;
            }
            var A = Matrix.CollectMatrix(A_list);
            var dL = Matrix.CollectMatrix(dL_list);

            var weight_matrix = Matrix.WeightMatrix(dL);

            var AtW = Matrix.Multiplication(Matrix.Transpose(A), weight_matrix);

            var AtWA = Matrix.Clone(Matrix.Multiplication(AtW, A));
            // invert works through ref, so AtWA now holds the inverse used on the next lines.
            Matrix.invert(ref AtWA);

            var AtWL = Matrix.Multiplication(AtW, dL);

            var X = Matrix.Multiplication(AtWA, AtWL);

            MessageBox.Show("X:" + "\n" + Matrix.ShowMatrix(X));

            double[] X_array = new double[X.GetLength(0)];
            for (int i = 0; i < X_array.Length; i++)
            {
                X_array[i] = X[i, 0];
            }

            double Qx = X_array[0];
            double Qy = X_array[1];
            double Qz = X_array[2];
            // The fourth unknown is the scale delta; 1 + scale multiplies the rotated points
            // below.
            double scale = X_array[3];

            double A11r = Math.Cos(Qy) * Math.Cos(Qz);
            double A12r = Math.Cos(Qy) * Math.Sin(Qz);
            double A13r = -Math.Sin(Qy);
            double A21r = Math.Sin(Qx) * Math.Sin(Qy) * Math.Cos(Qz) - Math.Cos(Qx) * Math.Sin(Qz);
            double A22r = Math.Sin(Qx) * Math.Sin(Qy) * Math.Sin(Qz) + Math.Cos(Qx) * Math.Cos(Qz);
            double A23r = Math.Sin(Qx) * Math.Cos(Qy);
            double A31r = Math.Cos(Qx) * Math.Sin(Qy) * Math.Cos(Qz) + Math.Sin(Qx) * Math.Sin(Qz);
            double A32r = Math.Cos(Qx) * Math.Sin(Qy) * Math.Sin(Qz) - Math.Sin(Qx) * Math.Cos(Qz);
            double A33r = Math.Cos(Qx) * Math.Cos(Qy);

            var dX_list = new List<double>();
            var dY_list = new List<double>();
            var dZ_list = new List<double>();
            // Point 0 gives no translation estimate; only the points that passed the filter
            // against it do.
            for (int i = 1; i < pointCount; i++)
            {
                AppComHelper.DOUBLEPOINT3D Line1 = new AppComHelper.DOUBLEPOINT3D(SK1[i].X - SK1[0].X, SK1[i].Y - SK1[0].Y, SK1[i].Z - SK1[0].Z);
                AppComHelper.DOUBLEPOINT3D Line2 = new AppComHelper.DOUBLEPOINT3D(SK2[i].X - SK2[0].X, SK2[i].Y - SK2[0].Y, SK2[i].Z - SK2[0].Z);
                double Line2_3D = Line2.X * Line2.X + Line2.Y * Line2.Y + Line2.Z * Line2.Z;
                double Line1_3D = Line1.X * Line1.X + Line1.Y * Line1.Y + Line1.Z * Line1.Z;
                double scale_calc = Math.Round(Math.Sqrt(Line2_3D) / Math.Sqrt(Line1_3D), 8) - 1;
                if (scale_calc >= -1 && scale_calc <= 1)
                {
                    dX_list.Add(SK2[i].X - (1 + scale) * ((A11r * SK1[i].X + A12r * SK1[i].Y + A13r * SK1[i].Z)));
                    dY_list.Add(SK2[i].Y - (1 + scale) * ((A21r * SK1[i].X + A22r * SK1[i].Y + A23r * SK1[i].Z)));
                    dZ_list.Add(SK2[i].Z - (1 + scale) * ((A31r * SK1[i].X + A32r * SK1[i].Y + A33r * SK1[i].Z)));
                }
            }

            // The counts equal the kept points, at least three, so the means never divide by zero.
            double dX = dX_list.Sum() / dX_list.Count;
            double dY = dY_list.Sum() / dY_list.Count;
            double dZ = dZ_list.Sum() / dZ_list.Count;

            return new double[] { dX, dY, dZ, Qx, Qy, Qz, scale };
        }

        /// <summary>
        /// v - baza линейный метод Гельмута, A - baza matrix_method и калибровка
        /// Вычисление параметров преобразования
        /// </summary>
        /// <param name="SK1">Список точек в исходной СК</param>
        /// <param name="SK2">Спист точек в конечной СК</param>
        /// <returns>
        /// 0) X;
        /// 1) Y;
        /// 2) Z;
        /// 3) фи;
        /// 4) омега;
        /// 5) каппа;
        /// 6) дельта из средней геометрической (1+дельта = масштаб)
        /// </returns>
        public static double[] GetParametrs(List<AppComHelper.DOUBLEPOINT3D> SK1, List<AppComHelper.DOUBLEPOINT3D> SK2)
        {
            // Null for lists of different length or fewer than three points, and when fewer than
            // three points pass the filter below.
            if (SK1.Count != SK2.Count || SK1.Count < 3)
            {
                return null;
            }
            int pointCount = SK1.Count;
            // M[i, j] is 1 when the distance between points i and j differs between the two
            // systems and 0 when it agrees, with a 0 diagonal. M is symmetric, because both orders
            // of a pair use the same two lengths.
            int[,] M = new int[pointCount, pointCount];
            for (int i = 0; i < pointCount; i++)
            {
                for (int j = 0; j < pointCount; j++)
                {
                    if (i != j)
                    {
                        AppComHelper.DOUBLEPOINT3D Line1 = new AppComHelper.DOUBLEPOINT3D(SK1[i].X - SK1[j].X, SK1[i].Y - SK1[j].Y, SK1[i].Z - SK1[j].Z);
                        AppComHelper.DOUBLEPOINT3D Line2 = new AppComHelper.DOUBLEPOINT3D(SK2[i].X - SK2[j].X, SK2[i].Y - SK2[j].Y, SK2[i].Z - SK2[j].Z);
                        double Line2_3D = Line2.X * Line2.X + Line2.Y * Line2.Y + Line2.Z * Line2.Z;
                        double Line1_3D = Line1.X * Line1.X + Line1.Y * Line1.Y + Line1.Z * Line1.Z;
                        double r = Math.Round(Math.Sqrt(Line2_3D) / Math.Sqrt(Line1_3D), 8) - 1;
                        if (double.IsNaN(r) || double.IsInfinity(r))
                        {
                            r = 0;
                        }
                        // A pair is flagged when its SK2 length differs from its SK1 length by 1e-4
                        // of the SK1 length or more, longer or shorter. Coincident points, whose NaN
                        // or infinite ratio is reset to 0, count as agreeing. Example: 1000 m against
                        // 1000.2 m gives r = 0.0002, so that pair is flagged.
                        M[i, j] = Math.Abs(r) < 0.0001 ? 0 : 1;
                    }
                    else
                        M[i, j] = 0;
                }
            }
            // Modal display of the flag matrix; execution waits until it is closed.
            MessageBox.Show("M:" + "\n" + Matrix.ShowMatrix(M));

            // A point is kept when fewer than half of its pairs are flagged. Example: with five
            // points, a row sum of 2 gives 2/4 = 0.5, which is not below 0.5, so the point is
            // dropped, while a sum of 1 gives 0.25 and keeps it. The divisor is at least 2 because
            // of the three-point check.
            bool[,] kept = new bool[pointCount, 1];
            for (int i = 0; i < pointCount; i++)
            {
                int sum = 0;
                for (int j = 0; j < pointCount; j++)
                {
                    sum += M[i, j];
                }
                float row_by_all = sum / ((float)pointCount - 1);
                kept[i, 0] = (row_by_all < 0.5);
            }
            MessageBox.Show("X:" + "\n" + Matrix.ShowMatrix(kept));
            var A_list = new List<double[]>();
            var L_list = new List<double[]>();
            for (int i = 0; i < pointCount; i++)
            {
                if (kept[i, 0])
                {
                    // Each kept point gives three rows in seven unknowns: translations in X, Y and
                    // Z, then three rotation angles, then the scale delta, which multiplies the
                    // point's own coordinate. The rotation terms are first order, so the model
                    // fits small angles.
                    A_list.Add(new double[] {
                            1,0,0,0,
                            -SK1[i].Z,
                            SK1[i].Y,
                            SK1[i].X });
                    A_list.Add(new double[] {
                            0,1,0,
                            SK1[i].Z,
                            0,
                            -SK1[i].X,
                            SK1[i].Y });
                    A_list.Add(new double[] {
                            0,0,1,
                            -SK1[i].Y,
                            SK1[i].X,
                            0, SK1[i].Z });
                    // The observations are raw coordinate differences, so the translation stays in
                    // the model, unlike the differenced forms in the other two estimators.
                    L_list.Add(new double[] { SK2[i].X - SK1[i].X });
                    L_list.Add(new double[] { SK2[i].Y - SK1[i].Y });
                    L_list.Add(new double[] { SK2[i].Z - SK1[i].Z });
                }
            }
            // As in the other estimates: at least three kept points, nine rows.
            if (A_list.Count < 9)
            {
                return null;
            }

            var A = Matrix.CollectMatrix(A_list);
            var L = Matrix.CollectMatrix(L_list);

            var weight_matrix = Matrix.Clone(Matrix.WeightMatrix(L));
            // Here the weight matrix is inverted before use, unlike in GetParametrs2 and
            // GetParametrs3.
            Matrix.invert(ref weight_matrix);

            var A_t = Matrix.Transpose(A);

            var AtWA = Matrix.Clone(Matrix.Multiplication(Matrix.Multiplication(A_t, weight_matrix), A));
            Matrix.invert(ref AtWA);

            // X = (AᵀWA)⁻¹·Aᵀ·W·L with seven rows, in the column order above; this is the returned
            // array.
            var X = Matrix.Multiplication(Matrix.Multiplication(Matrix.Multiplication(AtWA, A_t), weight_matrix), L);
            MessageBox.Show("X:" + "\n" + Matrix.ShowMatrix(X));
            double[] X_array = new double[X.GetLength(0)];
            for (int i = 0; i < X_array.Length; i++)
            {
                X_array[i] = X[i, 0];
            }

            // Residuals A·X − L for each kept point, in the same row order as A; they are only
            // displayed, not returned.
            var V_list = new List<double[]>();
            for (int i = 0; i < pointCount; i++)
            {
                if (kept[i, 0])
                {
                    // The X row omits X_array[3], matching the 0 in the first design row.
                    V_list.Add(new double[] { X_array[0] - SK1[i].Z * X_array[4] + SK1[i].Y * X_array[5] + SK1[i].X * X_array[6] - (SK2[i].X - SK1[i].X) });
                    V_list.Add(new double[] { X_array[1] + SK1[i].Z * X_array[3] - SK1[i].X * X_array[5] + SK1[i].Y * X_array[6] - (SK2[i].Y - SK1[i].Y) });
                    V_list.Add(new double[] { X_array[2] - SK1[i].Y * X_array[3] + SK1[i].X * X_array[4] + SK1[i].Z * X_array[6] - (SK2[i].Z - SK1[i].Z) });
                }
            }

            MessageBox.Show("V:" + "\n" + Matrix.ShowMatrix(Matrix.CollectMatrix(V_list)));
            return X_array;
        }

        private static double SumRateInColumn(List<double[]> listRate, int column)
        {
            double sum = 0;
            foreach (var var in listRate)
            {
                sum += var[column];
            }
            return sum;
        }
    }
}

// Stand-in for Proj4Net handing on to ProjNET: proj4 strings (+proj=tmerc/longlat, +ellps, +towgs84) become ProjNET systems.
using System;
using System.Collections.Generic;
using System.Globalization;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace Proj4Net
{
	public class CoordinateReferenceSystem
	{
		internal CoordinateSystem System;
	}

	public class CoordinateReferenceSystemFactory
	{
		public CoordinateReferenceSystem CreateFromParameters(string name, string proj4)
		{
			var p = new Dictionary<string, string>();
			foreach (string item in proj4.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] kv = item.TrimStart('+').Split(new[] { '=' }, 2);
				p[kv[0]] = kv.Length > 1 ? kv[1] : "";
			}
			string ellps = Get(p, "ellps", "WGS84");
			// This stub handles only the krass and WGS84 ellipsoids and, below, only longlat and
			// tmerc, throwing NotSupportedException for anything else. Proj4Net itself accepts
			// many more ellipsoids and projections.
			string sph = ellps == "krass" ? "SPHEROID[\"Krassowsky 1940\",6378245,298.3]"
				: ellps == "WGS84" ? "SPHEROID[\"WGS 84\",6378137,298.257223563]"
				: throw new NotSupportedException("+ellps=" + ellps);
			string geog = $"GEOGCS[\"{name}\",DATUM[\"D_{ellps}\",{sph},TOWGS84[{Get(p, "towgs84", "0,0,0,0,0,0,0")}]],PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]]";
			string wkt;
			switch (Get(p, "proj", ""))
			{
				case "longlat":
					wkt = geog;
					break;
				case "tmerc":
					wkt = $"PROJCS[\"{name}\",{geog},PROJECTION[\"Transverse_Mercator\"],PARAMETER[\"latitude_of_origin\",{Get(p, "lat_0", "0")}],PARAMETER[\"central_meridian\",{Get(p, "lon_0", "0")}],PARAMETER[\"scale_factor\",{Get(p, "k", "1")}],PARAMETER[\"false_easting\",{Get(p, "x_0", "0")}],PARAMETER[\"false_northing\",{Get(p, "y_0", "0")}],UNIT[\"metre\",1]]";
					break;
				default:
					throw new NotSupportedException(proj4);
			}
			return new CoordinateReferenceSystem { System = new CoordinateSystemFactory().CreateFromWkt(wkt) };
		}

		private static string Get(Dictionary<string, string> p, string key, string def)
		{
			return p.TryGetValue(key, out string v) ? v : def;
		}
	}

	public class CoordinateTransform
	{
		internal MathTransform Math;

		/// <summary>
		/// x - восток (долгота), y - север (широта)
		/// </summary>
		public void Transform2(ref double x, ref double y)
		{
			Math.Transform(ref x, ref y);
		}
	}

	public class CoordinateTransformFactory
	{
		public CoordinateTransform CreateTransform(CoordinateReferenceSystem src, CoordinateReferenceSystem dst)
		{
			return new CoordinateTransform { Math = new CoordinateTransformationFactory().CreateFromCoordinateSystems(src.System, dst.System).MathTransform };
		}
	}
}

// Request and answer of the feature search service (which registered objects a geometry touches), as JSON.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MainDll.general
{
	/// <summary>
	/// Request body in GeoJSON form: a geometry collection whose geometries each carry a type, an
	/// optional bbox and coordinates nested three deep, as rings of points of ordinates, the way a
	/// Polygon has them.
	/// </summary>
	public static class JsonFeaturesRequest
	{
		public class Welcome
		{
			[JsonProperty("type")]
			public string Type { get; set; }

			[JsonProperty("geometries")]
			public List<Geometry> Geometries { get; set; }
		}

		public class Geometry
		{
			[JsonProperty("type")]
			public string Type { get; set; }

			[JsonProperty("coordinates")]
			public List<List<List<double>>> Coordinates { get; set; }

			[JsonProperty("bbox")]
			public List<double> Bbox { get; set; }
		}
	}

	/// <summary>
	/// Answer body. Of each feature only attrs.cn is mapped, and Newtonsoft by default skips JSON
	/// members that have no property here.
	/// </summary>
	public static class JsonFeaturesResponse
	{
		public class Welcome
		{
			[JsonProperty("status")]
			public long Status { get; set; }

			[JsonProperty("features")]
			public List<Feature> Features { get; set; }
		}

		public class Feature
		{
			[JsonProperty("attrs")]
			public Attrs Attrs { get; set; }
		}

		public class Attrs
		{
			[JsonProperty("cn")]
			public string Cn { get; set; }
		}
	}
}

// Reading of the state cadastre's XML extracts (cadastral plan of a territory, extracts on a parcel or a building): registered parcels with their parts, buildings and other objects with their borders.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using AppComHelper;
using MainDll.general;
using MainDll.TP;

namespace MainDll.XML
{
	public class Import_GKN
	{
		// the elements that own the EntitySpatial blocks inside them
		private static readonly string[] owners = { "Parcel", "SubParcel", "Building", "Construction", "Uncompleted", "Zone", "Bound", "CadastralBlock" };
		private readonly string file;

		public List<ClassCadastral> Cadastrals { get; } = new List<ClassCadastral>();
		public List<ClassOtherObject> OtherObject { get; } = new List<ClassOtherObject>();
		public List<ClassSourceOKS> Sources { get; } = new List<ClassSourceOKS>();

		public Import_GKN(string file)
		{
			this.file = file;
		}

		/// <summary>
		/// Reads the file; with parts the registered parts of the parcels are read too.
		/// </summary>
		public void ImportFromXML(bool parts)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			foreach (XmlElement e in doc.GetElementsByTagName("*").Cast<XmlElement>().ToList())
			{
				string number = e.GetAttribute("CadastralNumber");
				switch (e.LocalName)
				{
					case "Parcel":
						ClassBorder border = Border(e);
						ClassCadastral cad = new ClassCadastral(border.ContourCount > 1 ? ParcelType.Mult : ParcelType.Multy, number, border);
						if (parts)
							foreach (XmlElement sub in e.GetElementsByTagName("*").Cast<XmlElement>().Where(x => x.LocalName == "SubParcel"))
								cad.SubCadastrals.Add(new ClassSubCadastral(number, int.TryParse(sub.GetAttribute("NumberRecord"), out int n) ? n : 0, Border(sub)));
						Cadastrals.Add(cad);
						break;
					case "Building":
					case "Construction":
					case "Uncompleted":
						Sources.Add(new ClassSourceOKS(number, Border(e)));
						break;
					case "CadastralBlock":
						OtherObject.Add(new ClassOtherObject(number, Border(e)));
						break;
					case "Zone":
					case "Bound":
						OtherObject.Add(new ClassOtherObject(e.ChildNodes.OfType<XmlElement>().FirstOrDefault(x => x.LocalName == "AccountNumber")?.InnerText, Border(e)));
						break;
				}
			}
		}

		/// <summary>
		/// One contour per EntitySpatial of the owner (its SpatialElements are the outer ring and the holes), coordinates in metres.
		/// </summary>
		private static ClassBorder Border(XmlElement owner)
		{
			ClassBorder border = new ClassBorder();
			foreach (XmlElement es in owner.GetElementsByTagName("*").Cast<XmlElement>().Where(x => x.LocalName == "EntitySpatial" && Owner(x) == owner))
			{
				ClassContour contour = new ClassContour();
				foreach (XmlElement se in es.ChildNodes.OfType<XmlElement>().Where(x => x.LocalName == "SpatialElement"))
				{
					ClassPolygon poly = new ClassPolygon();
					foreach (XmlElement o in se.GetElementsByTagName("*").Cast<XmlElement>().Where(x => x.LocalName == "Ordinate"))
						poly.Points.Add(new ClassPoint(new DOUBLEPOINT(Number(o, "X"), Number(o, "Y"))));
					if (poly.PointCount > 0)
						contour.Polygons.Add(poly);
				}
				if (!contour.Empty)
					border.Contours.Add(contour);
			}
			return border;
		}

		private static XmlElement Owner(XmlNode node)
		{
			for (node = node.ParentNode; node is XmlElement e; node = node.ParentNode)
				if (owners.Contains(e.LocalName))
					return e;
			return null;
		}

		private static double Number(XmlElement e, string name)
		{
			return double.Parse(e.GetAttribute(name), CultureInfo.InvariantCulture);
		}
	}
}

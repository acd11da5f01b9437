// Semantics, draft items, settings names and the interface of the plug-in's map helper.
using System.Collections.Generic;
using System.Windows.Forms;
using MainDll.general;
using MainDll.KP;
using MainDll.MP;
using MainDll.TP;

namespace AppComHelper
{
	/// <summary>
	/// Pairs a semantic type with an untyped value; the value keeps whatever runtime type the
	/// caller stored, so each reader must cast it to what it expects for that type.
	/// </summary>
	public struct SEMANTIC
	{
		public SemanticType Type;
		public object Value;

		public SEMANTIC(SemanticType type, object value)
		{
			Type = type;
			Value = value;
		}

		/// <summary>
		/// Map semantic code of the type; 0 for the types that are never written to the map (object type, ege).
		/// </summary>
		public int Code
		{
			get
			{
				// Unknown, Title and ssLayerName all give 9, so a code of 9 does not tell these
				// three apart. Entries written as numbers are matched by the underlying value of
				// SemanticType, and every type not listed falls to the default of 0.
				switch (Type)
				{
					case SemanticType.Unknown:
					case SemanticType.Title:
					case SemanticType.ssLayerName:
						return 9;
					case SemanticType.CadNum:
						return 32900;
					case (SemanticType)4:
						return 34002;
					case (SemanticType)14:
						return 34001;
					case (SemanticType)19:
						return 34301;
					case (SemanticType)25:
						return 34005;
					case (SemanticType)26:
						return 34006;
					case SemanticType.Conture_index:
						return 34007;
					case (SemanticType)28:
						return 34009;
					case (SemanticType)29:
						return 34008;
					case SemanticType.RhCopyObj:
						return 32803;
					default:
						return 0;
				}
			}
		}
	}

	/// <summary>
	/// Point and Excode sit beside DefPoint and DefExcode, a second coordinate and code for the
	/// same point; nothing in this type ties the two pairs together, and with no constructor every
	/// field starts at its default.
	/// </summary>
	public class PointDraft
	{
		public string Definition;
		public PointType Type;
		public DOUBLEPOINT Point;
		public DOUBLEPOINT DefPoint;
		public int Excode;
		public int DefExcode;
	}

	public class TitleDraft
	{
		public string Definition;
		public ExistenceType TitleType;
		public EDGE LineTitle;
		public int Excode;

		/// <summary>
		/// Stores the four arguments as given, with no checks, so a null definition or line stays
		/// null.
		/// </summary>
		public TitleDraft(string definition, ExistenceType type, EDGE line, int excode)
		{
			Definition = definition;
			TitleType = type;
			LineTitle = line;
			Excode = excode;
		}
	}

	public class EdgeDraft
	{
		public EDGE Edge;
		public EdgeType Type;
		public int Excode;
	}

	/// <summary>
	/// Has no constructor, so Contour starts as null and Type as the zero value of EdgeType until
	/// the caller sets them.
	/// </summary>
	public class SquareDraft
	{
		public ClassContour Contour;
		public EdgeType Type;
	}

	// What MainDll calls back in the plug-in (IxroTor.PanAppComHelper).
	public interface IAppComHelper
	{
		/// <summary>
		/// FrmSearch reads ShotSnils from this engineer to filter the saved plans it lists.
		/// </summary>
		ClassEngine Enginer { get; }
		void UpdateParcelGUID(ClassParcel parcel);
		void UpdateSubParcelGUID(ClassSubParcel sub);
		ClassBorder GetMultiContour(int id, ObjType type, int index);
		ClassBorder GetBorder(ObjType type, string id, System.Guid guid_obj, System.Guid guid_sub);
		void SelectObjectsOnMap(int index);
		void SelectContoursOnMap(System.Guid objGuid, System.Guid subGuid, int index);
		/// <summary>
		/// The bool-returning Create methods below are handed straight back to the plan forms'
		/// buttons as the button's result.
		/// </summary>
		void CreateObjectOnPlan(ClassBorder border, List<SEMANTIC> semantics, bool draftDef);
		bool CreateDraftMP(ClassGround ground, ProgressBar progressBar);
		bool CreateSchemaMP(ClassGround ground);
		bool CreateGeodesicMP(ClassGround ground);
		bool CreateRedistribution(ClassGround ground);
		bool CreateSRZUonKPT(ClassGround ground);
		bool CreateDraftTP(ClassTP techPlan, ProgressBar progressBar);
		bool CreateSchemaTP(ClassTP techPlan);
		bool CreateGeodesicTP(ClassTP techPlan);
		bool CreateDraftZone(ClassZone zone, ProgressBar progressBar);
		bool CreateDraftZones(ClassZones zones, ProgressBar progressBar);
		void AddGeoBasesFromMap();
		object[] GetGeoBasesFromMap(string fileName);
		string SaveSGPMap(int id);
		bool InsertSGPMap(int id, string name, string fileName);
		/// <summary>
		/// The forms pass their own paperSize and paperOrientation by ref, so a sheet size or
		/// orientation changed by the implementation stays on the form for the next picture.
		/// </summary>
		string[] CreateDraftPicture(ClassMap map, DOUBLEPOINT dp, ref MainDll.CustomPaperSize customPaperSize, ref MainDll.CustomPaperOrientation customPaperOrientation, bool visibleMaps = false);
		string[] CreateSchemaPicture(VP vp, string typeMap, ref MainDll.CustomPaperSize customPaperSize, ref MainDll.CustomPaperOrientation customPaperOrientation);
		string[] CreateGeodesicPicture(VP vp, ref MainDll.CustomPaperSize customPaperSize, ref MainDll.CustomPaperOrientation customPaperOrientation);
		string[] CreateRedistributionPicture(ref MainDll.CustomPaperSize customPaperSize, ref MainDll.CustomPaperOrientation customPaperOrientation, bool isA4);
		void SetBorder(ObjType type, int id, System.Guid guid_obj, System.Guid guid_sub, ClassBorder border);
		void SetMultiContour(object id, ClassBorder border, ObjType type, int index);
		/// <summary>
		/// Callers treat a null result as no contours and add an empty array instead.
		/// </summary>
		ClassContour[] GetSelectContours(ObjType type, int _id, System.Guid _guid_obj, System.Guid _guid_sub);
		void GetSelectObjects(ProgressBar progressBar);
		void GetSelectObjects(ref ClassZone zone);
		void GetSelectObjects();
		void GetSelectSubObjects(ref ClassParcel parcel);
		void GetSelectParents(ref ClassTP techPlan);
		void CleareObject(System.Guid guid_object, System.Guid guid_sub, System.Guid guid_contour);
		void ClearSelected();
		/// <summary>
		/// FormMegPlan treats both a null result and one whose Border is Empty as not found.
		/// </summary>
		ClassCadastral GetCadastarlMultyContour(string number);
	}

	public static class TYPESETTING
	{
		/// <summary>
		/// Static and writable with no initial value, so it is null until something assigns it.
		/// </summary>
		public static string Version;
		/// <summary>
		/// FrmSettingModule stores SAVEDOCUMENTS as 1 or 0 and PATHDOCUMENTS as the trimmed folder
		/// path.
		/// </summary>
		public const string SAVEDOCUMENTS = "SAVEDOCUMENTS";
		public const string PATHDOCUMENTS = "PATHDOCUMENTS";
	}

	public static class IAPPCOM
	{
		// marker of the semantic value that holds a layer name
		public const string STR_LAYER = "Слой:";
	}
}

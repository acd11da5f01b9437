// Enumerations of the helper library AppComHelper; names of the several seed spellings are aliases where values pass between them.
namespace AppComHelper
{
	public enum ObjType
	{
		otNone = -1,
		OT_non = otNone,
		Unknown = otNone,
		// 0..2 are the tech-plan objects, kept on the OKS layer
		otBuildRecord = 0,
		OT_build = otBuildRecord,
		otConstructionRecord = 1,
		OT_construction = otConstructionRecord,
		otUndoneRecord = 2,
		OT_uncompleted = otUndoneRecord,
		otParcel = 3,
		OT_parcel = otParcel,
		Parcel = otParcel,
		otSubParcel = 4,
		OT_subparcel = otSubParcel,
		SubParcel = otSubParcel,
		Part_of_Parcel = otSubParcel,
		Cadastral = 5,
		SubCadastral,
		Zone,
		ZUDefinition,
		New_Parcel,
		Part_of_Contour,
		Oks_on_Land_Parcel,
		// 12 is used unnamed
		Construction = 13,
		Contours_Disposal,
		Land_Without_Border,
		CommonPropEstatesCadNum,
		Contour_Part_Added,
		Build_Record,
		ConstRec,
		Included_Parts_Cont,
		ContourSubParcel,
		Limit_Object
	}

	public enum VP
	{
		Ground,
		TechPlan,
		Zone,
		Zones,
		VP_kp1 = Ground,
		VP_tp = TechPlan,
		VP_kp1_2 = Zone,
		VP_kp2 = Zones,
		EX,
		MM3,
		MM4,
		Krasnoyarsk,
		Astrakhan
	}

	// Values are the seed's semantic numbers; SEMANTIC.Code maps them to map semantic codes.
	public enum SemanticType
	{
		Unknown = -1,
		Code = 0,
		TypeObject = Code,
		ssType = Code,
		Title = 1,
		Ege = 2,
		CadNum = 3,
		RhCopyObj = 5,
		ssLayerName = 6,
		Conture_index = 27
	}

	public enum ContourType
	{
		Line,
		Point,
		Square,
		New,
		Exists,
		Required
	}

	public enum LandType
	{
		None,
		Agricultural,
		Suburban,
		Undistributed
	}

	public enum DIRECTION
	{
		Clockwise,
		ContClockwise,
		Right = Clockwise,
		Left = ContClockwise
	}

	public enum PointType
	{
		Existing,
		Geodesic,
		Pzu
	}

	public enum EdgeType
	{
		Existing,
		New,
		Pzu,
		Potsm,
		Rprmzu,
		Zonear,
		Zonemn,
		Remove
	}

	public enum ExistenceType
	{
		Existing,
		New
	}

	public enum ParcelType
	{
		Mult,
		Multy
	}

	public enum WorkTypeMP
	{
	}
}

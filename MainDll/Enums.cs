// Enumerations of the MainDll root namespace.
namespace MainDll
{
	public enum CustomPaperSize
	{
		A4,
		A3,
		A2,
		A1,
		A0
	}

	public enum CustomPaperOrientation
	{
		Portrait,
		Land
	}

	/// <summary>
	/// FormRequest.Title indexes its array of names by the numeric value of GknType, so this order
	/// must match that array.
	/// </summary>
	public enum GknType
	{
		gt_kpt_v05,
		gt_voks_v10,
		gt_kpzu_v05,
		gt_kvzu_v10
	}

	public enum LAYERTYPE
	{
		Source,
		Parcel,
		SubParcel,
		OKS,
		Zone
	}

	public enum ReqType
	{
		Queue_MP,
		Queue_TP,
		Request_GKN
	}

	/// <summary>
	/// The zone dialogs use znNone to mean that no type was chosen.
	/// </summary>
	public enum ZoneType
	{
		znNone,
		znTerritorial,
		znSpecial
	}
}

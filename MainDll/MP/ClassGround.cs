// The boundary plan: its parcels with their parts, the registered parcels around them, the survey points and the drawings.
using System;
using System.Collections.Generic;
using System.Linq;
using AppComHelper;
using MainDll.general;

namespace MainDll.MP
{
	public class ClassGround : ClassPlan
	{
		// Version 4 plans tied parcels to the map by id; version 5 ties them by GUID.
		private const int CurrentVersion = 5;

		public int Version { get; set; }

		/// <summary>
		/// The kind of cadastral work; kept as a number, since WorkTypeMP names no value.
		/// </summary>
		public int WorkType { get; set; }
		public WorkTypeMP WT => (WorkTypeMP)WorkType;
		public List<ClassParcel> Parcels { get; set; } = new List<ClassParcel>();
		public List<ClassCadastral> Cadastrals { get; set; } = new List<ClassCadastral>();
		public List<ClassGeodesic> Geodesics { get; set; } = new List<ClassGeodesic>();
		public ClassSGP SGP { get; set; } = new ClassSGP();
		public ClassMap Schema { get; set; }
		public ClassMap Geodesic { get; set; }
		public ClassMap Redistribution { get; set; }
		public ClassMap SRZUonKPT { get; set; }

		public bool isChange => Changed();

		protected override string Table => "tground";

		protected override IEnumerable<ClassBorder> Borders()
		{
			return Parcels.SelectMany(p => p.SubParcels.Select(s => s.Border).Prepend(p.Border));
		}

		/// <summary>
		/// The saved plan; without full the drawings are left out.
		/// </summary>
		public static ClassGround Create(int id, bool full)
		{
			ClassGround g = Load<ClassGround>(id);
			if (g != null && !full)
				g.Draft = g.Schema = g.Geodesic = g.Redistribution = g.SRZUonKPT = null;
			return g;
		}

		public void NewInit(int id, string snils)
		{
			ID = id;
			SNILS = snils;
			Version = CurrentVersion;
		}

		/// <summary>
		/// Ties the parcels and parts of a version 4 plan to their map objects by GUID; Version 0 tells a failure.
		/// </summary>
		public void UpdateVersion()
		{
			try
			{
				foreach (ClassParcel p in Parcels)
				{
					MSF.ACH.UpdateParcelGUID(p);
					p.SubParcels.ForEach(MSF.ACH.UpdateSubParcelGUID);
				}
				Version = CurrentVersion;
				Save();
			}
			catch (Exception ex)
			{
				Version = 0;
				MSF.WriteError("UpdateVersion", ex);
			}
		}

		public ClassCadastral GetCadastralByNumber(string number)
		{
			return Cadastrals.Find(c => c.Number == number);
		}

		public ClassParcel GetParcelByGuid(Guid guid)
		{
			return Parcels.Find(p => p.GUID == guid);
		}

		public bool ParcelContains(Guid guid)
		{
			return GetParcelByGuid(guid) != null;
		}

		public IEnumerable<ClassParcel> GetParcels(int kind)
		{
			return Parcels.Where(p => p.Kind == kind);
		}
	}

	public class ClassParcel
	{
		public int ID { get; set; }
		public int MPID { get; set; }
		public Guid GUID { get; set; }

		/// <summary>
		/// 0 - parcel made more precise, 1 - parcel being formed, 2 - parcel being changed.
		/// </summary>
		public int Kind { get; set; }
		public string Definition { get; set; }
		public string CadastralBlock { get; set; }
		public ClassBorder Border { get; set; } = new ClassBorder();
		public List<ClassSubParcel> SubParcels { get; set; } = new List<ClassSubParcel>();

		public bool BorderSpecified => !Border.Empty;
		public bool SubParcelsSpecified => SubParcels.Count > 0;

		public ClassParcel()
		{
		}

		public ClassParcel(int groundId, Guid guid)
		{
			MPID = groundId;
			GUID = guid;
			Border = MSF.ACH.GetBorder(ObjType.Parcel, groundId.ToString(), guid, Guid.Empty);
		}

		public ClassSubParcel GetSubByGuid(Guid guid)
		{
			return SubParcels.Find(s => s.GUID == guid);
		}

		public bool SubParcelContains(Guid guid)
		{
			return GetSubByGuid(guid) != null;
		}
	}

	public class ClassSubParcel
	{
		public int ID { get; set; }
		public int MPID { get; set; }
		public Guid ObjGUID { get; set; }
		public Guid GUID { get; set; }
		public string FullDefinition { get; set; }
		public ClassBorder Border { get; set; } = new ClassBorder();

		public bool BorderSpecified => !Border.Empty;

		public ClassSubParcel()
		{
		}

		public ClassSubParcel(int groundId, Guid parGuid, Guid subGuid)
		{
			MPID = groundId;
			ObjGUID = parGuid;
			GUID = subGuid;
			Border = MSF.ACH.GetBorder(ObjType.SubParcel, groundId.ToString(), parGuid, subGuid);
		}
	}
}

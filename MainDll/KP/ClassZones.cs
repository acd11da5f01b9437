// The zones map: the zones picked on the map with their borders, and the drawings.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using AppComHelper;
using MainDll.general;
using MainDll.MP;

namespace MainDll.KP
{
	public class ClassZones : ClassPlan
	{
		public ZoneType Type { get; set; }
		public List<ClassZone> Zones { get; set; } = new List<ClassZone>();

		protected override string Table => "tzone";

		protected override IEnumerable<ClassBorder> Borders()
		{
			return Zones.Select(z => z.Border);
		}

		/// <summary>
		/// A new map belongs to the engineer at work and is saved at once; an existing one is read.
		/// </summary>
		public static ClassZones Create(int id, bool isNew, ZoneType type)
		{
			if (!isNew)
				return Load<ClassZones>(id);
			ClassZones zones = new ClassZones { ID = id, SNILS = MSF.ACH.Enginer.ShotSnils, Type = type };
			zones.Save();
			return zones;
		}

		public bool ZoneContains(Guid guid)
		{
			return Zones.Exists(z => z.GUID == guid);
		}
	}

	[TypeConverter(typeof(PlanConverter))]
	public class ClassZone
	{
		private ClassMap draft;

		public Guid GUID { get; set; }
		[ReadOnly(true)]
		public int Index { get; set; }

		// Kept before Border, so that reading a saved zone does not stamp its border anew.
		public ClassMap Draft
		{
			get { return draft; }
			set
			{
				draft = value;
				Border.Stamp = Border.Print();
			}
		}

		public ClassBorder Border { get; set; } = new ClassBorder();

		public void SetPointType(Dictionary<int, PointDraft> points)
		{
			DraftMP.SetTypes(new[] { Border }, points);
		}

		/// <summary>
		/// Reads the zone's contour from the map (by the zones map id and the zone's index) and saves the zones map.
		/// </summary>
		public void UpdateBorderBD(int zonesId)
		{
			ClassZones zones = MSF.Zones;
			if (zones == null || zones.ID != zonesId)
				return;
			Index = zones.Zones.IndexOf(this);
			Border = MSF.ACH.GetMultiContour(zonesId, ObjType.Zone, Index);
			zones.Save();
		}
	}
}

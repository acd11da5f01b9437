// The technical plan: its buildings, constructions and unfinished objects with their parts, the parent parcels, the survey points and the drawings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using AppComHelper;
using MainDll.general;

namespace MainDll.TP
{
	/// <summary>
	/// Kind of work: none, forming an object, changing it, forming its part.
	/// </summary>
	public enum WorkTypeTP
	{
		ppNone,
		ppNew,
		ppChange,
		ppPart
	}

	public class ClassTP : ClassPlan
	{
		public ObjType Type { get; set; } = ObjType.otNone;
		public WorkTypeTP WorkType { get; set; }
		public List<ClassBuilding> Buildings { get; set; } = new List<ClassBuilding>();
		public List<ClassConstruction> Constructions { get; set; } = new List<ClassConstruction>();
		public List<ClassUncompleted> Uncompleteds { get; set; } = new List<ClassUncompleted>();
		public List<ClassCadastral> Parents { get; set; } = new List<ClassCadastral>();
		public List<ClassGeodesic> Geodesics { get; set; } = new List<ClassGeodesic>();
		public ClassSGP SGP { get; set; } = new ClassSGP();
		public ClassMap Schema { get; set; }
		public ClassMap Geodesic { get; set; }

		public bool IsChange => Changed();
		[XmlIgnore]
		public List<ClassBorder> ObjectBorders => Objects.Select(o => o.Border).ToList();
		[XmlIgnore]
		public IEnumerable<ClassRealty> Objects => Buildings.Concat<ClassRealty>(Constructions).Concat(Uncompleteds);

		protected override string Table => "tproperty";

		protected override IEnumerable<ClassBorder> Borders()
		{
			return Objects.SelectMany(o => o.Subs.Select(s => s.Border).Prepend(o.Border));
		}

		/// <summary>
		/// The saved plan; without full the drawings are left out.
		/// </summary>
		public static ClassTP Create(int id, bool full)
		{
			ClassTP tp = Load<ClassTP>(id);
			if (tp != null && !full)
				tp.Draft = tp.Schema = tp.Geodesic = null;
			return tp;
		}

		public void NewInit(int id, string snils, ObjType o, WorkTypeTP w)
		{
			ID = id;
			SNILS = snils;
			Type = o;
			WorkType = w;
		}

		/// <summary>
		/// Index of the object in its own list (buildings, constructions or unfinished objects), -1 if absent.
		/// </summary>
		public int GetIndexByGuid(Guid guid)
		{
			int i = Buildings.FindIndex(o => o.GUID == guid);
			if (i < 0)
				i = Constructions.FindIndex(o => o.GUID == guid);
			return i < 0 ? Uncompleteds.FindIndex(o => o.GUID == guid) : i;
		}

		public object GetObjectByGuid(Guid guid)
		{
			return Objects.FirstOrDefault(o => o.GUID == guid);
		}

		public ClassCadastral GetParentByNumber(string number)
		{
			return Parents.Find(p => p.Number == number);
		}
	}

	/// <summary>
	/// An object of a technical plan with its parts.
	/// </summary>
	public abstract class ClassRealty
	{
		public int TPID { get; set; }
		public Guid GUID { get; set; }
		public WorkTypeTP WorkType { get; set; }
		public ClassBorder Border { get; set; } = new ClassBorder();
		public List<ClassSubProperty> Subs { get; set; } = new List<ClassSubProperty>();

		protected ClassRealty()
		{
		}

		protected ClassRealty(int id, Guid guid, ObjType type)
		{
			TPID = id;
			GUID = guid;
			Border = MSF.ACH.GetBorder(type, id.ToString(), guid, Guid.Empty);
		}

		public void NewInit(WorkTypeTP w)
		{
			WorkType = w;
		}

		public ClassSubProperty GetSubByGuid(Guid guid)
		{
			return Subs.Find(s => s.GUID == guid);
		}
	}

	public class ClassBuilding : ClassRealty
	{
		public ClassBuilding()
		{
		}

		public ClassBuilding(int id, Guid guid) : base(id, guid, ObjType.OT_build)
		{
		}
	}

	public class ClassConstruction : ClassRealty
	{
		public ClassConstruction()
		{
		}

		public ClassConstruction(int id, Guid guid) : base(id, guid, ObjType.OT_construction)
		{
		}
	}

	public class ClassUncompleted : ClassRealty
	{
		public ClassUncompleted()
		{
		}

		public ClassUncompleted(int id, Guid guid) : base(id, guid, ObjType.OT_uncompleted)
		{
		}
	}

	public class ClassSubProperty
	{
		public Guid GUID { get; set; } = Guid.NewGuid();
		public ClassBorder Border { get; set; } = new ClassBorder();
	}

	/// <summary>
	/// A registered building or construction read from a cadastral extract.
	/// </summary>
	public class ClassSourceOKS
	{
		public string Number { get; }
		public ClassBorder Border { get; }

		public ClassSourceOKS(string number, ClassBorder border)
		{
			Number = number;
			Border = border;
		}

		/// <summary>
		/// Draws the object's border on the main map; with title its number is written at it.
		/// </summary>
		public void DraftFromPlane(bool title)
		{
			MSF.ACH.CreateObjectOnPlan(Border, new List<SEMANTIC> { new SEMANTIC(SemanticType.TypeObject, ObjType.Limit_Object), new SEMANTIC(SemanticType.CadNum, Number) }, title);
		}
	}
}

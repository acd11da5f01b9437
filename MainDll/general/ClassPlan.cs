// Base of the plans kept in the database (boundary plan, technical plan, zones map): a row with the engineer's SNILS and the plan as XML in BODY.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using AppComHelper;
using MainDll.MP;

namespace MainDll.general
{
	[TypeConverter(typeof(PlanConverter))]
	public abstract class ClassPlan
	{
		private ClassMap draft;

		[ReadOnly(true)]
		public int ID { get; set; }
		[ReadOnly(true)]
		public string SNILS { get; set; }

		/// <summary>
		/// Saving a drawing stamps the borders, so that a later change of them shows in IsChange.
		/// </summary>
		public ClassMap Draft
		{
			get { return draft; }
			set
			{
				draft = value;
				foreach (ClassBorder b in Borders())
					b.Stamp = b.Print();
			}
		}

		public bool DraftSpecified => Draft != null;

		/// <summary>
		/// The engineer now at work when the plan is his, otherwise null.
		/// </summary>
		[XmlIgnore]
		public ClassEngine Engine
		{
			get
			{
				ClassEngine e = MSF.ACH?.Enginer;
				return e != null && e.ShotSnils == SNILS ? e : null;
			}
		}

		public DFrame Frame => ClassBorder.FrameOf(Borders().SelectMany(b => b.Points));

		protected abstract string Table { get; }

		/// <summary>
		/// The borders of the plan's own objects.
		/// </summary>
		protected abstract IEnumerable<ClassBorder> Borders();

		protected bool Changed()
		{
			return Borders().Any(b => b.IsChange);
		}

		public void SetPointType(Dictionary<int, PointDraft> points)
		{
			DraftMP.SetTypes(Borders(), points);
		}

		public void Save()
		{
			byte[] body = MSF.SerializeObj2XML(this, false, false);
			if (body != null)
				MSF.ExecNonQuery("update " + Table + " set BODY = :0 where ID = :1", body, ID);
		}

		/// <summary>
		/// Reads the plan of row id; a row without BODY gives an empty plan, a missing row null.
		/// </summary>
		protected static T Load<T>(int id) where T : ClassPlan, new()
		{
			T plan = new T();
			object[] row = MSF.SelectColums("select SNILS, BODY from " + plan.Table + " where ID = :0", id);
			if (row == null)
				return null;
			if (row[1] is byte[] body && body.Length > 0)
				plan = MSF.DeserializeXML2Obj(body, typeof(T), false, false) as T;
			if (plan != null)
			{
				plan.ID = id;
				plan.SNILS = MSF.ConvertToString(row[0]);
			}
			return plan;
		}
	}
}

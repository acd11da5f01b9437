// Shows the engineer's requests of one kind with their state, as the cadastral service answers it, kept in trequest.
using System;
using System.Data;
using System.Windows.Forms;
using AppComHelper;
using MainDll.general;

namespace MainDll.WebClient
{
	public class FormWebClientEvents : FormGrid
	{
		public FormWebClientEvents(ClassEngine e, ReqType t) : base(Kind(t))
		{
			grid.ReadOnly = true;
			grid.AllowUserToAddRows = grid.AllowUserToDeleteRows = false;
			Ask(e, t);
			AddButton("Обновить", (s, a) => Ask(e, t));
		}

		private static string Kind(ReqType t)
		{
			return t == ReqType.Queue_MP ? "Электронные заявки МП" : t == ReqType.Queue_TP ? "Электронные заявки ТП" : "Запросы сведений ГКН";
		}

		/// <summary>
		/// Asks the service for the state of the engineer's requests of the kind, keeps it in trequest
		/// (adding the requests sent outside the module) and shows the rows with the kind and document by name.
		/// </summary>
		private void Ask(ClassEngine e, ReqType t)
		{
			string url = FrmWebClientRequest.Service();
			// [service number, document, number, state]; null when the service did not answer
			string[][] answer = url.Length == 0 ? new string[0][] : (string[][])MSF.JsonDeserialize(MSF.PostRequest(url, string.Format("action=state&snils={0}&type={1}", e.ShotSnils, (int)t)), typeof(string[][]));
			if (answer == null)
				MessageBox.Show("Кадастровый сервис не ответил (см. журнал)");
			foreach (string[] r in answer ?? new string[0][])
			{
				if (MSF.ExecNonQuery("update trequest set STATE = :0 where SNILS = :1 and TYPE = :2 and SERVICENUMBER = :3 and NUMBER = :4", r[3], e.ShotSnils, (int)t, r[0], r[2]) == 0)
					MSF.SelectSeq("insert into trequest (SNILS, TYPE, GKN, NUMBER, STATE, CREATED, SERVICENUMBER) values (:0, :1, :2, :3, :4, now(), :5)", e.ShotSnils, (int)t, r[1], r[2], r[3], r[0]);
			}
			Fill("trequest", " and TYPE = :1 and SNILS = :2", (int)t, e.ShotSnils);
			if (table == null)
				return;
			foreach (DataRow r in table.Rows)
			{
				r["TYPE"] = Kind(t);
				if (!(r["GKN"] is DBNull))
					r["GKN"] = FormRequest.Title((GknType)MSF.ConvertToInt32(r["GKN"]));
			}
			table.AcceptChanges();
		}
	}
}

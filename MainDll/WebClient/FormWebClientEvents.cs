// Shows the engineer's requests of one kind from the request queue (trequest) with their state.
using MainDll.general;

namespace MainDll.WebClient
{
	public class FormWebClientEvents : FormGrid
	{
		public FormWebClientEvents(ClassEngine e, ReqType t) : base(t == ReqType.Queue_MP ? "Электронные заявки МП" : t == ReqType.Queue_TP ? "Электронные заявки ТП" : "Запросы сведений ГКН")
		{
			grid.ReadOnly = true;
			grid.AllowUserToAddRows = grid.AllowUserToDeleteRows = false;
			Fill("trequest", " and TYPE = :1 and SNILS = :2", (int)t, e.ShotSnils);
			AddButton("Обновить", (s, a) => Fill("trequest", " and TYPE = :1 and SNILS = :2", (int)t, e.ShotSnils));
		}
	}
}

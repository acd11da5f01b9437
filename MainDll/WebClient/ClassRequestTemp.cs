// A request to the state cadastre service as the request forms fill it: its kind, the extract asked for, the object number and the zip file of the request.
namespace MainDll.WebClient
{
	public class ClassRequestTemp
	{
		public ReqType Type { get; set; }
		public GknType Gkn { get; set; }
		public string ZipFileName { get; set; }
		public string Number { get; set; }
	}
}

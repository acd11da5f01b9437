// MSF, the helper library's service class: SQL with :N placeholders, settings, sheet sizes and the licence check.
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using AppComHelper;
using IxroTor;
using MainDll;
using Xunit;

public class MsfTests
{
	[Fact]
	public void PlaceholdersReachMariaDbInEverySelectForm()
	{
		// SelectSeq runs the insert with :N placeholders bound to the arguments and returns the
		// new row's id, which must be positive.
		int id = MSF.SelectSeq("insert into tground (SNILS) values (:0)", "111-222-333 44");
		Assert.True(id > 0);
		Assert.Equal("111-222-333 44", MSF.SelectObjByID("SNILS", "tground", id));
		// :1 before :0, as the template editor writes its update
		Assert.Equal(1, MSF.ExecNonQuery("update tground set SNILS = :1 where ID = :0", id, "555"));
		// SelectColums returns the first row's columns as an array, with a NULL column as null.
		Assert.Equal(new object[] { id, "555", null }, MSF.SelectColums("select ID, SNILS, BODY from tground where ID = :0", id));
		int parcel = MSF.SelectSeq("insert into tparcel (GROUND_ID) values (:0)", id);
		Assert.Equal(id, MSF.SelectInt32("select GROUND_ID from tparcel where ID = :0", parcel));
		// no row: what GetGroundID and the forms take for "none"
		Assert.Equal(0, MSF.SelectInt32("select GROUND_ID from tparcel where ID = :0", -1));
		Assert.Null(MSF.SelectColums("select ID from tground where ID = :0", -1));
		Assert.Null(MSF.SelectObjByID("SNILS", "tground", -1));
		// an error is logged and answered with the failure value
		Assert.Equal(-1, MSF.ExecNonQuery("update tnosuch set A = :0", 1));
		Assert.Equal(0, MSF.SelectSeq("insert into tnosuch (A) values (:0)", 1));
		Assert.True(MSF.IsConnect);
		// The parcel is deleted before the ground row it refers to.
		MSF.ExecNonQuery("delete from tparcel where ID = :0", parcel);
		MSF.ExecNonQuery("delete from tground where ID = :0", id);
	}

	[Fact]
	public void SettingsWrittenByEitherSideAreReadBack()
	{
		try
		{
			// Settings written through MSF or through ExpTask are read back through MSF, and
			// writing null removes them.
			MSF.SetSetting("ICO", 2);
			Assert.Equal(2, MSF.ConvertToInt32(MSF.GetSetting("ICO")));
			ExpTask.SetSetting(TYPESETTING.PATHDOCUMENTS, "/tmp/docs");
			Assert.Equal("/tmp/docs", MSF.ConvertToString(MSF.GetSetting(TYPESETTING.PATHDOCUMENTS)));
			MSF.SetSetting("ICO", null);
			ExpTask.SetSetting(TYPESETTING.PATHDOCUMENTS, null);
			Assert.Null(MSF.GetSetting("ICO"));
			Assert.Null(MSF.GetSetting(TYPESETTING.PATHDOCUMENTS));
			// what MyTask makes of missing settings and of DB nulls
			Assert.Equal(0, MSF.ConvertToInt32(null));
			Assert.Equal(0, MSF.ConvertToInt32(DBNull.Value));
			Assert.Equal("", MSF.ConvertToString(null));
			Assert.Equal("", MSF.ConvertToString(DBNull.Value));
			// The comma is read as a decimal point and the value is rounded: 2.6 gives 3.
			Assert.Equal(3, MSF.ConvertToInt32("2,6"));
		}
		finally
		{
			MSF.SetSetting("ICO", null);
			MSF.SetSetting(TYPESETTING.PATHDOCUMENTS, null);
		}
	}

	[Fact]
	public void SheetSizesFollowTheFormatAndOrientation()
	{
		Size a4 = MSF.GetPaperSize(CustomPaperSize.A4, CustomPaperOrientation.Portrait);
		Assert.Equal(new Size(210, 297), a4);
		Assert.Equal(new Size(297, 210), MSF.GetPaperSize(CustomPaperSize.A4, CustomPaperOrientation.Land));
		Size smaller = a4;
		// From A3 up to A0, each portrait width equals the previous portrait height (A3 width = A4
		// height 297), and landscape swaps the two sides. GetSize's field is positive, smaller
		// than the landscape sheet, and wider than it is tall.
		foreach (CustomPaperSize ps in new[] { CustomPaperSize.A3, CustomPaperSize.A2, CustomPaperSize.A1, CustomPaperSize.A0 })
		{
			Size p = MSF.GetPaperSize(ps, CustomPaperOrientation.Portrait), l = MSF.GetPaperSize(ps, CustomPaperOrientation.Land);
			// each format is the next smaller one doubled: its width is the smaller one's height
			Assert.Equal(smaller.Height, p.Width);
			Assert.Equal(new Size(p.Height, p.Width), l);
			Size field = MSF.GetSize(ps, CustomPaperOrientation.Land);
			Assert.True(field.Width > 0 && field.Width < l.Width && field.Height < l.Height && field.Width > field.Height);
			smaller = p;
		}
	}

	[Fact]
	public async Task LicenceCheckRefusesAForgedAnswerAndAnUnreachableServer()
	{
		// The log goes to a fresh temp file, and a known key and type are set so the request line
		// can be checked.
		string log = Path.Combine(Path.GetTempPath(), "msf_licence.log");
		string savedLog = MSF.LogFile, savedType = MSF.RegType;
		File.Delete(log);
		MSF.LogFile = log;
		MSF.RegKey = "1111-2222";
		MSF.RegType = "1";
		// Port 0 makes the system pick a free loopback port, which is read back from the endpoint.
		TcpListener server = new TcpListener(IPAddress.Loopback, 0);
		server.Start();
		int port = ((IPEndPoint)server.LocalEndpoint).Port;
		try
		{
			// Fake server that accepts one connection, reads one request line, answers with a
			// tab-separated OK line, and returns the request.
			Task<string> request = Task.Run(() =>
			{
				using (TcpClient c = server.AcceptTcpClient())
				{
					StreamReader r = new StreamReader(c.GetStream());
					string line = r.ReadLine();
					byte[] ok = System.Text.Encoding.UTF8.GetBytes("OK\t2\t31.12.2099\t5922,5923,5925\tAAAA\n");
					c.GetStream().Write(ok, 0, ok.Length);
					return line;
				}
			});
			MSF.CreateCHK("127.0.0.1", port);
			// The request starts with CHK, RegType and RegKey, separated by tabs.
			Assert.StartsWith("CHK\t1\t1111-2222\t", await request);
			// The answer is not accepted: CHK stays empty, CMB_MP is denied, no validity date is
			// given, SetRegType keeps "1", and the first log line notes the unconfirmed answer.
			Assert.True(MSF.GetCHKEmpty());
			Assert.False(MSF.AccessCHK(MyTask.CMB_MP));
			Assert.Equal("", MSF.GetDateValidity());
			MSF.SetRegType();
			Assert.Equal("1", MSF.RegType);
			// Once the server is stopped, the second check finds it unreachable, and this is
			// logged as the second line.
			server.Stop();
			MSF.CreateCHK("127.0.0.1", port);
			Assert.True(MSF.GetCHKEmpty());
			string[] lines = File.ReadAllLines(log);
			Assert.Contains("ответ сервера не подтвержден", lines[0]);
			Assert.Contains("Сервер регистрации недоступен", lines[1]);
		}
		finally
		{
			server.Stop();
			MSF.LogFile = savedLog;
			MSF.RegType = savedType;
		}
	}
}

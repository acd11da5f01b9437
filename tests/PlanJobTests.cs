// The plan jobs: plans made from objects picked on the map, saved and reopened, found, drawn, and GKN extracts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AppComHelper;
using IxroTor;
using MainDll;
using MainDll.general;
using MainDll.KP;
using MainDll.MP;
using MainDll.TP;
using Xunit;

public partial class PlanJobTests
{
	/// <summary>
	/// aski_action turns the action handle that Command returns into the pointer that HPANACTION
	/// wraps.
	/// </summary>
	[DllImport("libaskihost.so")] static extern IntPtr aski_action(int action);

	// keys: 1 parcel, 2 building, 3 structure, 4 unfinished object, 5 zone, 6 part of a parcel, 7 parcel naming a missing plan
	const string MapText = "name T\nscale 500\nrsc aski.rsc\nlayer U УЧАСТОК\nlayer C ЧАСТИ_УЧАСТКА\nlayer Z ЗДАНИЯ, СООРУЖЕНИЯ\nlayer K ЗОНЫ\nlayer S КАДАСТРОВЫЙ_УЧАСТОК\n" +
		"code 1000000001 S U\ncode 1000000003 S C\ncode 40011000 S Z\ncode 20001001 S Z\ncode 20002001 S Z\ncode 1000000100 S K\ncode 1000000200 S S\n" +
		"object 1 1000000001 S\n{0}object 2 40011000 S\n{1}object 3 20001001 S\n{2}object 4 20002001 S\n{3}object 5 1000000100 S\n{4}object 6 1000000003 S\n{5}object 7 1000000001 S\nsem 34009 999999999\n{6}";

	/// <summary>
	/// The task is shared by all the helpers, and every test starts with Task(), which replaces it.
	/// </summary>
	internal static MyTask task;

	internal static MyTask Task(string more = "")
	{
		// Forms left open by an earlier test are closed so that Run sees only those this test
		// opens.
		foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
			f.Close();
		string path = Path.Combine(Path.GetTempPath(), "plans.map");
		// The seven slots get squares 100 apart in X: the object with key k starts at 489000 +
		// 100·(k−1), for example 489400 for key 5; more is appended after them.
		File.WriteAllText(path, string.Format(MapText, Enumerable.Range(0, 7).Select(i => Square(489000 + 100 * i, 2212000)).ToArray()) + more);
		IntPtr window;
		IntPtr doc = Host.aski_open_map(path, out window);
		TASKPARM parm = new TASKPARM();
		parm.Init();
		parm.Handle = window;
		ExpTask.TestConnection = true;
		ExpTask.cert = Host.Engineer();
		MSF.TempPath = Path.GetTempPath();
		task = new MyTask(doc, parm, path);
		task.PACH = new PanAppComHelper(task, new ClassEngine(ExpTask.cert));
		// The plans held in MSF are cleared after the new task is built, so no plan from an
		// earlier test stays loaded.
		MSF.Ground = null;
		MSF.TechPlan = null;
		MSF.Zones = null;
		MSF.Zone = null;
		MSF.ACH = task.PACH;
		return task;
	}

	/// <summary>
	/// Square writes a closed ring of five points, the first repeated last: (x,y), (x,y+20),
	/// (x−20,y+20), (x−20,y), (x,y); with x 489000 the corners lie at 489000 and 488980 by 2212000
	/// and 2212020.
	/// </summary>
	static string Square(double x, double y) => string.Format("p {0} {1}\np {0} {2}\np {3} {2}\np {3} {1}\np {0} {1}\n", x, y, y + 20, x - 20);

	/// <summary>
	/// Commands go through the exported utsGetAction with the host's handle for the task, as the
	/// host itself would call it; the result is an action handle.
	/// </summary>
	internal static int Command(int command) => utsExpPanTask.utsGetAction(new HPANTASK { Handle = Host.aski_task(task.GetTaskIdent()) }, command, 1);

	static int Obj(int key)
	{
		// Each call makes a fresh object handle and seeks into it the site object with the given
		// key.
		int h = MapAccess.mapCreateObject(task.HMap, 1, KIND.IDDOUBLE2, 0);
		MapAccess.mapSeekSiteObject(task.HMap, task.HMap, h, key);
		return h;
	}

	static string Sem(int key, int code)
	{
		// A semantic number of 0 means the object lacks that code, which is returned as null.
		int h = Obj(key), n = MapAccess.mapSemanticNumber(h, code);
		return n == 0 ? null : MapAccess.netSemanticValue(h, n);
	}

	/// <summary>The host's click on object key while command's action runs.</summary>
	static int Pick(int command, int key) => utsExpPanAction.utsSelectObject(new HPANACTION { Handle = aski_action(Command(command)) }, Obj(key));

	/// <summary>
	/// Depth-first walk that yields each control before the controls inside it.
	/// </summary>
	internal static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => All(x).Prepend(x));

	/// <summary>
	/// First throws when no button has exactly this text, so a renamed button fails the test at
	/// once.
	/// </summary>
	internal static void Click(Form f, string text) => All(f).OfType<Button>().First(b => b.Text == text).PerformClick();

	/// <summary>Runs act while a timer hands each form that opens to drive; returns the forms' type names in order.</summary>
	internal static List<string> Run(Action act, Action<Form> drive)
	{
		List<string> seen = new List<string>();
		HashSet<Form> done = new HashSet<Form>();
		// The Windows Forms timer ticks only while messages are pumped, as the modal forms opened
		// by act do; it is disposed, and so stops, when act returns.
		using (Timer t = new Timer { Interval = 100 })
		{
			t.Tick += (s, e) =>
			{
				// done keeps each form from being handed to drive more than once; only visible
				// forms are taken.
				foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible && done.Add(f)).ToList())
				{
					seen.Add(f.GetType().Name);
					// outside the tick, so that the timer also drives the dialogs that this opens
					f.BeginInvoke((Action)(() => drive(f)));
				}
			};
			t.Start();
			act();
		}
		return seen;
	}

	/// <summary>The kind dialogs answered with their first choices (the object kind only when none is preselected); other forms closed.</summary>
	static void Answer(Form f)
	{
		if (f is FormGetPropertyType || f is FormTypeZones)
		{
			// Only boxes with no selection get index 0, so a kind already chosen from the object's
			// code is kept.
			foreach (ComboBox b in All(f).OfType<ComboBox>().Where(b => b.SelectedIndex < 0))
				b.SelectedIndex = 0;
			Click(f, "OK");
		}
		else
			f.Close();
	}

	/// <summary>
	/// Row returns the SNILS and BODY columns, in that order, of the row with the ID.
	/// </summary>
	static object[] Row(string table, int id) => MSF.SelectColums("select SNILS, BODY from " + table + " where ID = :0", id);

	[Fact]
	public void BoundaryPlanOfPickedParcelIsSavedTiedToTheObjectAndReopened()
	{
		Task();
		// The pick has to return 1 and open only the plan form, and it has to write the plan ID
		// and the parcel GUID on object 1.
		Assert.Equal(new[] { "FormMegPlan" }, Run(() => Assert.Equal(1, Pick(MyTask.CMB_MP_U, 1)), Answer));
		ClassGround g = MSF.Ground;
		Assert.Equal(g.ID.ToString(), Sem(1, MSF.miGroundID));
		Assert.Equal(g.Parcels[0].GUID.ToString(), Sem(1, MSF.miParID(MSF.semVersion)));
		Assert.False(g.Parcels[0].Border.Empty);
		object[] row = Row("tground", g.ID);
		Assert.Equal(task.PACH.Enginer.ShotSnils, row[0]);
		Assert.NotEmpty((byte[])row[1]);
		// The second pick loads a new instance from the store, with the same ID and parcel GUID.
		Assert.Equal(new[] { "FormMegPlan" }, Run(() => Pick(MyTask.CMB_MP_U, 1), Answer));
		Assert.NotSame(g, MSF.Ground);
		Assert.Equal(g.ID, MSF.Ground.ID);
		Assert.Equal(g.Parcels[0].GUID, MSF.Ground.Parcels[0].GUID);
	}

	[Fact]
	public void BoundaryPlanPickRules()
	{
		Task();
		// a part gets a parcel of its own in the plan, and both GUIDs on the map
		Run(() => Pick(MyTask.CMB_MP_U, 6), Answer);
		ClassGround g = MSF.Ground;
		ClassSubParcel sub = g.Parcels[0].SubParcels.Single();
		Assert.Equal(g.Parcels[0].GUID, sub.ObjGUID);
		Assert.Equal(sub.ObjGUID.ToString(), Sem(6, MSF.miParID(MSF.semVersion)));
		Assert.Equal(sub.GUID.ToString(), Sem(6, MSF.miSubParID(MSF.semVersion)));
		// another engineer's plan is not opened
		MSF.ExecNonQuery("update tground set SNILS = '000-000-000 00' where ID = :0", g.ID);
		Assert.Empty(Run(() => Assert.Equal(0, Pick(MyTask.CMB_MP_U, 6)), Answer));
		Assert.Null(MSF.Ground);
		// an object naming a missing plan opens nothing and makes no row
		int rows = MSF.SelectInt32("select count(*) from tground");
		Assert.Empty(Run(() => Assert.Equal(0, Pick(MyTask.CMB_MP_U, 7)), Answer));
		Assert.Equal(rows, MSF.SelectInt32("select count(*) from tground"));
	}

	[Fact]
	public void TechPlanOfPickedBuildingIsSavedTiedToTheObjectAndReopened()
	{
		Task();
		// The building pick first asks the kind, then opens the tech plan.
		Assert.Equal(new[] { "FormGetPropertyType", "FormTP" }, Run(() => Assert.Equal(1, Pick(MyTask.CMB_TP_B, 2)), Answer));
		ClassTP tp = MSF.TechPlan;
		Assert.Equal(tp.ID.ToString(), Sem(2, MSF.miTechPlanID));
		Assert.Equal(tp.Buildings.Single().GUID.ToString(), Sem(2, MSF.miParID(MSF.semVersion)));
		Assert.False(tp.Buildings.Single().Border.Empty);
		Assert.Equal((int)ObjType.otBuildRecord, MSF.SelectInt32("select TYPE from tproperty where ID = :0", tp.ID));
		Assert.NotEmpty((byte[])Row("tproperty", tp.ID)[1]);
		Assert.Equal(new[] { "FormTP" }, Run(() => Pick(MyTask.CMB_TP_B, 2), Answer));
		Assert.Equal(tp.ID, MSF.TechPlan.ID);
		Assert.Equal(tp.Buildings[0].GUID, MSF.TechPlan.Buildings.Single().GUID);
		// The reopened building keeps WorkType ppNew.
		Assert.Equal(WorkTypeTP.ppNew, MSF.TechPlan.Buildings[0].WorkType);
	}

	[Fact]
	public void StructureAndUnfinishedObjectPicksKeepToTheirCodes()
	{
		Task();
		// the object's code preselects its kind
		Run(() => Pick(MyTask.CMB_TP_C, 3), Answer);
		Assert.Single(MSF.TechPlan.Constructions);
		Assert.Equal((int)ObjType.otConstructionRecord, MSF.SelectInt32("select TYPE from tproperty where ID = :0", MSF.TechPlan.ID));
		// Picking the structure with CMB_TP_U opens exactly one form, which is not the kind
		// dialog, and leaves no tech plan loaded.
		Assert.NotEqual("FormGetPropertyType", Run(() => Pick(MyTask.CMB_TP_U, 3), Answer).Single());
		Assert.Null(MSF.TechPlan);
		// a cancelled kind dialog makes no row
		int rows = MSF.SelectInt32("select count(*) from tproperty");
		// Closing the kind dialog leaves no row and writes no plan ID on object 4.
		Run(() => Pick(MyTask.CMB_TP_U, 4), f => f.Close());
		Assert.Equal(rows, MSF.SelectInt32("select count(*) from tproperty"));
		Assert.Null(Sem(4, MSF.miTechPlanID));
		Run(() => Pick(MyTask.CMB_TP_U, 4), Answer);
		Assert.Single(MSF.TechPlan.Uncompleteds);
	}

	[Fact]
	public void ZonesMapOfPickedZoneIsSavedTiedToTheObjectAndReopened()
	{
		Task();
		Assert.Equal(new[] { "FormTypeZones", "FormZoneToGKN" }, Run(() => Assert.Equal(1, Pick(MyTask.CMB_KP_Z, 5)), Answer));
		ClassZones zs = MSF.Zones;
		Assert.Equal(zs.ID.ToString(), Sem(5, MSF.miZONESID));
		// The picked zone gets index "0" in both the X and the Y semantics.
		Assert.Equal("0", Sem(5, MSF.miXID));
		Assert.Equal("0", Sem(5, MSF.miYID));
		Assert.NotEmpty((byte[])Row("tzone", zs.ID)[1]);
		Assert.Equal(new[] { "FormZoneToGKN" }, Run(() => Pick(MyTask.CMB_KP_Z, 5), Answer));
		Assert.Equal(zs.ID, MSF.Zones.ID);
		Assert.Equal(zs.Type, MSF.Zones.Type);
		Assert.NotEqual(ZoneType.znNone, zs.Type);
	}

	[Fact]
	public void ZonesMapNumbersThePickedZoneFirstAndTheAddedOnesNext()
	{
		Task();
		// zone 8 still carries its index in an earlier map
		string path = Path.Combine(Path.GetTempPath(), "plans.map");
		File.AppendAllText(path, "object 8 1000000100 S\nsem 34001 3\n" + Square(490000, 2212000));
		// The map is opened again so that the host sees object 8.
		Host.aski_open_map(path, out IntPtr window);
		Host.Log();
		// The zones form's button that selects zones on the map restarts the CMB_DRAFTSAVE action,
		// and the log has to show that restart.
		Run(() => Pick(MyTask.CMB_KP_Z, 5), f => { if (f is FormZoneToGKN) Click(f, "Выбрать зоны на карте"); else Answer(f); });
		Assert.Contains("restart " + MyTask.CMB_DRAFTSAVE, Host.Log());
		// The test then plays the host: it takes that action, sets it up, clicks object 8 and
		// executes it.
		HPANACTION act = new HPANACTION { Handle = aski_action(Command(MyTask.CMB_DRAFTSAVE)) };
		utsExpPanAction.utsSetup(act);
		utsExpPanAction.utsSelectObject(act, Obj(8));
		// a clash of indexes shows its message
		Assert.Empty(Run(() => MapJobTests.Execute(act, "Выполнить операцию"), f => f.Close()));
		ClassZones zs = MSF.Zones;
		// The picked zone comes first and the added one next, numbered 0 and 1.
		Assert.Equal(new[] { Sem(5, MSF.miZoneGUID), Sem(8, MSF.miZoneGUID) }, zs.Zones.Select(z => z.GUID.ToString()));
		Assert.Equal(new[] { "0", "1" }, new[] { Sem(5, MSF.miXID), Sem(8, MSF.miXID) });
		// The map is reread from the store, and every zone has a border.
		Assert.All(ClassZones.Create(zs.ID, false, ZoneType.znNone).Zones, z => Assert.False(z.Border.Empty));
	}

	[Fact]
	public void SearchOpensTheSavedTechPlan()
	{
		Task();
		string snils = task.PACH.Enginer.ShotSnils;
		ClassTP tp = new ClassTP();
		// The row is made with TYPE 1 and is then filled as a construction record with ppChange
		// and saved, so the search has to find it by ID.
		tp.NewInit(MSF.SelectSeq("insert into tproperty (SNILS, TYPE) values (:0, 1)", snils), snils, ObjType.otConstructionRecord, WorkTypeTP.ppChange);
		tp.Save();
		List<string> seen = Run(() => Command(MyTask.CMB_SEARCH), f =>
		{
			if (!(f is MainDll.FrmSearch))
				f.Close();
			else
			{
				All(f).OfType<ComboBox>().Single().SelectedIndex = 1;
				DataGridView grid = All(f).OfType<DataGridView>().Single();
				// The row is found by its ID cell through MSF.ConvertToInt32 and becomes the
				// current cell that Open uses.
				grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().Single(r => Equals(MSF.ConvertToInt32(r.Cells["ID"].Value), tp.ID)).Cells[0];
				Click(f, "Открыть");
			}
		});
		Assert.Equal(new[] { "FrmSearch", "FormTP" }, seen);
		Assert.Equal(tp.ID, MSF.TechPlan.ID);
		Assert.Equal(WorkTypeTP.ppChange, MSF.TechPlan.WorkType);
	}

	[Fact]
	public void StartReopensTheLoadedPlanForm()
	{
		Task();
		// znNone + 1 gives a map of some type other than none.
		MSF.Zones = ClassZones.Create(MSF.SelectSeq("insert into tzone (SNILS) values (:0)", task.PACH.Enginer.ShotSnils), true, ZoneType.znNone + 1);
		MSF.TechPlan = new ClassTP();
		Assert.Equal(new[] { "FormTP" }, Run(() => Command(MyTask.CMB_START), f => f.Close()));
		MSF.TechPlan = null;
		bool save = true;
		// Opened through CMB_START, the zones form shows its Save button disabled.
		Assert.Equal(new[] { "FormZoneToGKN" }, Run(() => Command(MyTask.CMB_START), f => { save = All(f).OfType<Button>().First(b => b.Text == "Сохранить").Enabled; f.Close(); }));
		Assert.False(save);
	}

	[Fact]
	public void StartReopensThePlanPickedLastWhileABoundaryPlanIsLoaded()
	{
		Task();
		// Boundary plan, then tech plan, then zones map: CMB_START opens the form of the one
		// picked last, and the boundary plan stays loaded.
		Run(() => Pick(MyTask.CMB_MP_U, 1), Answer);
		Run(() => Pick(MyTask.CMB_TP_B, 2), Answer);
		Assert.Equal(new[] { "FormTP" }, Run(() => Command(MyTask.CMB_START), f => f.Close()));
		Run(() => Pick(MyTask.CMB_KP_Z, 5), Answer);
		Assert.Equal(new[] { "FormZoneToGKN" }, Run(() => Command(MyTask.CMB_START), f => f.Close()));
		Assert.NotNull(MSF.Ground);
	}

	static List<string> Column(int command, string column)
	{
		List<string> cells = null;
		// The grid's column is read and the form closed, so Run returns the cells.
		Run(() => Command(command), f => { cells = All(f).OfType<DataGridView>().Single().Rows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells[column].Value)).ToList(); f.Close(); });
		return cells;
	}

	[Fact]
	public void RegistersListThePlansRows()
	{
		Task();
		// TYPE 0 is listed by CMB_TP_F and TYPE 1 only by CMB_TP_P.
		int tp0 = MSF.SelectSeq("insert into tproperty (SNILS, TYPE) values ('x', 0)"), tp1 = MSF.SelectSeq("insert into tproperty (SNILS, TYPE) values ('x', 1)");
		int z = MSF.SelectSeq("insert into tzone (SNILS) values ('x')");
		Assert.Contains(tp1.ToString(), Column(MyTask.CMB_TP_P, "ID"));
		List<string> flats = Column(MyTask.CMB_TP_F, "ID");
		Assert.Contains(tp0.ToString(), flats);
		Assert.DoesNotContain(tp1.ToString(), flats);
		Assert.Contains(z.ToString(), Column(MyTask.CMB_KP_B, "ID"));
	}

	[Fact]
	public void ImportedExtractDrawsItsBuildingsOnTheMap()
	{
		Task();
		// Both the parcel and the building get the same closed three-vertex ring; each point
		// string is split into its X and Y format arguments.
		string xml = Path.Combine(Path.GetTempPath(), "plans_kpt.xml"), es = "<EntitySpatial><SpatialElement>" + string.Concat(new[] { "488000 2212000", "488000 2212030", "487980 2212030", "488000 2212000" }
			.Select(p => string.Format("<SpelementUnit><Ordinate X=\"{0}\" Y=\"{1}\"/></SpelementUnit>", p.Split(' ')))) + "</SpatialElement></EntitySpatial>";
		File.WriteAllText(xml, "<KPT><CadastralBlock CadastralNumber=\"32:28:0031105\"><Parcel CadastralNumber=\"32:28:0031105:20\">" + es + "</Parcel><Building CadastralNumber=\"32:28:0031105:100\">" + es + "</Building></CadastralBlock></KPT>");
		Run(() => Command(MyTask.CMB_EXPORT_XML), f =>
		{
			All(f).OfType<ComboBox>().Where(c => c.GetType() == typeof(ComboBox)).ElementAt(1).Text = xml;
			Click(f, "Open");
		});
		// the building is drawn on the map; the parcel is only measured
		int code = new SEMANTIC(SemanticType.CadNum, null).Code;
		// The new objects take the first keys after the seven, 8 or 9, and no object with key 10
		// is made, so only one object is drawn.
		Assert.Contains("32:28:0031105:100", new[] { Sem(8, code), Sem(9, code) });
		Assert.Equal(0, MapAccess.mapSeekSiteObject(task.HMap, task.HMap, MapAccess.mapCreateObject(task.HMap, 1, KIND.IDDOUBLE2, 0), 10));
	}

	/// <summary>A new plan of the engineer's, made the plan in work, with one parcel on a 20 m square.</summary>
	static ClassGround SquarePlan()
	{
		string snils = task.PACH.Enginer.ShotSnils;
		ClassGround g = new ClassGround();
		g.NewInit(MSF.SelectSeq("insert into tground (SNILS) values (:0)", snils), snils);
		ClassParcel parcel = new ClassParcel(g.ID, Guid.NewGuid());
		// Zip pairs the offsets into (0,0), (20,0), (20,20), (0,20), (0,0), a closed 20 m square
		// starting at 489000, 2212000.
		parcel.Border.Contours.Add(new ClassContour(new ClassPolygon { Points = new[] { 0, 20, 20, 0, 0 }.Zip(new[] { 0, 0, 20, 20, 0 }, (x, y) => new ClassPoint(new DOUBLEPOINT(489000 + x, 2212000 + y))).ToList() }));
		g.Parcels.Add(parcel);
		MSF.Ground = g;
		return g;
	}

	[Fact]
	public void DrawingButtonBuildsTheDrawingOfThePlan()
	{
		Task();
		ClassGround g = SquarePlan();
		// Any draft.sit left in the temp folder by an earlier run is deleted before the drawing is
		// built.
		File.Delete(MSF.TempPath + "draft.sit");
		List<string> seen = Run(() => Command(MyTask.CMB_START), f =>
		{
			if (f is FormMegPlan)
			{
				All(f).OfType<TabControl>().Single().SelectedIndex = 1;
				Click(f, "Чертеж");
			}
			else if (f is MainDll.FrmSelectOp)
				Click(f, "OK");
		});
		Assert.Equal(new[] { "FormMegPlan", "FrmSelectOp" }, seen.Take(2));
		// the strip's Save puts the drawing into the plan, and the plan form is asked back
		Host.Log();
		// The strip's save button is found by its Name, btnSave, not by its text.
		All(Application.OpenForms.OfType<FrmDraftSave>().Single()).OfType<Button>().Single(b => b.Name == "btnSave").PerformClick();
		Assert.Contains("restart " + MyTask.CMB_START, Host.Log());
		string[] site = System.Text.Encoding.UTF8.GetString(ClassGround.Create(g.ID, true).Draft.Sit).Split('\n');
		// Four object lines must have a code starting with 4010200.
		Assert.Equal(4, site.Count(l => l.StartsWith("object ") && l.Contains(" 4010200")));
		Assert.Contains(site, l => l.StartsWith("object ") && l.Contains(" 40103001 L"));
	}

	[Fact]
	public void ZoneDrawingIsStoredWithTheZonesMap()
	{
		Task();
		File.Delete(MSF.TempPath + "draft.sit");
		Run(() => Pick(MyTask.CMB_KP_Z, 5), f =>
		{
			if (f is FormZoneToGKN || f is FormZone)
				All(f).OfType<TabControl>().Single().SelectedIndex = 1;
			if (f is FormZoneToGKN)
			{
				All(f).OfType<ListBox>().Single().SelectedIndex = 0;
				Click(f, "Открыть зону");
			}
			else if (f is FormZone)
				Click(f, "Чертеж");
			else if (f is MainDll.FrmSelectOp)
				Click(f, "OK");
			else if (f is FormTypeZones)
				Answer(f);
		});
		Host.Log();
		All(Application.OpenForms.OfType<FrmDraftSave>().Single()).OfType<Button>().Single(b => b.Name == "btnSave").PerformClick();
		Assert.Contains("restart " + MyTask.CMB_START, Host.Log());
		Assert.False(ClassZones.Create(MSF.Zones.ID, false, ZoneType.znNone).Zones.Single().Draft?.Empty ?? true);
	}

	[Fact]
	public void LocationSchemeLabelsTheBlocksOfTheParcelsThatHaveOne()
	{
		Task();
		Run(() => Pick(MyTask.CMB_MP_U, 1), Answer);
		ClassGround g = MSF.Ground;
		// The second parcel shares the border but has a block number, so it alone gets a label:
		// exactly one 40105002 object.
		g.Parcels.Add(new ClassParcel(g.ID, Guid.NewGuid()) { CadastralBlock = "32:28:0031105", Border = g.Parcels[0].Border });
		// The draft holds no objects.
		g.Draft = new MainDll.general.ClassMap { Type = "draft", Sit = System.Text.Encoding.UTF8.GetBytes("name draft\nscale 500\nrsc aski.rsc\n") };
		Run(() => Command(MyTask.CMB_START), f =>
		{
			if (f is FormMegPlan)
			{
				All(f).OfType<TabControl>().Single().SelectedIndex = 1;
				Click(f, "Схема расположения");
				// a scheme that fails leaves the form open
				f.Close();
			}
		});
		All(Application.OpenForms.OfType<FrmDraftSave>().Single()).OfType<Button>().Single(b => b.Name == "btnSave").PerformClick();
		string[] site = System.Text.Encoding.UTF8.GetString(ClassGround.Create(g.ID, true).Schema.Sit).Split('\n');
		Assert.Single(site, l => l.StartsWith("object ") && l.Contains(" 40105002 "));
	}

	[Fact]
	public void SchemeOnTheCadastralPlanDrawsTheFormedParcelsUnderTheirCode()
	{
		Task();
		ClassGround g = SquarePlan();
		// Kind 1 and a definition make the parcel one being formed, drawn with its code.
		g.Parcels[0].Kind = 1;
		g.Parcels[0].Definition = ":ЗУ1";
		Run(() => Command(MyTask.CMB_START), f =>
		{
			if (f is FormMegPlan)
			{
				All(f).OfType<TabControl>().Single().SelectedIndex = 1;
				Click(f, "СРЗУ на КПТ");
			}
		});
		All(Application.OpenForms.OfType<FrmDraftSave>().Single()).OfType<Button>().Single(b => b.Name == "btnSave").PerformClick();
		// the parcel being formed is drawn as a new contour (GetExcode's topographic code), its title beside it
		string[] site = System.Text.Encoding.UTF8.GetString(ClassGround.Create(g.ID, true).SRZUonKPT.Sit).Split('\n');
		// The text after "object " and the key is compared: IndexOf(' ', 7) finds the space after
		// the key, since "object " is seven characters.
		Assert.Equal(new[] { "1000000002 S", "40105002 T" }, site.Where(l => l.StartsWith("object ")).Select(l => l.Substring(l.IndexOf(' ', 7) + 1)).OrderBy(l => l));
	}
}

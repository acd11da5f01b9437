// The map jobs: merging and splitting multi-contour objects, the selection actions, the drawing strip (FrmDraftSave, FormAddition), and the coordinate conversions and matrices.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AppComHelper;
using IxroTor;
using MainDll.MP;
using MainDll.TP;
using Xunit;

public class MapJobTests
{
	/// <summary>
	/// Header of every map that Task writes: name, scale and resource file, then three layers by
	/// key and title, then codes with a letter S, P or T and their layer.
	/// </summary>
	const string Head = "name T\nscale 500\nrsc aski.rsc\nlayer UCHASTOK УЧАСТОК\nlayer ZDANIA ЗДАНИЯ, СООРУЖЕНИЯ\nlayer OPISANIE ОПИСАНИЕ\n" +
		"code 20000001 S UCHASTOK\ncode 40011000 S ZDANIA\ncode 40101001 S OPISANIE\ncode 40102001 P OPISANIE\ncode 40104001 T OPISANIE 2000\n";

	/// <summary>A task whose map is the sample, or the given objects when there are any.</summary>
	static MyTask Task(string objects = null)
	{
		MyTask task = Host.Task();
		Host.Log();
		if (objects != null)
		{
			// Each call overwrites one fixed temp file, so the objects given, behind Head, replace
			// the sample map.
			string map = Path.Combine(Path.GetTempPath(), "mapjob.map");
			File.WriteAllText(map, Head + objects);
			IntPtr window;
			Host.aski_open_map(map, out window);
		}
		return task;
	}

	/// <summary>A handle to the object of the key on a site, 0 when there is none.</summary>
	static int Obj(int key, int site = 1)
	{
		// A fresh object handle on map 1 is filled by seeking the key on the site. On a miss the
		// handle is freed and 0 is returned, so Assert.Equal(0, Obj(key)) means the key is gone.
		// Callers must free any nonzero handle.
		int h = MapAccess.mapCreateObject(1, 1, KIND.IDFLOAT2, 0);
		if (MapAccess.mapSeekSiteObject(1, site, h, key) != 0) return h;
		MapAccess.mapFreeObject(h);
		return 0;
	}

	static string Sem(int key, int code, int site = 1)
	{
		// A semantic number of 0 means the object has no value of that code, and that gives null.
		int h = Obj(key, site), n = MapAccess.mapSemanticNumber(h, code);
		try { return n == 0 ? null : MapAccess.netSemanticValue(h, n); } finally { MapAccess.mapFreeObject(h); }
	}

	static DOUBLEPOINT Point(int key, int n, int site = 1, int sub = 0)
	{
		int h = Obj(key, site);
		// n counts points from 1 and sub counts contours from 0. After the divide, Point(1, 1) is
		// the first point written for object 1, at X 20.
		try { return MapAccess.mapPointPlane(h, n, sub); } finally { MapAccess.mapFreeObject(h); }
	}

	/// <summary>Answers the modal dialogs in turn; the captions of those answered are in the list.</summary>
	static Timer Answer(List<string> shown, params DialogResult[] answers)
	{
		// Each tick records the caption of every open modal form and gives it the next answer, or
		// Cancel once the queue is empty. Setting DialogResult closes a modal form, and disposing
		// the returned timer stops the answering.
		Queue<DialogResult> q = new Queue<DialogResult>(answers);
		Timer t = new Timer { Interval = 150 };
		t.Tick += (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList()) { shown.Add(f.Text); f.DialogResult = q.Count > 0 ? q.Dequeue() : DialogResult.Cancel; } };
		t.Start();
		return t;
	}

	/// <summary>Clicks the item of the text in the context menu shown last.</summary>
	static void Menu(string text) =>
		((List<WeakReference>)typeof(ToolStripManager).GetField("toolstrips", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))
		.Select(w => w.Target).OfType<ContextMenuStrip>().Last(c => c.Visible).Items.OfType<ToolStripMenuItem>().First(i => i.Text == text).PerformClick();

	/// <summary>
	/// utsGetAction receives the host's own handle for the task, looked up by its ident, rather
	/// than one made by the implicit conversion from PanTask.
	/// </summary>
	static int Run(MyTask task, int command) => utsExpPanTask.utsGetAction(new HPANTASK { Handle = Host.aski_task(task.GetTaskIdent()) }, command, 1);

	[System.Runtime.InteropServices.DllImport("libaskihost.so")] static extern IntPtr aski_action(int action);

	static HPANACTION Action() => new HPANACTION { Handle = aski_action(PanAction.HAction) };

	/// <summary>The user's clicks on the objects with these keys.</summary>
	static void Pick(HPANACTION act, params int[] keys)
	{
		// Each pick seeks a fresh handle, passes it to the action as the user's selection, and
		// frees it right after the call.
		foreach (int key in keys)
		{
			int h = Obj(key);
			utsExpPanAction.utsSelectObject(act, h);
			MapAccess.mapFreeObject(h);
		}
	}

	/// <summary>A right click and the item of the menu it shows.</summary>
	internal static void Execute(HPANACTION act, string item)
	{
		// A right click at client point (0, 0) makes the action show its context menu, and Menu
		// then clicks the item with exactly this text.
		System.Drawing.Point p = new System.Drawing.Point();
		utsExpPanAction.utsRightDown(act, 0, ref p);
		Menu(item);
	}

	/// <summary>
	/// The search includes nested controls. If no control has that name, [0] throws, and a wrong T
	/// fails the cast.
	/// </summary>
	static T Button<T>(Form f, string name) where T : Control => (T)f.Controls.Find(name, true)[0];

	[Fact]
	public void MergeOfSelectedObjectsTagsThemOrUnitesThem()
	{
		MyTask task = Task();
		List<string> shown = new List<string>();
		Host.aski_select(0, 2);
		Host.aski_select(0, 3);
		// With two objects selected and one Yes, they become contours of one object: they share a
		// new GUID in 34005, are numbered 1 and 2 in 34007, and have nothing in 34006.
		using (Answer(shown, DialogResult.Yes)) Run(task, MyTask.CMB_EDIT_MERGE);
		Assert.Single(shown);
		Assert.True(Guid.TryParse(Sem(2, 34005), out Guid g));
		Assert.Equal(g.ToString(), Sem(3, 34005));
		Assert.Equal(new[] { "1", "2" }, new[] { Sem(2, 34007), Sem(3, 34007) });
		Assert.Null(Sem(2, 34006));

		// Cancel, then a "common" object of the parcel and the building, the two deleted: one contour, the parcel's code.
		Host.aski_select(0, 0);
		Host.aski_select(0, 1);
		Host.aski_select(0, 3);
		// Three more dialogs bring the count to 4. Afterwards objects 1 and 3 are gone, and the
		// result under key 6 is a single area contour of 5 points.
		using (Answer(shown, DialogResult.Cancel, DialogResult.Yes, DialogResult.Yes)) Run(task, MyTask.CMB_EDIT_MERGE);
		Assert.Equal(4, shown.Count);
		Assert.Equal(0, Obj(1));
		Assert.Equal(0, Obj(3));
		int merged = Obj(6);
		Assert.Equal(1000000000, MapAccess.mapObjectExcode(merged));
		Assert.Equal(OBJLOCAL.SQUARE, MapAccess.mapObjectLocal(merged));
		Assert.Equal(1, MapAccess.mapPolyCount(merged));
		Assert.Equal(5, MapAccess.mapPointCount(merged, 0));
		MapAccess.mapFreeObject(merged);
		Host.aski_select(0, 0);
	}

	[Fact]
	public void DivideSplitsAMultiContourObjectIntoObjects()
	{
		// 1: one object of two contours, the smaller first; 2: one contour; 4 and 5: a multi-contour part of the parcel that 6 is also a part of
		const string parcel = "sem 34005 6f1c2a8e-3b7d-4c55-9a0e-2d4b8f1e7c31\n", part = "sem 34006 0b7e6c44-58e1-4f7a-9d2c-3a1f5e8b9c20\n";
		MyTask task = Task("object 1 20000001 S\nsem 34005 1d2c3b4a-0000-4000-8000-000000000001\nsem 34007 1\np 20 0\np 20 5\np 25 5\np 25 0\np 20 0\nsub\np 0 0\np 0 10\np 10 10\np 10 0\np 0 0\n" +
			"object 2 20000001 S\np 40 0\np 40 10\np 50 10\np 40 0\n" +
			"object 4 20000001 S\n" + parcel + part + "sem 34007 1\np 60 0\np 60 5\np 65 5\np 60 0\nobject 5 20000001 S\n" + parcel + part + "sem 34007 2\np 70 0\np 70 5\np 75 5\np 70 0\n" +
			"object 6 20000001 S\n" + parcel + "sem 34007 3\np 80 0\np 80 5\np 85 5\np 80 0\n");
		List<string> shown = new List<string>();
		Run(task, MyTask.CMB_EDIT_DIVIDE);
		HPANACTION act = Action();
		utsExpPanAction.utsSetup(act);
		// The three picks raise the three dialogs, answered in order.
		using (Answer(shown, DialogResult.Yes, DialogResult.OK, DialogResult.Yes))
			Pick(act, 1, 2, 5);
		Assert.Equal(3, shown.Count);
		// single objects in the contour order, no longer linked
		foreach (int key in new[] { 1, 7 })
		{
			int h = Obj(key);
			Assert.Equal(1, MapAccess.mapPolyCount(h));
			Assert.Equal(20000001, MapAccess.mapObjectExcode(h));
			MapAccess.mapFreeObject(h);
			Assert.Null(Sem(key, 34005));
			Assert.Null(Sem(key, 34007));
		}
		// Object 1 keeps its first written contour, which starts at X 20, and the second contour
		// becomes new key 7, starting at X 0. No key 8 appears, so picking object 2, which has one
		// contour, split nothing.
		Assert.Equal(20, Point(1, 1).X);
		Assert.Equal(0, Point(7, 1).X);
		Assert.Equal(0, Obj(8));
		// the part's objects are parts of the parcel still, but not one part
		Assert.Equal(new[] { null, null, null, null, "3" }, new[] { Sem(4, 34006), Sem(5, 34006), Sem(4, 34007), Sem(5, 34007), Sem(6, 34007) });
		Assert.All(new[] { 4, 5, 6 }, key => Assert.NotNull(Sem(key, 34005)));
		// The divide action stays open after the picks, so it is ended here if there is one.
		task.FAction?.Quit();
	}

	[Fact]
	public void MergeActionTogglesPicksAndTagsAMultiContourPart()
	{
		MyTask task = Task();
		Host.aski_select(0, 0);
		Run(task, MyTask.CMB_EDIT_MERGE);
		HPANACTION act = Action();
		Assert.IsType<TMyActionSelectContoursMerge>(act.action);
		utsExpPanAction.utsSetup(act);
		// The second pick of 1 removes it again, leaving 3 and 2 in pick order. So in 34007, 3
		// gets 1, 2 gets 2, and 1 gets nothing.
		Pick(act, 3, 1, 2, 1);
		Execute(act, "Объединить в многоконтурную часть");
		Assert.True(Guid.TryParse(Sem(3, 34006), out Guid g));
		Assert.Equal(g.ToString(), Sem(2, 34006));
		Assert.Equal(new[] { "1", "2", null }, new[] { Sem(3, 34007), Sem(2, 34007), Sem(1, 34007) });
		Assert.Null(Sem(3, 34005));
		// The merge action is destroyed once the menu item has run.
		Assert.Contains("destroy " + MyTask.CMB_EDIT_MERGE, Host.Log());
	}

	[Fact]
	public void ObjectsPickedOnTheMapBecomeParcelsOfTheBoundaryPlan()
	{
		MyTask task = Task();
		ClassGround ground = new ClassGround();
		ground.NewInit(77, "000-000-000 00");
		// Plan 77 becomes the current ground; the finally block sets the static back to null.
		MSF.Ground = ground;
		List<string> shown = new List<string>();
		try
		{
			Run(task, MyTask.CMB_DRAFTSAVE);
			HPANACTION act = Action();
			utsExpPanAction.utsSetup(act);
			using (Answer(shown, DialogResult.OK))
				Pick(act, 3, 2);
			Assert.Single(shown);
			Execute(act, "Выполнить операцию");
			// Of the two picks only 2 becomes a parcel, with ground id 77 and the GUID of the
			// plan's single parcel. Object 3 stays untouched, and the task restarts its start
			// command.
			Assert.Equal("77", Sem(2, MSF.miGroundID));
			Assert.Null(Sem(3, MSF.miGroundID));
			Assert.True(Guid.TryParse(Sem(2, 34005), out Guid g));
			Assert.Equal(g, Assert.Single(ground.Parcels).GUID);
			Assert.Contains("restart " + MyTask.CMB_START, Host.Log());
		}
		finally
		{
			MSF.Ground = null;
		}
	}

	[Fact]
	public void ContoursPickedOnTheMapAreAttachedToTheBuildingOfTheTechPlan()
	{
		MyTask task = Task();
		ClassTP tp = new ClassTP();
		tp.NewInit(55, "000-000-000 00", ObjType.OT_build, WorkTypeTP.ppNew);
		ClassBuilding building = new ClassBuilding(55, Guid.NewGuid());
		tp.Buildings.Add(building);
		MSF.TechPlan = tp;
		List<string> shown = new List<string>();
		try
		{
			// The building's GUID is handed over before the command runs; afterwards the task's
			// ObjectGUID is back to empty.
			task.PACH.SelectContoursOnMap(building.GUID, Guid.Empty, 3);
			Run(task, MyTask.CMB_SELECT_CONTOURS);
			HPANACTION act = Action();
			utsExpPanAction.utsSetup(act);
			using (Answer(shown, DialogResult.OK))
				Pick(act, 1, 3);
			Assert.Single(shown);
			Execute(act, "Выполнить операцию");
			// Only 3 is attached, with plan id 55 and the building's GUID, and the building's
			// border gains one contour holding one 5-point polygon.
			Assert.Equal("55", Sem(3, MSF.miTechPlanID));
			Assert.Equal(building.GUID.ToString(), Sem(3, 34005));
			Assert.Null(Sem(1, 34005));
			Assert.Equal(5, Assert.Single(building.Border.Contours).Polygons.Single().PointCount);
			Assert.Equal(Guid.Empty, task.ObjectGUID);
			Assert.Contains("destroy " + MyTask.CMB_SELECT_CONTOURS, Host.Log());
		}
		finally
		{
			MSF.TechPlan = null;
		}
	}

	/// <summary>
	/// A draft with one area that has semantic 9 set to 1000, points 2 and 3 with 32803 values 7
	/// and 9, and title 7, text 1, whose vertices sit at (51, 50) and (51, 52).
	/// </summary>
	const string Draft = "object 1 40101001 S\nsem 9 1000\np 0 0\np 0 100\np 100 100\np 100 0\np 0 0\n" +
		"object 2 40102001 P\nsem 32803 7\np 50 50\nobject 3 40102001 P\nsem 32803 9\np 20 20\nobject 7 40104001 T\ntext 1\np 51 50\np 51 52\n";

	/// <summary>The drawing strip as SetDraftsSetting opens it, on a draft site in the temp folder.</summary>
	static FrmDraftSave Strip(MyTask task, VP vp)
	{
		// typemap and HSite are set before CmDraftsPanel opens the strip, and Single fails unless
		// exactly one strip is open.
		string sit = MSF.TempPath + "draft.sit";
		File.WriteAllText(sit, "name draft\nscale 1000\nrsc aski.rsc\n" + Draft);
		task.typemap = "draft";
		task.HSite = MapAccess.mapOpenSiteForMap(1, sit, 0);
		task.CmDraftsPanel(vp, null);
		return Application.OpenForms.OfType<FrmDraftSave>().Single();
	}

	[Fact]
	public void DiscardingTheDrawingClosesItsSiteAndDeletesItsFiles()
	{
		MyTask task = Task();
		FrmDraftSave strip = Strip(task, VP.Ground);
		Button<Button>(strip, "btnSetting").PerformClick();
		Assert.Single(Application.OpenForms.OfType<FormAddition>());
		Button<Button>(strip, "btnClose").PerformClick();
		Assert.Empty(Application.OpenForms.OfType<FormAddition>());
		Assert.True(strip.IsDisposed);
		Assert.Equal(0, task.HSite);
		Assert.Equal(0, MapAccess.mapGetSiteCount(1));
		Assert.False(File.Exists(MSF.TempPath + "draft.sit"));
		Assert.Equal(7, task.FormTabControlIndex);
	}

	[Fact]
	public void SavingTheDrawingStoresItInThePlan()
	{
		MyTask task = Task();
		// A real ground row is inserted so that the saved drawing can be read back from storage
		// through a fresh ClassGround.Create.
		int id = MSF.SelectSeq("insert into tground (SNILS) values (:0)", "000-000-000 00");
		MSF.Ground = ClassGround.Create(id, true);
		Assert.NotNull(MSF.Ground);
		try
		{
			FrmDraftSave strip = Strip(task, VP.Ground);
			Button<Button>(strip, "btnSave").PerformClick();
			Assert.True(strip.IsDisposed);
			Assert.Equal(0, MapAccess.mapGetSiteCount(1));
			Assert.False(File.Exists(MSF.TempPath + "draft.sit"));
			// The stored site is the text file itself, so its object line can be found in the
			// UTF-8 bytes.
			string sit = System.Text.Encoding.UTF8.GetString(ClassGround.Create(id, true).Draft.Sit);
			Assert.Contains("object 7 40104001 T", sit);
		}
		finally
		{
			MSF.Ground = null;
		}
	}

	static int Height(int excode)
	{
		// Returns the height of the title resource object for the code, read from the resource of
		// map 1, site 1. A value of 3.2 on the form gives 3200 and 1.5 gives 1500, so heights are
		// held in thousandths of the form's unit.
		int rsc = MapAccess.mapGetRscIdent(1, 1);
		return IMGTEXT.Create(MapAccess.mapGetRscObjectParameters(rsc, MapAccess.mapRscObjectCode(1, excode, OBJLOCAL.TITLE))).Height;
	}

	[Fact]
	public void TheSettingsStripSetsTextHeightsAndPlacesPointNumbers()
	{
		MyTask task = Task();
		FrmDraftSave strip = Strip(task, VP.Ground);
		Button<Button>(strip, "btnSetting").PerformClick();
		FormAddition add = Application.OpenForms.OfType<FormAddition>().Single();
		Button<NumericUpDown>(add, "numUpDownHeightNumber").Value = 3.2m;
		Button<NumericUpDown>(add, "numUpDownHeightDefinition").Value = 1.5m;
		Button<Button>(add, "btnHeightNumber").PerformClick();
		// The number height reaches 40101003 and 40104001 but not 40105001, which keeps 2000. The
		// definition height then reaches 40105001 and 40105002 and leaves 40101003 at 3200.
		Assert.Equal(new[] { 3200, 3200, 2000 }, new[] { Height(40101003), Height(40104001), Height(40105001) });
		Button<Button>(add, "btnHeightDefinition").PerformClick();
		Assert.Equal(new[] { 3200, 1500, 1500 }, new[] { Height(40101003), Height(40105001), Height(40105002) });

		// The number of the point in the selected inset goes 4 mm at the inset's 1:1000 from the point, on its own side, both vertices;
		// the point without a number moves none.
		Host.aski_select(task.HSite, 1);
		// 4 mm at 1:1000 is 4 m, so X goes from 50 to 54 and both title vertices land on (54, 50).
		// Running twice gives the same place, so the move is not added again.
		for (int i = 0; i < 2; i++)
		{
			Button<Button>(add, "btnNumberLocation").PerformClick();
			Assert.Equal(new[] { 54.0, 50, 54, 50 }, new[] { Point(7, 1, task.HSite).X, Point(7, 1, task.HSite).Y, Point(7, 2, task.HSite).X, Point(7, 2, task.HSite).Y }.Select(v => Math.Round(v, 6)));
		}
		Host.aski_select(0, 0);
		Button<Button>(strip, "btnClose").PerformClick();
	}

	[Fact]
	public void TextHeightsSetInTheDrawingComeBackWithTheSavedDrawing()
	{
		MyTask task = Task();
		int id = MSF.SelectSeq("insert into tground (SNILS) values (:0)", "000-000-000 00");
		MSF.Ground = ClassGround.Create(id, true);
		try
		{
			FrmDraftSave strip = Strip(task, VP.Ground);
			Button<Button>(strip, "btnSetting").PerformClick();
			FormAddition add = Application.OpenForms.OfType<FormAddition>().Single();
			Button<NumericUpDown>(add, "numUpDownHeightNumber").Value = 3.2m;
			Button<Button>(add, "btnHeightNumber").PerformClick();
			Button<Button>(strip, "btnSave").PerformClick();
			// the map opened anew has its own heights; the plan's drawing, opened as saved, brings those set for it
			task = Task();
			Assert.Equal(2000, Height(40104001));
			MSF.Ground = ClassGround.Create(id, true);
			using (Timer t = new Timer { Interval = 150 })
			{
				// In each visible FrmSelectOp, the timer checks the second radio button and clicks
				// the accept button, answering CreateDraftMP's choice.
				t.Tick += (s, e) => { foreach (MainDll.FrmSelectOp f in Application.OpenForms.OfType<MainDll.FrmSelectOp>().Where(f => f.Visible).ToList()) { f.Controls[0].Controls.OfType<RadioButton>().ElementAt(1).Checked = true; ((Button)f.AcceptButton).PerformClick(); } };
				t.Start();
				Assert.True(task.PACH.CreateDraftMP(MSF.Ground, new ProgressBar()));
			}
			Assert.Equal(new[] { 3200, 3200 }, new[] { Height(40101003), Height(40104001) });
			Button<Button>(Application.OpenForms.OfType<FrmDraftSave>().Single(), "btnClose").PerformClick();
		}
		finally
		{
			MSF.Ground = null;
			File.Delete(MSF.TempPath + "aski.rsc");
		}
	}

	[Fact]
	public void SitesClosedForAPictureAreEachClosedAndOpenedAgain()
	{
		Task();
		for (int i = 1; i <= 3; i++)
		{
			File.WriteAllText(MSF.TempPath + i + ".sit", "name site" + i + "\nscale 500\nrsc aski.rsc\n");
			MapAccess.mapOpenSiteForMap(1, MSF.TempPath + i + ".sit", 0);
		}
		// CloseSiteForMap closes every site of map 1 and returns one entry per site.
		// OpenSiteForMap reopens them, and site number 2 being named site2 shows the order is
		// kept.
		object[] maps = MPLF.CloseSiteForMap(1);
		Assert.Equal(3, maps.Length);
		Assert.Equal(0, MapAccess.mapGetSiteCount(1));
		MPLF.OpenSiteForMap(1, maps);
		Assert.Equal("site2", MapAccess.netGetSiteName(1, MapAccess.mapGetSiteIdent(1, 2)));
	}

	[Fact]
	public void ASheetPictureIsNamedAsTheJpgWritten()
	{
		Task();
		// PaintToJpg returns the names it wrote; Single requires exactly one, and that file must
		// exist.
		Assert.True(File.Exists(Assert.Single(MapAccess.PaintToJpg(MainDll.CustomPaperSize.A4, 1, MSF.TempPath + "sheet", new DFrame(0, 0, 10, 10), 500))));
	}

	// The coordinate conversions and matrices are internal to the plug-in: reached by name.
	static Type Internal(string name) => typeof(MyTask).Assembly.GetType("IxroTor." + name);

	static object New(string type, params object[] args) => Activator.CreateInstance(Internal(type), args);

	/// <summary>
	/// A Type argument means a static method, invoked with a null target; anything else means an
	/// instance method of o's runtime type. GetMethod by name alone throws AmbiguousMatchException
	/// when the name is overloaded.
	/// </summary>
	static object Call(object o, string method, params object[] args) => (o as Type ?? o.GetType()).GetMethod(method).Invoke(o is Type ? null : o, args);

	/// <summary>p taken into the other system by t: shifts, small rotations (rad) and the scale delta, in the estimates' order.</summary>
	static DOUBLEPOINT3D Moved(DOUBLEPOINT3D p, double[] t) => new DOUBLEPOINT3D(
		t[0] + (1 + t[6]) * (p.X + t[5] * p.Y - t[4] * p.Z),
		t[1] + (1 + t[6]) * (-t[5] * p.X + p.Y + t[3] * p.Z),
		t[2] + (1 + t[6]) * (t[4] * p.X - t[3] * p.Y + p.Z));

	/// <summary>
	/// The shifts, which are the first three values, must agree within 0.01; the rotations and the
	/// scale delta must agree within 1e-9.
	/// </summary>
	static void Near(double[] want, double[] got)
	{
		for (int i = 0; i < 7; i++)
			Assert.True(Math.Abs(want[i] - got[i]) < (i < 3 ? 0.01 : 1e-9), i + ": " + got[i]);
	}

	[Fact]
	public void GaussKrugerMetresGoBackToTheDegreesTheyCameFrom()
	{
		object zone = New("ConvertCoord", 0.0, 39.0, 7500000.0, 0.0, 1.0);
		// A round trip of (40.5, 55.75) through metres must come back to within 1e-7 degree after
		// rounding.
		DOUBLEPOINT deg = (DOUBLEPOINT)Call(zone, "MetToDeg", Call(zone, "DegToMet", new DOUBLEPOINT(40.5, 55.75)));
		Assert.Equal(new[] { 40.5, 55.75 }, new[] { Math.Round(deg.X, 7), Math.Round(deg.Y, 7) });
	}

	[Fact]
	public void TransformParametersAreFoundFromControlPoints()
	{
		// The values are shifts of 25, -141 and -80, rotations of 1e-6, -2e-6 and 4e-6 rad, and a
		// scale delta of 5e-6. sk2 is sk1 taken exactly through Moved, so each estimator must give
		// t back.
		double[] t = { 25, -141, -80, 1e-6, -2e-6, 4e-6, 5e-6 };
		List<DOUBLEPOINT3D> sk1 = new List<DOUBLEPOINT3D> { new DOUBLEPOINT3D(4e6, 1e6, 4.8e6), new DOUBLEPOINT3D(-1e6, 4e6, 4.9e6), new DOUBLEPOINT3D(3e6, -3e6, 4.3e6), new DOUBLEPOINT3D(5e6, 2e6, -3e6), new DOUBLEPOINT3D(1e6, 5.5e6, 3e6) };
		List<DOUBLEPOINT3D> sk2 = sk1.Select(p => Moved(p, t)).ToList();
		Type c = Internal("ConvertCoord");
		// Any modal dialog the estimators show is cancelled, so a message box cannot block the
		// run.
		using (Answer(new List<string>()))
		{
			// a scale above one, taken as its delta
			Near(t, (double[])Call(c, "GetParametrs3", sk1, sk2));
			Near(t, (double[])Call(c, "GetParametrs2", sk1, sk2));
			// a point taken 0.1 % too far from the centre in the source: its target distances are all shorter, and it is left out
			DOUBLEPOINT3D f = new DOUBLEPOINT3D(2.5e6, 2.5e6, 5.5e6);
			sk1.Add(new DOUBLEPOINT3D(f.X * 1.001, f.Y * 1.001, f.Z * 1.001));
			sk2.Add(Moved(f, t));
			Near(t, (double[])Call(c, "GetParametrs", sk1, sk2));
			// with it, of three points none passes
			Assert.Null(Call(c, "GetParametrs", new List<DOUBLEPOINT3D> { sk1[0], sk1[1], sk1[5] }, new List<DOUBLEPOINT3D> { sk2[0], sk2[1], sk2[5] }));
		}
	}

	[Fact]
	public void SingularMatrixHasNoInverse()
	{
		Type m = Internal("Matrix");
		// The rows 1, 2 and 2, 4 are proportional, so the determinant is 0.
		Assert.Null(Call(m, "Invert2", new double[,] { { 1, 2 }, { 2, 4 } }));
		// elimination without row swaps leaves a rounding residue here, and NaN for a zero first column
		Assert.Null(Call(m, "Invert2", new double[,] { { 0.1, 0.2, 0.3 }, { 0.4, 0.5, 0.6 }, { 0.7, 0.8, 0.9 } }));
		// inverse starts as 0, not null, so the null assertion proves that Invert2 returned. The
		// background thread and the 10 s Join keep a looping Invert2 from hanging the run.
		object inverse = 0;
		System.Threading.Thread run = new System.Threading.Thread(() => inverse = Call(m, "Invert2", new double[,] { { 0, 1 }, { 0, 1 } })) { IsBackground = true };
		run.Start();
		Assert.True(run.Join(10000));
		Assert.Null(inverse);
		// a zero first pivot is no singularity
		Assert.Equal(new[] { 0, 0.5, 1, 0 }, ((double[,])Call(m, "Invert2", new double[,] { { 0, 1 }, { 2, 0 } })).Cast<double>().Select(v => Math.Round(v, 6)));
	}

	[Fact]
	public void SK42AndWGS84TransformGoesBothWaysAndIsFoundFromTwoPoints()
	{
		object sk = New("MySK42andWGS84");
		// p is passed as the argument array, and Invoke writes back into it any by-ref parameter,
		// so the same array carries the point through both conversions.
		Call(sk.GetType().GetField("SysWGS84").GetValue(sk), "AddTransform", 23.57, -140.95, -79.8, 0.0, -0.35, -0.79, -0.22);
		object[] p = { 37.6, 55.75, 150.0 };
		Call(sk, "BLHSK42toBLHWGS84", p);
		Call(sk, "BLHWGS84toBLHSK42", p);
		Assert.Equal(new[] { 37.6, 55.75, 150 }, new[] { Math.Round((double)p[0], 5), Math.Round((double)p[1], 5), Math.Round((double)p[2], 2) });
		// two points of one parallel, turned about the axis
		double[] t = { 25, -141, -80, 0, 0, 4e-6, 5e-6 };
		DOUBLEPOINT3D a = new DOUBLEPOINT3D(2.8e6, 2.2e6, 5.25e6), b = new DOUBLEPOINT3D(2.75e6, 2.3e6, 5.25e6);
		object ps = New("ParamsSys");
		Call(ps, "ParamsSysBy2Coord", a, b, Moved(a, t), Moved(b, t));
		// The fields dx to m are read by reflection in the order of t, so Near compares them slot
		// by slot.
		Near(t, new[] { "dx", "dy", "dz", "wx", "wy", "wz", "m" }.Select(n => (double)ps.GetType().GetField(n).GetValue(ps)).ToArray());
	}
}

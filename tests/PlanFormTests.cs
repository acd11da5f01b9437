// The plan forms' buttons that call back into the map task: the map selection taken into a plan, borders written back,
// objects removed, registered parcels found, the SGP map stored, the drawings' pictures; how a plan shows; the search.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
	// keys 8 and 9: a registered parcel and a second zone, beside the objects of MapText
	static readonly string More = "object 8 1000000200 S\nsem 32900 32:28:0000001:5\n" + Square(489700, 2212000) + "object 9 1000000100 S\n" + Square(489800, 2212000);

	/// <summary>The plan form of the loaded plan (CMB_START), with the steps run on it; the dialogs the steps open are answered by answer.</summary>
	static List<string> OnForm(Action<Form> steps, Action<Form> answer = null)
	{
		// A failure inside the steps is caught so that the plan form is still closed and Run can
		// return; it is then rethrown through ExceptionDispatchInfo with its first stack trace.
		Exception error = null;
		// Every form that is not a FormPlan, such as a dialog opened by a step, goes to answer, or
		// to Answer when none is given; a FormPlan gets the steps.
		List<string> seen = Run(() => Command(MyTask.CMB_START), f =>
		{
			if (!(f is FormPlan))
				(answer ?? Answer)(f);
			else
			{
				try { steps(f); } catch (Exception e) { error = e; }
				// Closing the plan form ends the command, so Run returns.
				f.Close();
			}
		});
		if (error != null)
			System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
		return seen;
	}

	static PropertyGrid Grid(Form f) => All(f).OfType<PropertyGrid>().First();

	/// <summary>
	/// The walk is depth first and yields each item before its descendants, in the order the
	/// expanded grid shows them.
	/// </summary>
	static IEnumerable<GridItem> Items(GridItem i) => i.GridItems.Cast<GridItem>().SelectMany(c => Items(c).Prepend(c));

	/// <summary>The rows of the form's grid, all expanded.</summary>
	static List<GridItem> Rows(Form f)
	{
		PropertyGrid grid = Grid(f);
		// Nested rows such as parts, contours and points exist among the grid items only after
		// they are expanded.
		grid.ExpandAllGridItems();
		// The grid gives no root item here, so the root is reached by following Parent up from the
		// selected item.
		GridItem root = grid.SelectedGridItem;
		while (root.Parent != null)
			root = root.Parent;
		return Items(root).ToList();
	}

	/// <summary>The user selects the row of value in the grid and presses the button.</summary>
	static void Press(Form f, object value, string button)
	{
		// The row is matched with == on object, which compares references, so value must be the
		// very instance the grid shows, not an equal copy.
		Grid(f).SelectedGridItem = Rows(f).First(i => i.Value == value);
		Click(f, button);
	}

	static void Select(params int[] keys)
	{
		// Key 0 goes to the host before the keys that are given.
		Host.aski_select(0, 0);
		foreach (int key in keys)
			Host.aski_select(0, key);
	}

	[Fact]
	public void BoundaryPlanTakesTheMapSelection()
	{
		// Picking object 1 with CMB_MP_U opens the boundary plan; its form is closed at once and
		// its parcels are cleared, so only the buttons below fill the plan.
		Task(More);
		Run(() => Pick(MyTask.CMB_MP_U, 1), f => f.Close());
		ClassGround g = MSF.Ground;
		g.Parcels.Clear();
		OnForm(f =>
		{
			// Objects 1 and 8 are selected together: the plan parcel comes from object 1, and the
			// registered parcel, with its number, goes to Cadastrals.
			Select(1, 8);
			Click(f, "Участки из выделенных на карте");
			// The part of a parcel (object 6) is added to the single parcel in the plan, and that
			// parcel has to be the selected grid row.
			Select(6);
			Press(f, g.Parcels.Single(), "Части участка из выделенных");
			// Object 7 becomes a second contour of the same parcel, so the border ends with two
			// contours and object 7 carries the parcel's GUID.
			Select(7);
			Press(f, g.Parcels.Single(), "Контуры из выделенных");
			// The last button has to leave the map with no object selected, which
			// mapGetTotalSelectFlag checks.
			Click(f, "Снять выделение");
		});
		Assert.False(g.Parcels.Single().SubParcels.Single().Border.Empty);
		Assert.Equal(2, g.Parcels[0].Border.ContourCount);
		Assert.Equal(g.Parcels[0].GUID.ToString(), Sem(7, MSF.miParID(MSF.semVersion)));
		Assert.Equal("32:28:0000001:5", g.Cadastrals.Single().Number);
		Assert.False(g.Cadastrals[0].Border.Empty);
		Assert.Equal(0, MapAccess.mapGetTotalSelectFlag(task.HMap));
	}

	[Fact]
	public void BoundaryPlanWritesItsBorderBackAndClearsWhatItRemoves()
	{
		Task();
		Run(() => Pick(MyTask.CMB_MP_U, 1), f => f.Close());
		ClassGround g = MSF.Ground;
		ClassParcel parcel = g.Parcels.Single();
		// A vertex of object 1 is moved off the plan's border and committed; writing the border
		// back has to restore it, because every point of Square(489000, 2212000) has X 489000 or
		// 488980.
		int h = Obj(1);
		MapAccess.mapUpdatePointPlane(h, 489050, 2212050, 1, 0);
		MapAccess.mapCommitObject(h);
		OnForm(f =>
		{
			Press(f, parcel, "Записать границу на карту");
			Assert.Equal(489000, MapAccess.mapPointPlane(Obj(1), 1, 0).X);
			// Object 7 is taken as a second contour and then removed: only object 7 loses the
			// parcel GUID, and object 1 keeps it.
			Select(7);
			Press(f, parcel, "Контуры из выделенных");
			Press(f, parcel.Border.Contours[1], "Удалить из плана");
			Assert.Null(Sem(7, MSF.miParID(MSF.semVersion)));
			Assert.Equal(parcel.GUID.ToString(), Sem(1, MSF.miParID(MSF.semVersion)));
			// Removing the whole parcel empties the plan and clears both the parcel and the plan
			// semantics from object 1, and no object with key 8 appears on the map.
			Press(f, parcel, "Удалить из плана");
		});
		Assert.Empty(g.Parcels);
		Assert.Null(Sem(1, MSF.miParID(MSF.semVersion)));
		Assert.Null(Sem(1, MSF.miGroundID));
		Assert.Equal(0, MapAccess.mapSeekSiteObject(task.HMap, task.HMap, MapAccess.mapCreateObject(task.HMap, 1, KIND.IDDOUBLE2, 0), 8));
	}

	[Fact]
	public void BoundaryPlanFindsARegisteredParcelByItsNumber()
	{
		Task(More);
		Run(() => Pick(MyTask.CMB_MP_U, 1), f => f.Close());
		List<string> seen = OnForm(f =>
		{
			foreach (string number in new[] { "32:28:0000001:5", "32:28:0000001:6" })
			{
				// The search box is the only TextBox whose parent is a FlowLayoutPanel.
				All(f).OfType<TextBox>().Single(t => t.Parent is FlowLayoutPanel).Text = number;
				// The first number belongs to object 8 and is found on the map; the second is on
				// no object, and that search brings up a MessageBoxForm.
				Click(f, "Найти участок по номеру");
			}
		});
		Assert.False(MSF.Ground.Cadastrals.Single(c => c.Number == "32:28:0000001:5").Border.Empty);
		Assert.Contains("MessageBoxForm", seen);
	}

	[Fact]
	public void SgpMapIsStoredWithThePlanAndWrittenBack()
	{
		Task();
		// Picking object 2 with CMB_TP_B and Answer makes the tech plan, whose form then offers
		// the SGP button.
		Run(() => Pick(MyTask.CMB_TP_B, 2), Answer);
		// The site file and its classifier are written together in a temp folder, because the
		// stored map has to bring its classifier along.
		string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sgp-in")).FullName, sit = Path.Combine(dir, "network.sit");
		File.WriteAllText(sit, "name network\nscale 2000\nrsc aski.rsc\nobject 1 1000000001 S\n" + Square(489000, 2212000));
		File.WriteAllText(Path.Combine(dir, "aski.rsc"), "classifier");
		OnForm(f => Click(f, "Карта СГП..."), f =>
		{
			// The open dialog's file name box is the second ComboBox of exactly that type; the
			// exact type check leaves out subclasses.
			All(f).OfType<ComboBox>().Where(c => c.GetType() == typeof(ComboBox)).ElementAt(1).Text = sit;
			Click(f, "Open");
		});
		ClassSGP sgp = MSF.TechPlan.SGP;
		Assert.False(sgp.Empty);
		Assert.Equal("network", MSF.SelectObj("select NAME from tsgp where ID = :0", sgp.ID));
		// The map written back lies at another path with the same text, and the classifier has
		// been copied beside it.
		string back = sgp.FileName;
		Assert.NotEqual(sit, back);
		Assert.Equal(File.ReadAllText(sit), File.ReadAllText(back));
		Assert.Equal("classifier", File.ReadAllText(Path.Combine(Path.GetDirectoryName(back), "aski.rsc")));
	}

	[Fact]
	public void DrawingPicturesGoToTheDocumentsFolder()
	{
		Task();
		Run(() => Pick(MyTask.CMB_MP_U, 1), f => f.Close());
		ClassGround g = MSF.Ground;
		// The four maps differ only in Type, and each holds one square object.
		Func<string, ClassMap> site = type => new ClassMap { Type = type, Sit = System.Text.Encoding.UTF8.GetBytes("name 500_0_0\nscale 500\nrsc aski.rsc\nobject 1 1000000001 S\n" + Square(489000, 2212000)) };
		g.Draft = site("draft");
		g.Schema = site("schema");
		g.Geodesic = site("geodesic");
		g.Redistribution = site("other");
		// The folder is emptied first so that the file list holds only this run's pictures;
		// SavePath is cleared in finally so that later tests do not inherit it.
		MSF.SavePath = Path.Combine(Path.GetTempPath(), "aski-docs");
		if (Directory.Exists(MSF.SavePath))
			Directory.Delete(MSF.SavePath, true);
		try
		{
			int told = 0;
			OnForm(f =>
			{
				// Tab 1 holds the drawing buttons.
				All(f).OfType<TabControl>().Single().SelectedIndex = 1;
				foreach (string picture in new[] { "чертежа", "схемы", "СГП", "перераспределения" })
					Click(f, "Изображение " + picture);
			}, f =>
			{
				if (f is FrmSelectOp)
					Click(f, "OK");
				else
				{
					// the pictures' own message is captioned by the form; the questions on the way are answered No
					told += f.Text == "Межевой план" ? 1 : 0;
					f.DialogResult = DialogResult.No;
				}
			});
			// The names come from the maps' types: draft, schema and geodesic get a 0 suffix, and
			// the map typed other does not.
			Assert.Equal(new[] { "draft0.jpg", "geodesic0.jpg", "other.jpg", "schema0.jpg" }, Directory.GetFiles(MSF.SavePath).Select(Path.GetFileName).OrderBy(n => n));
			Assert.Equal(4, told);
		}
		finally
		{
			MSF.SavePath = null;
		}
	}

	[Fact]
	public void GeodesicSchemeIsDrawnFromTheNetworkPointsTakenIntoThePlan()
	{
		Task();
		Run(() => Pick(MyTask.CMB_MP_U, 1), f => f.Close());
		ClassGround g = MSF.Ground;
		// The point names carry the plan ID, so these rows of tgeobase belong to this plan only.
		string[] names = { "пп " + g.ID, "ОМЗ " + g.ID };
		// The first point (489030, 2212040) is nearest the contour's corner 489000, 2212020:
		// sqrt(30² + 20²) = 36.06, which is the measured text expected at the end.
		MSF.ExecNonQuery("insert into tgeobase (PNAME, X, Y) values (:0, 489030, 2212040), (:1, 489100, 2212100)", names[0], names[1]);
		Action<Form> drawings = f => All(f).OfType<TabControl>().Single().SelectedIndex = 1;
		// The drawing is built and then saved through the strip's btnSave before the form is
		// opened again for the points.
		OnForm(f => { drawings(f); Click(f, "Чертеж"); }, f => { if (f is FrmSelectOp) Click(f, "OK"); });
		All(Application.OpenForms.OfType<FrmDraftSave>().Single()).OfType<Button>().Single(b => b.Name == "btnSave").PerformClick();
		OnForm(f =>
		{
			// the form comes back on the drawings' tab
			All(f).OfType<TabControl>().Single().SelectedIndex = 0;
			Click(f, "Пункты геодезической сети...");
			// the survey was made from the first point, set in the grid
			GridItem survey = Rows(f).Single(r => r.Label == "Survey" && r.Parent.Value == g.Geodesics[0]);
			// Survey is set through the row's property descriptor, as an edit in the grid would
			// set it.
			survey.PropertyDescriptor.SetValue(g.Geodesics[0], true);
			// After the first point is marked, the second is removed and added again by the same
			// dialog.
			Press(f, g.Geodesics[1], "Удалить из плана");
			Click(f, "Пункты геодезической сети...");
			drawings(f);
			Click(f, "Схема геодезических построений");
		}, f =>
		{
			if (f is FrmGeoBases)
			{
				DataGridView rows = All(f).OfType<DataGridView>().Single();
				foreach (DataGridViewRow r in rows.Rows)
					r.Selected = names.Contains(r.Cells["PNAME"].Value) && (g.Geodesics.Count == 0 || !Equals(r.Cells["PNAME"].Value, names[0]));
				Click(f, "Добавить в план");
			}
			else
				f.DialogResult = DialogResult.No;
		});
		All(Application.OpenForms.OfType<FrmDraftSave>().Single()).OfType<Button>().Single(b => b.Name == "btnSave").PerformClick();
		// The plan is read back from the store, so the asserts check what was saved and not the
		// object in memory.
		ClassGround saved = ClassGround.Create(g.ID, true);
		Assert.Equal(new[] { names[0], names[1] }, saved.Geodesics.Select(p => p.PName));
		Assert.True(saved.Geodesics[0].Survey);
		string[] site = System.Text.Encoding.UTF8.GetString(saved.Geodesic.Sit).Split('\n');
		// count tallies the object lines that end in the given code and kind letter.
		Func<string, int> count = code => site.Count(l => l.StartsWith("object ") && l.EndsWith(" " + code));
		// both points with their names, the line between them, a survey line to each point of the parcel's contour (new points all,
		// the closing one repeating the first), and the shortest one (to 489000, 2212020) measured
		Assert.Equal(new[] { 2, 1, 5 }, new[] { "40110 P", "40220 L", "40230 L" }.Select(count));
		Assert.Subset(new HashSet<string>(site), new HashSet<string>(names.Select(n => "text " + n).Append("text " + Math.Sqrt(30 * 30 + 20 * 20).ToString("F2"))));
	}

	[Fact]
	public void TechPlanTakesItsParentParcelsFromTheSelection()
	{
		Task(More);
		Run(() => Pick(MyTask.CMB_TP_B, 2), Answer);
		OnForm(f =>
		{
			// Objects 8 and 1 are selected, yet a single parent results: the registered parcel
			// with its number.
			Select(8, 1);
			Click(f, "Родительские участки из выделенных");
		});
		Assert.Equal("32:28:0000001:5", MSF.TechPlan.Parents.Single().Number);
		Assert.False(MSF.TechPlan.Parents[0].Border.Empty);
	}

	[Fact]
	public void ZonesAreTakenFromTheSelectionAndWrittenBack()
	{
		Task(More);
		// The zones map row is made for the engineer's SNILS before the form opens.
		MSF.Zones = ClassZones.Create(MSF.SelectSeq("insert into tzone (SNILS) values (:0)", task.PACH.Enginer.ShotSnils), true, ZoneType.znTerritorial);
		ClassZone opened = null;
		OnForm(f =>
		{
			// OnForm hands every FormPlan to the steps, so the zone form opened by the button
			// comes here too; it only records MSF.Zone and returns.
			if (f is FormZone)
			{
				opened = MSF.Zone;
				return;
			}
			Select(5);
			Click(f, "Зоны из выделенных на карте");
			// the zone just taken opens from the list
			All(f).OfType<TabControl>().Single().SelectedIndex = 1;
			All(f).OfType<ListBox>().Single().SelectedIndex = 0;
			Click(f, "Открыть зону");
		});
		ClassZone zone = MSF.Zones.Zones.Single();
		Assert.Same(zone, opened);
		Assert.False(zone.Border.Empty);
		MSF.Zone = zone;
		// Object 5 is moved off the zone's border, so writing the border back has to return its
		// vertex to X 489400, the start of the fifth square (489000 + 4·100).
		int h = Obj(5);
		MapAccess.mapUpdatePointPlane(h, 489450, 2212050, 1, 0);
		MapAccess.mapCommitObject(h);
		OnForm(f =>
		{
			Select(9);
			Click(f, "Контуры из выделенных");
			Click(f, "Записать границу на карту");
		});
		Assert.Equal(2, zone.Border.ContourCount);
		Assert.Equal(489400, MapAccess.mapPointPlane(Obj(5), 1, 0).X);
		// Both object 5 and the contour taken from object 9 carry the index "0".
		Assert.Equal(new[] { "0", "0" }, new[] { 5, 9 }.Select(key => Sem(key, MSF.miXID)));
		// No object with key 10 is made on the map.
		Assert.Equal(0, MapAccess.mapSeekSiteObject(task.HMap, task.HMap, MapAccess.mapCreateObject(task.HMap, 1, KIND.IDDOUBLE2, 0), 10));
	}

	[Fact]
	public void PlanShowsItsObjectsAndKeepsItsNumberAndOwner()
	{
		Task();
		// Picking the part (object 6) gives a plan whose single parcel holds that part.
		Run(() => Pick(MyTask.CMB_MP_U, 6), f => f.Close());
		ClassParcel parcel = MSF.Ground.Parcels.Single();
		List<GridItem> rows = null;
		OnForm(f => rows = Rows(f));
		Assert.True(rows.First(r => r.Label == "ID").PropertyDescriptor.IsReadOnly);
		Assert.True(rows.First(r => r.Label == "SNILS").PropertyDescriptor.IsReadOnly);
		Assert.False(rows.Single(r => r.Label == "Definition" && r.Parent.Value == parcel).PropertyDescriptor.IsReadOnly);
		Assert.Contains(rows, r => r.Value == parcel.SubParcels[0]);
		// Object 6's square starts at 489000 + 5·100 = 489500, so its first point converts to this
		// text.
		Assert.Contains(rows, r => r.PropertyDescriptor?.Converter.ConvertToString(r.Value) == "X = 489500.00; Y = 2212000.00");
		Run(() => Pick(MyTask.CMB_TP_B, 2), Answer);
		OnForm(f => rows = Rows(f));
		// The tech plan's grid has no Objects row, yet it shows the building's contours.
		Assert.DoesNotContain(rows, r => r.Label == "Objects");
		Assert.Contains(rows, r => r.Value == MSF.TechPlan.Buildings[0].Border.Contours[0]);
	}

	[Fact]
	public void SearchListsOnlyTheEngineersOwnPlans()
	{
		Task();
		// One row carries the engineer's SNILS and the other a different one; the search grid has
		// to list only the first.
		int own = MSF.SelectSeq("insert into tground (SNILS) values (:0)", task.PACH.Enginer.ShotSnils), other = MSF.SelectSeq("insert into tground (SNILS) values ('00000000000')");
		List<string> ids = null;
		Run(() => Command(MyTask.CMB_SEARCH), f => { ids = All(f).OfType<DataGridView>().Single().Rows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells["ID"].Value)).ToList(); f.Close(); });
		Assert.Contains(own.ToString(), ids);
		Assert.DoesNotContain(other.ToString(), ids);
	}
}

// The reference-books menu (CMB_DATABASE) and the task's own commands: about, close, enable, help, unload.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using AppComHelper;
using IxroTor;
using MainDll.general;
using Xunit;

public class MenuJobTests
{
	/// <summary>
	/// Native host export that returns an identity for the image on button i of panel id; the
	/// settings test only compares these pointers with each other, before and after a change.
	/// </summary>
	[DllImport("libaskihost.so")] static extern IntPtr aski_button_face(int id, int i);

	/// <summary>
	/// Reads a field by name, first writing value into it when value is not null, so this helper
	/// can never set a field to null. The loop searches the object's own type, then each base type,
	/// until one declares the field (instance or static, non-public). If no type in the chain has
	/// it, t runs past object to null and GetField throws NullReferenceException.
	/// </summary>
	static object Field(object o, string name, object value = null)
	{
		FieldInfo f = null;
		for (Type t = o.GetType(); f == null; t = t.BaseType)
			f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic);
		if (value != null)
			f.SetValue(o, value);
		return f.GetValue(o);
	}

	/// <summary>
	/// Wraps the host handle for this task's ident into the HPANTASK struct that the exported uts*
	/// entry points take.
	/// </summary>
	static HPANTASK Handle(MyTask task) => new HPANTASK { Handle = Host.aski_task(task.GetTaskIdent()) };

	/// <summary>The item at the path in the menu that CMB_DATABASE pops up.</summary>
	static ToolStripMenuItem Item(MyTask task, params string[] path)
	{
		// Running the CMB_DATABASE action pops the menu up first, so the visible-strip search
		// below finds it.
		utsExpPanTask.utsGetAction(Handle(task), MyTask.CMB_DATABASE, 1);
		// ToolStripManager keeps its live strips only in a private static list of weak references,
		// so that list is read by reflection; the last visible ContextMenuStrip in it is taken as
		// the menu just shown.
		var strips = (List<WeakReference>)typeof(ToolStripManager).GetField("toolstrips", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
		ToolStripItemCollection items = strips.Select(w => w.Target).OfType<ContextMenuStrip>().Last(m => m.Visible).Items;
		ToolStripMenuItem item = null;
		foreach (string p in path)
			items = (item = items.OfType<ToolStripMenuItem>().Single(i => i.Text == p)).DropDownItems;
		return item;
	}

	/// <summary>Runs the job while a Timer hands each form it opens to the next step (extra ones are closed); the number of forms.</summary>
	static int Run(Action job, params Action<Form>[] steps)
	{
		// Forms already open before the job count as seen, so only forms the job opens reach the
		// steps.
		List<Form> seen = Application.OpenForms.Cast<Form>().ToList();
		int n = 0;
		// A WinForms Timer ticks through the UI thread's message loop, so it fires only while
		// job() is pumping messages, for example inside a modal ShowDialog. A job that opens
		// nothing modal returns before any tick, the timer is disposed, and 0 is returned.
		using (Timer timer = new Timer { Interval = 200 })
		{
			timer.Tick += (s, e) =>
			{
				// Each tick takes at most one new visible form, the last one opened. A form
				// handled once is never handed out again, even if it stays open.
				Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Visible && !seen.Contains(x));
				if (f == null)
					return;
				seen.Add(f);
				// The first steps.Length new forms go to the steps in order, and any further forms
				// are counted and closed. Example: Run(click, check) where the click opens one
				// dialog returns 1; with no steps, that dialog is closed and 1 is still returned.
				if (n < steps.Length) steps[n++](f); else { n++; f.Close(); }
			};
			timer.Start();
			job();
		}
		return n;
	}

	/// <summary>
	/// Step that answers a file or folder dialog, reached through the private "owner" field of the
	/// form that is shown.
	/// </summary>
	static Action<Form> Pick(params string[] files) => f =>
	{
		object dialog = Field(f, "owner");
		// A folder dialog uses only files[0] and is closed with OK.
		if (dialog is FolderBrowserDialog folder)
		{
			folder.SelectedPath = files[0];
			f.DialogResult = DialogResult.OK;
			return;
		}
		((ComboBox)Field(dialog, "fileNameComboBox")).Text = string.Join(" ", files.Select(x => files.Length > 1 ? "\"" + x + "\"" : x));
		((Button)Field(dialog, "openSaveButton")).PerformClick();
	};

	/// <summary>
	/// Step for a message box: its private msgbox_text is appended to texts, then before runs while
	/// the box is still up, and the box is closed with answer.
	/// </summary>
	static Action<Form> Answer(List<string> texts, DialogResult answer = DialogResult.OK, Action before = null) => f =>
	{
		texts.Add((string)Field(f, "msgbox_text"));
		before?.Invoke();
		f.DialogResult = answer;
	};

	/// <summary>
	/// Every reference-book form is expected to hold exactly one DataGridView.
	/// </summary>
	static DataGridView Grid(Form f) => f.Controls.OfType<DataGridView>().Single();

	[Fact]
	public void ReferenceBooksOpenOnTheirTablesAndSaveEdits()
	{
		MyTask task = Host.Task();
		// Each row gives the menu path, the table the grid must be bound to, and the column that
		// takes a marker row. СРЗУ на КПТ reuses tdocument.
		var books = new (string[] path, string table, string column)[]
		{
			(new[] { "Заказчики" }, "tclient", "NAME"),
			(new[] { "Документы", "Документы" }, "tdocument", "NAME"),
			(new[] { "Документы", "Наименование документа" }, "tdocname", "NAME"),
			(new[] { "Документы", "Организация выдавшая документ, автор документа" }, "tdocissueorgan", "NAME"),
			(new[] { "Разрешенное использование" }, "tutilization_doc", "NAME"),
			(new[] { "СРЗУ на КПТ" }, "tdocument", "NAME"),
			(new[] { "Исходные данные", "Пункты геодезической сети" }, "tgeobase", "PNAME"),
			(new[] { "Исходные данные", "Системы координат" }, "tcoordsystem", "NAME"),
			(new[] { "Исходные данные", "Формулы" }, "tformula", "NAME"),
			(new[] { "Исходные данные", "Комплект приборов" }, "tdevicekit_v3", "NAME"),
			(new[] { "Библиотека" }, "tfile", "NAME"),
			(new[] { "Сайты" }, "tsites", "NAME"),
			(new[] { "Новости" }, "tnews", "TEXT"),
		};
		// Marker of "m" plus 8 hex digits that tags every row this test writes, so the cleanup can
		// remove them with LIKE mark%.
		string mark = "m" + Guid.NewGuid().ToString("N").Substring(0, 8);
		// A TYPE 2 document named mark+"s" gives the СРЗУ view a row it must list.
		int srzu = MSF.SelectSeq("insert into tdocument (NAME, TYPE) values (:0, 2)", mark + "s");
		try
		{
			foreach (var b in books)
			{
				// The marker row is inserted before the click, so the form's grid has to load it
				// from the table.
				MSF.SelectSeq(string.Format("insert into {0} ({1}) values (:0)", b.table, b.column), mark);
				ToolStripMenuItem item = Item(task, b.path);
				Func<Form, string[]> rows = f =>
				{
					var table = (System.Data.DataTable)Grid(f).DataSource;
					Assert.Equal(b.table, table.TableName);
					return table.Rows.Cast<System.Data.DataRow>().Select(r => MSF.ConvertToString(r[b.column])).ToArray();
				};
				Action<Form> check = f =>
				{
					// СРЗУ на КПТ shows the documents of TYPE 2 only, and its new rows get that type
					bool typed = b.path[0] == "СРЗУ на КПТ";
					// The plain marker, inserted into tdocument without a type, must show in every
					// book except СРЗУ на КПТ, which must list mark+"s" instead.
					Assert.Equal(!typed, rows(f).Contains(mark));
					Assert.True(!typed || rows(f).Contains(mark + "s"));
					// Only the client book and the СРЗУ view are edited. Each adds a row mark+"n",
					// the client marker is renamed to mark+"x", and Сохранить writes the edits;
					// the checks after the loop confirm the results.
					if (b.table == "tclient" || typed)
					{
						var table = (System.Data.DataTable)Grid(f).DataSource;
						table.Rows.Add()[b.column] = mark + "n";
						if (!typed) table.Rows.Cast<System.Data.DataRow>().First(r => Equals(r[b.column], mark))[b.column] = mark + "x";
						f.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(x => x.Text == "Сохранить").PerformClick();
					}
					f.Close();
				};
				// These three books open without blocking, so Run sees no new form and returns 0.
				// The check then runs on the last open form after the click has returned.
				if (new[] { "Библиотека", "Сайты", "Новости" }.Contains(b.path[0]))
				{
					Assert.Equal(0, Run(item.PerformClick));
					check(Application.OpenForms.Cast<Form>().Last());
				}
				else
					Assert.Equal(1, Run(item.PerformClick, check));
			}
			// The rename reached tclient, the new client row was stored once, and the row added in
			// the СРЗУ view was stored with TYPE 2.
			Assert.Equal(mark + "x", MSF.SelectObj("select NAME from tclient where NAME like :0", mark + "x"));
			Assert.Equal(1, MSF.SelectInt32("select count(*) from tclient where NAME = :0", mark + "n"));
			Assert.Equal(2, MSF.SelectInt32("select TYPE from tdocument where NAME = :0", mark + "n"));
		}
		finally
		{
			// Deletes every row whose column starts with the marker, which includes mark+"s",
			// mark+"n" and mark+"x".
			foreach (var b in books)
				MSF.ExecNonQuery(string.Format("delete from {0} where {1} like :0", b.table, b.column), mark + "%");
		}
	}

	[Fact]
	public void SettingsFormRefacesTheButtonsOnlyWhenTheIconSizeChanges()
	{
		MyTask task = Host.Task();
		HPANTASK h = Handle(task);
		// The current ICO is kept so the finally block can restore it.
		int ico = MSF.ICO;
		var saved = new Dictionary<string, object>();
		// Copies every value under HKLM\SOFTWARE\AS-KI so the finally block can restore the key
		// exactly.
		using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\AS-KI"))
			foreach (string name in key.GetValueNames()) saved[name] = key.GetValue(name);
		try
		{
			MSF.ICO = 0;
			utsExpPanTask.utsCreateTaskPanel(h, 0);
			// The MP panel is opened through CMB_MP. A second call is made when the first returns
			// nonzero but leaves MPPanelID at 0.
			if (utsExpPanTask.utsGetAction(h, MyTask.CMB_MP, 1) != 0 && MyTask.MPPanelID == 0)
				utsExpPanTask.utsGetAction(h, MyTask.CMB_MP, 1);
			int[] panels = { MyTask.MainPanelID, MyTask.MPPanelID };
			// Face pointer of every button with a nonzero command on both panels, in a fixed
			// order, so two snapshots can be compared index by index.
			Func<IntPtr[]> faces = () => panels.SelectMany(p => Enumerable.Range(0, Host.aski_button_count(p)).Where(i => Host.aski_button(p, i) != 0).Select(i => aski_button_face(p, i))).ToArray();
			IntPtr[] before = faces();
			// Selects index 1 in the combo box whose items include "24 x 24".
			Action<Form> choose24 = f => f.Controls[0].Controls.OfType<ComboBox>().Single(c => c.Items.Contains("24 x 24")).SelectedIndex = 1;
			Func<string, Action<Form>> press = text => f => { choose24(f); f.Controls[0].Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == text).PerformClick(); };
			// Cancel after choosing a new size must leave ICO at 0 and every face unchanged.
			Assert.Equal(1, Run(Item(task, "Настройки модуля").PerformClick, press("Отмена")));
			Assert.Equal(0, MSF.ICO);
			Assert.Equal(before, faces());
			// Save must store ICO 1 both in MSF.ICO and in the ICO setting, and every button must
			// get a new face.
			Assert.Equal(1, Run(Item(task, "Настройки модуля").PerformClick, press("Сохранить")));
			Assert.Equal(1, MSF.ICO);
			Assert.Equal(1, MSF.ConvertToInt32(MSF.GetSetting("ICO")));
			Assert.All(faces().Zip(before, (a, b) => a == b), same => Assert.False(same));
		}
		finally
		{
			MSF.ICO = ico;
			task.PanelClosed(0);
			using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\AS-KI"))
			{
				// Every value is deleted and the saved ones are written back, so values the test
				// added do not remain.
				foreach (string name in key.GetValueNames()) key.DeleteValue(name);
				foreach (var v in saved) key.SetValue(v.Key, v.Value);
			}
		}
	}

	[Fact]
	public void EngineerFormShowsTheTasksEngineer()
	{
		MyTask task = Host.Task();
		object shown = null;
		// The form's PropertyGrid must show the very engineer object of task.PACH, and opening it
		// must leave MSF.ACH pointing at the same PACH.
		Assert.Equal(1, Run(Item(task, "Кадастровый инженер").PerformClick, f => { shown = f.Controls.OfType<PropertyGrid>().Single().SelectedObject; f.Close(); }));
		Assert.Same(task.PACH.Enginer, shown);
		Assert.Same(task.PACH, MSF.ACH);
		// a task without an engineer shows none
		task.PACH = null;
		// With PACH null, no form opens, so Run returns 0.
		Assert.Equal(0, Run(Item(task, "Кадастровый инженер").PerformClick));
	}

	[Fact]
	public void TemplatesLoadIntoTfileAndEditedCopiesGoBack()
	{
		MyTask task = Host.Task();
		// Working folder for the template file. TempPath is moved into it so the edited copy lands
		// where the test can check it; both are undone in finally.
		string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "msf_tpl")).FullName, odt = Path.Combine(dir, "legend.odt");
		string temp = MSF.TempPath;
		MSF.TempPath = Directory.CreateDirectory(Path.Combine(dir, "temp")).FullName;
		var texts = new List<string>();
		try
		{
			// Leftover template rows are removed so the counts below start from zero.
			MSF.ExecNonQuery("delete from tfile where NAME like 'symbols%'");
			// Loading twice must leave one symbolsMP.odt row holding the second body, so a reload
			// replaces the row rather than adding one.
			foreach (string body in new[] { "first", "second" })
			{
				File.WriteAllText(odt, body);
				Assert.Equal(1, Run(Item(task, "Шаблоны условных обозначений", "Межевой план", "Загрузить").PerformClick, Pick(odt)));
			}
			Assert.Equal(1, MSF.SelectInt32("select count(*) from tfile where NAME = 'symbolsMP.odt'"));
			Assert.Equal("second", System.Text.Encoding.UTF8.GetString((byte[])MSF.SelectObj("select BODY from tfile where NAME = 'symbolsMP.odt'")));
			// Editing writes this copy under TempPath. The Answer step overwrites it with "edited"
			// while the save question is up, and the Yes answer must store that body and delete
			// the copy.
			string copy = Path.Combine(MSF.TempPath, "symbolsMP.odt");
			Assert.Equal(1, Run(Item(task, "Шаблоны условных обозначений", "Межевой план", "Редактировать").PerformClick,
				Answer(texts, DialogResult.Yes, () => File.WriteAllText(copy, "edited"))));
			Assert.Equal("Сохранить изменения в БД?", texts.Single());
			Assert.Equal("edited", System.Text.Encoding.UTF8.GetString((byte[])MSF.SelectObj("select BODY from tfile where NAME = 'symbolsMP.odt'")));
			Assert.False(File.Exists(copy));
			// no template in the DB: editing loads one
			Assert.Equal(1, Run(Item(task, "Шаблоны условных обозначений", "Карта (план)", "Редактировать").PerformClick, Pick(odt)));
			Assert.Equal(1, MSF.SelectInt32("select count(*) from tfile where NAME = 'symbolsKP.odt'"));
		}
		finally
		{
			MSF.TempPath = temp;
			MSF.ExecNonQuery("delete from tfile where NAME like 'symbols%'");
			Directory.Delete(dir, true);
		}
	}

	[Fact]
	public void FilesAreSignedWithTheEngineersCertificate()
	{
		MyTask task = Host.Task();
		string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "msf_sign")).FullName;
		string[] files = { Path.Combine(dir, "a.xml"), Path.Combine(dir, "b.pdf") };
		var texts = new List<string>();
		// For each file, decodes file.sig as a detached CMS signature over the file's bytes and
		// verifies only the signature, without validating the chain. The signer must be
		// ExpTask.cert, and the .sig is deleted so the next pass starts with none.
		Action verify = () =>
		{
			foreach (string file in files)
			{
				SignedCms cms = new SignedCms(new ContentInfo(File.ReadAllBytes(file)), true);
				cms.Decode(File.ReadAllBytes(file + ".sig"));
				cms.CheckSignature(true);
				Assert.Equal(ExpTask.cert.Thumbprint, cms.SignerInfos[0].Certificate.Thumbprint);
				File.Delete(file + ".sig");
			}
		};
		try
		{
			foreach (string file in files) File.WriteAllText(file, file);
			// Two forms appear: the file dialog, given both files, and the result box, whose text
			// is recorded.
			Assert.Equal(2, Run(Item(task, "Подписать файлы ЭЦП", "Файл").PerformClick, Pick(files), Answer(texts)));
			verify();
			Assert.Equal(2, Run(Item(task, "Подписать файлы ЭЦП", "Файлы в папке").PerformClick, Pick(dir), Answer(texts)));
			verify();
			Assert.Equal(new[] { "Операция успешно завершена", "Операция успешно завершена" }, texts);
			// a certificate without its private key signs nothing
			task.PACH = new PanAppComHelper(task, new ClassEngine(new X509Certificate2(ExpTask.cert.RawData)));
			Assert.Equal(2, Run(Item(task, "Подписать файлы ЭЦП", "Файлы в папке").PerformClick, Pick(dir), Answer(texts)));
			Assert.Equal("Операция завершена с ошибкой", texts.Last());
			Assert.Empty(Directory.GetFiles(dir, "*.sig"));
		}
		finally
		{
			Directory.Delete(dir, true);
		}
	}

	[Fact]
	public void AboutBoxNamesTheModule()
	{
		MyTask task = Host.Task();
		string title = null;
		// CMB_INFOTASK shows the about box; its title is captured and the box is closed through
		// its AcceptButton.
		Assert.Equal(1, Run(() => utsExpPanTask.utsGetAction(Handle(task), MyTask.CMB_INFOTASK, 1), f => { title = f.Text; f.AcceptButton.PerformClick(); }));
		Assert.Equal("О программе " + task.AssemblyTitle, title);
	}

	[Fact]
	public void CloseCommandQuitsTheTask()
	{
		MyTask task = Host.Task();
		// The result is discarded, so the later Log() call is read as holding only this command's
		// entries.
		Host.Log();
		// CMB_CLOSE must answer -1 and log a "quit" line.
		Assert.Equal(-1, utsExpPanTask.utsGetAction(Handle(task), MyTask.CMB_CLOSE, 1));
		Assert.Contains("quit", Host.Log().Split('\n'));
	}

	[Fact]
	public void EnableActionGivesCaptionsAndQuitsOnALostConnection()
	{
		MyTask task = Host.Task();
		HPANTASK h = Handle(task);
		TEXT text = new TEXT("host");
		// Bit 0 of the result marks the command as enabled, and the caption passed in is replaced
		// with Справочники.
		Assert.Equal(1, utsExpPanTask.utsEnableAction(h, MyTask.CMB_DATABASE, ref text) & 1);
		Assert.Equal("Справочники", text.text);
		text = new TEXT("host");
		// Unknown command 1 gives 0 and leaves the caption untouched.
		Assert.Equal(0, utsExpPanTask.utsEnableAction(h, 1, ref text));
		Assert.Equal("host", text.text);
		// while a drawing is edited, Save is the command
		task.VisibleMainPanel = false;
		Assert.Equal(1, utsExpPanTask.utsEnableAction(h, MyTask.CMB_SAVE, ref text) & 1);
		Assert.Equal("Сохранить", text.text);
		task.VisibleMainPanel = true;
		Host.Log();
		Assert.True(MSF.TestMySqlConnection());
		try
		{
			// Setting PORT to 1 makes the connection test fail and sets LostConnection. The next
			// enable query must then log "quit".
			MSF.SetSetting("PORT", 1);
			Assert.False(MSF.TestMySqlConnection());
			Assert.True(MSF.LostConnection);
			utsExpPanTask.utsEnableAction(h, MyTask.CMB_DATABASE, ref text);
			Assert.Contains("quit", Host.Log().Split('\n'));
		}
		finally
		{
			// Clearing PORT and testing again resets LostConnection, which the assertion after the
			// block checks.
			MSF.SetSetting("PORT", null);
			MSF.TestMySqlConnection();
		}
		Assert.False(MSF.LostConnection);
	}

	[Fact]
	public void HelpForACommandOpensTheTasksHelpFile()
	{
		MyTask task = Host.Task();
		Host.Log();
		task.AppHelpName = "aski.hlp";
		utsExpPanTask.utsCallHelpByIdent(Handle(task), MyTask.CMB_INFOTASK);
		// The help call must log "help", the task's help file name, and then further text.
		Assert.StartsWith("help aski.hlp ", Host.Log());
	}

	[Fact]
	public void DeletingTheLastTaskClosesItsPanelsAndCleansTemp()
	{
		MyTask task = Host.Task();
		HPANTASK h = Handle(task);
		string temp = MSF.TempPath;
		// TempPath becomes msf_clean, with a "sub" folder created inside it so a nested file can
		// be placed.
		MSF.TempPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "msf_clean", "sub")).Parent.FullName;
		try
		{
			File.WriteAllText(Path.Combine(MSF.TempPath, "draft.bmp"), "");
			File.WriteAllText(Path.Combine(MSF.TempPath, "sub", "plan.odt"), "");
			// ConsoleOO2PDF.exe is the one file the cleanup must keep; draft.bmp and sub/plan.odt
			// must be removed.
			File.WriteAllText(Path.Combine(MSF.TempPath, "ConsoleOO2PDF.exe"), "");
			utsExpPanTask.utsCreateTaskPanel(h, 0);
			if (utsExpPanTask.utsGetAction(h, MyTask.CMB_EDIT, 1) != 0 && MyTask.EditPanelID == 0)
				utsExpPanTask.utsGetAction(h, MyTask.CMB_EDIT, 1);
			int[] panels = { MyTask.MainPanelID, MyTask.EditPanelID };
			// The task is the only entry, so deleting it deletes the last task. The list must
			// become null, both panels lose their buttons, MainPanelID resets to 0, ExpTask.cert
			// is cleared and TestConnection is false.
			ExpTask.ListMyTask = new List<MyTask> { task };
			utsExpPanTask.utsDeletePanTask(h);
			Assert.Null(ExpTask.ListMyTask);
			Assert.All(panels, p => Assert.Equal(0, Host.aski_button_count(p)));
			Assert.Equal(0, MyTask.MainPanelID);
			Assert.Equal(new[] { "ConsoleOO2PDF.exe" }, Directory.GetFiles(MSF.TempPath, "*", SearchOption.AllDirectories).Select(Path.GetFileName));
			Assert.Null(ExpTask.cert);
			Assert.False(ExpTask.TestConnection);
		}
		finally
		{
			// Deletes the whole msf_clean folder before TempPath is restored.
			Directory.Delete(MSF.TempPath, true);
			MSF.TempPath = temp;
		}
	}

	[Fact]
	public void DocumentsBookStoresANewRowAndShowsASaveThatFails()
	{
		MyTask task = Host.Task();
		string mark = "d" + Guid.NewGuid().ToString("N").Substring(0, 8);
		List<string> texts = new List<string>();
		System.Data.DataRow bad = null;
		// The grid work is posted with BeginInvoke, so the step returns to the timer at once and
		// the edits run later on the UI thread. The failure box raised by the second save is then
		// a new form that Run hands to Answer.
		Action<Form> book = f => f.BeginInvoke((Action)(() =>
		{
			var table = (System.Data.DataTable)Grid(f).DataSource;
			Action save = () => f.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(x => x.Text == "Сохранить").PerformClick();
			// This row sets only NAME and must be stored with TYPE 0.
			table.Rows.Add()["NAME"] = mark;
			save();
			(bad = table.Rows.Add())["NAME"] = mark + "b";
			// 101 nines in NUMBER make the second save fail. The row must not reach the table,
			// must stay in the Added state, and exactly one message containing Не сохранено must
			// appear.
			bad["NUMBER"] = new string('9', 101);
			save();
			f.Close();
		}));
		try
		{
			Assert.Equal(2, Run(Item(task, "Документы", "Документы").PerformClick, book, Answer(texts)));
			// the row without a type takes the column's default; the one too long for NUMBER is kept in the grid and reported
			Assert.Equal(0, MSF.SelectInt32("select TYPE from tdocument where NAME = :0", mark));
			Assert.Equal(0, MSF.SelectInt32("select count(*) from tdocument where NAME = :0", mark + "b"));
			Assert.Contains("Не сохранено", Assert.Single(texts));
			Assert.Equal(System.Data.DataRowState.Added, bad.RowState);
		}
		finally
		{
			MSF.ExecNonQuery("delete from tdocument where NAME like :0", mark + "%");
		}
	}
}

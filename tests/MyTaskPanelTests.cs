// The main panel and the sub-panels that its buttons open and close.
using System;
using System.Linq;
using IxroTor;
using Xunit;

public class MyTaskPanelTests
{
	/// <summary>
	/// Command id of every button on the panel, in button order.
	/// </summary>
	static int[] Buttons(int panel) => Enumerable.Range(0, Host.aski_button_count(panel)).Select(i => Host.aski_button(panel, i)).ToArray();

	[Fact]
	public void SubPanelCommandsOpenAndCloseTheirPanels()
	{
		MyTask task = Host.Task();
		HPANTASK h = new HPANTASK { Handle = Host.aski_task(task.GetTaskIdent()) };
		// Creating the main panel must return nonzero, and the panel must hold the Edit and Close
		// commands.
		Assert.NotEqual(0, utsExpPanTask.utsCreateTaskPanel(h, 0));
		int[] main = Buttons(MyTask.MainPanelID);
		Assert.Contains(MyTask.CMB_EDIT, main);
		Assert.Contains(MyTask.CMB_CLOSE, main);
		foreach (int command in new[] { MyTask.CMB_MP, MyTask.CMB_TP, MyTask.CMB_KP, MyTask.CMB_EDIT, MyTask.CMB_EXPORT })
		{
			// Each command toggles its panel: the first call adds one panel at index before, which
			// must have buttons, and the second call removes it again.
			int before = Host.aski_panel_count();
			utsExpPanTask.utsGetAction(h, command, 1);
			Assert.Equal(before + 1, Host.aski_panel_count());
			int number, position;
			int panel = Host.aski_panel(before, out number, out position);
			Assert.NotEmpty(Buttons(panel));
			utsExpPanTask.utsGetAction(h, command, 1);
			Assert.Equal(before, Host.aski_panel_count());
		}
	}

	[Fact]
	public void ImportExportButtonsAreCaptionedByWhatTheyOpen()
	{
		MyTask task = Host.Task();
		HPANTASK h = new HPANTASK { Handle = Host.aski_task(task.GetTaskIdent()) };
		// the GKN request menu and the status of the GKN requests
		foreach (var (command, caption) in new[] { (MyTask.CMB_EXPORT_GKN, "Запрос сведений ГКН"), (MyTask.CMB_EXPORT_WEB, "Проверить стадию выполнения электронных заявок") })
		{
			TEXT text = new TEXT("host");
			utsExpPanTask.utsEnableAction(h, command, ref text);
			Assert.Equal(caption, text.text);
		}
	}
}

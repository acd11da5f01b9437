// The panel that ExpTask describes to the host.
using IxroTor;
using Xunit;

public class ExpTaskTests
{
	[Fact]
	public void PanelDescriptionAgreesWithMainPanel()
	{
		Assert.Equal(1, ExpTask.userGetPanelCount());
		Assert.Equal("модуль АС-КИ", ExpTask.userGetTaskName(0));
		// Buttons are counted from 1 on panel 1, while MainButtonArray and MainButtonArrayName are
		// indexed from 0, hence the i - 1 below.
		int n = ExpTask.userGetPanelButtonCount(1);
		Assert.Equal(MyTask.MainButtonArray.Length, n);
		for (int i = 1; i <= n; i++)
		{
			Assert.Equal(MyTask.MainButtonArray[i - 1], ExpTask.userGetPanelButtonResID(i, 1));
			Assert.Equal(MyTask.MainButtonArrayName[i - 1], ExpTask.userGetPanelButtonName(i, 1, 0));
		}
		// Besides matching the arrays, the test pins both ends of the panel.
		Assert.Equal(MyTask.CMB_MP, ExpTask.userGetPanelButtonResID(1, 1));
		Assert.Equal(MyTask.CMB_CLOSE, ExpTask.userGetPanelButtonResID(n, 1));
	}
}

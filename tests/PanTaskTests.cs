// The plug-in bound to the host: PanTask, the main panel and the sub-panels.
using System;
using IxroTor;
using Xunit;

public class PanTaskTests
{
	[Fact]
	public void PanTaskBindsEveryExportAndCreatesItsTask()
	{
		TASKPARM parm;
		IntPtr doc = Host.OpenMap(out parm);
		PanTask task = new PanTask(doc, parm, Host.Map);
		Assert.NotEqual(IntPtr.Zero, task.GetTaskIdent());
		foreach (var f in typeof(MAPTASKLIST).GetFields())
		{
			Assert.NotNull(f.GetValue(task.MapList));
		}
		Assert.NotNull(task.ActList.CreateAction);
		Assert.Same(task, new HPANTASK { Handle = Host.aski_task(task.GetTaskIdent()) }.task);
	}
}

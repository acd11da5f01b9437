// The plug-in bound to the host: PanTask, the main panel and the sub-panels.
using System;
using IxroTor;
using Xunit;

public class PanTaskTests
{
	/// <summary>
	/// The host builds the task from the document handle and TASKPARM that Host.OpenMap returns, so
	/// the two must come from the same call.
	/// </summary>
	[Fact]
	public void PanTaskBindsEveryExportAndCreatesItsTask()
	{
		TASKPARM parm;
		IntPtr doc = Host.OpenMap(out parm);
		PanTask task = new PanTask(doc, parm, Host.Map);
		Assert.NotEqual(IntPtr.Zero, task.GetTaskIdent());
		// Every field of the map task list must be filled once the task has bound the host's
		// exports.
		foreach (var f in typeof(MAPTASKLIST).GetFields())
		{
			Assert.NotNull(f.GetValue(task.MapList));
		}
		Assert.NotNull(task.ActList.CreateAction);
		// The handle the host keeps for the task's ident must resolve back to this very PanTask
		// instance.
		Assert.Same(task, new HPANTASK { Handle = Host.aski_task(task.GetTaskIdent()) }.task);
		task.Dispose();
		Assert.Equal(IntPtr.Zero, task.HPConvert);
	}

	class Painter : PanAction
	{
		public HDC Dc;
		/// <summary>
		/// base(null, 0) makes an action that no task owns.
		/// </summary>
		public Painter() : base(null, 0) { }
		public override int Paint(HDC dc, int erase, ref RECT rect) { Dc = dc; return 1; }
	}

	[Fact]
	public void AnUnboundActionPaintsIntoTheHostsContextAndIsDisposed()
	{
		object dc = new HDC();
		// The handle is written by reflection into dc itself, which is then cast and passed on, so
		// Paint must receive a context carrying the handle 7.
		typeof(HDC).GetField("handle", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(dc, (IntPtr)7);
		Painter painter = new Painter();
		RECT rect = new RECT();
		// utsPaint must pass on what Paint returned, here 1.
		Assert.Equal(1, utsExpPanAction.utsPaint(painter, (HDC)dc, 0, ref rect));
		Assert.Equal(dc, painter.Dc);
		painter.Dispose();
	}
}

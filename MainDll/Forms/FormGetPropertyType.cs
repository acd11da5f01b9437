// Dialog that asks the kind of a new tech plan object and the kind of work.
using System;
using System.Linq;
using System.Windows.Forms;
using AppComHelper;
using MainDll.TP;

namespace MainDll
{
	public class FormGetPropertyType : Form
	{
		public ObjType objType;
		public WorkTypeTP workType = WorkTypeTP.ppNone;
		/// <summary>
		/// Ordered to match the three labels of the first combo box, so an index into one is an
		/// index into the other.
		/// </summary>
		private static readonly ObjType[] types = { ObjType.otBuildRecord, ObjType.otConstructionRecord, ObjType.otUndoneRecord };

		public FormGetPropertyType(ObjType type)
		{
			objType = type;
			Text = "Вид объекта и вид работ";
			Width = 420;
			Height = 170;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			ComboBox boxType = new ComboBox { Left = 10, Top = 10, Width = 380, DropDownStyle = ComboBoxStyle.DropDownList };
			boxType.Items.AddRange(new object[] { "Здание", "Сооружение", "Объект незавершенного строительства" });
			// IndexOf gives -1 when the passed type is not one of the three, which leaves the box
			// with no selection; OK then refuses until the user picks one.
			boxType.SelectedIndex = Array.IndexOf(types, type);
			ComboBox boxWork = new ComboBox { Left = 10, Top = 45, Width = 380, DropDownStyle = ComboBoxStyle.DropDownList };
			// The items are the enum values themselves, with ppNone left out, so the selected item
			// casts straight back to WorkTypeTP.
			boxWork.Items.AddRange(Enum.GetValues(typeof(WorkTypeTP)).Cast<object>().Where(v => (WorkTypeTP)v != WorkTypeTP.ppNone).ToArray());
			Button ok = new Button { Text = "OK", Left = 230, Top = 85 };
			Button cancel = new Button { Text = "Отмена", Left = 315, Top = 85, DialogResult = DialogResult.Cancel };
			// OK has no DialogResult of its own; it is set only after both boxes have a choice. On
			// cancel, objType keeps the passed type and workType stays ppNone.
			ok.Click += (s, e) =>
			{
				if (boxType.SelectedIndex < 0 || boxWork.SelectedItem == null)
				{
					MessageBox.Show("Выберите вид объекта и вид работ");
					return;
				}
				objType = types[boxType.SelectedIndex];
				workType = (WorkTypeTP)boxWork.SelectedItem;
				DialogResult = DialogResult.OK;
			};
			Controls.AddRange(new Control[] { boxType, boxWork, ok, cancel });
			CancelButton = cancel;
		}
	}
}

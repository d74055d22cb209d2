/*
 * Names the standard buttons a task dialog can show as bit flags that combine with bitwise OR.
 */
using System.Windows;

namespace Melrilix.Windows.Controls.TaskDialog
{
	[System.Flags]
	public enum TaskDialogCommonButtons
	{
		None = 0x0,
		Ok = 0x1,
		Yes = 0x2,
		No = 0x4,
		Cancel = 0x8,
		Retry = 0x10,
		Close = 0x20,
		YesAll = 0x40,
		NoAll = 0x80
	}
}

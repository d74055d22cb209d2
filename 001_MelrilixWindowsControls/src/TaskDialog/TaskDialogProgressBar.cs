/*
 * Selects one progress bar style for a task dialog, or none.
 */
using System.Windows;

namespace Melrilix.Windows.Controls.TaskDialog
{
	public enum TaskDialogProgressBar
	{
		None = 0x0,
		Normal = 0x1,
		Marquee = 0x2
	}
}

/*
 * Lists task dialog icons as sequential values rather than flags, so exactly one applies.
 */
using System.Windows;

namespace Melrilix.Windows.Controls.TaskDialog
{
	public enum TaskDialogIcon
	{
		None = 0x0,
		Custom = 0x1,
		Question = 0x2,
		Warning = 0x3,
		Error = 0x4,
		Information = 0x5,
		Shield = 0x6,
		ShieldError = 0x7,
		ShieldSuccess = 0x8,
		ShieldWarning = 0x9,
		ShieldQuestion = 0xa
	}
}

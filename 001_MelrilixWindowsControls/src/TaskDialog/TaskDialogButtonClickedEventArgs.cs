using System;

using S = System;
using MelriLixWC = Melrilix.Windows.Controls;

namespace Melrilix.Windows.Controls.TaskDialog
{
	/// <summary>
	/// Represents the data for the event that happens when the user clicks on a command button of the task dialog.
	/// </summary>
	public class TaskDialogButtonClickedEventArgs : EventArgs
	{
		private object fButtonId;
		private object fConfigId;
		private object fRadioButtonId;
		private bool fIsChecked;

		/// <summary>Initializes a new instance of the <see cref="TaskDialogButtonClickedEventArgs"/> class.</summary>
		/// <param name="dialog">The UXTaskDialog that a user has clicked.</param>
		///  <param name="buttonId">The Id of the TaskDialogButton that has been clicked by the user.</param>
		/// <remarks>Initializes a new instance of the <c>TaskDialogButtonClickedEventArgs</c> class.</remarks>
		public TaskDialogButtonClickedEventArgs(MelriLixWC.UXTaskDialog dialog, object buttonId)
		{
			// The values are copied when the arguments are built. Changes made to the dialog later
			// are not reflected in them. The dialog must not be null.
			TaskDialogButton radioButton = dialog.RadioButtons.CurrentItem;

			this.ConfigId = dialog.Config.Id;
			this.ButtonId = buttonId;
			// RadioButtonId is null when no radio button is current, which cannot be told apart
			// from a radio button whose Id is null.
			this.RadioButtonId = (radioButton == null) ? null : radioButton.Id;
			// The checkbox state is recorded at click time.
			this.IsChecked = dialog.IsChecked;
		}


		/// <summary>
		/// Gets the id of the TaskDialogConfig instance that has been used to create the TaskDialog.
		/// </summary>
		public object ConfigId
		{
			// The setter is private, so the value is fixed after construction.
			get { return fConfigId; }
			private set { fConfigId = value; }
		}

		/// <summary>
		/// Gets the Id of the TaskDialogButton that has been clicked by the user.
		/// </summary>
		public object ButtonId
		{
			get { return fButtonId; }
			private set { fButtonId = value; }
		}

		/// <summary>
		/// Gets the Id of the currently selected TaskDialogButton.
		/// </summary>
		public object RadioButtonId
		{
			get { return fRadioButtonId; }
			private set { fRadioButtonId = value; }
		}

		/// <summary>
		/// Gets the value indicating whether the checkbox of the TaskDialog is checked or not.
		/// </summary>
		public bool IsChecked
		{
			get { return fIsChecked; }
			private set { fIsChecked = value; }
		}
	}
}

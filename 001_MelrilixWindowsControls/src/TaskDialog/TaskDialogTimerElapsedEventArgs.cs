/*
 * Takes a snapshot of a task dialog's state for a timer event: config Id, Progression,
 * DataContext, the current radio button's Id and IsChecked, all read in the constructor.
 */
using System;

namespace Melrilix.Windows.Controls.TaskDialog
{
    public class TaskDialogTimerElapsedEventArgs : EventArgs
    {
        private object fConfigId;
        private object fDataContext;
        private double fProgression;
        private object fRadioButtonId;
        private bool fIsChecked;

        public TaskDialogTimerElapsedEventArgs(UXTaskDialog dialog)
        {
            // The radio-button list's current item is read once, before the assignments below.
            var SelectedRadioButton = dialog.RadioButtons.CurrentItem;

            // A missing config or no current radio button gives a null Id instead of a dereference
            // of null.
            ConfigId = dialog.Config == null ? null : dialog.Config.Id;
            Progression = dialog.Progression;
            DataContext = dialog.DataContext;
            RadioButtonId = SelectedRadioButton == null ? null : SelectedRadioButton.Id;
            IsChecked = dialog.IsChecked;
        }

        public object ConfigId
        {
            get { return fConfigId;}
            private set { fConfigId = value; }
        }

        /// <summary>
        /// DataContext and Progression have public setters, so a handler can change them; the other
        /// values stay as they were when the arguments were built.
        /// </summary>
        public object DataContext
        {
            get { return fDataContext;}
            set { fDataContext = value; }
        }

        public double Progression
        {
            get { return fProgression;}
            set { fProgression = value; }
        }

        public object RadioButtonId
        {
            get { return fRadioButtonId;}
            private set { fRadioButtonId = value; }
        }

        public bool IsChecked
        {
            get { return fIsChecked;}
            private set { fIsChecked = value; }
        }
    }
}

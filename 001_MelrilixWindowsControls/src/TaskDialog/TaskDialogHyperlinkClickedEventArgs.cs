/*
 * Carries a clicked link's href together with the dialog's config Id and DataContext, which are
 * read from the dialog when the arguments are created.
 */
using System;

namespace Melrilix.Windows.Controls.TaskDialog
{
    public class TaskDialogHyperlinkClickedEventArgs : EventArgs
    {
        private object fConfigId;
        private object fDataContext;
        private string fHref;

        public TaskDialogHyperlinkClickedEventArgs(UXTaskDialog dialog, string href)
        {
            // These values are read once here, so later changes to the dialog are not reflected;
            // only DataContext has a public setter.
            ConfigId = dialog.Config.Id;
            DataContext = dialog.DataContext;
            Href = href;
        }

        public object ConfigId
        {
            get { return fConfigId;}
            private set { fConfigId = value; }
        }

        public object DataContext
        {
            get { return fDataContext;}
            set { fDataContext = value; }
        }

        public string Href
        {
            get { return fHref;}
            private set { fHref = value; }
        }
    }
}

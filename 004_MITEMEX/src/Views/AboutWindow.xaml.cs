using MahApps.Metro.Controls;
using System.Windows;
using System.ComponentModel;
using MITEMEX.App;
using MITEMEX.ViewModels;
using System.Security.Principal;
using System.Diagnostics;
using System.Windows.Navigation;

namespace MITEMEX.Views
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : MetroWindow
    {
        public AboutWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Each call builds a new window; ShowDialog returns once it is hidden by OK or by closing.
        /// </summary>
        public static void Execute()
        {
            var d = new AboutWindow();
            var vm = (AboutViewModel)d.DataContext;
            vm.Owner = d;

            d.ShowDialog();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing is always cancelled and the window hidden.
            e.Cancel = true;
            this.Hide();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // A window is no navigation host, so the landing page opens in the browser.
            Process.Start(e.Uri.AbsoluteUri);
            e.Handled = true;
        }
    }
}

/*
 * Shows a wait window whose CloseModalWindow handler closes it.
 */
namespace Lief.GUI {
    
    
    /// <summary>
    /// PleaseWaitWindow
    /// </summary>
    public partial class PleaseWaitWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        /// <summary>
        /// PleaseWaitWindow
        /// </summary>
        public PleaseWaitWindow() {
            this.InitializeComponent();
        }

        public void CloseModalWindow(object sender, System.Windows.RoutedEventArgs e) {
            // The main window is enabled again first, so it can take input once this window is
            // gone.
            System.Windows.Application.Current.MainWindow.IsEnabled = true;
            this.Close();
        }
    }
}

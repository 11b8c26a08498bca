/*
 * Lets the user choose between the AttemptRestore and DeleteMissing options for missing pages.
 * Once the window has loaded, focus goes to AttemptRestore if it is enabled, and to DeleteMissing
 * otherwise. A radio button wired to RadioGotFocus becomes checked as it takes focus, so this
 * choice also preselects an option.
 */
namespace Lief.GUI {
    
    
    /// <summary>
    /// FixMissingPagesOptionsWindow
    /// </summary>
    public partial class FixMissingPagesOptionsWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        /// <summary>
        /// FixMissingPagesOptionsWindow
        /// </summary>
        public FixMissingPagesOptionsWindow() {
            this.Loaded += new System.Windows.RoutedEventHandler((object o, System.Windows.RoutedEventArgs e) => {
                if (this.AttemptRestore.IsEnabled)
                    this.AttemptRestore.Focus();
                else
                    this.DeleteMissing.Focus();
            });
            this.InitializeComponent();
        }

        public void CloseWindow(object sender, System.Windows.RoutedEventArgs e) {
            // On a window shown with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return true.
            this.DialogResult = true;
        }

        public void RadioGotFocus(object sender, System.Windows.RoutedEventArgs e) {
            (sender as System.Windows.Controls.RadioButton).IsChecked = true;
        }

        public void RadioLostFocus(object sender, System.Windows.RoutedEventArgs e) {
            (sender as System.Windows.Controls.RadioButton).IsChecked = true;
        }
    }
}

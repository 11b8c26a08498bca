using System.Windows;

namespace Lief.GUI {
    
    
    /// <summary>
    /// MainMenuPage
    /// </summary>
    public partial class MainMenuPage : System.Windows.Controls.Page, System.Windows.Markup.IComponentConnector {
        /// <summary>
        /// Gets or sets the MainWindow property
        /// </summary>
        private MainWindow MainWindow { get; set; } = (MainWindow)Application.Current.MainWindow;

        /// <summary>
        /// MainMenuPage
        /// </summary>
        public MainMenuPage() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Event handler for exit button clicked
        /// </summary>
        public void ExitButtonClicked(object sender, RoutedEventArgs e) {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Event handler for read button clicked
        /// </summary>
        public void ReadButtonClicked(object sender, RoutedEventArgs e) {
            MainWindow.ChangeContent(this, new ReadPage());
        }

        /// <summary>
        /// Event handler for update button clicked
        /// </summary>
        public void UpdateButtonClicked(object sender, RoutedEventArgs e) {
            MainWindow.ChangeContent(this, new UpdatePage());
        }

        /// <summary>
        /// Event handler for manage button clicked
        /// </summary>
        public void ManageButtonClicked(object sender, RoutedEventArgs e) {
            MainWindow.ChangeContent(this, new ManagePage());
        }

        /// <summary>
        /// Event handler for settings button clicked
        /// </summary>
        public void SettingsButtonClicked(object sender, RoutedEventArgs e) {
            MainWindow.ChangeContent(this, new SettingsPage());
        }
    }
}

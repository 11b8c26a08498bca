#pragma warning disable 1591

using System.Windows;

namespace Lief.GUI {
    
    
    /// <summary>
    /// MainMenuPage
    /// </summary>
    public partial class MainMenuPage : System.Windows.Controls.Page, System.Windows.Markup.IComponentConnector {
        
        private bool _contentLoaded;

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
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Lief;component/gui/mainmenupage.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\Gui\MainMenuPage.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            
            #line 16 "..\..\..\Gui\MainMenuPage.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ReadButtonClicked);
            
            #line default
            #line hidden
            return;
            case 2:
            
            #line 17 "..\..\..\Gui\MainMenuPage.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.UpdateButtonClicked);
            
            #line default
            #line hidden
            return;
            case 3:
            
            #line 18 "..\..\..\Gui\MainMenuPage.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ManageButtonClicked);
            
            #line default
            #line hidden
            return;
            case 4:
            
            #line 19 "..\..\..\Gui\MainMenuPage.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.SettingsButtonClicked);
            
            #line default
            #line hidden
            return;
            case 5:
            
            #line 20 "..\..\..\Gui\MainMenuPage.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ExitButtonClicked);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591

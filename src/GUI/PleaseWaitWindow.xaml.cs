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

        
        #line 11 "..\..\..\Gui\PleaseWaitWindow.xaml"
        public void CloseModalWindow(object sender, System.Windows.RoutedEventArgs e) {
            
            #line default
            #line hidden
            
            #line 14 "..\..\..\Gui\PleaseWaitWindow.xaml"
            System.Windows.Application.Current.MainWindow.IsEnabled = true;
            
            #line default
            #line hidden
            
            #line 15 "..\..\..\Gui\PleaseWaitWindow.xaml"
            this.Close();
            
            #line default
            #line hidden
        }
    }
}

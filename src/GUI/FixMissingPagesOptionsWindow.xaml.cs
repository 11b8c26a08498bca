namespace Lief.GUI {
    
    
    /// <summary>
    /// FixMissingPagesOptionsWindow
    /// </summary>
    public partial class FixMissingPagesOptionsWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        /// <summary>
        /// FixMissingPagesOptionsWindow
        /// </summary>
        public FixMissingPagesOptionsWindow() {
            
            #line 8 "..\..\..\Gui\FixMissingPagesOptionsWindow.xaml"
            this.Loaded += new System.Windows.RoutedEventHandler((object o, System.Windows.RoutedEventArgs e) => {
                if (this.AttemptRestore.IsEnabled)
                    this.AttemptRestore.Focus();
                else
                    this.DeleteMissing.Focus();
            });
            
            #line default
            #line hidden
            this.InitializeComponent();
        }

        
        #line 14 "..\..\..\Gui\FixMissingPagesOptionsWindow.xaml"
        public void CloseWindow(object sender, System.Windows.RoutedEventArgs e) {
            
            #line default
            #line hidden
            
            #line 14 "..\..\..\Gui\FixMissingPagesOptionsWindow.xaml"
            this.DialogResult = true;
            
            #line default
            #line hidden
        }
        
        #line 25 "..\..\..\Gui\FixMissingPagesOptionsWindow.xaml"
        public void RadioGotFocus(object sender, System.Windows.RoutedEventArgs e) {
            
            #line default
            #line hidden
            
            #line 26 "..\..\..\Gui\FixMissingPagesOptionsWindow.xaml"
            (sender as System.Windows.Controls.RadioButton).IsChecked = true;
            
            #line default
            #line hidden
        }
        
        #line 28 "..\..\..\Gui\FixMissingPagesOptionsWindow.xaml"
        public void RadioLostFocus(object sender, System.Windows.RoutedEventArgs e) {
            
            #line default
            #line hidden
            
            #line 29 "..\..\..\Gui\FixMissingPagesOptionsWindow.xaml"
            (sender as System.Windows.Controls.RadioButton).IsChecked = true;
            
            #line default
            #line hidden
        }
    }
}

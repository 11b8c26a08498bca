#pragma warning disable 1591

namespace Lief.GUI {
    
    
    /// <summary>
    /// FixMissingPagesOptionsWindow
    /// </summary>
    public partial class FixMissingPagesOptionsWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        
        #line 17 "..\..\..\Gui\FixMissingPagesOptionsWindow.xaml"
        internal System.Windows.Controls.RadioButton AttemptRestore;
        
        #line default
        #line hidden
        
        
        #line 21 "..\..\..\Gui\FixMissingPagesOptionsWindow.xaml"
        internal System.Windows.Controls.RadioButton DeleteMissing;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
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
            System.Uri resourceLocater = new System.Uri("/Lief;component/gui/fixmissingpagesoptionswindow.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\Gui\FixMissingPagesOptionsWindow.xaml"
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
            this.AttemptRestore = ((System.Windows.Controls.RadioButton)(target));
            
            #line 17 "..\..\..\Gui\FixMissingPagesOptionsWindow.xaml"
            this.AttemptRestore.GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.RadioGotFocus);
            
            #line default
            #line hidden
            
            #line 17 "..\..\..\Gui\FixMissingPagesOptionsWindow.xaml"
            this.AttemptRestore.LostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.RadioLostFocus);
            
            #line default
            #line hidden
            return;
            case 2:
            this.DeleteMissing = ((System.Windows.Controls.RadioButton)(target));
            
            #line 21 "..\..\..\Gui\FixMissingPagesOptionsWindow.xaml"
            this.DeleteMissing.GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.RadioGotFocus);
            
            #line default
            #line hidden
            
            #line 21 "..\..\..\Gui\FixMissingPagesOptionsWindow.xaml"
            this.DeleteMissing.LostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.RadioLostFocus);
            
            #line default
            #line hidden
            return;
            case 3:
            
            #line 55 "..\..\..\Gui\FixMissingPagesOptionsWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.CloseWindow);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591

#pragma warning disable 1591

namespace Lief.GUI {
    
    
    /// <summary>
    /// PleaseWaitWindow
    /// </summary>
    public partial class PleaseWaitWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        
        #line 29 "..\..\..\Gui\PleaseWaitWindow.xaml"
        internal System.Windows.Controls.TextBlock MessageBox;
        
        #line default
        #line hidden
        
        
        #line 39 "..\..\..\Gui\PleaseWaitWindow.xaml"
        internal System.Windows.Controls.ScrollViewer MainScroller;
        
        #line default
        #line hidden
        
        
        #line 40 "..\..\..\Gui\PleaseWaitWindow.xaml"
        internal System.Windows.Controls.TextBox InfoBox;
        
        #line default
        #line hidden
        
        
        #line 45 "..\..\..\Gui\PleaseWaitWindow.xaml"
        internal System.Windows.Controls.Button CloseModalWindowButton;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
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
            System.Uri resourceLocater = new System.Uri("/Lief;component/gui/pleasewaitwindow.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\Gui\PleaseWaitWindow.xaml"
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
            this.MessageBox = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 2:
            this.MainScroller = ((System.Windows.Controls.ScrollViewer)(target));
            return;
            case 3:
            this.InfoBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 4:
            this.CloseModalWindowButton = ((System.Windows.Controls.Button)(target));
            
            #line 45 "..\..\..\Gui\PleaseWaitWindow.xaml"
            this.CloseModalWindowButton.Click += new System.Windows.RoutedEventHandler(this.CloseModalWindow);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591

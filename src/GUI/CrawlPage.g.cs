#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Lief.Crawler;

namespace Lief.GUI {
    
    
    /// <summary>
    /// CrawlPage
    /// </summary>
    public partial class CrawlPage : System.Windows.Controls.Page, System.Windows.Markup.IComponentConnector {
        
        
        #line 26 "..\..\..\Gui\CrawlPage.xaml"
        internal System.Windows.Controls.ScrollViewer ConsoleScroller;
        
        #line default
        #line hidden
        
        
        #line 28 "..\..\..\Gui\CrawlPage.xaml"
        internal System.Windows.Controls.TextBox OutputBox;
        
        #line default
        #line hidden
        
        
        #line 31 "..\..\..\Gui\CrawlPage.xaml"
        internal System.Windows.Controls.TextBlock InfoDisplay;
        
        #line default
        #line hidden
        
        
        #line 35 "..\..\..\Gui\CrawlPage.xaml"
        internal System.Windows.Controls.Button StopButton;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// CrawlPage
        /// </summary>
        public CrawlPage() {
            this.InitializeComponent();
            
            #line 21 "..\..\..\Gui\CrawlPage.xaml"
            this.Loaded += new System.Windows.RoutedEventHandler((object sender, System.Windows.RoutedEventArgs e) => {
                this.InfoDisplay.Text = "Updating...";
                CrawlerTask = Task.Factory.StartNew(Crawl, CancelSource.Token);
            });
            
            #line default
            #line hidden
            
            #line 46 "..\..\..\Gui\CrawlPage.xaml"
            Application.Current.Properties["output_object"] = this.OutputBox;
            
            #line default
            #line hidden
        }

        /// <summary>
        /// Gets or sets the CrawlerTask property
        /// </summary>
        public Task CrawlerTask { get; set; }

        /// <summary>
        /// Gets or sets the MainWindow property
        /// </summary>
        private MainWindow MainWindow { get; set; } = (MainWindow)Application.Current.MainWindow;
        
        // Create cancellation token to cancel the crawler if needed
        private CancellationTokenSource CancelSource { get; set; } = new CancellationTokenSource();
        private ComicCrawlerEngine engine = new ComicCrawlerEngine();

        /// <summary>
        /// Finish all updating tasks and set the shared completion flags
        /// </summary>
        private Task TidyUp() {
            this.CrawlerTask.Wait();
            this.CancelSource.Dispose();
            Application.Current.Properties["finished_tidying_update"] = true;
            Dispatcher.BeginInvoke(new Action(() => {
                this.StopButton.IsEnabled = true;
                this.StopButton.Content = "BACK";
                this.StopButton.Click += (o, e) => {
                    CrawlerTask.Dispose();
                    MainWindow.ChangeContent(this, new MainMenuPage());
                };
            }));

            Application.Current.Properties["output_object"] = null;
            return this.CrawlerTask;
        }

        /// <summary>
        /// Event handler for stop button clicked
        /// </summary>
        public void StopClicked(object o, RoutedEventArgs e) {
            StopButton.IsEnabled = false;

            Application.Current.Properties["finished_tidying_update"] = false;
            try {
                CancelSource.Cancel();
            } catch (TaskCanceledException) { } catch (ObjectDisposedException) { }

            InfoDisplay.Text = "Stopping...";
            CrawlerTask.ContinueWith(t => TidyUp());
        }

        /// <summary>
        /// Method run by the background thread which performs the actual updating
        /// </summary>
        private void Crawl() {
            var comicsPath = Properties.Settings.Default.ComicsDirectory;
            List<DirectoryInfo> foldersToUpdate = ((List<DirectoryInfo>) Application.Current.Properties["comics_to_update"]);

            var cec = new Crawler.ComicCrawlerEngine(CancelSource.Token);
            cec.AutoUpdate(new DirectoryInfo(comicsPath), foldersToUpdate);

            Dispatcher.BeginInvoke(new Action(() => {
                // Show that the update finished and change button to back button
                InfoDisplay.Text = "Finished";
                StopButton.IsEnabled = true;
                StopButton.Content = "BACK";
                TidyUp();
            }));

            try {
                Crawler.IOWrapper.UpdateGlobalCache();
            } catch (IOException e) {
                Crawler.IOWrapper.OutputText(e.Message, false, false);
            }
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
            System.Uri resourceLocater = new System.Uri("/Lief;component/gui/crawlpage.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\Gui\CrawlPage.xaml"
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
            this.ConsoleScroller = ((System.Windows.Controls.ScrollViewer)(target));
            return;
            case 2:
            this.OutputBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 3:
            this.InfoDisplay = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 4:
            this.StopButton = ((System.Windows.Controls.Button)(target));
            
            #line 35 "..\..\..\Gui\CrawlPage.xaml"
            this.StopButton.Click += new System.Windows.RoutedEventHandler(this.StopClicked);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591

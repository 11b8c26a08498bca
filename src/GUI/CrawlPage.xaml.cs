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
    }
}

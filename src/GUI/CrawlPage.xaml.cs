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
            this.Loaded += new System.Windows.RoutedEventHandler((object sender, System.Windows.RoutedEventArgs e) => {
                this.InfoDisplay.Text = "Updating...";
                CrawlerTask = Task.Factory.StartNew(Crawl, CancelSource.Token);
                // Tidied once, off the UI thread, however the crawl ends.
                CrawlerTask.ContinueWith(t => TidyUp());
            });
            Application.Current.Properties["output_object"] = this.OutputBox;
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
            try {
                this.CrawlerTask.Wait();
            } catch (AggregateException e) {
                Crawler.IOWrapper.OutputText($"{e.InnerException.Message}\n");
            }
            this.CancelSource.Dispose();
            Dispatcher.BeginInvoke(new Action(() => {
                // Set on the UI thread with StopClicked detached, so a late STOP cannot clear it
                Application.Current.Properties["finished_tidying_update"] = true;
                this.StopButton.IsEnabled = true;
                this.StopButton.Content = "BACK";
                this.StopButton.Click -= StopClicked;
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
                // Show that the update finished; TidyUp changes the button to a back button once
                // the task has ended, so BACK never disposes a running task
                InfoDisplay.Text = "Finished";
            }));

            try {
                Crawler.IOWrapper.UpdateGlobalCache();
            } catch (IOException e) {
                Crawler.IOWrapper.OutputText(e.Message, false, false);
            }
        }
    }
}

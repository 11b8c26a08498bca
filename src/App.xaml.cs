using System;
using System.Windows;
using System.Windows.Controls;
using Lief.Properties;

namespace Lief
{
    /// <summary>
    /// Fills Application.Current.Properties with the file names, batch settings and delegates that
    /// the pages and the crawler read, before the main window opens.
    /// </summary>
    public partial class App : Application
    {
        // Kept so that turning Save User Config off is itself saved on exit.
        private bool saveUserConfigAtStart;

        protected override void OnStartup(StartupEventArgs e)
        {
            saveUserConfigAtStart = Settings.Default.SaveUserConfig;
            Properties["config_filename"] = "config.json";
            Properties["comic_details_filename"] = "comic_details.json";
            // Each comic in turn crawls one batch of ten images, which is saved before the next
            // comic's turn.
            Properties["num_batches"] = 1;
            Properties["batch_size"] = 10;
            Properties["finished_tidying_update"] = true;
            Properties["output_function"] = new Action<string>(OutputText);
            Properties["get_bool_answer_function"] = new Func<string, bool>(GetBooleanAnswer);
            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (Settings.Default.SaveUserConfig || saveUserConfigAtStart)
            {
                Settings.Default.Save();
            }
            base.OnExit(e);
        }

        /// <summary>
        /// Appends the text to the TextBox in "output_object" (the crawl console), or else shows
        /// it in a message box. Called from the crawler's task too, so it is queued on the UI
        /// thread rather than waited for.
        /// </summary>
        private void OutputText(string message)
        {
            TextBox outputBox = Properties["output_object"] as TextBox;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (outputBox == null)
                {
                    MessageBox.Show(message, "Lief");
                    return;
                }
                outputBox.AppendText(message);
                (outputBox.Parent as ScrollViewer)?.ScrollToEnd();
            }));
        }

        /// <summary>
        /// Asks the user a Yes/No question on the UI thread and waits for the answer.
        /// </summary>
        private bool GetBooleanAnswer(string message)
        {
            return Dispatcher.Invoke(() => MessageBox.Show(message, "Lief", MessageBoxButton.YesNo) == MessageBoxResult.Yes);
        }
    }
}

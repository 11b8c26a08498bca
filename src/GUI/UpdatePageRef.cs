/*
 * Lets the user choose which cached comic books to update, then hands the choice to the crawl
 * page. LoadComicCheckboxes fills the ExistingComicBooks grid with one row per crawlable cache
 * entry: a path TextBlock and a CheckBox, both tagged with the entry. The search box hides rows,
 * and the Select and Enter handlers tick rows. Each tick change re-evaluates the update button
 * against the shared "finished_tidying_update" application flag. UpdateClicked writes the
 * selection to the "comics_to_update" property and switches to CrawlPage. On load, a background
 * task waits until that flag turns true and then re-runs the button check on the UI thread.
 */
using Lief.Crawler;
using Lief.GUI;
using Microsoft.WindowsAPICodePack.Dialogs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Lief.GUI
{
    public partial class UpdatePage : Page
    {
        /// <summary>
        /// Read once at construction; used only for page navigation through ChangeContent.
        /// </summary>
        MainWindow MainWindow { get; set; } = (MainWindow) Application.Current.MainWindow;
        /// <summary>
        /// False by default, so the first load sorts by name.
        /// </summary>
        bool SortByDate { get; set; } 

        public UpdatePage()
        {
            InitializeComponent();

            Application.Current.Properties["output_object"] = null;
            
            Loaded += delegate (object o, RoutedEventArgs s)
            {
                LoadComicCheckboxes();

                UpdateButton.IsEnabled = false;
                // Runs the wait loop on a pool thread so the busy-wait does not freeze the UI
                // while the button stays disabled.
                Task.Factory.StartNew(CheckUntilAllowedToUpdate);
                
                Keyboard.Focus(SearchBox);
            };
        }

        /// <summary>
        /// If no visible box is ticked, every visible box is ticked. Collapsed boxes are always
        /// unticked, because UpdateClicked ignores visibility. For example, with 2 of 5 shown and
        /// none ticked, the 2 get ticked and the other 3 are cleared. Since 2 is not 5, only those
        /// two folders are sent.
        /// </summary>
        public void HandleEnterPressed()
        {
            bool UpdateAll = true;
            foreach (FrameworkElement fe in ExistingComicBooks.Children)
            {
                if (fe.GetType() == typeof(CheckBox) && fe.Visibility == Visibility.Visible)
                    if ((fe as CheckBox).IsChecked == true)
                    {
                        UpdateAll = false;
                        break;
                    }
                    
            }
            foreach (FrameworkElement fe in ExistingComicBooks.Children)
            {
                if(fe.GetType() == typeof(CheckBox))
                {
                    if(fe.Visibility == Visibility.Collapsed)
                        (fe as CheckBox).IsChecked = false;
                    else if(UpdateAll)
                        (fe as CheckBox).IsChecked = true;
                }
            }
            UpdateClicked(null, null);
        }

        /// <summary>
        /// The button label names the order the next click will switch to, and the grid is rebuilt
        /// in the new order.
        /// </summary>
        public void ToggleSort(object sender, RoutedEventArgs e)
        {
            if (SortByDate)
            {
                (sender as Button).Content = "Sort By Date Read";
                SortByDate = false;
            }
            else
            {
                (sender as Button).Content = "Sort By Name";
                SortByDate = true;
            }
            
            LoadComicCheckboxes();
        }


        private void CheckUntilAllowedToUpdate()
        {
            // This method runs off the UI thread, so every control access goes through the
            // dispatcher.
            Dispatcher.BeginInvoke( new Action( () => { InfoDisplay.Text = "Prior update currently finding suitable exit point..."; }));
            
            // Spins until the flag becomes true, or until the application or its properties go
            // away. The key must hold a bool, because the unboxing cast fails on anything else.
            while (Application.Current?.Properties != null && (bool) Application.Current?.Properties["finished_tidying_update"] == false) {}
            
            // Once updating is allowed, the normal tick logic decides whether to enable the
            // button.
            Dispatcher.BeginInvoke(new Action(() => { CheckBoxHasChanged(new object(), new RoutedEventArgs()); }));
        }

        public void BackButtonClicked(object sender, RoutedEventArgs e)
        {
            MainWindow.ChangeContent(this, new MainMenuPage());
        }

        public void LoadComicCheckboxes()
        {
            ExistingComicBooks.Children.Clear();

            // If the cache refresh fails, the message is reported and the grid stays empty,
            // without even the headers.
            try
            {
                IOWrapper.UpdateGlobalCache();
            }
            catch (IOException exc)
            {
                IOWrapper.OutputText(exc.Message, false, false);
                return;
            }

            // ToList makes a new list, so sorting here does not reorder the shared cache list.
            List<ComicBookCache> ExistingCache = ((List<ComicBookCache>)Application.Current.Properties["comic_cache"]).ToList();
            // Dates compare b against a, so the most recently read comes first. Names compare
            // lowercased, so they sort ascending without regard to case.
            if(SortByDate)
                ExistingCache.Sort((ComicBookCache a, ComicBookCache b) => { return b.Config.LastRead.CompareTo(a.Config.LastRead); });
            else
                ExistingCache.Sort((ComicBookCache a, ComicBookCache b) => { return (a.Config.Name.ToLower().CompareTo(b.Config.Name.ToLower())); });

            // Clear removed the headers, so they are added back from the page resources.
            ExistingComicBooks.Children.Add((TextBlock)Resources["NameHeader"]);
            ExistingComicBooks.Children.Add((TextBlock)Resources["PathHeader"]);

            // Each entry's row index starts after all existing row definitions, and one new
            // Auto-height row is appended per entry.
            int i = ExistingComicBooks.RowDefinitions.Count;
            foreach (ComicBookCache E in ExistingCache)
            {
                // Entries that fail the crawl check get no row and cannot be selected.
                if (E.Config.CheckValidForCrawling() == false) continue;

                RowDefinition NewRowDef = new RowDefinition();
                NewRowDef.Height = GridLength.Auto;
                ExistingComicBooks.RowDefinitions.Add(NewRowDef);

                // Box
                CheckBox NewCheckBox = new CheckBox();

                // Name
                TextBlock NewNameBlock = new TextBlock();
                // No column is set on the name block, so its style must put it outside column 0.
                // Otherwise GetCheckBoxes would try to cast it to a CheckBox.
                NewNameBlock.Style = (Style)Resources["PathBlockStyle"];
                NewNameBlock.Text = E.Config.RelativePathToFolder;
                NewNameBlock.ToolTip = E.Config.PathToFolder.FullName;
                NewNameBlock.MouseDown += delegate(object o, MouseButtonEventArgs ev)
                {
                    NewCheckBox.IsChecked = !NewCheckBox.IsChecked;
                };
                // Tagging the block with the entry lets NarrowComicSelection hide it together with
                // its checkbox.
                NewNameBlock.Tag = E;

                Grid.SetRow(NewNameBlock, i);
                ExistingComicBooks.Children.Add(NewNameBlock);
                
                // Checkbox

                NewCheckBox.Style = (Style)Application.Current.Resources["CheckBoxStyle"];
                NewCheckBox.FontSize = NewNameBlock.FontSize;
                // The label reads name, then read count over total, e.g. "Name  (12/40)". A null
                // comic list counts as 0.
                NewCheckBox.Content = string.Format("{0}  ({1}/{2})", E.Config.Name, E.NumberOfReadComic, E.Comics?.Count ?? 0);
                
                // An unset LastRead equals default(DateTime) and is shown as "Never".
                var LRead = E.Config.LastRead == new DateTime() ? "Never" : E.Config.LastRead.ToShortDateString();
                
                NewCheckBox.ToolTip = string.Format("{0}  ({1}/{2})", E.Config.Name, E.NumberOfReadComic, E.Comics?.Count ?? 0) +
                                      string.Format ("\nLast Read: {0}", LRead);
                
                NewCheckBox.Tag = E;

                // Both handlers are attached so that unticking re-evaluates the button too.
                NewCheckBox.Checked += CheckBoxHasChanged;
                NewCheckBox.Unchecked += CheckBoxHasChanged;

                NewCheckBox.Margin = new Thickness(0, 5, 20, 0);
                Grid.SetColumn(NewCheckBox, 0);
                Grid.SetRow(NewCheckBox, i);
                ExistingComicBooks.Children.Add(NewCheckBox);

                i++;
            }
        }

        private List<CheckBox> GetCheckBoxes(bool onlyIfChecked = true)
        {
            List<CheckBox> boxes = new List<CheckBox>();
            
            foreach (UIElement box in ExistingComicBooks.Children)
            {
                // Skips row 0 and every column but 0. The cast then assumes all that remains is a
                // checkbox.
                if (Grid.GetRow(box) < 1 || Grid.GetColumn(box) != 0) continue;

                CheckBox checkBox = (CheckBox) box;
                if (onlyIfChecked && !checkBox.IsChecked.Value) continue;
                
                boxes.Add(checkBox);
            }

            return boxes;
        }

        public void SelectClicked(object sender, RoutedEventArgs e)
        {
            List<CheckBox> ToUpdate = GetCheckBoxes(false);
            Button SelectButton = (Button) sender;

            // The button's Tag holds the mode ("all" or "none"). Only visible boxes change, and
            // the label and Tag flip for the next click.
            if ((string) SelectButton.Tag == "all")
            {
                foreach (CheckBox CB in ToUpdate)
                    if (CB.Visibility == Visibility.Visible)
                        CB.IsChecked = true;

                SelectButton.Content = "Select None";
                SelectButton.Tag = "none";
                
                return;
            }

            foreach (CheckBox CB in ToUpdate)
                if (CB.Visibility == Visibility.Visible)
                    CB.IsChecked = false;

            SelectButton.Content = "Select All";
            SelectButton.Tag = "all";
        }

        private void NarrowComicSelection(object sender, RoutedEventArgs e)
        {
            // The search is a case-insensitive substring match on the relative path or the name.
            // Empty text matches every row.
            string NarrowString = ((TextBox) sender).Text.ToLower();

            foreach (FrameworkElement o in ExistingComicBooks.Children)
            {
                // Only elements tagged with a cache entry are touched, so the headers stay
                // visible.
                if (o.Tag == null || o.Tag.GetType() != typeof(ComicBookCache)) continue;
                
                ComicBookCache E = (ComicBookCache) o.Tag;
                if (E.Config.RelativePathToFolder.ToLower().Contains(NarrowString) || E.Config.Name.ToLower().Contains(NarrowString))
                    o.Visibility = Visibility.Visible;
                else 
                    o.Visibility = Visibility.Collapsed;
            }
        }
        
        public void CheckBoxHasChanged(object sender, RoutedEventArgs e)
        {
            List<CheckBox> Ticked = GetCheckBoxes();
            // With onlyIfChecked false this list holds every checkbox, so the count equality below
            // means every box is ticked.
            List<CheckBox> AllBoxes = GetCheckBoxes(false);
            
            if (AllBoxes.Count == 0)
            {
                UpdateButton.IsEnabled = false;
                SelectButton.IsEnabled = false;
                
                InfoDisplay.Text = "No comics yet";
                
                return;
            }
            
            // When the tidy flag is still false, this falls through and the button is disabled.
            // The info text stays as CheckUntilAllowedToUpdate set it.
            if (Ticked.Count == AllBoxes.Count)
            {
                if ((bool) Application.Current?.Properties["finished_tidying_update"])
                {
                    UpdateButton.Content = "UPDATE ALL";
                    InfoDisplay.Text = "Ready to update";
                    UpdateButton.IsEnabled = true;
                    return;
                }
            }

            if (Ticked.Count > 0)
            {
                if ((bool) Application.Current?.Properties["finished_tidying_update"])
                {
                    UpdateButton.Content = "UPDATE";
                    InfoDisplay.Text = "Ready to update";
                    UpdateButton.IsEnabled = true;
                    return;
                }
            }

            // Reached with nothing ticked, or while a prior update is still tidying.
            UpdateButton.Content = "UPDATE";
            if((bool) Application.Current?.Properties["finished_tidying_update"])
                InfoDisplay.Text = "Select comics to update";
            UpdateButton.IsEnabled = false;
        }

        public void UpdateClicked(object sender, RoutedEventArgs e)
        {
            List<CheckBox> Ticked = GetCheckBoxes();
            List<CheckBox> AllBoxes = GetCheckBoxes(false);

            // An empty grid also counts as all ticked here. In that case null is stored rather
            // than a list.
            if (Ticked.Count == AllBoxes.Count)
            {
                Application.Current.Properties["comics_to_update"] = null;
                MainWindow.ChangeContent(this, new CrawlPage());
                return;
            }
            else
            {
                // Only the folder paths of ticked boxes are passed on, hidden ones included.
                List<DirectoryInfo> Selected = new List<DirectoryInfo>();
                
                foreach (CheckBox C in GetCheckBoxes())
                    Selected.Add(((ComicBookCache) C.Tag).Config.PathToFolder);

                Application.Current.Properties["comics_to_update"] = Selected;
            }
            
            MainWindow.ChangeContent(this, new CrawlPage());
        }
    }
}

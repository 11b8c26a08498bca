using System;
using System.IO;
using System.Net;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Xaml;
using System.Collections.Generic;
using Lief.Crawler;
using CsQuery;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using Newtonsoft.Json;
using SevenZipExtractor;
using System.Diagnostics;
using System.Drawing;

namespace Lief.GUI
{
    /// <summary>
    /// Interaction logic for managepage.xaml
    /// </summary>
    public partial class ManagePage : System.Windows.Controls.Page
    {
        private MainWindow MainWindow { get; set; } = (MainWindow)Application.Current.MainWindow;
        /// <summary>
        /// The list starts with the names of every KnownSevenZipFormat enum member, used as file
        /// extensions. The constructor then adds gz, cbr and cbz. This list drives both the archive
        /// dialog filter and the test for nested archives.
        /// </summary>
        private List<string> SupportedArchives { get; set; } = new List<string>(Enum.GetNames(typeof(KnownSevenZipFormat)));
        private bool SortByDate { get; set; }

        public ManagePage()
        {
            InitializeComponent();
            // The crawl console is cleared on entry to this page, so output goes to message boxes
            // rather than to a console left from another page.
            Application.Current.Properties["output_object"] = null;
            BuildAndAddFirstUserSelector();
            Loaded += delegate
            {
                ComicBookListInit();
                Keyboard.Focus(ComicNameField);
            };
            // The extra extensions are added after the enum names, so the archive filter ends with
            // cbz.
            SupportedArchives.Add("gz");
            SupportedArchives.Add("cbr");
            SupportedArchives.Add("cbz");
        }

        /// <summary>
        /// Switches to sorting by date or name
        /// </summary>
        public void ToggleSort(object sender, RoutedEventArgs e)
        {
            if (SortByDate)
            {
                ((Button)sender).Content = "Sort By Date Last Read";
                SortByDate = false;
            } else
            {
                ((Button)sender).Content = "Sort By Name";
                SortByDate = true;
            }
            ComicBookListInit();
        }

        /// <summary>
        /// Clears the fields on the form.
        /// </summary>
        private void ClearFields()
        {
            /* Name */ ComicNameField.Text = "";
            /* Authors */ ComicAuthorsField.Text = "";
            /* Default Scroll Delay */ ComicDefaultScrollDelayField.Text = "";
            /* Start Page */ ComicStartPageField.Text = "";
            /* Image Selector */ ComicImgSelectorField.Text = "";
            /* Cookies */ ComicCookiesField.Text = "";
            /* Next Selector */ ComicNextSelectorField.Text = "";
            /* Stop URL */ ComicStopURLField.Text = "";
            /* Replacement Extension */ ComicReplacementExtensionField.Text = "";
            /* Fill To Width by Default */ ComicFillField.IsChecked = false;
            /* Get All Matching Images */ ComicGetAllMatchingImagesField.IsChecked = false;
            /* Join Images */ ComicJoinImagesField.IsChecked = false;
            /* Ransomise By Default */ ComicRansomiseByDefaultField.IsChecked = false;
            /* Strings Forbidden in Image URL */ ComicStringsForbiddenInImageURLField.Text = "";
            /* Strings Required in Image URL */ ComicStringsRequiredInImageURLField.Text = "";
            /* First Page Next */ ComicFirstPageNextSelectorField.Text = "";
            /* First Page Applies to All */ ComicFirstPageNextSelectorAppliesToAllField.IsChecked = false;
            /* Anchor Selector */ ComicAnchorSelectorField.Text = "";
            /* Image Attribute */ ComicImageAttributeField.Text = "";
            /* User Selector */ ComicUserSelectorsField.Children.Clear();
            BuildAndAddFirstUserSelector();
            ClearLastLoaded();
            CollapseMenu(null, null);
        }

        /// <summary>
        /// Resets all comic pages to "not read"
        /// </summary>
        public void ResetAllReadPages(object sender, RoutedEventArgs e)
        {
            bool confirmation = IOWrapper.GetBooleanAnswer("Reset all comic pages from all comic books to \"unread\"?");
            if (!confirmation) return;
            // The cache may still be null if it has never been built. The success message is shown
            // either way.
            List<ComicBookCache> cache = (List<ComicBookCache>)Application.Current.Properties["comic_cache"];
            if (cache != null)
            {
                foreach (ComicBookCache comicBook in cache)
                {
                    if (comicBook.Comics != null)
                    {
                        foreach (Comic comic in comicBook.Comics)
                        {
                            comic.HasBeenRead = false;
                        }
                        try
                        {
                            IOWrapper.SaveComicJson(comicBook.Config.PathToFolder, comicBook.Comics);
                        } catch (IOException exc)
                        {
                            // A failure for one book is reported, and the reset goes on with the
                            // rest of the books.
                            IOWrapper.OutputText($"Unable to update {comicBook.Config.Name}: {exc.Message}", false, false);
                        }
                    }
                }
                ComicBookListInit();
            }
            IOWrapper.OutputText("Comic pages reset");
        }

        /// <summary>
        /// Saves out the configs in bulk to the specified folder
        /// </summary>
        public void ExportConfigs(object sender, RoutedEventArgs e)
        {
            List<ComicBookCache> cache = (List<ComicBookCache>)Application.Current.Properties["comic_cache"];
            if (cache == null || cache.Count == 0)
            {
                IOWrapper.OutputText("No configs to export");
                return;
            };
            using (var dialog = new CommonOpenFileDialog())
            {
                dialog.IsFolderPicker = true;
                CommonFileDialogResult result = dialog.ShowDialog();
                if (result != CommonFileDialogResult.Ok) return;
                PleaseWaitWindow pleaseWaitWindow = new PleaseWaitWindow();
                pleaseWaitWindow.Owner = this.MainWindow;
                pleaseWaitWindow.InfoBox.Text = "Exporting Config Files...";
                pleaseWaitWindow.Show();
                MainWindow.IsEnabled = false;

                List<Tuple<string, string>> failures = new List<Tuple<string, string>>();

                foreach (ComicBookCache comicBook in cache)
                {
                    // Name clashes get a suffix after ".json". For example, "X.json" becomes
                    // "X.json (1).json", not "X (1).json".
                    string fixedFilename = Path.Combine(dialog.FileName, comicBook.Config.Name) + ".json";
                    if (File.Exists(fixedFilename))
                    {
                        int counter = 1;
                        while (File.Exists(fixedFilename + $" ({counter}).json")) counter++;
                        fixedFilename += $" ({counter}).json";
                    }
                    try
                    {
                        comicBook.Config.SaveConfigToFile(fixedFilename, true);
                    } catch (System.IO.IOException exc)
                    {                    
                        failures.Add(new Tuple<string, string>(fixedFilename, exc.Message));
                    } catch (ArgumentException exc) 
                    {
                        failures.Add(new Tuple<string, string>(fixedFilename, exc.Message));
                    }              
                }

                if (failures.Count == 0)
                {
                    pleaseWaitWindow.MainScroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                    pleaseWaitWindow.InfoBox.Text = "Configs exported to " + dialog.FileName;
                    pleaseWaitWindow.CloseModalWindowButton.IsEnabled = true;
                    // On success the wait window stays open, and the main window stays disabled
                    // until the user closes it.
                    return;
                }
                string failMessage = "The following files failed to save: \n\n";
                foreach (Tuple<string,string> fail in failures)
                {
                    failMessage += $"{fail.Item1}\n     Reason: {fail.Item2}\n\n";
                }
                pleaseWaitWindow.InfoBox.HorizontalAlignment = HorizontalAlignment.Left;
                pleaseWaitWindow.InfoBox.TextAlignment = TextAlignment.Left;
                pleaseWaitWindow.InfoBox.Text = failMessage;
                pleaseWaitWindow.CloseModalWindowButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Loads all configs in a directory in bulk
        /// </summary>
        public void ImportMultipleConfigsFromDisk(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "JSON files (*.json)|*.json|All files (*.*)|*.*";
            openFileDialog.InitialDirectory = Path.GetFullPath(Properties.Settings.Default.ComicsDirectory);
            openFileDialog.Multiselect = true;
            if (openFileDialog.ShowDialog() != true) return;

            PleaseWaitWindow pleaseWaitWindow = new PleaseWaitWindow();
            pleaseWaitWindow.Owner = this.MainWindow;
            pleaseWaitWindow.InfoBox.Text = "Importing Config Files...";
            pleaseWaitWindow.Show();
            MainWindow.IsEnabled = false;

            List<Tuple<string, string>> failures = new List<Tuple<string, string>>();
            foreach (string file in openFileDialog.FileNames)
            {
                try
                {
                    ComicConfig config = ComicConfig.LoadConfigFromFile(file, true);
                    // Each imported config gets its own new folder under IMPORTED, named after the
                    // config, with a " (n)" suffix on clashes.
                    DirectoryInfo parent = CreateNewFolderForImported(config.Name);
                    string path = Path.Combine(parent.FullName, (string)Application.Current.Properties["config_filename"]);
                    config.SaveConfigToFile(path, true);
                }
                catch (IOException exc)
                {
                    failures.Add(new Tuple<string, string>(file, exc.Message));
                }
                catch (JsonException exc)
                {
                    failures.Add(new Tuple<string, string>(file, exc.Message));
                }
                catch (ArgumentException exc)
                {
                    failures.Add(new Tuple<string, string>(file, exc.Message));
                }
            }
            ComicBookListInit();
            if (failures.Count == 0)
            {
                pleaseWaitWindow.MainScroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                pleaseWaitWindow.InfoBox.Text = "Configs imported successfully";
                pleaseWaitWindow.CloseModalWindowButton.IsEnabled = true;
                return;
            }
            string failMessage = "The following files failed to import: \n\n";
            foreach (Tuple<string, string> fail in failures)
            {
                failMessage += $"{fail.Item1}\n     Reason: {fail.Item2}\n\n";
            }
            pleaseWaitWindow.InfoBox.HorizontalAlignment = HorizontalAlignment.Left;
            pleaseWaitWindow.InfoBox.TextAlignment = TextAlignment.Left;
            pleaseWaitWindow.MainScroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            pleaseWaitWindow.InfoBox.Text = failMessage;
            pleaseWaitWindow.CloseModalWindowButton.IsEnabled = true;
        }

        /// <summary>
        /// Converts a C#-styled dictionary into a string of 
        /// cookies and values. Note: XAML breaks if " is used.
        /// </summary>
        /// <param name="dict">Dictionary to convert</param>
        /// <returns>CookieString</returns>
        public string ToCookieString(Dictionary<string, string> dict)
        {
            string output = "";
            foreach (var kvp in dict)
            {
                // Every pair ends with ';', for example "a=1;b=2;". FromCookieString ignores the
                // trailing empty piece this leaves.
                output += $"{kvp.Key}={kvp.Value};";
            }
            return output;
        }

        /// <summary>
        /// Converts a cookie-string into a C#-styled
        /// dictionary.
        /// </summary>
        /// <param name="cookieString">String to convert</param>
        /// <returns>Dictionary</returns>
        public Dictionary<string, string> FromCookieString(string cookieString)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            // Each pair splits at its first '=', so a value may itself contain '='. A repeated
            // key keeps its last value. For example, "a=1;b;c=x=y" gives {a:"1", b:"", c:"x=y"}.
            foreach (string pair in cookieString.Split(';'))
            {
                string[] key_value = pair.Split(new[] { '=' }, 2);
                if (key_value.Length == 2)
                {
                    dict[key_value[0]] = key_value[1];
                } else if (key_value.Length == 1 && key_value[0] != "")
                {
                    dict[key_value[0]] = "";
                }
            }
            return dict;
        }

        /// <summary>
        /// Calls ClearFields() to clear the fields on the
        /// form.
        /// </summary>
        public void ClearFieldsClicked(object sender, RoutedEventArgs e)
        {
            ClearFields();
        }
        /// <summary>
        /// Switches to the main menu (MainMenuPage)
        /// </summary>
        public void BackButtonClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            // ChangeContent simply switches contexts to the provided
            // page. this refers to the current page, and new
            // MainMenuPage() provides a new main menu page.
            MainWindow.ChangeContent(this, new MainMenuPage());
        }

        /// <summary>
        /// Updates the footer last loaded when a new config is loaded
        /// </summary>
        public void UpdateLastLoaded(ComicBookCache cache)
        {
            LLSave.Tag = cache;
            LLClear.Tag = cache;
            LLDelete.Tag = cache;
            LLName.Tag = cache;
            LLPath.Tag = cache;
            LLAddPages.Tag = cache;
            LLFixMissing.Tag = cache;

            LLName.Text = $"{cache.Config.Name}  ({cache.NumberOfReadComic}/{cache.Comics?.Count ?? 0})";
            string lastRead = cache.Config.LastRead == default(DateTime) ? "Never" : cache.Config.LastRead.ToShortDateString();
            LLName.ToolTip = $"{cache.Config.Name}  ({cache.NumberOfReadComic}/{cache.Comics?.Count ?? 0})" + $"\nLast Read: {lastRead}";
            LLPath.Text = cache.Config.RelativePathToFolder;
            LLPath.ToolTip = cache.Config.PathToFolder.FullName;
            LastLoadedBorder.Visibility = Visibility.Visible;
        }
        public void ClearLastLoaded()
        {
            LLSave.Tag = null;
            LLClear.Tag = null;
            LLDelete.Tag = null;
            LLName.Tag = null;
            LLPath.Tag = null;
            LLAddPages.Tag = null;
            LLFixMissing.Tag = null;

            LLName.Text = "";
            LLName.ToolTip = null;
            LLPath.Text = "";
            LLPath.ToolTip = null;
            LastLoadedBorder.Visibility = Visibility.Hidden;
        }
        private void NameBlockKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                LoadButtonClicked(sender, e);
            }
        }

        /// <summary>
        /// Fills in the ExistingComicBooks grid. This is used
        /// as a bit of a template for how to use grids dynamically
        /// from C# code.
        /// </summary>
        /// <param name="parent">The Grid on the page</param>
        /// <param name="cache">The comic book to use in the row</param>
        public void MakeAndAddComicRow(Grid parent, ComicBookCache cache)
        {
            // grabs the index of the row where our new stuff will go
            // which is the last row. note: different rows are added in
            // different ways.
            int currentRow = parent.RowDefinitions.Count;

            // this row's row definition
            RowDefinition rowDefinition = new RowDefinition();
            rowDefinition.Height = GridLength.Auto;
            parent.RowDefinitions.Add(rowDefinition);

            // BEGIN NAME BLOCK STUFF
            TextBlock nameBlock = new TextBlock();
            // get the style from app resources and assign it
            nameBlock.Style = (Style)Resources["NameBlockStyle"];
            nameBlock.Text = $"{cache.Config.Name}  ({cache.NumberOfReadComic}/{cache.Comics?.Count ?? 0})";
            string lastRead = cache.Config.LastRead == default(DateTime) ? "Never" : cache.Config.LastRead.ToShortDateString();
            nameBlock.ToolTip = $"{cache.Config.Name}  ({cache.NumberOfReadComic}/{cache.Comics?.Count ?? 0})" + $"\nLast Read: {lastRead}";
            nameBlock.Tag = cache; // attach the config to the textblock so it's fresh
            Grid.SetRow(nameBlock, currentRow); // make sure it's in the right spot
            parent.Children.Add(nameBlock);


            TextBlock pathBlock = new TextBlock();
            pathBlock.Style = (Style)Resources["PathBlockStyle"];
            pathBlock.Text = cache.Config.RelativePathToFolder;
            pathBlock.ToolTip = cache.Config.PathToFolder.FullName;
            pathBlock.Tag = cache; // attach the config to the textblock so it's fresh
            Grid.SetRow(pathBlock, currentRow); // make sure it's in the right spot
            parent.Children.Add(pathBlock);
        }

        /// <summary>
        /// Clears any rows between the heading and the bottom
        /// of the ExistingComicBooks grid, then reloads the grid.
        /// </summary>
        private void ComicBookListInit()
        {
            // The grid is cleared before the cache is rebuilt, so if the rebuild fails the list
            // stays empty rather than showing stale rows.
            ExistingComicBooks.Children.Clear();
            try
            {
                IOWrapper.UpdateGlobalCache();
            } catch (IOException exc)
            {
                IOWrapper.OutputText(exc.Message, false, false);
                return;
            }
            List<ComicBookCache> cacheList = (List<ComicBookCache>)Application.Current.Properties["comic_cache"];
            if (cacheList == null) return;
            if (SortByDate)
            {
                cacheList.Sort(delegate (ComicBookCache a, ComicBookCache b)
                {
                    // The order is newest first. Books never read have the default date and sort
                    // last.
                    return b.Config.LastRead.CompareTo(a.Config.LastRead);
                });
            } else {
                cacheList.Sort(delegate (ComicBookCache a, ComicBookCache b)
                {
                    return a.Config.Name.ToLower().CompareTo(b.Config.Name.ToLower());
                });
            }
            // refreshes the ExistingComicBooks Grid with headers, etc
            ExistingComicBooks.Children.Add((TextBlock)Resources["NameHeader"]);
            ExistingComicBooks.Children.Add((TextBlock)Resources["PathHeader"]);

            // updates last loaded if needed
            bool lastLoadedFound = false;
            DirectoryInfo lastLoadedPath = null;
            if (LastLoadedBorder.Visibility == Visibility.Visible)
            {
                // The last-loaded bar is found again by folder path, not by object, because
                // UpdateGlobalCache may replace the cache objects. Children[0] is LLSave, whose
                // Tag holds the cache.
                lastLoadedPath = ((ComicBookCache)((FrameworkElement)LastLoaded.Children[0]).Tag).Config.PathToFolder;
            }

            foreach (ComicBookCache cache in cacheList)
            {
                MakeAndAddComicRow(ExistingComicBooks, cache);
                // Only the first book with a matching folder updates the bar. If the folder has
                // gone, the bar is hidden below.
                if (!lastLoadedFound && lastLoadedPath != null && lastLoadedPath.FullName == cache.Config.PathToFolder.FullName)
                {
                    lastLoadedFound = true;
                    UpdateLastLoaded(cache);
                }
            }
            if (!lastLoadedFound)
            {
                ClearLastLoaded();
            }

            // add the gridsplitter back, which is like the glass
            // that protects a clock's face
            ExistingComicBooks.Children.Add((GridSplitter)Resources["ComicsGridSplitter"]);
        }

        /// <summary>
        /// Clears all read pages for this config
        /// </summary>
        public void ClearReadButtonClicked(object sender, EventArgs e)
        {
            ComicBookCache cache = (ComicBookCache)((Button)sender).Tag;
            if (cache.Comics == null)
            {
                IOWrapper.OutputText("No Pages In Comic", false, false);
                return;
            }
            bool confirmation = IOWrapper.GetBooleanAnswer($"Reset all comics in {cache.Config.Name} to unread?");
            if (!confirmation) return;
            foreach (Comic comic in cache.Comics)
            {
                comic.HasBeenRead = false;
            }
            try
            {
                IOWrapper.SaveComicJson(cache.Config.PathToFolder, cache.Comics);
                ComicBookListInit();
            } catch (IOException exc)
            {
                IOWrapper.OutputText($"Unable to update {cache.Config.Name}: {exc.Message}", false, false);
            }
        }

        /// <summary>
        /// Opens a dialog for the user to specify and load
        /// a Config file from disk. Config read here are not
        /// tracked or compared; but can be written over a tracked
        /// config with Save.
        /// </summary>
        public void LoadFromFile(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "JSON files (*.json)|*.json|All files (*.*)|*.*";
            openFileDialog.InitialDirectory = Path.GetFullPath(Properties.Settings.Default.ComicsDirectory);
            if (openFileDialog.ShowDialog() != true) return;
            ComicConfig config;
            try
            {
                config = ComicConfig.LoadConfigFromFile(openFileDialog.FileName, true);
            } catch (IOException exc)
            {
                IOWrapper.OutputText($"Failed to load file: {exc.Message}", false, false);
                return;
            } catch (JsonException exc)
            {
                IOWrapper.OutputText($"Failed to load file: {exc.Message}", false, false);
                return;
            } catch (ArgumentException exc)
            {
                IOWrapper.OutputText($"Failed to load file: {exc.Message}", false, false);
                return;
            }
            FillFieldsFromConfig(config);
            CollapseMenu(null,null);
        }

        /// <summary>
        /// Loads a tracked config from the grid.
        /// </summary>
        /// <param name="sender">The textblock (row) clicked by the user</param>
        private void LoadButtonClicked(object sender, RoutedEventArgs e)
        {
            ComicBookCache cache = (ComicBookCache)((TextBlock)sender).Tag;
            try
            {
                string configFile = Path.Combine(cache.Config.PathToFolder.FullName, (string)Application.Current.Properties["config_filename"]);
                cache.Config = ComicConfig.LoadConfigFromFile(configFile, true);
            } catch (IOException exc)
            {
                IOWrapper.OutputText($"Failed to load file: {exc.Message}", false, false);
                return;
            } catch (JsonException exc)
            {
                IOWrapper.OutputText($"Failed to load file: {exc.Message}", false, false);
                return;
            } catch (ArgumentException exc)
            {
                IOWrapper.OutputText($"Failed to load file: {exc.Message}", false, false);
                return;
            }
            FillFieldsFromConfig(cache.Config);
            UpdateLastLoaded(cache);
            CollapseMenu(null, null);
        }
    
        /// <summary>
        /// Opens the folder on disk
        /// </summary>
        private void OpenFolderClicked(object sender, RoutedEventArgs e)
        {
            ComicBookCache cache = (ComicBookCache)((TextBlock)sender).Tag;
            Process.Start("explorer", $"\"{cache.Config.PathToFolder.FullName}\"");
        }

        /// <summary>
        /// Opens or closes the menu in the header area.
        /// </summary>
        public void MenuClicked(object sender, RoutedEventArgs e)
        {
            if (Menu.Visibility == Visibility.Collapsed)
            {
                Row2.Height = new GridLength(1, GridUnitType.Star);
                Menu.Visibility = Visibility.Visible;
                MainScroller.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                Keyboard.Focus(SearchBox);
            }
            else
            {
                CollapseMenu(null, null);
            }
        }

        /// <summary>
        /// Collapses the menu in the header area
        /// </summary>
        public void CollapseMenu(object sender, RoutedEventArgs e)
        {
            if (Menu.Visibility != Visibility.Collapsed)
            {
                Row2.Height = new GridLength(1, GridUnitType.Auto);
                Menu.Visibility = Visibility.Collapsed;
                MainScroller.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                Keyboard.Focus(ComicNameField);
            };
        }

        /// <summary>
        /// This is called when the SearchBox textbox has a keystroke
        /// entered. It takes the textbox's text and hides any children
        /// of the ExistingComicBooks grid whose names or paths do not
        /// match the text.
        /// </summary>
        private void NarrowComicSelection(object sender, RoutedEventArgs e)
        {
            string criteria = ((TextBox)sender).Text.ToLower();
            foreach (FrameworkElement elem in ExistingComicBooks.Children)
            {
                // Only the name and path blocks carry a cache in their Tag, so headers and the
                // splitter are never hidden by a search.
                if (elem.Tag != null && elem.Tag.GetType() == typeof(ComicBookCache))
                {
                    ComicBookCache cache = (ComicBookCache)elem.Tag;
                    bool found = cache.Config.RelativePathToFolder.ToLower().Contains(criteria) || cache.Config.Name.ToLower().Contains(criteria);
                    if (found)
                    {
                        elem.Visibility = Visibility.Visible;
                    } else
                    {
                        elem.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Saves the current comic to the path it was originally
        /// added from--doing this causes all the fields to be pulled from
        /// the User Interface.
        /// </summary>
        public void SaveButtonClicked(object sender, RoutedEventArgs e)
        {
            ComicBookCache cache = (ComicBookCache)((Button)sender).Tag;
            string configFile = Path.Combine(cache.Config.PathToFolder.FullName, (string)Application.Current.Properties["config_filename"]);
            ComicConfig config = CreateConfigFromFieldData();
            // CreateConfigFromFieldData returns null when the name is empty or the user declines
            // its warning, and nothing is written then.
            if (config == null) return;
            try
            {
                config.SaveConfigToFile(configFile, false);
                // The saved file is read back, so the cached config matches exactly what was
                // written to disk.
                cache.Config = ComicConfig.LoadConfigFromFile(configFile, true);

            } catch (IOException exc)
            {
                IOWrapper.OutputText($"Failed to Save: {exc.Message}", false, false);
                return;
            } catch (ArgumentException exc)
            {
                IOWrapper.OutputText($"Failed to Save: {exc.Message}", false, false);
                return;
            }
            ComicBookListInit();
        }

        /// <summary>
        /// Saves the current data to a Config file on disk.
        /// </summary>
        public void SaveToFile(object sender, RoutedEventArgs e)
        {
            ComicConfig config = CreateConfigFromFieldData();
            if (config == null) return;
            DirectoryInfo parent = null;
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.DefaultExt = "json";
                saveFileDialog.Filter = "JSON files (*.json)|*.json|All files (*.*)|*.*";
                saveFileDialog.FileName = (string)Application.Current.Properties["config_filename"];
                saveFileDialog.InitialDirectory = Path.GetFullPath(Properties.Settings.Default.ComicsDirectory);
                if (saveFileDialog.ShowDialog() == true)
                {
                    config.SaveConfigToFile(saveFileDialog.FileName, true);
                    parent = Directory.GetParent(saveFileDialog.FileName);
                }
                else return;
            }
            catch (IOException exc)
            {
                IOWrapper.OutputText($"Failed to Save: {exc.Message}", false, false);
                return;
            }
            catch (ArgumentException exc)
            {
                IOWrapper.OutputText($"Failed to Save: {exc.Message}", false, false);
                return;
            }
            ComicBookListInit();
            // Saving into a tracked comic book's folder makes that book the last loaded one.
            foreach (ComicBookCache cache in (List<ComicBookCache>)Application.Current.Properties["comic_cache"])
            {
                if (parent != null && parent.FullName == cache.Config.PathToFolder.FullName)
                {
                    UpdateLastLoaded(cache);
                }
            }
            IOWrapper.OutputText("Config file saved successfully.\n", true);
        }

        /// <summary>
        /// Deletes the folder from disk as well as the Comic Book
        /// from the ExistingComicBooks grid.
        /// </summary>
        public void DeleteButtonClicked(object sender, RoutedEventArgs e)
        {
            DirectoryInfo path = ((ComicBookCache)((Button)sender).Tag).Config.PathToFolder;
            if (!IOWrapper.GetBooleanAnswer($"Delete {path} and all folders therein?")) return;
            try
            {
                path.Delete(true);
                // If this was the only folder in its parent, the empty parent is removed too. The
                // rest of the tree is left alone.
                if (!Directory.EnumerateFileSystemEntries(path.Parent.FullName).Any()) path.Parent.Delete();
                ComicBookListInit();
            }
            catch (IOException exc)
            {
                IOWrapper.OutputText($"Unable to fully delete {path.Name}: {exc.Message}", false, false);
            }
        }

        /// <summary>
        /// Builds, then adds, the first UserSelector element. This
        /// element is special: its button adds further selector items
        /// instead of removing itself.
        /// </summary>
        private Grid BuildAndAddFirstUserSelector()
        {
            Grid grid = BuildSelectorItem();
            // Children[3] is the button added last by BuildSelectorItem. Other code reads the text
            // boxes and checkbox as children 0 to 2, so that order must stay the same.
            if ((Button)grid.Children[3] != null)
            {
                ((Button)grid.Children[3]).Click += delegate
                {
                    BuildAndAddUserSelectorItem();
                };
                ((Button)grid.Children[3]).Content = "+";
            }
            ComicUserSelectorsField.Children.Add(grid);
            return grid;
        }

        /// <summary>
        /// Writes the list into the textBox, one item per line.
        /// </summary>
        private void ListToTextBox(List<string> list, TextBox textBox)
        {
            if (list.Count != 0)
            {
                // Lines are joined with "\n" and the last one has no trailing newline. The text
                // box is appended to, not replaced, so ClearFields must run first.
                for (int i = 0; i < list.Count - 1; i++)
                {
                    textBox.Text += list[i] + "\n";
                }
                textBox.Text += list.Last();
            }
        }

        /// <summary>
        /// Fills out the form's fields. Config is accepted; null
        /// will not work. Validation will be performed elsewhere,
        /// or should be.
        /// </summary>
        /// <param name="config">The config object containing data</param>
        public void FillFieldsFromConfig(ComicConfig config)
        {
            // Clearing first resets any field the config leaves unset, and empties the text boxes
            // that ListToTextBox appends to. It also hides the last-loaded bar, which
            // LoadButtonClicked then shows again.
            ClearFields();
            /* Name */  ComicNameField.Text = config.Name;
            /* Authors */ ComicAuthorsField.Text = config.Authors;
            /* Default Scroll Delay */ ComicDefaultScrollDelayField.Text = $"{config.DefaultScrollDelay}";
            /* Start Page */ ListToTextBox(config.StartURLList, ComicStartPageField);
            /* Strings Forbidden in Image URL */ ListToTextBox(config.StringsForbiddenInImageURL, ComicStringsForbiddenInImageURLField);
            /* Strings Required in Image URL */ ListToTextBox(config.StringsRequiredInImageURL, ComicStringsRequiredInImageURLField);
            /* Image Selector */ ComicImgSelectorField.Text = config.ImageSelector;
            /* Next Selector */ ComicNextSelectorField.Text = config.NextAnchorSelector;
            /* Cookies */ ComicCookiesField.Text = ToCookieString(config.Cookies);
            /* Stop URL */ ComicStopURLField.Text = config.StopURL;
            /* Fill To Width by Default */ ComicFillField.IsChecked = config.FillToWidthByDefault;
            /* Replacement Extension */ ComicReplacementExtensionField.Text = config.ReplacementExtension;
            /* Get All Matching Images */ ComicGetAllMatchingImagesField.IsChecked = config.GetAllMatchingImages;
            /* Join Images */ ComicJoinImagesField.IsChecked = config.JoinImages;
            /* First Page Next */ ComicFirstPageNextSelectorField.Text = config.FirstPageNextAnchorSelector;
            /* First Page Applies to All */ ComicFirstPageNextSelectorAppliesToAllField.IsChecked = config.FirstPageNextAnchorSelectorAppliesToAll;
            /* Ransomise By Default */ ComicRansomiseByDefaultField.IsChecked = config.RandomiseByDefault;
            /* Anchor Selector */ ComicAnchorSelectorField.Text = config.AnchorSelector;
            /* Image Attribute */ ComicImageAttributeField.Text = config.ImageAttribute == null || config.ImageAttribute == "" ? "src" : config.ImageAttribute;
            /* User Selector */
            ComicUserSelectorsField.Children.Clear();
            // A null UserSelectors makes the condition false, so the loop does not run and the
            // single default row is built below.
            for (int i = 0; i < config.UserSelectors?.Count; i++)
            {
                Grid grid;
                if (i == 0)
                {
                    grid = BuildAndAddFirstUserSelector();
                } else
                {
                    grid = BuildAndAddUserSelectorItem();
                }
                var sel = config.UserSelectors[i];
                ((TextBox)grid.Children[0]).Text = sel.Selector;
                ((TextBox)grid.Children[1]).Text = sel.Attribute;
                ((CheckBox)grid.Children[2]).IsChecked = sel.IncludeChildren;
                // A selector with an attribute has Include Children disabled, the same as the
                // TextChanged handler on attribBox does.
                if (sel.Attribute != "")
                {
                    ((CheckBox)grid.Children[2]).IsEnabled = false;
                }
            }
            if (ComicUserSelectorsField.Children.Count == 0)
            {
                BuildAndAddFirstUserSelector();
            }
            RequiredExpando.IsExpanded = true;
        }

        /// <summary>
        /// Splits up the textBox into a list of strings; stripping
        /// away empty lines.
        /// </summary>
        /// <param name="textBox">TextBox to convert</param>
        /// <returns>List of strings</returns>
        private List<string> TextBoxToList(TextBox textBox)
        {
            // Both "\r\n" and "\n" line breaks are handled, and blank lines are dropped, so a list
            // can never contain an empty entry.
            return textBox.Text.Split(new string[] { "\n", "\r\n"}, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        /// <summary>
        /// Creates a new Config object from the form's fields. Most validation
        /// happens within the run step, not here, though some basic validation
        /// could occur here.
        /// </summary>
        private ComicConfig CreateConfigFromFieldData(bool showCrawlerInfoWarning = false)
        {
            if (ComicNameField.Text == "")
            {
                IOWrapper.OutputText("Name Field is Required", false, false);
                return null;
            }
            if (showCrawlerInfoWarning)
            {
                if (ComicStartPageField.Text == "" || ComicImgSelectorField.Text == "" || ComicNextSelectorField.Text == "")
                {
                    if (!IOWrapper.GetBooleanAnswer("Warning: Fields that are necessary for crawling are blank. Continue?"))
                    {
                        return null;
                    }
                }
            }
            ComicConfig config = new ComicConfig();
            /* Name */ config.Name = ComicNameField.Text;
            /* Authors */ config.Authors = ComicAuthorsField.Text;
            try
            {
                // A scroll delay that does not parse, including an empty field, is stored as 0.
                // The save still goes ahead.
                config.DefaultScrollDelay = Int32.Parse(ComicDefaultScrollDelayField.Text);
            } catch
            {
                config.DefaultScrollDelay = 0;
                IOWrapper.OutputText("Error parsing scroll delay. Must be an integer", false, false);
            }
            /* Start Page */ config.StartURLList = TextBoxToList(ComicStartPageField);
            /* Strings Forbidden in Image URL */ config.StringsForbiddenInImageURL = TextBoxToList(ComicStringsForbiddenInImageURLField);
            /* Strings Required in Image URL */ config.StringsRequiredInImageURL = TextBoxToList(ComicStringsRequiredInImageURLField);
            /* Image Selector */ config.ImageSelector = ComicImgSelectorField.Text;
            /* Next Selector */ config.NextAnchorSelector = ComicNextSelectorField.Text;
            /* Stop URL */ config.StopURL = ComicStopURLField.Text;
            /* Cookies */ config.Cookies = FromCookieString(ComicCookiesField.Text);
            /* Fill To Width by Default */ config.FillToWidthByDefault = (bool)ComicFillField.IsChecked;
            /* Replacement Extension */ config.ReplacementExtension = ComicReplacementExtensionField.Text;
            /* Get All Matching Images */ config.GetAllMatchingImages = (bool)ComicGetAllMatchingImagesField.IsChecked;
            /* Join Images */ config.JoinImages = (bool)ComicJoinImagesField.IsChecked;
            /* First Page Next */ config.FirstPageNextAnchorSelector = ComicFirstPageNextSelectorField.Text;
            /* First Page Applies to All */ config.FirstPageNextAnchorSelectorAppliesToAll = (bool)ComicFirstPageNextSelectorAppliesToAllField.IsChecked;
            /* Anchor Selector */ config.AnchorSelector = ComicAnchorSelectorField.Text;
            /* Ransomise by Default */ config.RandomiseByDefault = (bool)ComicRansomiseByDefaultField.IsChecked;
            /* Image Attribute */ config.ImageAttribute = ComicImageAttributeField.Text == "" ? "src" : ComicImageAttributeField.Text;
            /* User Selector */
            config.UserSelectors = new List<ConfigLevelSelector>();
            int selectorCounter = 1;
            // Selector rows are numbered from 1, and the count only goes up for kept rows. An
            // invalid row is reported only if it has an attribute or is neither the first nor the
            // last row, so an empty leading or trailing row is dropped silently.
            foreach (var grid in ComicUserSelectorsField.Children)
            {
                ConfigLevelSelector selector = new ConfigLevelSelector((Grid)grid);
                if (selector.Valid) {
                    config.UserSelectors.Add(selector);
                    selectorCounter++;
                } else if (selector.Attribute != "" || (selectorCounter != 1 && selectorCounter != ComicUserSelectorsField.Children.Count))
                {
                    IOWrapper.OutputText($"Selecter #{selectorCounter} skipped (refer to documentation)", false, false);
                }
            }
            return config;
        }

        /// <summary>
        /// Builds and returns an item for use in
        /// the ComicUserSelectorsField grid.
        /// </summary>
        private Grid BuildSelectorItem()
        {
            // make a grid
            Grid grid = new Grid();

            // with four columns
            ColumnDefinition col1 = new ColumnDefinition();
            col1.Width = new GridLength(1.5, GridUnitType.Star);
            grid.ColumnDefinitions.Add(col1);

            ColumnDefinition col2 = new ColumnDefinition();
            col2.Width = new GridLength(1, GridUnitType.Star);
            grid.ColumnDefinitions.Add(col2);

            ColumnDefinition col3 = new ColumnDefinition();
            col3.Width = new GridLength(1, GridUnitType.Star);
            grid.ColumnDefinitions.Add(col3);

            ColumnDefinition col4 = new ColumnDefinition();
            col4.Width = new GridLength(1, GridUnitType.Auto);
            grid.ColumnDefinitions.Add(col4);

            // with columns: textbox, attribute box, checkbox
            TextBox selectorBox = new TextBox();
            selectorBox.Style = (Style)Resources["UserSelectorTextBoxStyle"];
            Grid.SetColumn(selectorBox, 0);
            grid.Children.Add(selectorBox);

            CheckBox includeChildrenBox = new CheckBox();
            TextBox attribBox = new TextBox();
            attribBox.Style = (Style)Resources["UserSelectorTextBoxStyle"];
            // Typing an attribute disables Include Children, and clearing the attribute turns it
            // back on.
            attribBox.TextChanged += delegate
            {
                if (attribBox.Text == "")
                {
                    includeChildrenBox.IsEnabled = true;
                    return;
                }
                includeChildrenBox.IsEnabled = false;
            };
            Grid.SetColumn(attribBox, 1);
            grid.Children.Add(attribBox);

            includeChildrenBox.Style = (Style)Application.Current.Resources["CheckBoxStyle"];
            TextBlock desc = new TextBlock();
            desc.TextWrapping = TextWrapping.Wrap;
            desc.Margin = new Thickness(5, 0, 1, 0);
            desc.Text = "Include Children";
            desc.Style = (Style)Application.Current.Resources["TextStyle02"];
            includeChildrenBox.Content = desc;
            includeChildrenBox.VerticalAlignment = VerticalAlignment.Center;

            Grid.SetColumn(includeChildrenBox, 2);
            grid.Children.Add(includeChildrenBox);

            // and a button (for the additional items that are added)
            Button button = new Button();
            button.Style = (Style)Resources["SelectorButtonStyle"];
            button.Content = "−";

            Grid.SetColumn(button, 3);
            grid.Children.Add(button);
            return grid;
        }

        /// <summary>
        /// Appends another selector item to the ComicUserSelectorsField
        /// grid to be pressed.
        /// </summary>
        private Grid BuildAndAddUserSelectorItem()
        {
            Grid grid = BuildSelectorItem();
            if (grid.Children[3] is Button)
            {
                (grid.Children[3] as Button).Click += delegate
                {
                    // The handler captures this row's grid, so its "−" button removes only its own
                    // row.
                    ComicUserSelectorsField.Children.Remove(grid);
                };
            }
            ComicUserSelectorsField.Children.Add(grid);
            return grid;
        }

        /// <summary>
        /// Imports the images specified by the string list of
        /// filenames.
        /// </summary>
        /// <param name="comicName">Name of the comic; used in making the Comic object.</param>
        /// <param name="imageFileNames">The string list of filenames</param>
        /// <param name="folderToDumpTo">A directory where the files should be dumped. This should be the folder of the comic book controlled by the config</param>
        /// <returns>Whether the import succeeded</returns>
        private bool ImportImages(string comicName, string[] imageFileNames, DirectoryInfo folderToDumpTo)
        {
            string comicJsonFile = Path.Combine(folderToDumpTo.FullName, (string)Application.Current.Properties["comic_details_filename"]);
            List<Comic> comicInfo = IOWrapper.LoadComicJSON(comicJsonFile);
            // New pages are numbered from the highest existing number plus one, so added pages
            // come after the current last page.
            int counter = ComicConfig.GetMaxComicDetails(comicJsonFile).Item1 + 1;
            if (!folderToDumpTo.Exists)
            {
                try
                {
                    folderToDumpTo.Create();
                }
                catch (System.IO.IOException exc)
                {
                    IOWrapper.OutputText($"Unable to create {folderToDumpTo.Name}: {exc.Message}", false, false);
                    return false;
                }
            }
            foreach (string imgFilename in imageFileNames)
            {
                // Config and detail JSON files that sit among the images are never imported as
                // pages.
                if (imgFilename.EndsWith(".json", StringComparison.OrdinalIgnoreCase)) continue;
                Comic comic = new Comic();
                comic.Name = comicName;
                comic.CardinalID = counter++;
                comic.HasBeenRead = false;
                comic.ComicURL = "";
                comic.ComicSelectors = new List<ComicLevelSelector>();
                string ext = Path.GetExtension(imgFilename);
                // The file is named after the zero-padded page number plus the original extension.
                // For example, page 7 from "a.png" becomes "0007.png", so names sort in page order
                // up to 9999.
                comic.ImageFilename = comic.CardinalID.ToString("D4") + ext;
                try
                {
                    File.Copy(imgFilename, Path.Combine(folderToDumpTo.FullName, comic.ImageFilename));
                } 
                catch (IOException exc)
                {
                    if (IOWrapper.GetBooleanAnswer($"Unable to copy {imgFilename}: {exc.Message}\n\n   Continue?"))
                        continue;
                    // Returning here leaves files copied earlier in place but not listed in the
                    // details JSON, because Dump runs only after the loop.
                    return false;
                }
                comicInfo.Add(comic);
            }
            // The whole list is written once, after all copies, so the JSON lists only pages whose
            // copy succeeded.
            IOWrapper.Dump(comicJsonFile, comicInfo);
            return true;
        }

        /// <summary>
        /// Attempts to restore missing pages from their origin URLs. This
        /// is computationally intensive and will take a long time depending
        /// upon the size of the comic. It will also fail if the original
        /// comic is no longer there at all or the layout has changed.
        /// </summary>
        public void FixMissingPagesClicked(object sender, RoutedEventArgs e)
        {
            ComicBookCache cache = (ComicBookCache)((Button)sender).Tag;
            if (cache.Comics == null) return;

            List<Comic> fixedComics = new List<Comic>();
            List<Comic> unfixedComics = new List<Comic>();

            FixMissingPagesOptionsWindow fixMissingPagesWindow = new FixMissingPagesOptionsWindow();
            fixMissingPagesWindow.Owner = this.MainWindow;
            // With no start URLs there is nowhere to crawl from. Restore is turned off, so the
            // only choice left is to delete the missing entries.
            if (cache.Config.StartURLList.Count == 0)
            {
                fixMissingPagesWindow.AttemptRestore.IsChecked = false;
                fixMissingPagesWindow.AttemptRestore.IsEnabled = false;
                fixMissingPagesWindow.DeleteMissing.IsChecked = true;
            }
            fixMissingPagesWindow.ShowDialog();
            if (fixMissingPagesWindow.DialogResult != true)
                return;

            PleaseWaitWindow pleaseWaitWindow = new PleaseWaitWindow();
            pleaseWaitWindow.Owner = this.MainWindow;
            pleaseWaitWindow.InfoBox.TextAlignment = TextAlignment.Center;
            pleaseWaitWindow.InfoBox.Text = "Fixing Pages...\n\n(This may take a while)";
            pleaseWaitWindow.Show();
            MainWindow.IsEnabled = false;
            for (int i = 0; i < cache.Comics.Count; i++)
            {
                Comic comic = cache.Comics[i];
                string filePath = Path.Combine(cache.Config.PathToFolder.FullName, comic.ImageFilename);
                // Pages whose image file is still on disk are left untouched.
                if (File.Exists(filePath)) continue;
                // A missing page with no image URL is always removed, even when restore was asked
                // for. It is then counted among the "restored" pages in the summary below.
                if (fixMissingPagesWindow.AttemptRestore.IsChecked == true && comic.ImageURL != null && comic.ImageURL != "")
                {
                    try
                    {
                        if (!cache.Config.JoinImages)
                        {
                            WebRequest webRequest = WebRequest.Create(comic.ImageURL);
                            using (WebResponse webResponse = webRequest.GetResponse())
                            using (Stream stream = webResponse.GetResponseStream())
                            using (comic.Image = new Bitmap(stream))
                            {
                                IOWrapper.SaveImage(comic, cache.Config);
                            }
                        }
                        else
                        {
                            // Verbose output is turned off while crawling single pages, so a
                            // repair does not flood the output. The previous setting is put back
                            // afterwards, even when the repair fails.
                            bool prevVerbosityState = Properties.Settings.Default.VerboseMode;
                            Properties.Settings.Default.VerboseMode = false;
                            try
                            {
                                cache.Config.CurrentURL = comic.ComicURL;
                                cache.Config.CQHTML = CQ.CreateFromUrl(cache.Config.CurrentURL);
                                // CardinalTracker is set one below the page's number, so the crawler
                                // gives the re-crawled page its original number.
                                cache.Config.CardinalTracker = comic.CardinalID - 1;
                                List<Comic> recrawledComics = ComicCrawlerEngine.ProcessPageForComics(cache.Config);
                                // With joined images, the page is crawled again and only the first
                                // comic it returns is saved as the replacement.
                                IOWrapper.SaveImage(recrawledComics[0], cache.Config);
                                recrawledComics[0].Image.Dispose();
                            }
                            finally
                            {
                                // The crawl state is cleared so the config does not keep pointing at
                                // this page for later use.
                                cache.Config.CurrentURL = null;
                                cache.Config.CQHTML = null;
                                cache.Config.CardinalTracker = null;
                                Properties.Settings.Default.VerboseMode = prevVerbosityState;
                            }
                        }
                        fixedComics.Add(comic);
                    } catch (Exception)
                    {                        
                        unfixedComics.Add(comic);
                    }
                } else {
                    // The entry is removed while the loop is still indexing the list. The i--
                    // makes the next entry, which has shifted into this slot, get checked.
                    cache.Comics.Remove(comic);
                    fixedComics.Add(comic);
                    i--;
                }
            }
            string results;
            if (fixMissingPagesWindow.AttemptRestore.IsChecked == true)
            {
                results = $"{fixedComics.Count} pages restored:\n";
                foreach (Comic comic in fixedComics)
                {
                    results += $"   {comic.Name} page {comic.CardinalID}\n";
                }
                results += $"\n{unfixedComics.Count} pages failed:\n";
                foreach (Comic comic in unfixedComics)
                {
                    // For joined images the page URL is shown, because restoring those re-crawls
                    // the page rather than fetching the image URL.
                    string link = cache.Config.JoinImages ? comic.ComicURL : comic.ImageURL;
                    results += $"   {comic.Name} page {comic.CardinalID}\n     -> {link}\n";
                }
            } else {
                results = $"{fixedComics.Count} entries removed from file:\n";
                foreach (Comic comic in fixedComics)
                {
                    results += $"   {comic.Name} #{comic.CardinalID}\n";
                }
            }
            pleaseWaitWindow.InfoBox.HorizontalAlignment = HorizontalAlignment.Left;
            pleaseWaitWindow.InfoBox.TextAlignment = TextAlignment.Left;
            pleaseWaitWindow.InfoBox.Text = results;
            pleaseWaitWindow.CloseModalWindowButton.IsEnabled = true;
            fixMissingPagesWindow.Close();
            // The details JSON is written only after every page has been handled, so removals take
            // effect in a single write.
            IOWrapper.SaveComicJson(cache.Config.PathToFolder, cache.Comics);
            ComicBookListInit();
            
        }

        /// <summary>
        /// Opens a dialog to add more images to a comic book. This will
        /// append more pages at the end of the current comic book.
        /// </summary>
        public void AddPagesClicked(object sender, RoutedEventArgs e)
        {
            ComicBookCache cache = (ComicBookCache)((Button)sender).Tag;
            string comicName = cache.Config.Name;
            DirectoryInfo targetFolder = cache.Config.PathToFolder;
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Multiselect = true;
            openFileDialog.Filter = "Image files |*.jpg;*.jpeg;*.jpe;*.jfif;*.png;*.gif|All files (*.*)|*.*";
            if (openFileDialog.ShowDialog() != true) return;
            PleaseWaitWindow pleaseWaitWindow = new PleaseWaitWindow();
            pleaseWaitWindow.Owner = this.MainWindow;
            pleaseWaitWindow.InfoBox.Text = "Adding Images...";
            pleaseWaitWindow.Show();
            MainWindow.IsEnabled = false;
            string[] filenames = openFileDialog.FileNames;
            // If ImportImages fails, the wait window says so and can be closed, which enables the
            // main window again.
            if (!ImportImages(comicName, filenames, targetFolder))
            {
                pleaseWaitWindow.InfoBox.Text = "Adding Images Aborted";
                pleaseWaitWindow.CloseModalWindowButton.IsEnabled = true;
                return;
            }

            ComicBookListInit();
            pleaseWaitWindow.InfoBox.Text = "Images Added";
            pleaseWaitWindow.CloseModalWindowButton.IsEnabled = true;
        }

        /// <summary>
        /// Opens a folder browser to allow the user to import a
        /// local folder. Folders and pages are walked and imported
        /// recursively; that is, if a folder is the parent of other
        /// folders, the parent will also be imported as a comic book
        /// to be crawled, and mimic the structure of the folder.
        /// </summary>
        public void ImportFolderClicked(object sender, RoutedEventArgs e)
        {
            using (CommonOpenFileDialog dialog = new CommonOpenFileDialog())
            {
                DirectoryInfo defaultDirectory = new DirectoryInfo(Properties.Settings.Default.ComicsDirectory);
                dialog.InitialDirectory = defaultDirectory.FullName;
                dialog.IsFolderPicker = true;
                if (dialog.ShowDialog() != CommonFileDialogResult.Ok) return;
                PleaseWaitWindow pleaseWaitWindow = new PleaseWaitWindow()
                {
                    Owner = this.MainWindow,
                    InfoBox = { Text = "Importing Folder..." }
                };
                pleaseWaitWindow.Show();
                MainWindow.IsEnabled = false;
                string mainFolderName = Path.GetFileName(dialog.FileName);
                DirectoryInfo parent = CreateNewFolderForImported(mainFolderName);
                List<string> folders = Directory.GetDirectories(dialog.FileName, "*", SearchOption.AllDirectories).ToList();
                // The picked folder is a comic book too, and MakeComicBooksFromFolders skips it
                // when it holds no files.
                folders.Add(dialog.FileName);
                MakeComicBooksFromFolders(folders, dialog.FileName, parent.FullName);

                ComicBookListInit();
                pleaseWaitWindow.InfoBox.Text = "Files Imported";
                pleaseWaitWindow.CloseModalWindowButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Opens a dialog and splats archived files (cbz, cbr) to
        /// a specified folder for later processing. Supports archiving
        /// as of the writing of this code (see link below). If an
        /// archive is invalid, it will simply fail to import. Folders that
        /// have already been imported (and not yet crawled) are marked with
        /// the IMPORTED/ as the parent folder. The archive itself is unpacked,
        /// leaving any folders with images in place.
        /// </summary>
        /// <supported>
        /// https://sevenzip.osdn.jp/chm/general/formats.htm
        /// </supported>
        public void ImportArchivesClicked(object sender, RoutedEventArgs e)
        {
            string defaultDirectory = Properties.Settings.Default.ComicsDirectory;
            OpenFileDialog openFileDialog = new OpenFileDialog();
            string exts = "Archive files|";
            // Every extension but the last gets a trailing ';'. The last one closes the pattern
            // before the "All files" entry. This assumes SupportedArchives holds at least one
            // entry.
            for (int i = 0; i != SupportedArchives.Count - 1; i++)
            {
                exts += $"*.{SupportedArchives[i]};";
            }
            exts += $"*.{SupportedArchives.Last()}|All files (*)|*.*";
            openFileDialog.Filter = exts;
            openFileDialog.Multiselect = true;
            if (openFileDialog.ShowDialog() != true) return;
            PleaseWaitWindow pleaseWaitWindow = new PleaseWaitWindow();
            pleaseWaitWindow.Owner = this.MainWindow;
            pleaseWaitWindow.InfoBox.Text = "Importing Archives...";
            pleaseWaitWindow.Show();
            MainWindow.IsEnabled = false;
            List<string> archiveFails = new List<string>();
            foreach (string filename in openFileDialog.FileNames)
            {
                // One shared TEMP folder under the comics directory is reused for every archive.
                // It is wiped before and after each archive, so leftovers from one archive never
                // get imported with the next.
                string tempFolder = Path.Combine(defaultDirectory, "TEMP");
                if (Directory.Exists(tempFolder))
                {
                    try
                    {
                        Directory.Delete(tempFolder, true);
                    } catch (IOException)
                    {
                        // Deletion often fails because another process, such as Explorer, has the
                        // folder open. The user gets one chance to release it; a second failure
                        // aborts the rest of the import.
                        if (IOWrapper.GetBooleanAnswer($"Lief needs to delete {tempFolder} to continue. He is having " +
                            $"issues importing archives and it may be because he can't delete the TEMP folder. This " +
                            $"may be caused by you having Windows Explorer open to within the TEMP folder. If so, " +
                            $"please get out of the TEMP folder for a moment and click \"Yes\", or click \"No\" to abort the import."))
                        {
                            try
                            {
                                Directory.Delete(tempFolder, true);
                            } catch (IOException)
                            {
                                pleaseWaitWindow.InfoBox.Text = $"Failed to import archives...";
                                pleaseWaitWindow.CloseModalWindowButton.IsEnabled = true;
                                return;
                            }
                        } else
                        {
                            pleaseWaitWindow.InfoBox.Text = $"Import Aborted";
                            pleaseWaitWindow.CloseModalWindowButton.IsEnabled = true;
                            return;
                        }                        
                    }                    
                };
                string childFolderName = Path.GetFileName(filename);
                string fullFolder = Path.Combine(tempFolder, Path.GetFileNameWithoutExtension(filename));
                Directory.CreateDirectory(fullFolder);
                // The archive is copied, not moved, so the user's original file is kept.
                // ProcessArchiveFiles renames and deletes only the copy.
                File.Copy(filename, Path.Combine(fullFolder, childFolderName));
                // The destination folder under IMPORTED is created before extraction. If a folder
                // with the same name exists, this one gets a " (n)" suffix.
                DirectoryInfo parent = CreateNewFolderForImported(Path.GetFileNameWithoutExtension(filename));
                archiveFails.AddRange(ProcessArchiveFiles(fullFolder));
                // If the archive held no subfolders, its own folder is used as the one comic book.
                // Otherwise only subfolders are listed, and loose files at the top level are not
                // imported.
                List<string> folders = Directory.GetDirectories(fullFolder, "*", SearchOption.AllDirectories).ToList();
                if (folders.Count == 0)
                {
                    folders.Add(fullFolder);
                }
                MakeComicBooksFromFolders(folders, fullFolder, parent.FullName);
                try
                {
                    Directory.Delete(tempFolder, true);
                }
                catch (IOException)
                {
                }
            }
            ComicBookListInit();
            if (archiveFails.Count == 0)
            {
                pleaseWaitWindow.InfoBox.Text = "Archives Imported";
            } else
            {
                pleaseWaitWindow.InfoBox.Text = "Some archives failed:";
                foreach (string fail in archiveFails)
                {
                    pleaseWaitWindow.InfoBox.Text += $"\n    * {fail}";
                }
            }
            pleaseWaitWindow.CloseModalWindowButton.IsEnabled = true;

        }

        /// <summary>
        /// Used elsewhere, this makes comic books out of folders. Comic
        /// books will retain their full name and relative path to the
        /// newParent. Comic Book Folder names are based upon the sub folders
        /// of the copied imported file.
        /// </summary>
        /// <param name="folders">List of folders to iterate over and expand</param>
        /// <param name="originalParent">The base folder for creating relative paths</param>
        /// <param name="newParent">The base folder that will receive the folder structure</param>
        public void MakeComicBooksFromFolders(List<string> folders, string originalParent, string newParent)
        {
            // for every folder populated with artifacts, as we need a
            // config file. note: we allow for the situation where the
            // comic files aren't individual folders, because sometimes that
            // happens.
            foreach (string folder in folders.Where(s =>
            {
                // Folders with no direct files, such as pure parent folders, are skipped, so no
                // empty comic book gets a config.
                return Directory.EnumerateFiles(s).Count() != 0;
            }))
            {
                string childFolderName = Path.GetFileName(folder);
                // The relative path keeps the source layout under the new parent. For example,
                // "src\vol1\ch2" with originalParent "src" becomes "newParent\vol1\ch2", and "src"
                // itself becomes "newParent".
                string folderPath = Path.GetFullPath(folder);
                string originalParentPath = Path.GetFullPath(originalParent);
                string relativePath = folderPath == originalParentPath ? "" : IOWrapper.GetRelativePath(folderPath, originalParentPath);
                DirectoryInfo newFolder = new DirectoryInfo(Path.Combine(newParent, relativePath));
                newFolder.Create();
                ComicConfig config = new ComicConfig();
                config.Name = childFolderName;
                try
                {
                    config.SaveConfigToFile(Path.Combine(newFolder.FullName, (string)Application.Current.Properties["config_filename"]), true);
                } catch (IOException exc)
                {
                    IOWrapper.OutputText($"Failed to save config file: {exc.Message}", false, false);
                    newFolder.Delete(true);
                    // One failed folder removes only its own new folder and stops the whole walk.
                    // Folders already imported earlier in the list stay in place.
                    return;
                } catch (ArgumentException exc)
                {
                    IOWrapper.OutputText($"Failed to save config file: {exc.Message}", false, false);
                    newFolder.Delete(true);
                    return;
                }
                // All files in the folder are passed on. ImportImages skips .json files, and every
                // other file is copied in as a page, whatever its type.
                if (!ImportImages(childFolderName, Directory.GetFiles(folder), newFolder))
                {
                    newFolder.Delete(true);
                    return;
                }
            }
        }

        /// <summary>
        /// Creates a folder to import to under the IMPORTED/ directory,
        /// adding a number to the name if it already exists.
        /// </summary>
        /// <param name="folderName">The name of the folder to create</param>
        public DirectoryInfo CreateNewFolderForImported(string folderName)
        {
            // Imports always land under ComicsDirectory\IMPORTED, whatever folder the user picked.
            DirectoryInfo directoryInfo = new DirectoryInfo(Path.Combine(Properties.Settings.Default.ComicsDirectory, "IMPORTED", folderName));
            if (directoryInfo.Exists)
            {
                // this section is all about guessing the right name
                // for the new folder
                int counter = 1;
                while (Directory.Exists($"{directoryInfo.FullName} ({counter})")) counter++;
                directoryInfo = new DirectoryInfo($"{directoryInfo.FullName} ({counter})");
            }
            directoryInfo.Create();
            return directoryInfo;
        }

        /// <summary>
        /// Checks whether the file ends with one of the supported
        /// archive extensions.
        /// </summary>
        private bool EndsWithSupportedArchiveExtension(string file)
        {
            foreach (string ext in SupportedArchives)
            {
                // This is a plain suffix test with no dot, so a name that only ends in the same
                // letters, such as "foogz", also counts as an archive.
                if (file.EndsWith(ext, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Combines an archive entry name with the extraction folder and
        /// makes sure the result stays within that folder.
        /// </summary>
        private static string CombineWithinFolder(string baseFolder, string entryName)
        {
            string root = Path.GetFullPath(baseFolder);
            // A trailing separator is added so the root "C:\a\b" does not count "C:\a\bc\x" as
            // inside it.
            string rootWithSeparator = root.EndsWith(Path.DirectorySeparatorChar.ToString()) ? root : root + Path.DirectorySeparatorChar;
            // GetFullPath resolves ".." segments, so an entry like "../x.jpg" ends up outside the
            // root and fails the prefix check below.
            string path = Path.GetFullPath(Path.Combine(root, entryName));
            if (!path.StartsWith(rootWithSeparator, StringComparison.OrdinalIgnoreCase))
            {
                // The IOException is caught by ProcessArchiveFiles and recorded as a failure for
                // the whole archive. Entries already extracted from that archive are kept.
                throw new IOException($"Entry {entryName} lies outside the extraction folder");
            }
            return path;
        }

        
        /// <summary>
        /// Extracts files from archives, repeating until no archives are
        /// left. Uses the SevenZipExtractor library so may have odd bugs
        /// you need to get on the internet to resolve.
        /// </summary>
        /// <param name="parentFolder">The folder the archive artifacts live in</param>
        /// <returns>The archives that failed, with their reasons</returns>
        public List<string> ProcessArchiveFiles(string parentFolder)
        {
            List<string> fails = new List<string>();
            // This is false only for the first pass over the archives the user picked. Those are
            // extracted next to themselves, in the folder made for them by ImportArchivesClicked.
            bool extractingNestedArchives = false;
            // repeat on any new archives that have come up until none are left
            List<string> archives = Directory.EnumerateFiles(parentFolder, "*.*", SearchOption.AllDirectories).Where(EndsWithSupportedArchiveExtension).ToList();
            while (archives != null && archives.Count() != 0)
            {
                for (int i = 0; i < archives.Count(); i++)
                {
                    string filename = archives[i];
                    // The .cbr and .cbz files are renamed to .rar and .zip before opening. The new
                    // name is written back into the list, so the delete below removes the renamed
                    // file rather than the old path, which no longer exists.
                    if (Path.GetExtension(filename).ToLower() == ".cbr")
                    {
                        string oldFileName = filename;
                        filename = Path.ChangeExtension(filename, "rar");
                        File.Move(oldFileName, filename);
                        archives[i] = filename;
                    }
                    if (Path.GetExtension(filename).ToLower() == ".cbz")
                    {
                        string oldFileName = filename;
                        filename = Path.ChangeExtension(filename, "zip");
                        File.Move(oldFileName, filename);
                        archives[i] = filename;
                    }
                    try
                    {
                        using (var archiveFile = new ArchiveFile(filename))
                        {
                            // first confirm that the folder does not already exist
                            // and add new names if necessary
                            for (int j = 0; j != archiveFile.Entries.Count; j++)
                            {
                                Entry entry = archiveFile.Entries[j];
                                if (entry.IsFolder)
                                {
                                    string path;
                                    // if it's not the first run, this folder is also an archive
                                    // and when extracted, it will create its own subfolder. Thus, we need to
                                    // stick this newly-opened archive into its own subfolder to keep the archives separated out.
                                    if (extractingNestedArchives)
                                    {
                                        path = CombineWithinFolder(Path.Combine(Directory.GetParent(filename).FullName, Path.GetFileNameWithoutExtension(filename)), entry.FileName);
                                    }
                                    else
                                    {
                                        path = CombineWithinFolder(Directory.GetParent(filename).FullName, entry.FileName);
                                    }
                                    if (Directory.Exists(path))
                                    {
                                        int counter = 1;
                                        while (Directory.Exists($"{path} ({counter})")) counter++;
                                        // The existing folder is moved out of the way, and the new
                                        // entry takes the original name. For example, an existing
                                        // "ch1" becomes "ch1 (1)" when "ch1 (1)" is free.
                                        Directory.Move(path, $"{path} ({counter})");
                                    }
                                }
                            }
                            // extract stuff as normal now
                            for (int j = 0; j != archiveFile.Entries.Count; j++)
                            {
                                Entry entry = archiveFile.Entries[j];
                                if (!entry.IsFolder)
                                {
                                    string path;
                                    // if it's not the first run, this folder is also an archive
                                    // and when extracted, it will create its own subfolder. Thus, we need to
                                    // stick this newly-opened archive into its own subfolder to keep the archives separated out.
                                    if (extractingNestedArchives)
                                    {
                                        path = CombineWithinFolder(Path.Combine(Directory.GetParent(filename).FullName, Path.GetFileNameWithoutExtension(filename)), entry.FileName);
                                    }
                                    else
                                    {
                                        path = CombineWithinFolder(Directory.GetParent(filename).FullName, entry.FileName);
                                    }
                                    // Parent folders are created for every file entry, because an
                                    // archive may list files without listing their folder entries.
                                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                                    entry.Extract(path);
                                }
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        fails.Add($"{Path.GetFileName(filename)} : {exc.Message}");
                    }
                    // Clears read-only or other attributes before deleting, since File.Delete
                    // throws on a read-only file. The archive is deleted even when extraction
                    // failed, so the while loop cannot pick it up again and spin forever on a bad
                    // archive.
                    File.SetAttributes(filename, FileAttributes.Normal);
                    File.Delete(filename);
                }
                // Re-scans the whole tree so that archives nested inside the archives just
                // extracted are found. The loop ends only when a scan finds no file with a
                // supported extension.
                archives = Directory.EnumerateFiles(parentFolder, "*.*", SearchOption.AllDirectories).Where(EndsWithSupportedArchiveExtension).ToList();
                // From the second pass on, every archive found was itself unpacked from an
                // archive. Its entries go into a subfolder named after it, so sibling nested
                // archives cannot mix their pages.
                extractingNestedArchives = true;
            }
            return fails;
        }
    }
}

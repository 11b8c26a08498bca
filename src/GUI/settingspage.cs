/*
 * Runs the settings page. On each load it fills the font-size lists, check boxes and text fields
 * from Properties.Settings.Default and rebuilds the package list in the About section. Edits stay
 * in the controls until the back button calls ApplyFields. That method checks the directory, fade
 * time and crawl limit, writes the settings, and runs the style and cache refreshes before the
 * main menu is shown. ResetToDefaultSettings writes fixed defaults, runs the same refreshes,
 * reloads the controls, and persists the values only if the user agrees. The folder picker changes
 * only the directory text box and leaves the setting itself to ApplyFields.
 */
using Lief.Crawler;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Lief.GUI {
  /// <summary>
  /// Interaction logic for SettingsPage.xaml
  /// </summary>
  public partial class SettingsPage : Page
  {
    /// <summary>
    /// Cast once when the page is built, so the application's main window must already be a
    /// MainWindow by then.
    /// </summary>
    private MainWindow MainWindow { get; set; }
           = (MainWindow)Application.Current.MainWindow;

    public SettingsPage()
    {
      InitializeComponent();
      // Clears the shared "output_object" application property as soon as the page is constructed,
      // before it loads.
      Application.Current.Properties[
        "output_object"] = null;
      // Loaded can fire again when the page is shown again, so the controls are refilled from the
      // current settings each time, not only once.
      Loaded += (o, s) => {
        InitFields();
        Keyboard.Focus(SettingsExpando);
        CopyrightTextBlock.Text = "Lief Version 1.0 Copyright 2017 Sam Carter"
          + "\nRequests and feedback (much appreciated): sam.carter@mail.example"
          + "\n\nThe following expresses my wishes on the matter of copyright. "
          + "\n\nIf you have the source code for Lief, you have my permission to "
          + "do with it as you please. If you lift a substantial portion of code from "
          + "him (such as the crawler engine), please give my vain self some credit - "
          + "even if that's just in the form of a code comment. If you edit and/ or "
          + "redistribute Lief in any way, please make it clear that your version "
          + "is different, but forked from, Lief (if that is indeed the case). If "
          + "money is being made from Lief or derivatives of my work, it would be cool "
          + "if some of that profit made its way to your favourite webcomic authors."
          + "\n\nLief is in a super alpha stage (only a few people have tried to break "
          + "it so far), and you should have received him for free (if you've paid for "
          + "him, you've been duped), so here is a bit of laywer speak: I give him to "
          + "you \"as is\", without warranty of any kind, express or implied, including "
          + "but not limited to the warranties of merchantability, fitness for a "
          + "particular purpose and noninfringement. I shall not be liable for any "
          + "claim, damages or other liability, whether in an action of contract, tort "
          + "or otherwise, arising from, out of or in connection with the software or "
          + "the use or other dealings in the software.";

        Preamble.Text = "I'd like to dedicate some space to the packages that I've used "
          + "in making Lief. Without the work that these people put in, I'd have had a "
          + "much harder time bringing my own creation to life. I've included links to "
          + "the project URLs (just click the header for each package to open in your "
          + "browser), but these are all available directly from NuGet if you're working "
          + "in Visual Studio.";
        // Only the preamble stays from an earlier load, so the packages are not listed twice.
        AboutStack.Children.RemoveRange(1, AboutStack.Children.Count - 1);
        // Each call appends two elements, a clickable name header and its description, after the
        // preamble that stays at index 0.
        AddPackageToAboutStack(AboutStack.Children,
          "CsQuery", "https://github.com/jamietre/CsQuery/",
          "James Treworgy\nAlthough CsQuery is capable of much, much more, it "
          + "specifically allows me to select parts of a html page using CSS Selectors "
          + "and that alone is very helpful.");
        AddPackageToAboutStack(AboutStack.Children,
          "Fody", "https://github.com/Fody/Fody",
          "Simon Cropp\nI use this, with the Costura add-in "
          + "(https://github.com/Fody/Costura, by the same author) to bind all my code and "
          + "resources and the libraries I used into one executable, which makes Lief a very "
          + "portable program.");
        AddPackageToAboutStack(AboutStack.Children,
          "Json.NET", "http://www.newtonsoft.com/json",
          "James Newton-King\nI use this to handle the input and output of json "
          + "files - i.e. configuration files and comic page metadata files.");
        AddPackageToAboutStack(AboutStack.Children,
          "SevenZipExtractor", "https://github.com/adoconnection/SevenZipExtractor",
          "Alexander Selishchev\nI use this to handle importing archives, such "
          + "as '.cbr' and 'zip' files.");
        AddPackageToAboutStack(AboutStack.Children,
          "WindowsAPICodePack-Core", "https://github.com/aybe/Windows-API-Code-Pack-1.1",
          "Aybe (originally by the MSDN team)\nI use this with "
          + "WindowsAPICodePack-Shell to display a folder browser dialogue (instead of "
          + "the shitty default one). These packs disappeared a while ago, but developers "
          + "like Aybe have uploaded them, so you can get them from NuGet.");
        AddPackageToAboutStack(AboutStack.Children,
          "Special Thanks", "https://www.google.com",
          "I'd be remiss to not mention the many people whose questions, answers "
          + "and discussions posted around the web continue to help me with the panoply of "
          + "miscellaneous (though not insignificant) problems I face every time I sit "
          + "down to write code.");
        // Returns the view to the top after the About content has been rebuilt.
        MainScroller.ScrollToTop();
      };
    }

    /// <summary>
    /// Adds one package entry to the given collection: a styled name header that opens the URL on
    /// mouse down, then its description.
    /// </summary>
    private void AddPackageToAboutStack (UIElementCollection children, string name,
                                         string url, string description)
    {
      var namebox = new TextBlock();
      namebox.Style = (Style)Application.Current.Resources["TextStyle"];
      namebox.Margin = new Thickness(0, 15, 0, 0);
      namebox.Text = name;
      namebox.ToolTip = "Click here to go to " + url;
      namebox.MouseDown += (o, e) => {
        // Process.Start on a URL hands it to the shell, which opens it in the default handler.
        Process.Start(url);
      };
      children.Add(namebox);
      // A read-only, borderless, transparent TextBox keeps the look of plain text but lets the
      // user select and copy the description.
      var descbox = new TextBox();
      descbox.Style = (Style)Application.Current.Resources["TextStyle02"];
      descbox.Margin = new Thickness(0, 0, 0, 5);
      descbox.Background = Brushes.Transparent;
      descbox.BorderThickness = new Thickness(0);
      descbox.IsReadOnly = true;
      descbox.TextWrapping = TextWrapping.Wrap;
      descbox.Text = description;
      children.Add(descbox);
    }

    /// <summary>
    /// Button handler that puts every listed setting back to a fixed default, refreshes styles and
    /// the global cache, and reloads the controls so they show the defaults.
    /// </summary>
    private void ResetToDefaultSettings (object o, RoutedEventArgs e)
    {
      Properties.Settings.Default.ComicsDirectory = ".";
      Properties.Settings.Default.VerboseMode = true;
      Properties.Settings.Default.CrawlFailureLimit = 10;
      Properties.Settings.Default.SaveUserConfig = false;
      Properties.Settings.Default.ComicFadeTime = 1.0;
      Properties.Settings.Default.H1 = 30;
      Properties.Settings.Default.H2 = 20;
      Properties.Settings.Default.H3 = 15;
      Properties.Settings.Default.ComicDetailsFontSize = 20;
      Properties.Settings.Default.ConsoleFontSize = 15;
      Properties.Settings.Default.ReadDetailsAny = true;
      Properties.Settings.Default.ReadDetailsAuthors = true;
      Properties.Settings.Default.ReadDetailsName = true;
      Properties.Settings.Default.ReadDetailsURL = true;
      Properties.Settings.Default.ReadFilterRead = false;
      Properties.Settings.Default.ReadHideBorders = false;
      Properties.Settings.Default.ReadHideScroll = false;
      Properties.Settings.Default.ReadSaveRead = false;
      Properties.Settings.Default.FavouritesDirectory = "./Favourites";
      SkinHandler.UpdateStyles();
      Lief.Crawler.IOWrapper.UpdateGlobalCache();
      // Reloads the controls from the new values; otherwise a later ApplyFields would write the
      // old control values back over the defaults.
      InitFields();
      // The defaults are already active for this session either way; this answer only decides
      // whether they are also persisted.
      if(Lief.Crawler.IOWrapper.GetBooleanAnswer("Save Default Settings?")) {
        Properties.Settings.Default.Save();
      }
    }

    /// <summary>
    /// Fills every control from the stored settings. The five size lists are cleared first, so
    /// repeated loads do not duplicate their items.
    /// </summary>
    private void InitFields()
    {
      int minsize = 8;
      SettingsH1Field.Items.Clear();
      SettingsH2Field.Items.Clear();
      SettingsH3Field.Items.Clear();
      SettingsDetailsSizeField.Items.Clear();
      SettingsConsoleSizeField.Items.Clear();
      // The loop counter is a double so each item is a boxed double. ApplyFields relies on this,
      // because unboxing an int item with (double) would throw. The lists hold sizes 8 to 74,
      // which is 67 entries.
      for(double i = minsize; i < 75; ++i) {
        SettingsH1Field.Items.Add(i);
        SettingsH2Field.Items.Add(i);
        SettingsH3Field.Items.Add(i);
        SettingsDetailsSizeField.Items.Add(i);
        SettingsConsoleSizeField.Items.Add(i);
      }
      // The list starts at minsize, so index = size − 8. For example, H1 = 30 selects index 22.
      // The (int) cast truncates, so 30.7 also gives 22.
      SettingsH1Field.SelectedIndex =
        (int)Properties.Settings.Default.H1 - minsize;
      SettingsH2Field.SelectedIndex =
        (int)Properties.Settings.Default.H2 - minsize;
      SettingsH3Field.SelectedIndex =
        (int)Properties.Settings.Default.H3 - minsize;
      SettingsDetailsSizeField.SelectedIndex =
        (int)Properties.Settings.Default.ComicDetailsFontSize - minsize;
      SettingsConsoleSizeField.SelectedIndex =
        (int)Properties.Settings.Default.ConsoleFontSize - minsize;
      SettingsVerboseModeField.IsChecked =
        Properties.Settings.Default.VerboseMode;
      SettingsSaveUserConfigField.IsChecked =
        Properties.Settings.Default.SaveUserConfig;
      SettingsComicsDirectoryField.Text =
        Properties.Settings.Default.ComicsDirectory;
      // ToString and the later Double.Parse both use the current culture, so the shown text parses
      // back the same way.
      SettingsFadeInTimeField.Text =
        Properties.Settings.Default.ComicFadeTime.ToString();
      SettingsCrawlLimitField.Text =
        Properties.Settings.Default.CrawlFailureLimit.ToString();
    }

    /// <summary>
    /// Copies the control values into the settings and checks the free-text fields. A field that
    /// fails to parse leaves its setting unchanged and is reported through IOWrapper.OutputText.
    /// </summary>
    private void ApplyFields()
    {
      Properties.Settings.Default.H1 =
        (double)SettingsH1Field.SelectedItem;
      Properties.Settings.Default.H2 =
        (double)SettingsH2Field.SelectedItem;
      Properties.Settings.Default.H3 =
        (double)SettingsH3Field.SelectedItem;
      Properties.Settings.Default.ComicDetailsFontSize =
        (double)SettingsDetailsSizeField.SelectedItem;
      Properties.Settings.Default.ConsoleFontSize =
        (double)SettingsConsoleSizeField.SelectedItem;
      // IsChecked is a bool?, and the cast takes it as a plain bool.
      Properties.Settings.Default.VerboseMode =
        (bool)SettingsVerboseModeField.IsChecked;
      Properties.Settings.Default.SaveUserConfig =
        (bool)SettingsSaveUserConfigField.IsChecked;
      var dir = SettingsComicsDirectoryField.Text;
      // For a missing folder, the user either creates it or falls back to "." (the working
      // directory), as when it cannot be created.
      if(!Directory.Exists(dir)) {
        if(IOWrapper.GetBooleanAnswer("The current comics directory is " +
          "set as " + dir + "\n" + "This folder does not exist. Create now?" +
          "\n(Defaults to installation directory)")) {
          // If creation fails, the exception message is shown and "." is stored in place of the
          // typed path.
          try { Directory.CreateDirectory(dir); }
          catch (Exception e) { IOWrapper.OutputText(
            String.Format("Error creating \"{0}\": {1}", dir, e.Message)); dir = "."; } }
        else { dir = "."; }
      }
      Properties.Settings.Default.ComicsDirectory = dir;
      // For example, "abc" in the fade time field is reported and the previous ComicFadeTime
      // stays.
      try { Properties.Settings.Default.ComicFadeTime =
        Double.Parse(SettingsFadeInTimeField.Text); }
      catch (Exception e) { IOWrapper.OutputText(
        String.Format("Error parsing \"{0}\": {1}",
        SettingsFadeInTimeField.Text,e.Message)); }
      try {
        var limit =int.Parse(SettingsCrawlLimitField.Text);
        // A negative limit is stored as int.MaxValue, so −1 means practically no limit, while 0 is
        // kept as 0. Text that is not an integer or is out of int range lands in the catch, and
        // the old limit stays.
        if(limit<0) limit = int.MaxValue;
        Properties.Settings.Default.CrawlFailureLimit = limit; }
      catch (Exception e) { IOWrapper.OutputText(
        String.Format("Error parsing \"{0}\": {1}",
        SettingsCrawlLimitField.Text, e.Message)); }
      // The same two refresh calls as in ResetToDefaultSettings follow the writes, so they run on
      // the new values.
      SkinHandler.UpdateStyles();
      Lief.Crawler.IOWrapper.UpdateGlobalCache();
    }

    /// <summary>
    /// Opens a folder picker that starts at the current comics directory, resolved to an absolute
    /// path against the working directory. Cancelling leaves the text box as it was.
    /// </summary>
    public void GetComicsDirectory (object sender, RoutedEventArgs e)
    {
      using(var dialog = new CommonOpenFileDialog()) {
        dialog.InitialDirectory = new DirectoryInfo(Properties.Settings.Default.ComicsDirectory).FullName;
        dialog.IsFolderPicker = true;
        if (dialog.ShowDialog() != CommonFileDialogResult.Ok) { return; }
        // Picking the working directory itself is stored as "." rather than its absolute path,
        // matching the default value.
        if(dialog.FileName == new DirectoryInfo(".").FullName) {
          SettingsComicsDirectoryField.Text = ".";
          return;
        }
        SettingsComicsDirectoryField.Text = dialog.FileName;
      }
    }

    /// <summary>
    /// Applies the edits before the page is replaced; without this, changes made on the page would
    /// be lost on navigation.
    /// </summary>
    public void BackButtonClicked (object sender, RoutedEventArgs e)
    {
      ApplyFields();
      MainWindow.ChangeContent(this, new MainMenuPage());
    }
  }
}

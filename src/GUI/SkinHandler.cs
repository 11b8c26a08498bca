using System.Windows;
using Lief.Properties;

namespace Lief.GUI
{
    /// <summary>
    /// Puts the font-size settings into the application's resources, where the styles in App.xaml,
    /// the main menu and the crawl console read them as dynamic resources.
    /// </summary>
    public static class SkinHandler
    {
        public static void UpdateStyles()
        {
            ResourceDictionary resources = Application.Current.Resources;
            resources["H1"] = Settings.Default.H1;
            resources["H2"] = Settings.Default.H2;
            resources["H3"] = Settings.Default.H3;
            resources["ComicDetailsFontSize"] = Settings.Default.ComicDetailsFontSize;
            resources["ConsoleFontSize"] = Settings.Default.ConsoleFontSize;
        }
    }
}

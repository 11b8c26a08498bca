/**************************************************************
 * File: ComicConfig.cs
 * Date last modified: 28/11/18.
 * Description: Defines what constitutes a valid ComicConfig i.e. a series of Comics.
 **************************************************************/

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using CsQuery;

namespace Lief.Crawler
{
    public class ComicConfig
    {
        public string Authors { get; set; } = "";
        public string Name { get; set; } = "";
        public string NextAnchorSelector { get; set; } = "";
        public List<string> StartURLList { get; set; } = new List<string>();
        public string ImageSelector { get; set; } = "";
        public string ImageAttribute { get; set; } = "";
        public string FirstPageNextAnchorSelector { get; set; } = "";
        public string AnchorSelector { get; set; } = "";
        public string ReplacementExtension { get; set; } = "";
        public Dictionary<string, string> Cookies = new Dictionary<string, string>();
        public List<string> StringsForbiddenInImageURL { get; set; } = new List<string>();
        public List<string> StringsRequiredInImageURL { get; set; } = new List<string>();
        public string StopURL { get; set; } = "";
        public List<ConfigLevelSelector> UserSelectors { get; set; } = new List<ConfigLevelSelector>();
        public DateTime LastRead { get; set; } 
        public int DefaultTransitionDelay { get; set; } // Default transition delay (in ms)
        public int DefaultScrollDelay { get; set; } // Default scroll delay (in ms)
        public bool FirstPageNextAnchorSelectorAppliesToAll { get; set; } // Whether this anchor selector should be applied for every page instead of just the first. Setting to false can be faster.
        public bool GetAllMatchingImages { get; set; } // Some Comics have two matching images and the user may wish to see both.
        public bool JoinImages { get; set; } // Some Comics are divided among two vertical images
        public bool RandomiseByDefault { get; set; }
        public bool FillToWidthByDefault { get; set; }
        /// <summary>
        /// Nullable so that "not yet computed" can be told apart from 0, which means no comic
        /// found.
        /// </summary>
        public int? CardinalTracker { get; set; } // The greatest cardinal ID found so far during a crawl. Also used for ReadPages.
        public bool ShouldSerializeCardinalTracker()
        {
            return false;
        } // Only used for Crawling, don't display elsewhere
        public string NextURL { get; set; } // The URL of the next comic to process during crawl
        public bool ShouldSerializeNextURL()
        {
            return false;
        }
        public string CurrentURL { get; set; } // The URL of the comic currently being processed, or else the greatest Cardinal URL processed so far.
        public bool ShouldSerializeCurrentURL()
        {
            return false;
        }
        public DirectoryInfo PathToFolder { get; set; } // Not to be serialized in JSON
        public bool ShouldSerializePathToFolder()
        {
            return false;
        }
        public string RelativePathToFolder { get; set; } // Path relative to comics directory
        public bool ShouldSerializeRelativePathToFolder()
        {
            return false;
        }

        public CQ CQHTML { get; set; }

        public bool ShouldSerializeCQHTML()
        {
            return false;
        }

        /// <summary>
        /// Checks only the fields needed to start a crawl. An empty NextAnchorSelector is allowed,
        /// but null is not.
        /// </summary>
        public bool CheckValidForCrawling()
        {
            // First column is mandatory in JSON
            return
            (
                (this.Name != null)
                && (this.Name != "")
                && (this.NextAnchorSelector != null)
                && (this.ImageSelector != null)
                && (this.ImageSelector != "")
                && (this.StartURLList != null)
                && (this.StartURLList.Count > 0)
            );
        }

        /// <summary>
        /// Throws IOException if the user declines to overwrite, so callers must handle it. The
        /// prompt appears only in verbose mode and when not silent.
        /// </summary>
        public void SaveConfigToFile(string file, bool silently = false)
        {
            // Creates a blank file for serialization if none exists, prompts for overwrite if one does.
            if (!File.Exists(file))
            {
                using (File.Create(file)) {}
            }
            else
            {
                if (Properties.Settings.Default.VerboseMode && !silently)
                {
                    if (!IOWrapper.GetBooleanAnswer($"Config file for <{Name}> already exists. Overwrite?"))
                    {
                        throw new IOException("Unable to save config file.\n");
                    }
                }
            }

            // Serialize the ComicConfig
            IOWrapper.Dump(file, this);
            if (!silently)
            {
                IOWrapper.OutputText("Config file saved successfully.\n");
            }
        }

        /// <summary>
        /// Returns the highest CardinalID and the page URL for it. A missing or unreadable details
        /// file gives (0, defaultStartUrl).
        /// </summary>
        public static Tuple<int, string> GetMaxComicDetails(string jsonFilename, string defaultStartUrl="")
        {
            // Maximum detected Cardinal ID in the comics directory, so that Crawling can update CardinalTracker to continue where it left off
            int max = 0;
            string currURL = defaultStartUrl;
            List<Comic> cachedComics;

            try
            {
                cachedComics = IOWrapper.Load<List<Comic>>(jsonFilename) ?? new List<Comic>();
            }
            catch (IOException)
            {
                cachedComics = new List<Comic>();
            }

            // Find the highest Cardinal ID, which will be the idx of the Comic with the most recent date
            foreach (Comic cachedComic in cachedComics)
            {
                // Strictly greater, so the first comic with the highest ID wins. A comic with a
                // null TopLevelURL keeps the previously found URL.
                if (cachedComic.CardinalID > max)
                {
                    max = cachedComic.CardinalID;
                    if (cachedComic.TopLevelURL != null)
                    {
                        currURL = cachedComic.TopLevelURL;
                    }
                }
            }

            return new Tuple<int, string>(max, currURL ?? defaultStartUrl);
        }

        public static ComicConfig LoadConfigFromFile(string file, bool allowMissingData=false)
        {
            // Updates ComicConfig to have non-serialized details which may have changed, e.g. folder location 
            string folderPath = Path.GetDirectoryName(file);
            ComicConfig config = IOWrapper.Load<ComicConfig>(file);

            // Tidy up the user selectors if they contain invalid entries
            int index = 0;
            // Uses an index instead of foreach, so invalid selectors can be removed while looping.
            // The index only advances when nothing is removed.
            while (index < config.UserSelectors.Count)
            {
                var selector = config.UserSelectors[index];
                if (!selector.Valid)
                {
                    IOWrapper.OutputText("Skipped user selector when loading.\n");

                    config.UserSelectors.Remove(selector);
                }
                else
                {
                    index++;
                }
            }

            config.PathToFolder = new DirectoryInfo(folderPath);
            // The "$\" prefix marks the path as relative to the comics directory.
            config.RelativePathToFolder = @"$\" 
                                          + IOWrapper.GetRelativePath(config.PathToFolder.FullName, Path.GetFullPath(Properties.Settings.Default.ComicsDirectory));
            if (config.ImageAttribute == "")
            {
                config.ImageAttribute = "src"; // if not given just use src
            }

            // Obtains a Cache based on comic_details_filename
            if (!allowMissingData)
            {
                if (!config.CheckValidForCrawling())
                {
                    throw new ArgumentException("Value missing for mandatory property");
                }

                // NextURL in JSON is no longer required, as it is generated programmatically
                List<string> tempStartURLList = new List<string>();
                // A URL containing '^' expands into several start URLs, so the first entry should
                // be the gallery's main URL, since crawl position defaults to it.
                foreach (var startURL in config.StartURLList)
                {
                    if (startURL.Contains('^'))
                    {
                        tempStartURLList.AddRange(IOWrapper.GenerateListFromURLPattern(startURL));
                        // The assumption being made here is that, if specifying multiple URLs, the name of the Gallery is listed FIRST 
                    }
                    else
                    {
                        tempStartURLList.Add(startURL);
                    }
                }

                config.StartURLList = tempStartURLList;

                Tuple<int, string> maxComicDetails =
                    GetMaxComicDetails(
                        Path.Combine(folderPath,
                            (string) Application.Current.Properties["comic_details_filename"]),
                        config.StartURLList.First());
                // An ID of 0 means no comics exist yet, so the crawl starts at the first start
                // URL. Otherwise it resumes from the newest comic's page.
                if (maxComicDetails.Item1 == 0) // No comic has been found
                {
                    config.CardinalTracker = 0;
                    config.CurrentURL = config.StartURLList.First();
                }
                else // A comic has been found
                {
                    config.CardinalTracker = maxComicDetails.Item1;
                    config.CurrentURL = maxComicDetails.Item2;
                }
            }

            return config;
        }
    }
}

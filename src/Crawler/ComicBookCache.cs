/**************************************************************
 * File: ComicBookCache.cs
 * Date last modified: 29/11/18.
 * Description: Defines a cache to store comics in, allowing for speedier
 * loading times if the whole ComicConfig needs to be loaded.
 **************************************************************/

using System.Collections.Generic;

namespace Lief.Crawler
{
    /// <summary>
    /// Holds a series' config with its loaded comics, so a series does not need to be reloaded from
    /// disk each time.
    /// </summary>
    public class ComicBookCache
    {
        public ComicConfig Config { get; set; }
        public List<Comic> Comics { get; set; }
        /// <summary>
        /// One flag per custom selector, all true by default. The count is taken from the first
        /// comic.
        /// </summary>
        public List<bool> CustomSelectorsVisibilityBitset { get; set; } // Whether or not a custom selector is shown is stored in ReadPage, but I need to generate a default
        public int NumberOfReadComic { get; set; }

        public ComicBookCache(ComicConfig config, List<Comic> comics)
        {
            Config = config;
            Comics = comics;
            InitialiseSelectorVisibilityBitset();
            NumberOfReadComic = 0;
            foreach (var comic in Comics)
            {
                if (comic.HasBeenRead)
                {
                    NumberOfReadComic++;
                }
            }
        }

        public void InitialiseSelectorVisibilityBitset()
        {
            // Left untouched when there are no comics, so it can be null until a crawl fills
            // Comics and this is called again.
            if (Comics != null && Comics.Count > 0) // If specifying custom selectors before crawling, must still initialise this since the crawl comes later
            {
                CustomSelectorsVisibilityBitset = new List<bool>();
                for ( int i=0; i < Comics[0].ComicSelectors.Count; i++)
                {
                    CustomSelectorsVisibilityBitset.Add(true);
                }
            }
        }

        /// <summary>
        /// Must be called after HasBeenRead changes, because the count is not kept in sync
        /// automatically.
        /// </summary>
        public void UpdateNumberOfReadComics()
        {
            NumberOfReadComic = 0;
            foreach (var comic in Comics)
            {
                if (comic.HasBeenRead)
                {
                    NumberOfReadComic++;
                }
            }
        }

        public ComicBookCache()
        {
            Config = null;
            Comics = null;
            CustomSelectorsVisibilityBitset = null;
            NumberOfReadComic = 0;
        }
    }
}

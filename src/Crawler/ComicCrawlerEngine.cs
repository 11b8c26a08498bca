using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using CsQuery;

namespace Lief.Crawler
{
    /// <summary>
    /// Crawls one comic's pages in batches, turning matched images into Comic objects and saving
    /// them; the cancellation token is checked only between configs in AutoUpdate.
    /// </summary>
    public class ComicCrawlerEngine
    {
        private CancellationToken CancelToken { get; set; }

        /// <summary>
        /// constructor that allows you to pass along a cancellation token
        /// </summary>
        /// <param name="cancelToken">cancellation token that can cancel the thread that this crawler engine runs on</param>
        public ComicCrawlerEngine(CancellationToken cancelToken)
        {
            CancelToken = cancelToken;
        }

        /// <summary>
        /// constructor that creates an empty token
        /// </summary>
        public ComicCrawlerEngine()
        {
            CancelToken = new CancellationToken();
        }

        /// <summary>
        /// Gets the next url specified by the comic configs start urls list, returns null if not
        /// </summary>
        /// <param name="config">comic's config</param>
        /// <param name="currentBatch">comics that are currently being saved, should be an empty list if none</param>
        /// <returns></returns>
        private string GetNextStartPage(ComicConfig config, List<Comic> currentBatch)
        {
            // Returns the start URL after the last one already crawled, or null when the list is
            // used up.
            int startURLListPosition;
            // With no next-anchor selector each start URL is a single page, so the next one is
            // simply the entry after the current URL.
            if (config.NextAnchorSelector == "")
            {
                // A current URL not found in StartURLList gives -1 and ends the crawl instead of
                // restarting at index 0.
                int pos = config.StartURLList.IndexOf(config.CurrentURL);
                if (pos == -1) // if it's not in the list
                {
                    return null;
                }
                startURLListPosition = pos + 1;
            }
            else
            {
                // The cache is reloaded from disk so that comics saved in earlier batches count
                // when finding how far the start list has already been crawled.
                IOWrapper.UpdateGlobalCache();
                List<ComicBookCache> comicCache = (List<ComicBookCache>) Application.Current.Properties["comic_cache"];
                // Comics from the batch in progress are added too, because they are not saved to
                // disk yet.
                List<Comic> comics = new List<Comic>(currentBatch);
                foreach (ComicBookCache comicBookCache in comicCache)
                {
                    if (config.PathToFolder.FullName != comicBookCache.Config.PathToFolder.FullName) continue;
                    comics.AddRange(comicBookCache.Comics ?? new List<Comic>()); // no details file yet means no comics
                    break;
                }
                if (comics == null)
                {
                    startURLListPosition = 0;
                }
                else
                {
                    // A placeholder holding the current URL makes the current start page count as
                    // visited even before it yields any comic.
                    Comic blank = new Comic {TopLevelURL = config.CurrentURL};
                    comics.Add(blank);
                    startURLListPosition = 1;
                    // The scan runs from the end of the list and stops at the first start URL that
                    // matches a known comic, so the resume point is just after the furthest start
                    // page reached. Index 0 is never checked, so with no match the result stays 1,
                    // the second entry. For example, a 5-entry list with comics from entry 3 gives
                    // position 4.
                    for (int i = config.StartURLList.Count - 1; i != 0 && startURLListPosition == 1; i--)
                    {
                        string topLevelURL = config.StartURLList[i];
                        foreach (Comic comic in comics)
                        {
                            if (comic.TopLevelURL != topLevelURL) continue;
                            startURLListPosition = i + 1;
                            break;
                        }
                    }
                }
            }

            // Past the end of the list means every start page has been crawled.
            if (startURLListPosition >= config.StartURLList.Count)
            {
                return null;
            }

            return config.StartURLList[startURLListPosition];
        }

        /// <summary>
        /// Updates the URL in the config with the new up following the next anchor selector
        /// </summary>
        /// <param name="config">config for the comic</param>
        /// <param name="firstTime">used to select a different first page anchor selector</param>
        /// <param name="lastTime">for outputting info</param>
        /// <returns>returns if the url was changed or not</returns>
        private bool UpdateURL(ComicConfig config, bool firstTime = false, bool lastTime = false)
        {
            // Moves config to the next page by following the next anchor on the current page and
            // loads its HTML; returns false when there is nothing further to follow.
            if (config.NextAnchorSelector == "")
            {
                return false; // no update method, can't update
            }

            CQ next;
            // The first-page selector is used on the first start URL, or on any start URL when
            // FirstPageNextAnchorSelectorAppliesToAll is set; every other page uses
            // NextAnchorSelector.
            if (config.FirstPageNextAnchorSelector != "" &&
                (config.StartURLList.First() == config.CurrentURL ||
                 (config.FirstPageNextAnchorSelectorAppliesToAll && config.StartURLList.Contains(config.CurrentURL))))
            {
                // if the url is in the start urls list and either it's the first url or the first next anchor selector applies to all,
                next = config.CQHTML[config.FirstPageNextAnchorSelector];
            }
            else
            {
                next = config.CQHTML[config.NextAnchorSelector];
            }

            if (next.Length == 0)
            {
                if (!lastTime)
                {
                    IOWrapper.OutputText("Ran out of pages\n", true);
                }
                return false;
            }

            // NextURL is set before the stop check, so it points at the following page even when
            // the crawl ends at the stop URL.
            config.NextURL = UrlJoinWithBaseConsideration(config.CurrentURL, next[0].GetAttribute("href"), config.CQHTML);

            // The stop URL itself has already been processed by this point; the check only stops
            // the crawl from moving past it.
            if (config.CurrentURL == config.StopURL)
            {
                if (!lastTime)
                {
                    IOWrapper.OutputText($"Reached stop url: {config.StopURL}\n", true);
                }
                return false;
            }

            // A next link that points back at the current page, or only at "#" added to it, is
            // treated as the last page, which keeps the crawl from looping on one page.
            if (config.CurrentURL == config.NextURL || config.CurrentURL + "#" == config.NextURL)
            {
                if (!lastTime)
                {
                    IOWrapper.OutputText("Ran out of pages\n", true);
                }
                return false;
            }

            config.CurrentURL = config.NextURL;
            // CurrentURL has already moved on, so a false return caused by a failed download still
            // leaves config pointing at the page that could not be loaded.
            config.CQHTML = IOWrapper.GetCQ(config.CurrentURL, config.Cookies);
            if (config.CQHTML == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks if a base must be considered before joinin
        /// </summary>
        /// <param name="currentUrl"></param>
        /// <param name="relativePath"></param>
        /// <param name="queryInfo">CQ object for the current URL</param>
        /// <returns></returns>
        private static string UrlJoinWithBaseConsideration(string currentUrl, string relativePath, CQ queryInfo)
        {
            // A <base href> in the page head overrides the page URL when resolving relative links,
            // as in a browser.
            string baseUrl;
            if (queryInfo.Select("head base").Count() != 0 && queryInfo.Select("head base")[0].HasAttribute("href"))
            {
                baseUrl = queryInfo.Select("head base")[0].Attributes["href"];
            }
            else
            {
                baseUrl = currentUrl;
            }
            return IOWrapper.URLJoin(baseUrl, relativePath);
        }

        /// <summary>
        /// Given a html tree, attempts to find and save comic images from the html tree
        /// </summary>
        /// <param name="config">all the information needed to retrieve and save comics</param>
        /// <returns>list of comics if at least one was found, null otherwise</returns>
        public static List<Comic> ProcessPageForComics(ComicConfig config)
        {
            // Downloads each image matched by ImageSelector and builds one Comic per image, or a
            // single Comic when JoinImages is set. Returns null rather than an empty list when
            // nothing was saved.
            List<Comic> comics = new List<Comic>();
            CQ comicImageNodes = config.CQHTML.Select(config.ImageSelector);

            // Any selector match counts here; the forbidden and required URL strings are applied
            // later, per image.
            if (comicImageNodes?.Length == 0)
            {
                IOWrapper.OutputText($"{config.ImageSelector} failed to select an image\n");
                return null;
            }

            if (!config.GetAllMatchingImages)
            {
                // Only the first match is kept unless every matching image is wanted.
                comicImageNodes = comicImageNodes.First();
            }

            List<string> urlList = new List<string>();
            List<Bitmap> comicImageList = new List<Bitmap>();
            string comicImageURL = "";
            // Records the node index of each downloaded image, so the user selectors can read the
            // element at the same position.
            List<int> picturesSelected = new List<int>();

            for (int i = 0; i != comicImageNodes.Count(); i++)
            {
                try
                {
                    comicImageURL = UrlJoinWithBaseConsideration(config.CurrentURL, comicImageNodes[i].Attributes[config.ImageAttribute], config.CQHTML);
                    bool validImageURL = true;
                    foreach (string forbiddenString in config.StringsForbiddenInImageURL)
                    {
                        // Empty strings in either filter list are ignored; without that check an
                        // empty required string would be found in every URL.
                        if (forbiddenString != "" && comicImageURL.Contains(forbiddenString))
                        {
                            validImageURL = false;
                        }
                    }
                    foreach (string requiredString in config.StringsRequiredInImageURL)
                    {
                        if (requiredString != "" && !comicImageURL.Contains(requiredString))
                        {
                            validImageURL = false;
                        }
                    }
                    if (!validImageURL)
                    {
                        continue;
                    }
                    IOWrapper.OutputText($"-> {comicImageURL}\n", true);
                    using (WebResponse wr = WebRequest.Create(comicImageURL).GetResponse())
                    {
                        using (Stream comicImageStream = wr.GetResponseStream())
                        {
                            // A Bitmap reads its stream for as long as it lives, so it gets a copy
                            // that outlives the response.
                            MemoryStream comicImageData = new MemoryStream();
                            comicImageStream.CopyTo(comicImageData);
                            comicImageList.Add(new Bitmap(comicImageData));
                            urlList.Add(comicImageURL);
                            picturesSelected.Add(i);
                        }
                    }
                }
                catch (Exception e)
                {
                    IOWrapper.OutputText($"Unable to retrieve comic image at {comicImageURL}\n   ->{e.Message}\n");
                    // When joining, a missing part would leave a gap in the stitched image, so the
                    // remaining parts are not fetched.
                    if (config.JoinImages)
                    {
                        break;
                    }
                }
            }

            // With no part fetched there is nothing to join, and the page gives no comics.
            if (config.JoinImages && comicImageList.Count != 0)
            {
                // The joined image takes the first image's URL and node index, since urlList and
                // picturesSelected still hold one entry per part.
                comicImageList = new List<Bitmap> { JoinImagesVertically(comicImageList) };
            }
            
            for (int i = 0; i < comicImageList.Count; ++i)
            {
                Comic comic = new Comic
                {
                    ImageURL = urlList[i],
                    Image = comicImageList[i]
                };

                AddUserSelections(comic, config, picturesSelected[i]);

                comic.Name = config.Name;
                // CardinalTracker counts every image ever saved for this comic, so IDs keep rising
                // across batches. They also set the file name, padded to four digits.
                comic.CardinalID = (int) (++config.CardinalTracker);
                comic.ComicURL = config.CurrentURL;
                comic.HasBeenRead = false;

                comics.Add(comic);
            }

            if (comics.Count == 0)
            {
                return null;
            }
            return comics;
        }

        /// <summary>
        /// Joins a list of vertically images one after the other 
        /// </summary>
        /// <param name="bitmapList">list of bitmaps comprising of the pictures which should be joined</param>
        /// <returns>the joined image</returns>
        private static Bitmap JoinImagesVertically(List<Bitmap> bitmapList)
        {
            // Stacks the images top to bottom, each centred across the widest one, on a black
            // background. Every input bitmap is disposed, so callers must not use them afterwards.
            int maxWidth = 0;
            int totalHeight = 0;

            foreach (Bitmap bitmap in bitmapList)
            {
                if (bitmap.Width > maxWidth)
                {
                    maxWidth = bitmap.Width;
                }
                totalHeight += bitmap.Height;
            }

            // For example, parts of 800x1200 and 760x900 give a 800x2100 canvas, with the second
            // part drawn at x=20.
            Bitmap bitmapToReturn = new Bitmap(maxWidth, totalHeight);


            Graphics imageJoinGraphic = Graphics.FromImage(bitmapToReturn);

            imageJoinGraphic.Clear(System.Drawing.Color.Black);

            int lastImageEnd = 0;
            foreach (Bitmap image in bitmapList)
            {
                imageJoinGraphic.DrawImage(image,
                    new Rectangle(
                        (maxWidth - image.Width) / 2,
                        lastImageEnd,
                        image.Width,
                        image.Height
                    )
                );
                lastImageEnd += image.Height;
            }
            imageJoinGraphic.Dispose();

            foreach (Bitmap image in bitmapList)
            {
                image.Dispose();
            }

            return bitmapToReturn;
        }

        /// <summary>
        /// Retrieves a collection of comics
        /// </summary>
        /// <param name="config">all neccesary info to save comic iamges and get the next url</param>
        /// <returns>the next batch of comics</returns>
        private List<Comic> GetComicBatch(ComicConfig config)
        {
            // Crawls pages until the batch holds at least batch_size images, or without limit when
            // batch_size is below 1. Sets NextURL to null when the comic has nothing more to give.
            List<Comic> comics = new List<Comic>();

            int totalNumImagesRetrieved = 0;
            // Counts consecutive failed pages or anchors; any success resets it to
            // CrawlFailureLimit.
            int attemptsRemaining = Properties.Settings.Default.CrawlFailureLimit;
            int numComics = (int)Application.Current.Properties["batch_size"];

            config.CQHTML = IOWrapper.GetCQ(config.CurrentURL,
                config.Cookies
                );

            if (config.CQHTML == null)
            {
                config.NextURL = null;
                return comics;
            }

            do
            {
                // Taking CardinalTracker before the page is processed lets the number of new
                // images be found afterwards.
                int comicCountReference = (int)config.CardinalTracker;
                List<Comic> comicsFromPage = new List<Comic>();

                // if pages have already been retrieved OR a previous attempt failed, move on to the next page
                if (config.CardinalTracker != 0 || attemptsRemaining < Properties.Settings.Default.CrawlFailureLimit) 
                {
                    // When the next-anchor chain ends, the crawl carries on from the next
                    // unvisited start URL.
                    if (!UpdateURL(config))
                    {
                        string newStartPage = GetNextStartPage(config, comics);
                        if (newStartPage == null)
                        {
                            config.NextURL = null;
                            break;
                        }
                        config.CurrentURL = newStartPage;
                        // Any non-null NextURL means more pages remain; only null ends the crawl.
                        config.NextURL = "put anything here to stop it being null"; // set to not null
                        config.CQHTML = IOWrapper.GetCQ(config.CurrentURL, config.Cookies);
                        if (config.CQHTML == null) // if we couldn't connect to the new url
                        {
                            break;
                        }
                    }
                }
                else
                {
                    config.NextURL = "put anything here to stop it being null"; // set to not null
                }

                IOWrapper.OutputText($"{config.CurrentURL}\n");
                // if we're getting anchor html
                // means we've already got updated the current url, now have to get the next url from the anchors
                if (config.AnchorSelector != "")
                {
                    // In anchor mode each matched link on the current page leads to a page holding
                    // the images, and that current page is used only to move forward.
                    CQ anchorObjects = config.CQHTML[config.AnchorSelector];
                    if (anchorObjects.Count() == 0)
                    {
                        IOWrapper.OutputText($"No anchors matching \"{config.AnchorSelector}\" found within {config.CurrentURL}\n");

                        if (--attemptsRemaining <= 0) 
                        {
                            IOWrapper.OutputText("Attempts Remaining: 0. Aborting Batch...\n");
                            break;
                        }
                        IOWrapper.OutputText($"Attempts Remaining: {attemptsRemaining}\n");

                        // The continue goes to the loop condition and then advances the page, so a
                        // page with no anchors is skipped rather than retried.
                        continue;
                    }

                    // The page held anchors, so the failure count restarts before the anchors are
                    // visited.
                    attemptsRemaining = Properties.Settings.Default.CrawlFailureLimit;
                    // CurrentURL, NextURL and CQHTML are changed while each anchor is visited, and
                    // are restored after the loop so the next-link search runs on the listing
                    // page.
                    string tempURL = config.CurrentURL;
                    string tempNext = config.NextURL;
                    CQ tempHTML = config.CQHTML;
                    for (int anchorIndex = 0; anchorIndex < anchorObjects.Count(); anchorIndex++)
                    {
                        config.CurrentURL = UrlJoinWithBaseConsideration(tempURL, anchorObjects[anchorIndex].GetAttribute("href"), tempHTML);
                        IOWrapper.OutputText($"{anchorIndex+1}) {config.CurrentURL}\n");
                        config.CQHTML = IOWrapper.GetCQ(config.CurrentURL, config.Cookies);

                        if (config.CQHTML == null) // if the anchor was invalid
                        {
                            continue;
                        }

                        List<Comic> pageComics = ProcessPageForComics(config);
                        if (pageComics == null)
                        {
                            if (--attemptsRemaining <= 0)
                            {
                                IOWrapper.OutputText("Attempts Remaining: 0. Aborting Batch...\n");
                                // This break leaves only the anchor loop; the check at the end of
                                // the page loop then ends the batch.
                                break;
                            }
                            IOWrapper.OutputText($"Attempts Remaining: {attemptsRemaining}\n");
                            continue;
                        }

                        attemptsRemaining = Properties.Settings.Default.CrawlFailureLimit;
                        comicsFromPage.AddRange(pageComics);
                    }
                    
                    // if we're getting anchor html, we're also updating pages by clicking links found in the anchors
                    // therefore to update the page we have to select the anchors again, so we have to revert back to this point
                    config.CurrentURL = tempURL;
                    config.NextURL = tempNext;
                    config.CQHTML = tempHTML; // reset current page html
                }
                else // if we're not getting the anchor html
                {
                    // we're following a pattern of incrementing urls to get all the images we want
                    // therefore we don't have to revert back to the old url, as we're moving forward anyway
                    List<Comic> pageComics = ProcessPageForComics(config);
                    if (pageComics == null)
                    {
                        if (--attemptsRemaining <= 0)
                        {
                            IOWrapper.OutputText("Attempts Remaining: 0. Aborting Batch...\n");
                            break;
                        }
                        IOWrapper.OutputText($"Attempts Remaining: {attemptsRemaining}\n");
                        continue;
                    }
                    attemptsRemaining = Properties.Settings.Default.CrawlFailureLimit;
                    comicsFromPage.AddRange(pageComics);
                }

                foreach (Comic comic in comicsFromPage)
                {
                    comic.TopLevelURL = config.CurrentURL;
                }
                comics.AddRange(comicsFromPage);

                // The page is judged by how many images it added, so a page where every image was
                // filtered out still counts as no progress.
                int numNewComics = (int)config.CardinalTracker - comicCountReference;
                totalNumImagesRetrieved += numNewComics;

                // A page that gives no new images ends the whole comic, not just this batch, since
                // NextURL becomes null.
                if (numNewComics == 0 || attemptsRemaining <= 0)
                {
                    config.NextURL = null;
                    break;
                }

            } while (totalNumImagesRetrieved < numComics || numComics < 1);

            if (comics.Count == 0)
            {
                config.NextURL = null;
            }

            return comics;
        }

        /// <summary>
        /// Adds all the information that the user selects to the comic's selections
        /// </summary>
        /// <param name="comic">the comic which will get the information</param>
        /// <param name="config">the config which contains the user selection information</param>
        /// <param name="index">index of the node that's found with all the selectors</param>
        private static void AddUserSelections(Comic comic, ComicConfig config, int index = 0)
        {
            // Runs each user selector on the page and stores the matched value on the comic. A
            // selector with no match is skipped, so the list can be shorter than UserSelectors.
            comic.ComicSelectors = new List<ComicLevelSelector>();
            foreach (ConfigLevelSelector configLevelSelector in config.UserSelectors ?? new List<ConfigLevelSelector>())
            {
                CQ selectedObjects = null;
                try
                {
                    selectedObjects = config.CQHTML.Select(configLevelSelector.Selector);
                }
                catch (ArgumentException e)
                {
                    IOWrapper.OutputText($"***Error selecting elements: {e.Message}\n");
                }

                if (selectedObjects == null || selectedObjects.Length == 0)
                {
                    IOWrapper.OutputText($"***No matches for user selector: {configLevelSelector.Selector}\n", true);
                    continue;
                }

                // When the selector matches fewer elements than the image selector, the first
                // match is used, for this selector alone.
                int selectedIndex = index < selectedObjects.Length ? index : 0;

                ComicLevelSelector comicLevelSelector = new ComicLevelSelector();
                // With no attribute named the element's text is taken, from the whole subtree only
                // if IncludeChildren is set; newlines become spaces and runs of spaces collapse to
                // one.
                if (configLevelSelector.Attribute == null || configLevelSelector.Attribute == "")
                {
                    try
                    {
                        string textValue;
                        if (configLevelSelector.IncludeChildren)
                        {
                            textValue = WebUtility.HtmlDecode(selectedObjects[selectedIndex].Cq().Text());
                        }
                        else
                        {
                            textValue = WebUtility.HtmlDecode(selectedObjects[selectedIndex].InnerText);
                        }
                        textValue = textValue.Replace("\n", " ").Trim();
                        while (textValue.Contains("  ")) // replace doubled or tripled spaces with only single spaces
                        {
                            textValue = textValue.Replace("  ", " ");
                        }
                        comicLevelSelector.Value = textValue;
                        comic.ComicSelectors.Add(comicLevelSelector);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
                else
                {
                    try
                    {
                        comicLevelSelector.Value = WebUtility.HtmlDecode(selectedObjects[selectedIndex].GetAttribute(configLevelSelector.Attribute).Trim());
                        comic.ComicSelectors.Add(comicLevelSelector);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// outputs a collection of comics
        /// </summary>
        /// <param name="comics">the collection of comics to output</param>
        /// <param name="config">the comic's information</param>
        private void OutputComicBatch(List<Comic> comics, ComicConfig config)
        {
            // Images are written before the JSON is updated, so each record can keep the file name
            // that SaveImage returns.
            foreach (Comic comic in comics)
            {
                IOWrapper.OutputText($"Saving <{config.Name}> page {comic.CardinalID}\n", true);
                comic.ImageFilename = IOWrapper.SaveImage(comic, config);
            }

            IOWrapper.AddComicsToComicJSON(comics, config);

            foreach (Comic comic in comics)
            {
                comic.Image.Dispose();
            }
        }

        /// <summary>
        /// Processes a collection of comics, retrieving and saving them.
        /// </summary>
        /// <param name="config">the comic to retrieve's information</param>
        public void ProcessBatches(ComicConfig config)
        {
            int numBatches = (int)Application.Current.Properties["num_batches"];
            // A negative num_batches runs batches until the comic runs out of pages.
            for (int batch = 1; batch < numBatches + 1 || numBatches < 0; batch++)
            {
                try
                {
                    IOWrapper.OutputText("<Retrieving Data Batch>\n", true);
                    List<Comic> comics = GetComicBatch(config);
                    IOWrapper.OutputText("<Data Batch Retrieved>\n\n", true);

                    IOWrapper.OutputText("<Saving Data Batch>\n", true);
                    OutputComicBatch(comics, config);
                    foreach (Comic comic in comics)
                    {
                        comic.Image.Dispose();
                    }
                    IOWrapper.OutputText("<Data Batch Saved>\n\n");
                }
                catch (ArgumentException e)
                {
                    IOWrapper.OutputText($"{e.Message}\n");
                    // do nothing -> just stop the loop
                    break;
                }
                catch (IOException e)
                {
                    IOWrapper.OutputText($"{e.Message}\n");
                    break;
                }

                // A null NextURL set by GetComicBatch means the comic has no more pages, so no
                // further batch is started.
                if (config.NextURL == null)
                {
                    break;
                }
            }

            //done
            IOWrapper.OutputText("Batch Complete", true, true);
            IOWrapper.OutputText("\n\n");
        }

        /// <summary>
        /// updates comics from users' selection
        /// </summary>
        /// <param name="parentDirectory">the directory to look in for comics</param>
        /// <param name="selections">user selected folders. Should be </param>
        public void AutoUpdate(DirectoryInfo parentDirectory, List<DirectoryInfo> selections = null)
        {
            // CheckFolder may ask the user to create the folder, and throws IOException if the
            // user declines.
            parentDirectory = IOWrapper.CheckFolder(parentDirectory);
            IOWrapper.OutputText("Loading Configuration Files (Please Be Patient)", true, true);
            DirectoryInfo[] directories = parentDirectory.GetDirectories("*", SearchOption.AllDirectories);
            List<ComicConfig> configs = new List<ComicConfig>();

            IOWrapper.OutputText("Skipped:\n", true);
            if (directories == null)
            {
                directories = new DirectoryInfo[0];
            }
            foreach (DirectoryInfo potentialFolder in directories)
            {
                string pathToConfig = Path.Combine(potentialFolder.FullName,
                    (string)Application.Current.Properties["config_filename"]);

                // With a selection given, only the listed folders are updated. A skipped folder is
                // reported only when it holds files, so empty folders between comics stay out of
                // the log.
                if (selections != null && // if the user have made a selection
                    !selections.Any(delegate (DirectoryInfo folder)  // check if the folder itself is in the list
                    {
                        return folder.FullName == potentialFolder.FullName;
                    }))
                {
                    // if the folder has files, print the error,  
                    if (potentialFolder.EnumerateFiles().Count() > 0)
                    {
                        IOWrapper.OutputText($"   * /{potentialFolder.Name} -> Not in user selections\n", true);
                    }
                    continue;
                }

                if (!File.Exists(pathToConfig))
                {
                    continue;
                }

                ComicConfig newConfig;
                try
                {
                    newConfig = ComicConfig.LoadConfigFromFile(pathToConfig);
                }
                catch (Exception e)
                {
                    IOWrapper.OutputText($"   * /{potentialFolder.Name} -> {e.Message}\n", true);
                    continue;
                }

                configs.Add(newConfig);
            }

            if (configs.Count == 0)
            {
                IOWrapper.OutputText("No valid comics found\n", true);
                return;
            }

            IOWrapper.OutputText("Loaded:\n", true);
            foreach (ComicConfig config in configs)
            {
                IOWrapper.OutputText($"   * /{config.RelativePathToFolder}\n", true);
            }
            IOWrapper.OutputText("\n");
            int i = 0;
            IOWrapper.OutputText("\n");

            // Configs are taken in turn, one round of batches each, so every comic moves forward
            // before any single one is finished. A comic is dropped once it is up to date.
            while (configs.Count > 0)
            {
                if (CancelToken.IsCancellationRequested)
                {
                    return;
                }

                ComicConfig config = configs[i % configs.Count];
                IOWrapper.OutputText($"Updating <{config.Name}>", false, true);
                // When num_batches is zero or less it is set to 1 for this round, so one comic
                // cannot take the whole loop, and restored afterwards.
                int numBatches = (int)Application.Current.Properties["num_batches"];
                if (numBatches < 1)
                {
                    Application.Current.Properties["num_batches"] = 1;
                }
                ProcessBatches(config);
                Application.Current.Properties["num_batches"] = numBatches;

                if (config.NextURL == null)
                {
                    IOWrapper.OutputText($"<{config.Name}> is up to date\n\n", true);
                    configs.Remove(config);
                    // The decrement undoes the i++ below, so after the removal the same index
                    // points at the config that moved into the gap.
                    i--;
                }
                i++;
            }
        }
    }
}

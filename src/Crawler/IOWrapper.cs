using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using CsQuery;
using Newtonsoft.Json;

namespace Lief.Crawler
{
    /// <summary>
    /// Static helpers for files, JSON, URLs and page downloads. Output and yes/no questions go
    /// through delegates stored in Application.Current.Properties.
    /// </summary>
    public static class IOWrapper
    {
        /// <summary>
        /// Explores a directory for all valid comics and returns a list of the comics
        /// </summary>
        /// <param name="parentDirectory">the top level folder which the function should search in</param>
        /// <returns>list of all the comics in that directory</returns>
        public static List<ComicBookCache> GetComicsFromParentDirectory(string parentDirectory)
        {
            List<ComicBookCache> comicBookCaches = new List<ComicBookCache>();
            // Every subfolder that holds a config file becomes one cache entry; the comics list is
            // filled only when the details file exists and deserializes to a value.
            string[] dirs = Directory.GetDirectories(parentDirectory, "*", SearchOption.AllDirectories) ?? new string[0];
            foreach (string dir in dirs)
            {
                ComicBookCache comicBookCache = new ComicBookCache();

                string configPath = Path.Combine(dir, (string)Application.Current.Properties["config_filename"]);
                if (!File.Exists(configPath))
                    continue;

                comicBookCache.Config = ComicConfig.LoadConfigFromFile(configPath, true);
                string comicJSONPath = Path.Combine(dir, (string)Application.Current.Properties["comic_details_filename"]);
                if (File.Exists(comicJSONPath))
                {
                    comicBookCache.Comics = Load<List<Comic>>(comicJSONPath);
                    if (comicBookCache.Comics != null)
                    {
                        comicBookCache.UpdateNumberOfReadComics();
                        comicBookCache.InitialiseSelectorVisibilityBitset();
                    }
                }

                comicBookCaches.Add(comicBookCache);
            }

            return comicBookCaches;
        }

        /// <summary>
        /// Function to join a base url with a relative url to make a full url
        /// </summary>
        /// <param name="baseUrl">base url</param>
        /// <param name="relativeUrl">relative url to base</param>
        /// <returns>the full url</returns>
        public static string URLJoin(string baseUrl, string relativeUrl)
        {
            // Relative paths are resolved per System.Uri rules, so an absolute relativeUrl
            // replaces baseUrl completely.
            return new Uri(new Uri(baseUrl), relativeUrl).ToString();
        }

        /// <summary>
        /// Ask user a question which has a boolean answer
        /// </summary>
        /// <param name="message">the message containing the question</param>
        /// <returns>the user's answer</returns>
        public static bool GetBooleanAnswer(string message)
        {
            return ((Func<string, bool>) Application.Current?.Properties["get_bool_answer_function"])(message);
        }

        /// <summary>
        /// Output text to output window, with optional additional underline
        /// </summary>
        /// <param name="message">user's message</param>
        /// <param name="checkVerbose">if the message should be filtered out by the verbose flag</param>
        /// <param name="underlined">add underline to the message or not</param>
        public static void OutputText(string message, bool checkVerbose = false, bool underlined = false)
        {
            if (checkVerbose && !Properties.Settings.Default.VerboseMode)
            {
                return;
            }

            if (underlined)
            {
                string underline = new string('-', message.Length);
                message += $"\n{underline}\n";
            }

            // Messages are dropped when no application is running.
            if (Application.Current?.Properties != null)
            {
                ((Action<string>) Application.Current?.Properties["output_function"])(message);
            }
        }

        /// <summary>
        /// checks if a directory exists and ask the user to make one if not
        /// </summary>
        /// <param name="directory">the directory to check</param>
        /// <returns>the verfiied directory</returns>
        public static DirectoryInfo CheckFolder(DirectoryInfo directory)
        {
            if (!directory.Exists)
            {
                if (GetBooleanAnswer($"{directory.FullName} doesn't exist. Create it now?"))
                {
                    directory.Create();
                }
                else
                {
                    throw new IOException($"{directory.FullName}' was not created");
                }
            }
            return directory;
        }

        /// <summary>
        /// checks if a file exists and creates it if it doesn't, includes creating the folder
        /// </summary>
        /// <param name="pathToFile">the path to file to create if it doesn't exist</param>
        public static void CheckFile(string pathToFile)
        {
            if (File.Exists(pathToFile))
            {
                return;
            }

            CheckFolder(new FileInfo(pathToFile).Directory);
            using (File.Create(pathToFile))
            {
                
            }
        }

        /// <summary>
        /// Saves an image to <config folder>/<cardinal id>.<file extension>
        /// </summary>
        /// <param name="comic">The comic to save</param>
        /// <param name="config">The config of the folder</param>
        /// <returns>The main part of the filename</returns>
        public static string SaveImage(Comic comic, ComicConfig config)
        {
            string extension;
            if (config.ReplacementExtension == "")
            {
                // Takes the text after the last dot, then cuts it at any '/' or '?'. For example,
                // "a.png?w=2" gives "png".
                extension = comic.ImageURL.Split('.').Last().Split('/')[0].Split('?')[0];
            }
            else
            {
                extension = config.ReplacementExtension;
            }

            // The image is always saved under this name, even when a file with that name already
            // exists.
            string pathToSaveTo = Path.Combine(config.PathToFolder.FullName, comic.CardinalID.ToString("D4") + "." + extension);
            comic.Image.Save(pathToSaveTo);
            return comic.CardinalID.ToString("D4") + "." + extension;
        }

        /// <summary>
        /// updates the cache in the global properties
        /// </summary>
        public static void UpdateGlobalCache()
        {
            Application.Current.Properties["comic_cache"] =
                GetComicsFromParentDirectory(Properties.Settings.Default.ComicsDirectory);
        }

        /// <summary>
        /// Adds comics to the saved comic JSON file
        /// </summary>
        /// <param name="currentComics">Comics to add to the comics file</param>
        /// <param name="config">Comic's information</param>
        public static void AddComicsToComicJSON(List<Comic> currentComics, ComicConfig config)
        {
            string comicPath = Path.Combine(config.PathToFolder.FullName, (string)Application.Current.Properties["comic_details_filename"]);
            if (!File.Exists(comicPath))
            {
                using (File.Create(comicPath))
                {

                }
            }

            // An empty file deserializes to null, and this turns it into an empty list.
            List<Comic> savedComics = Load<List<Comic>>(comicPath) ?? new List<Comic>();

            savedComics.AddRange(currentComics);

            // The whole file is rewritten on each batch, with the new comics appended after the
            // saved ones.
            Dump(comicPath, savedComics);
        }

        /// <summary>
        /// Load folder comics file
        /// </summary>
        /// <param name="comicPath">path to the folder</param>
        /// <returns></returns>
        public static List<Comic> LoadComicJSON(string comicPath)
        {
            try
            {
                return Load<List<Comic>>(comicPath) ?? new List<Comic>();

            }
            catch (IOException)
            {
                return new List<Comic>();
            }
            catch (JsonException)
            {
                return new List<Comic>();
            }
        }

        /// <summary>
        /// Save the folder comics file
        /// </summary>
        /// <param name="directoryInfo">path to the folder</param>
        /// <param name="comics">the comics to save</param>
        public static void SaveComicJson(DirectoryInfo directoryInfo, List<Comic> comics)
        {
            File.WriteAllText(Path.Combine(directoryInfo.FullName, (string)Application.Current.Properties["comic_details_filename"]),
                JsonConvert.SerializeObject(comics));
        }

        public static void Dump(string filepath, object obj)
        {
            File.WriteAllText(filepath, JsonConvert.SerializeObject(obj));
        }

        public static T Load<T>(string pathToFile)
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(pathToFile));
        }

        /// <summary>
        /// Given a filepath and folder, returns the relative path
        /// </summary>
        /// <param name="filespec">path to file</param>
        /// <param name="folder">path to folder relative to</param>
        /// <returns></returns>
        public static string GetRelativePath(string filespec, string folder)
        {
            // A folder URI without a trailing separator would drop its last segment when used as a
            // base, which would give a wrong relative path.
            Uri pathUri = new Uri(filespec);
            // Folders must end in a slash
            if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                folder += Path.DirectorySeparatorChar;
            }
            Uri folderUri = new Uri(folder);
            return Uri.UnescapeDataString(folderUri.MakeRelativeUri(pathUri).ToString().Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Retrieve the HTML of the url, with the given cookies
        /// </summary>
        /// <param name="url">URL to the page we want HTML for</param>
        /// <param name="cookies">cookies we need to send to retrieve the desired page</param>
        /// <returns>CQ object representing the page</returns>
        public static CQ GetCQ(string url, Dictionary<string, string> cookies)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.CookieContainer = new CookieContainer();

            string domain = new Uri(url).Host;
            foreach (KeyValuePair<string, string> pair in cookies)
            {
                // Every cookie is scoped to the host of the URL being requested.
                request.CookieContainer.Add(new Cookie(pair.Key, pair.Value) { Domain = domain });
            }

            try
            {
                // Get the response and read it into a string
                // return a CQ object representing the given URL
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    using (Stream receiveStream = response.GetResponseStream())
                    {
                        return new CQ(new StreamReader(receiveStream).ReadToEnd());
                    }
                }
            }
            catch (WebException e)
            {
                OutputText($"{e.Message}\n", true);
                // A null result marks a page that could not be fetched; callers treat it as the
                // end of the crawl or a skipped anchor.
                return null;
            }
            catch (NotSupportedException e)
            {
                OutputText($"{e.Message}\n", true);
                return null;
            }
        }

        /// <summary>
        /// copies a directory to a new directory
        /// </summary>
        /// <param name="sourceDirName">source name</param>
        /// <param name="destDirName">destination name</param>
        /// <param name="copySubDirs">wether to copy the subdirectories</param>
        public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException($"Source directory does not exist or could not be found: {sourceDirName}");
            }

            DirectoryInfo[] dirs = dir.GetDirectories();
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            foreach (FileInfo file in dir.GetFiles())
            {
                string temppath = Path.Combine(destDirName, file.Name);
                // An existing file at the destination is not overwritten; CopyTo throws.
                file.CopyTo(temppath, false);
            }

            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }
        /// <summary>
        /// Generate list of urls from a pattern made of space separated parts:
        /// the first part is a url in which each '^' is a placeholder, the third part lists
        /// comma separated number ranges, one for each placeholder in order, e.g. 1-200,1-20
        /// every combination of the numbers is put into the url to create the full list of urls
        /// </summary>
        /// <param name="pattern">the pattern of the url</param>
        /// <returns>all the concatenated urls</returns>
        public static List<string> GenerateListFromURLPattern(string pattern)
        {
            try
            {
                string[] pieces = pattern.Split(' ');
                string basePage = pieces[0];
                List<string> urlsToReturn = new List<string> { basePage };
                List<int> indexes = new List<int>();
                // Finds each '^' position; every placeholder needs a range in the third part of
                // the pattern.
                for (int i = 0; i != basePage.Length; i++)
                {
                    if (basePage[i] == '^')
                    {
                        indexes.Add(i);
                    }
                }

                string[] parameterRanges = pieces[2].Split(',');

                for (int i = 0; i != indexes.Count; i++)
                {
                    string[] range = parameterRanges[i].Split('-');
                    List<string> tempURLs = new List<string>();
                    // Each pass fills the first remaining '^' in every URL made so far, so the
                    // results form a cross product. For example, "a^b^ x 1-2,1-3" gives six URLs.
                    for (int j = 0; j != urlsToReturn.Count; j++)
                    {
                        string tempURL = urlsToReturn[j];
                        int index = tempURL.IndexOf('^');
                        // Both range ends are inclusive. A start above the end adds nothing, so
                        // the whole pattern gives an empty list.
                        for (int num = int.Parse(range[0]); num <= int.Parse(range[1]); num++)
                        {
                            tempURLs.Add(tempURL.Remove(index, 1).Insert(index, num.ToString()));
                        }
                    }
                    urlsToReturn = tempURLs;
                }
                return urlsToReturn;
            }
            catch (Exception)
            {
                // Any malformed pattern gives an empty list rather than an exception.
                return new List<string>();
            }
        }
    }
}

/**************************************************************
 * File: ComicLevelSelector.cs
 * Date last modified: 13/12/26.
 * Description: Defines the value that one user selector found on a comic's page.
 **************************************************************/

namespace Lief.Crawler
{
    /// <summary>
    /// Set by the crawler from a ConfigLevelSelector and shown under the page on the Read page.
    /// </summary>
    public class ComicLevelSelector
    {
        public string Value { get; set; }
    }
}

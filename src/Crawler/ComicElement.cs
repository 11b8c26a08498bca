/**************************************************************
 * File: ComicElement.cs
 * Date last modified: 28/11/18.
 * Description: Defines a ComicElement, i.e. a Comic with the directory containing it.
 **************************************************************/

using System.IO;

namespace Lief.Crawler
{
    /// <summary>
    /// Pairs a comic with the folder it was loaded from.
    /// </summary>
    public class ComicElement
    {
        public DirectoryInfo DirectoryInfo { get; set; }
        public Comic Comic { get; set; }

        public ComicElement() {}

        public ComicElement(DirectoryInfo dir, Comic comic)
        {
            DirectoryInfo = dir;
            Comic = comic;
        }
    }
}

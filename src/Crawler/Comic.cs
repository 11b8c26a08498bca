/**************************************************************
 * File: Comic.cs
 * Date last modified: 08/12/18.
 * Description: Defines a comic page, with selectors capable of obtaining it.
 * Also contains functionality to compare Comics based on their cardinal ID,
 * so that Comics can be displayed in order.
 **************************************************************/

using System;
using System.Collections.Generic;
using System.Drawing;

namespace Lief.Crawler
{
    /// <summary>
    /// Ordered by CardinalID, then by Name to break ties. Name must not be null when IDs tie, or
    /// CompareTo throws.
    /// </summary>
    public class Comic : IComparable<Comic>, ICloneable
    {
        public Comic() {}
        public bool HasBeenRead { get; set; }
        public List<ComicLevelSelector> ComicSelectors { get; set; }
        public string Name { get; set; }
        public string TopLevelURL { get; set; } // URL of page on which Comic appears
        public string ImageFilename { get; set; }
        public string ImageURL { get; set; }
        public string ComicURL { get; set; } // URL of Comic
        public int CardinalID { get; set; }

        // Ignore the following fields during serialization
        public Bitmap Image { get; set; }
        /// <summary>
        /// Newtonsoft.Json uses ShouldSerialize methods, so the bitmap is never written to JSON.
        /// </summary>
        public bool ShouldSerializeImage()
        {
            return false;
        }

        public int CompareTo(Comic other)
        {
            int compare = this.CardinalID.CompareTo(other.CardinalID);
            return (compare == 0) ? this.Name.CompareTo(other.Name) : compare;
        }

        /// <summary>
        /// Shallow copy: the Image bitmap and the ComicSelectors list are shared with the original.
        /// </summary>
        public object Clone()
        {
            return new Comic()
            {
                CardinalID = this.CardinalID,
                ComicURL = this.ComicURL,
                ImageFilename = this.ImageFilename,
                Image = this.Image,
                ImageURL = this.ImageURL,
                Name = this.Name,
                HasBeenRead = this.HasBeenRead,
                TopLevelURL = this.TopLevelURL,
                ComicSelectors = this.ComicSelectors
            };
        }
    }
}

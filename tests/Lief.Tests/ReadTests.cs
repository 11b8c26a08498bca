/*
 * Checks how pages sort for reading and what a ComicBookCache reports: the count of read pages,
 * and which selector rows to show, taken from its first page.
 */
using System.Collections.Generic;
using Lief.Crawler;
using Xunit;

namespace Lief.Tests
{
    /// <summary>
    /// The order and counts that the Read page shows.
    /// </summary>
    public class ReadTests
    {
        [Fact]
        public void PagesAreOrderedByIdThenByName()
        {
            var pages = new List<Comic>
            {
                new Comic { CardinalID = 2, Name = "A" },
                new Comic { CardinalID = 1, Name = "B" },
                new Comic { CardinalID = 1, Name = "A" },
            };
            // Sort uses Comic's own ordering, and equal ids fall back to Name, so id 1 "A" comes
            // before id 1 "B".
            pages.Sort();

            Assert.Equal(new[] { (1, "A"), (1, "B"), (2, "A") }, pages.ConvertAll(c => (c.CardinalID, c.Name)));
        }

        [Fact]
        public void BookCountsReadPagesAndShowsEverySelectorOfItsFirstPage()
        {
            var selectors = new List<ComicLevelSelector> { new ComicLevelSelector(), new ComicLevelSelector() };
            var cache = new ComicBookCache(new ComicConfig(), new List<Comic>
            {
                new Comic { HasBeenRead = true, ComicSelectors = selectors },
                new Comic { HasBeenRead = false, ComicSelectors = new List<ComicLevelSelector>() },
                new Comic { HasBeenRead = true, ComicSelectors = new List<ComicLevelSelector>() },
            });
            var empty = new ComicBookCache(new ComicConfig(), new List<Comic>());

            Assert.Equal(2, cache.NumberOfReadComic);
            // The bitset has one true for each selector of the first page, two here, whatever the
            // later pages hold.
            Assert.Equal(new[] { true, true }, cache.CustomSelectorsVisibilityBitset);
            Assert.Equal(0, empty.NumberOfReadComic);
            // A book with no pages gives a null bitset rather than an empty one, while its read
            // count is 0.
            Assert.Null(empty.CustomSelectorsVisibilityBitset);
        }
    }
}

/*
 * Exercises the crawl's building blocks: expanding a start-URL pattern, finding where a crawl
 * resumes and deciding whether a config can be crawled. It also covers fetching and querying a
 * page over HTTP, filtering images, naming saved images, and resolving paths and links. The fetch
 * test serves one fixed page from a local TcpListener on its own thread, and the file tests share
 * ConfigTests.TempFolder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CsQuery;
using Lief.Crawler;
using Newtonsoft.Json;
using Xunit;

namespace Lief.Tests
{
    /// <summary>
    /// The rules the Update page's crawl rests on.
    /// </summary>
    public class CrawlerTests
    {
        [Fact]
        public void StartUrlPatternFillsEachPlaceholderFromItsRange()
        {
            // Each ^ takes its number from the matching range, in order, with the first varying
            // slowest: two values times three gives six URLs, a1b1 through a2b3.
            Assert.Equal(new[] { "a1b1", "a1b2", "a1b3", "a2b1", "a2b2", "a2b3" },
                IOWrapper.GenerateListFromURLPattern("a^b^ x 1-2,1-3"));
            // A pattern with no " x " ranges part gives an empty list.
            Assert.Empty(IOWrapper.GenerateListFromURLPattern("a^b^"));
            // A backward range gives an empty list at once, not after running past int.MaxValue.
            var backward = Task.Run(() => IOWrapper.GenerateListFromURLPattern("http://x/p^-^.html x 1-2,5-2"));
            // Waiting at most ten seconds makes a pattern that never finishes fail the test
            // instead of hanging it.
            Assert.True(backward.Wait(10000) && backward.Result.Count == 0);
        }

        [Fact]
        public void CrawlResumesFromTheFirstPageWithTheHighestId()
        {
            string folder = ConfigTests.TempFolder();
            string details = Path.Combine(folder, "details.json");
            File.WriteAllText(details, JsonConvert.SerializeObject(new List<Comic>
            {
                new Comic { CardinalID = 2, TopLevelURL = "http://a/2" },
                new Comic { CardinalID = 5, TopLevelURL = "http://a/5" },
                new Comic { CardinalID = 5, TopLevelURL = "http://a/5b" },
                new Comic { CardinalID = 3, TopLevelURL = "http://a/3" },
            }));
            string empty = Path.Combine(folder, "empty.json");
            File.WriteAllText(empty, "");

            // Two pages share the highest id, 5, and the expected result is the first of them in
            // file order.
            Assert.Equal(Tuple.Create(5, "http://a/5"), ComicConfig.GetMaxComicDetails(details, "http://a/1"));
            // A missing or empty details file starts from id 0 at the given start URL.
            Assert.Equal(Tuple.Create(0, "http://a/1"), ComicConfig.GetMaxComicDetails(Path.Combine(folder, "missing.json"), "http://a/1"));
            Assert.Equal(Tuple.Create(0, "http://a/1"), ComicConfig.GetMaxComicDetails(empty, "http://a/1"));
        }

        [Fact]
        public void OnlyConfigsWithNameImageSelectorAndStartUrlsCanBeCrawled()
        {
            // The local function builds a new config on each call, so clearing one copy's
            // StartURLList leaves the others untouched.
            ComicConfig Config() => new ComicConfig { Name = "C", ImageSelector = "img", StartURLList = new List<string> { "http://a/1" } };
            ComicConfig noName = Config(), noImageSelector = Config(), noStartURLs = Config();
            noName.Name = "";
            noImageSelector.ImageSelector = "";
            noStartURLs.StartURLList.Clear();

            Assert.True(Config().CheckValidForCrawling());
            Assert.False(noName.CheckValidForCrawling());
            Assert.False(noImageSelector.CheckValidForCrawling());
            Assert.False(noStartURLs.CheckValidForCrawling());
        }

        [Fact]
        public void FetchedPageAnswersTheConfigSelectors()
        {
            const string page = "<html><body><img id=\"comic\" src=\"/strip/1.png\">" +
                                "<a class=\"next\" href=\"page2.html\">Next</a>" +
                                "<div class=\"title\">Own <b>bold</b> text</div></body></html>";
            // A TcpListener, not an HttpListener: under Mono, HttpListener fails once AngleSharp has
            // registered its code-page encodings.
            var server = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint when
            // the URL is built.
            server.Start();
            var serve = new Thread(() =>
            {
                using (TcpClient client = server.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    var request = new StreamReader(stream);
                    // Request lines are read up to the blank line that ends the headers before
                    // replying; ReadLine gives null if the client closes first, which also ends
                    // the loop.
                    while (!string.IsNullOrEmpty(request.ReadLine())) { }
                    byte[] body = Encoding.UTF8.GetBytes(page);
                    // Content-Length counts the UTF-8 bytes of the body, and Connection: close
                    // tells the client that no more data follows.
                    byte[] head = Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(body, 0, body.Length);
                }
            });
            serve.Start();

            CQ html = IOWrapper.GetCQ($"http://127.0.0.1:{((IPEndPoint)server.LocalEndpoint).Port}/page1.html", new Dictionary<string, string>());
            // Join waits for the serving thread to finish writing before the listener is stopped.
            serve.Join();
            server.Stop();

            Assert.Equal("/strip/1.png", html.Select("img#comic")[0].Attributes["src"]);
            Assert.Equal("page2.html", html["a.next"][0].GetAttribute("href"));
            IDomObject title = html.Select("div.title")[0];
            // InnerText joins only the div's own text nodes, "Own " and " text", so the bold word
            // drops out and leaves two spaces; Text() keeps it.
            Assert.Equal("Own  text", title.InnerText);
            Assert.Equal("Own bold text", title.Cq().Text());
        }

        [Fact]
        public void JoinedPageWithEveryPartFilteredOutGivesNoPages()
        {
            var config = new ComicConfig
            {
                CQHTML = new CQ("<html><body><img src=\"/ad/1.png\"><img src=\"/ad/2.png\"></body></html>"),
                CurrentURL = "http://a/page1.html",
                ImageSelector = "img",
                ImageAttribute = "src",
                GetAllMatchingImages = true,
                JoinImages = true,
                StringsForbiddenInImageURL = new List<string> { "/ad/" },
            };

            // Both image URLs contain the forbidden /ad/, so nothing is left to join, and the
            // result is expected to be null rather than an empty page.
            Assert.Null(ComicCrawlerEngine.ProcessPageForComics(config));
        }

        [Fact]
        public void ImageIsSavedUnderItsIdWithTheUrlOrReplacementExtension()
        {
            string folder = ConfigTests.TempFolder();
            var config = new ComicConfig { PathToFolder = new DirectoryInfo(folder) };
            var comic = new Comic { CardinalID = 7, ImageURL = "http://a/img/a.png?w=2", Image = new Bitmap(2, 2) };

            // The id is padded to four digits, and the query after .png is dropped from the
            // extension.
            Assert.Equal("0007.png", IOWrapper.SaveImage(comic, config));
            Assert.True(File.Exists(Path.Combine(folder, "0007.png")));

            config.ReplacementExtension = "jpg";
            // ReplacementExtension, given without a dot, overrides the extension taken from the
            // URL.
            Assert.Equal("0007.jpg", IOWrapper.SaveImage(comic, config));
            Assert.True(File.Exists(Path.Combine(folder, "0007.jpg")));
        }

        [Fact]
        public void PathsAndLinksAreResolvedRelatively()
        {
            // GetFullPath makes the base absolute, so both arguments of GetRelativePath share the
            // same root.
            string root = Path.GetFullPath(Path.GetTempPath());
            Assert.Equal(Path.Combine("a", "b"), IOWrapper.GetRelativePath(Path.Combine(root, "x", "a", "b"), Path.Combine(root, "x")));
            Assert.Equal(Path.Combine("..", "c"), IOWrapper.GetRelativePath(Path.Combine(root, "x", "c"), Path.Combine(root, "x", "a")));

            Assert.Equal("http://a/c/p2.html", IOWrapper.URLJoin("http://a/c/p1.html", "p2.html"));
            // An absolute link replaces the base URL instead of being joined to it.
            Assert.Equal("http://b/x.png", IOWrapper.URLJoin("http://a/c/p1.html", "http://b/x.png"));
        }
    }
}

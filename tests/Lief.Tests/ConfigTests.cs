/*
 * Checks that a ComicConfig survives a save and load, keeping its saved fields and leaving crawl
 * state out of the file. Also checks that a user selector needs a selector to be valid, and that a
 * missing or unparsable page-details file loads as no pages. A static constructor swaps Json.NET's
 * default contract resolver before any test runs. TempFolder gives each test its own folder, and
 * CrawlerTests uses it too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lief.Crawler;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Xunit;

namespace Lief.Tests
{
    /// <summary>
    /// The config file and page-details file that the Manage and Update pages read and write.
    /// </summary>
    public class ConfigTests
    {
        static ConfigTests()
        {
            // JsonConvert.DefaultSettings is process-wide, so once this type is initialized the
            // resolver also applies to Json.NET calls made by other test classes.
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings { ContractResolver = MonoSafeResolver.Instance };
        }

        [Fact]
        public void ConfigFileKeepsSavedFieldsAndLeavesOutCrawlState()
        {
            string folder = TempFolder();
            string path = Path.Combine(folder, "config.json");
            var config = new ComicConfig
            {
                Name = "Comic",
                StartURLList = new List<string> { "http://a/1", "http://a/2" },
                StringsForbiddenInImageURL = new List<string> { "thumb" },
                UserSelectors = new List<ConfigLevelSelector> { new ConfigLevelSelector { Selector = "h1", Attribute = "title", IncludeChildren = true } },
                PathToFolder = new DirectoryInfo(folder),
                RelativePathToFolder = @"$\x",
                CurrentURL = "http://a/1",
                NextURL = "http://a/2",
                CardinalTracker = 4,
                CQHTML = new CsQuery.CQ("<p>x</p>"),
            };
            config.Cookies["session"] = "abc";

            config.SaveConfigToFile(path, silently: true);
            ComicConfig loaded = IOWrapper.Load<ComicConfig>(path);

            Assert.Equal(config.StartURLList, loaded.StartURLList);
            Assert.Equal(config.StringsForbiddenInImageURL, loaded.StringsForbiddenInImageURL);
            Assert.Equal("abc", loaded.Cookies["session"]);
            ConfigLevelSelector selector = Assert.Single(loaded.UserSelectors);
            Assert.Equal(("h1", "title", true), (selector.Selector, selector.Attribute, selector.IncludeChildren));
            JObject written = JObject.Parse(File.ReadAllText(path));
            // JObject returns null only for a missing key; a key written with a JSON null value
            // yields a JValue, so each of these fields has to be left out of the file entirely.
            foreach (string crawlState in new[] { "PathToFolder", "RelativePathToFolder", "CurrentURL", "NextURL", "CardinalTracker", "CQHTML" })
            {
                Assert.Null(written[crawlState]);
            }
        }

        [Fact]
        public void UserSelectorIsValidOnlyWithASelector()
        {
            Assert.True(new ConfigLevelSelector { Selector = "div.title" }.Valid);
            // Valid looks only at Selector, so an attribute without a selector is still invalid,
            // and so is a selector of only whitespace.
            Assert.False(new ConfigLevelSelector { Selector = "", Attribute = "href" }.Valid);
        }

        [Fact]
        public void MissingOrBrokenPageDetailsGiveNoPages()
        {
            string folder = TempFolder();
            string broken = Path.Combine(folder, "broken.json");
            // The array is cut off mid-object, so it cannot be parsed.
            File.WriteAllText(broken, "[{\"CardinalID\": ");

            Assert.Empty(IOWrapper.LoadComicJSON(Path.Combine(folder, "missing.json")));
            Assert.Empty(IOWrapper.LoadComicJSON(broken));
        }

        internal static string TempFolder()
        {
            // The GUID in N format is 32 hex digits with no hyphens, so each call gets a fresh
            // folder and tests never see each other's files.
            string folder = Path.Combine(Path.GetTempPath(), "lief-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Mono has no WPF, and Json.NET reads every constructor's parameters, so the
        /// ConfigLevelSelector(Grid) constructor would fail here; this contract uses the
        /// parameterless one directly. Every other type gets the default contract.
        /// </summary>
        private class MonoSafeResolver : DefaultContractResolver
        {
            public static readonly MonoSafeResolver Instance = new MonoSafeResolver();

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                if (objectType != typeof(ConfigLevelSelector))
                {
                    return base.CreateObjectContract(objectType);
                }
                // With DefaultCreator set, Json.NET builds the object with the parameterless
                // constructor and never looks at the Grid one.
                var contract = new JsonObjectContract(objectType) { DefaultCreator = () => new ConfigLevelSelector() };
                // A contract built by hand starts with no properties; OptOut adds every public
                // member that is not marked to be ignored.
                foreach (JsonProperty property in CreateProperties(objectType, MemberSerialization.OptOut))
                {
                    contract.Properties.Add(property);
                }
                return contract;
            }
        }
    }
}

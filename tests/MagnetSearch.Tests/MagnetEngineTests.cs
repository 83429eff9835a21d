/*
 * Runs each magnet search engine's parser over sample result pages and checks the items it pulls
 * out. Engines come from the EngineManager singleton by ID. Analyze wraps one HTML page in a
 * step-1 task. The assertions compare each ResultItem's magnet link, name, format, date, size text
 * and size in bytes.
 */
using System;
using System.IO;
using System.Linq;
using MagnetEngine;
using Xunit;

namespace MagnetSearch.Tests
{
    public class MagnetEngineTests
    {
        const string HASH_A = "0123456789abcdef0123456789abcdef01234567";
        const string HASH_B = "fedcba9876543210fedcba9876543210fedcba98";

        static AnalyzeResult Analyze(int engineID, string html)
        {
            AnalyzeEngineBase engine = EngineManager.Instance.CreateEngine(engineID);
            AnalyzeTask task = new AnalyzeTask();
            task.TaskStep = 1;
            task.HtmlList.Add(html);
            return engine.DoAnalyze(task);
        }

        /// <summary>
        /// Builds one result block in the layout that engine 1 parses, with a fixed date and the
        /// given size text.
        /// </summary>
        static string CilibaEntry(string hash, string name, string size)
        {
            return "<div class=\"search-item\"><div class=\"item-title\"><a href=\"/detail/" + hash + ".html\">" + name
                + "</a></div><div class=\"item-bar\"><span>创建时间：<b>2016-01-02</b></span><span>大小：<b>" + size + "</b></span></div></div>\n";
        }

        static void AssertItem(ResultItem item, string hash, string name, string format, string date, string sizeDes, long size, string count)
        {
            Assert.Equal("magnet:?xt=urn:btih:" + hash, item.ResultContent);
            Assert.Equal(name, item.ResultName);
            Assert.Equal(format, item.ResultFormat);
            Assert.Equal(date, item.ResultDate);
            Assert.Equal(sizeDes, item.ResultSizeDes);
            Assert.Equal(size, item.ResultSize);
            Assert.Equal(count, item.ResultCount);
        }

        /// <summary>
        /// Each engine ID is paired with its sample page under Pages in the output folder. Only the
        /// engines marked true are expected to read a file count; the others leave it empty.
        /// </summary>
        [Theory]
        [InlineData(1, "Ciliba", false)]
        [InlineData(2, "CiliTv", false)]
        [InlineData(3, "CiliSou", true)]
        [InlineData(4, "ZhongziSou", false)]
        [InlineData(5, "BtCherry", true)]
        [InlineData(6, "DiaosiSou", true)]
        [InlineData(7, "BreadSearch", true)]
        [InlineData(8, "BtBook", false)]
        [InlineData(9, "BtSpread", false)]
        [InlineData(10, "Nms8", false)]
        [InlineData(11, "Shousibaocai", true)]
        [InlineData(12, "TorrentBa", false)]
        public void Engine_ParsesItsResultsPage(int engineID, string page, bool readsFileCount)
        {
            string html = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Pages", page + ".html"));

            AnalyzeResult result = Analyze(engineID, html);

            Assert.Equal(AnalyzeResultType.Finished, result.ResultType);
            Assert.Equal(1, result.FinishedStep);
            Assert.Equal(2, result.ResultList.Count);
            // Sizes use powers of 1024: 1.5 GB is 1610612736 bytes, and 700 MB is 700 × 1048576 =
            // 734003200.
            AssertItem(result.ResultList[0], HASH_A, "Movie.Name", "mkv", "2016-01-02", "1.5 GB", 1610612736L, readsFileCount ? "3" : "");
            AssertItem(result.ResultList[1], HASH_B, "Other File", "avi", "2016-03-04", "700 MB", 734003200L, readsFileCount ? "1" : "");
            Assert.All(result.ResultList, item => Assert.Equal(engineID, item.EngineTypeID));

            // The search URL for page 37 must carry both the keyword and the page number.
            string url = EngineManager.Instance.CreateEngine(engineID).GetSearchUrl("keyword", 37).UrlString;
            Assert.Contains("keyword", url);
            Assert.Contains("37", url);
        }

        [Fact]
        public void DoAnalyze_FailsOnPageWithoutEntry_AndLeavesOutUnreadableEntry()
        {
            AnalyzeResult empty = Analyze(1, "<html><body>没有找到结果</body></html>");
            Assert.Equal(AnalyzeResultType.Failed, empty.ResultType);
            Assert.Empty(empty.ResultList);

            // An entry with no link or size is skipped, and the entries around it are kept.
            // "a.mkv" yields the name "a", with the extension going to the format.
            string broken = "<div class=\"search-item\"><div class=\"item-title\">坏条目</div><div class=\"item-bar\">没有信息</div></div>\n";
            AnalyzeResult mixed = Analyze(1, CilibaEntry(HASH_A, "a.mkv", "1 GB") + broken + CilibaEntry(HASH_B, "b.avi", "2 GB"));
            Assert.Equal(AnalyzeResultType.Finished, mixed.ResultType);
            Assert.Equal(new[] { "a", "b" }, mixed.ResultList.Select(item => item.ResultName));
        }

        [Fact]
        public void EngineList_HoldsTwelveEngines_AndUnknownIDGivesNull()
        {
            // IDs run from 1 to 12 in order, and an ID outside that range gives null.
            Assert.Equal(Enumerable.Range(1, 12), EngineManager.Instance.EngineList.Select(des => des.EngineID));
            Assert.Null(EngineManager.Instance.CreateEngine(13));
        }

        /// <summary>
        /// The unit may be a single letter or end in B, with spaces around it. 3.5 M is 3.5 ×
        /// 1048576 = 3670016, and 2.5 KB is 2560. Text with no number gives 0, and the entry is
        /// still kept, as Single shows.
        /// </summary>
        [Theory]
        [InlineData("1.5G", 1610612736L)]
        [InlineData(" 3.5 M ", 3670016L)]
        [InlineData("2.5 KB", 2560L)]
        [InlineData("1 K", 1024L)]
        [InlineData("未知", 0L)]
        public void SizeText_ConvertsToBytes(string size, long expected)
        {
            AnalyzeResult result = Analyze(1, CilibaEntry(HASH_A, "a.mkv", size));

            Assert.Equal(expected, result.ResultList.Single().ResultSize);
        }
    }
}

/*
 * Scrapes a further site into magnet items using the shared block-then-item regex pipeline. Titles
 * have their em highlight tags removed before the name and extension are split. The hash comes
 * from the detail-page link. Creation date and size come from the item bar.
 */
using System;
using System.Text.RegularExpressions;

namespace MagnetEngine
{
    public class CilibaEngine : SingleEngineBase
    {
        public override SearchUrl GetSearchUrl(string keyWord, int page)
        {
            SearchUrl url = new SearchUrl();
            // The page number is part of the path, and the keyword is inserted unescaped.
            string strUrl = string.Format("http://www.ciliba.org/s/{0}_rel_{1}.html", keyWord, page);
            url.UrlString = strUrl;
            return url;
        }

        private string ProcessToExtName(string resultName)
        {
            // Only the em tags are removed; the highlighted text stays in the name.
            string name = resultName.Replace("<em>", "");
            name = name.Replace("</em>", "");

            return name;
        }

        public override ResultItem RegexMatchToItem(Match m)
        {
            ResultItem item = null;

            if (m.Success)
            {
                item = new ResultItem();

                // Group 1 is the detail-page name before .html, used as the info hash.
                item.ResultContent = "magnet:?xt=urn:btih:" + m.Groups[1].Value.Trim();
                string name = ProcessToExtName(m.Groups[2].Value.Trim());
                item.ResultName = ProcessToName(name);
                item.ResultFormat = ProcessToFormat(name);
                item.ResultDate = m.Groups[3].Value.Trim();
                item.ResultSizeDes = m.Groups[4].Value.Trim();
                item.ResultSize = ConvertSizeStrToInt64(m.Groups[4].Value);
                // The pattern has no file-count group, so this stays empty.
                item.ResultCount = "";
            }

            return item;
        }

        public override string GroupRegexString
        {
            get
            {
                // A block ends at the first </div after item-bar, so the creation and size labels
                // used by the item regex fall inside it.
                return "search-item[\\s\\S]*?item-bar[\\s\\S]*?</div";
            }
        }

        public override string ItemRegexString
        {
            get
            {
                return "item-title[\\s\\S]*?detail/(.*?)\\.html.*?>([\\s\\S]*?)</a[\\s\\S]*?item-bar[\\s\\S]*?创建[\\s\\S]*?b>(.*?)<[\\s\\S]*?大小[\\s\\S]*?>(.*?)<";
            }
        }
    }
}

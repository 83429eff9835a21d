/*
 * Builds btbook.net search addresses and turns matched page text into magnet results.
 * GroupRegexString lazily spans from "search-item" to the next "thunder". ItemRegexString captures
 * the hash, title, date and size, and RegexMatchToItem maps those groups onto a ResultItem.
 */
using System;
using System.Text.RegularExpressions;

namespace MagnetEngine
{
    public class BtBookEngine : SingleEngineBase
    {
        public override SearchUrl GetSearchUrl(string keyWord, int page)
        {
            SearchUrl search = new SearchUrl();
            // The keyword and page are inserted as given, so "abc" with page 2 gives
            // .../search/abc/2-1.html.
            string urlStr = string.Format("http://www.btbook.net/search/{0}/{1}-1.html", keyWord, page);
            search.UrlString = urlStr;

            return search;
        }

        public override string GroupRegexString
        {
            get { return "search-item[\\s\\S]+?thunder"; }
        }

        public override string ItemRegexString
        {
            // Group 1 is the hash between "detail/" and ".html", and group 2 is the link text.
            // Groups 3 and 4 run from the date and size labels up to the next "</b".
            get { return "detail/(.*?)\\.html.*?>(.*?)</a>[\\s\\S]+?时间[\\s\\S]+?>(.*?)</b[\\s\\S]+?大小[\\s\\S]+?>(.*?)</b>"; }
        }

        public override ResultItem RegexMatchToItem(Match m)
        {
            // Stays null if the match failed, so the caller receives null instead of an empty
            // item.
            ResultItem item = null;
            if (m.Success)
            {
                item = new ResultItem();
                item.ResultContent = "magnet:?xt=urn:btih:" + m.Groups[1].Value.Trim();

                // Font tags are removed first, so both the name and the format come from plain
                // title text.
                string extName = ProcessToExtName(m.Groups[2].Value.Trim());
                item.ResultName = ProcessToName(extName);
                item.ResultFormat = ProcessToFormat(extName);

                item.ResultDate = m.Groups[3].Value.Trim();
                item.ResultSizeDes = m.Groups[4].Value.Trim();
                item.ResultSize = ConvertSizeStrToInt64(m.Groups[4].Value);
                item.ResultCount = "";
            }

            return item;
        }

        private string ProcessToExtName(string resultName)
        {
            string extName = resultName.Replace("<font color=\"red\">", "");
            extName = extName.Replace("</font>", "");
            return extName;
        }
    }
}

/*
 * Builds btspread.com search addresses and maps regex matches from the results table onto magnet
 * ResultItems. Each group match is one table row, and the item pattern takes the hash, title, size
 * and date from it.
 */
using System;
using System.Text.RegularExpressions;

namespace MagnetEngine
{
    public class BtSpreadEngine : SingleEngineBase
    {
        public override SearchUrl GetSearchUrl(string keyWord, int page)
        {
            SearchUrl search = new SearchUrl();
            // With keyword "abc" and page 3, this gives .../search/abc/currentPage/3.
            string urlStr = string.Format("http://www.btspread.com/search/{0}/currentPage/{1}", keyWord, page);
            search.UrlString = urlStr;

            return search;
        }

        public override string GroupRegexString
        {
            get { return "<tr>.<td>[\\s\\S]+?</tr>"; }
        }

        public override string ItemRegexString
        {
            // The escaped quotes match literal quote characters. The greedy ".*" before "hash/"
            // runs to the last "hash/" on that line.
            get { return "<tr>.*?href.*hash/(.*?)\\\" title=\\\"(.*?)\\\"[\\s\\S]+?files-size\\\">(.*?)<[\\s\\S]+?convert-date\\\">(.*?)<"; }
        }

        public override ResultItem RegexMatchToItem(Match m)
        {
            ResultItem item = null;

            if (m.Success)
            {
                item = new ResultItem();
                item.ResultContent = "magnet:?xt=urn:btih:" + m.Groups[1].Value.Trim();

                string extName = m.Groups[2].Value.Trim();
                item.ResultName = ProcessToName(extName);
                item.ResultFormat = ProcessToFormat(extName);

                // The size is taken from group 3 and the date from group 4, which is the reverse
                // of the BtBook capture order.
                item.ResultSizeDes = m.Groups[3].Value.Trim();
                item.ResultSize = ConvertSizeStrToInt64(m.Groups[3].Value);
                item.ResultDate = m.Groups[4].Value.Trim();
                // The pattern captures no file count, so the count is left empty.
                item.ResultCount = "";
            }

            return item;
        }

    }
}

/*
 * Builds torrentba.com search addresses and maps item matches onto magnet ResultItems. Group
 * matches run from "tableli" to the next "</li>". The item pattern captures the title, hash, size
 * and date, and RegexMatchToItem strips font tags from the title and strong tags from the size
 * before using them.
 */
using System;
using System.Text.RegularExpressions;

namespace MagnetEngine
{
    public class TorrentBaEngine : SingleEngineBase
    {
        public override SearchUrl GetSearchUrl(string keyWord, int page)
        {
            SearchUrl search = new SearchUrl();
            // With keyword "abc" and page 2, the address becomes .../search/abc-2.html.
            string urlStr = string.Format("http://cn.torrentba.com/search/{0}-{1}.html", keyWord, page);
            search.UrlString = urlStr;
            return search;
        }

        public override string GroupRegexString
        {
            get { return "tableli[\\s\\S]+?</li>"; }
        }

        public override string ItemRegexString
        {
            // The title is group 1 and the hash is group 2. The hash capture is greedy, so it
            // extends to the last "</div>" on that line. Group 3 follows "tsize", and group 4 is
            // the next tag text after it.
            get { return "<h4.*?<a[\\s\\S]+?>(.*?)</a>[\\s\\S]+?HASH值：(.*)</div>[\\s\\S]+?tsize\">(.*?)</div>[\\s\\S]+?>(.*?)<[\\s\\S]+?tupload\">(.*?)<"; }
        }

        public override ResultItem RegexMatchToItem(Match m)
        {
            ResultItem item = null;

            if (m.Success)
            {
                item = new ResultItem();

                string extName = ProcessToExtName(m.Groups[1].Value.Trim());
                item.ResultName = ProcessToName(extName);
                item.ResultFormat = ProcessToFormat(extName);
                // Unlike the other engines, the hash is group 2 here because the title comes first
                // in the markup.
                item.ResultContent = "magnet:?xt=urn:btih:" + m.Groups[2].Value.Trim();

                // The strong tags are removed before either the description or the numeric size is
                // produced, so both see the same cleaned text.
                string sizeDes = ProcessSize(m.Groups[3].Value.Trim());

                item.ResultSizeDes = sizeDes;
                item.ResultSize = ConvertSizeStrToInt64(sizeDes);
                // The date comes from group 4, the tag text that follows the size cell.
                item.ResultDate = m.Groups[4].Value.Trim();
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

        /// <summary>
        /// Only literal strong tags are removed, and any other markup in the size text stays.
        /// </summary>
        private string ProcessSize(string sizeDes)
        {
            sizeDes = sizeDes.Replace("<strong>", "");
            sizeDes = sizeDes.Replace("</strong>", "");
            return sizeDes;
        }
    }
}

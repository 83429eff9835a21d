/*
 * Builds shousibaocai.com list addresses and turns matches into magnet ResultItems. Group matches
 * span from "x-item" to the next "</td". The item pattern captures the hash, title, creation time,
 * file count and size, and RegexMatchToItem maps them, removing span tags from the title first.
 */
using System;
using System.Text.RegularExpressions;

namespace MagnetEngine
{
    public class ShousibaocaiEngine : SingleEngineBase
    {
        public override SearchUrl GetSearchUrl(string keyWord, int page)
        {
            SearchUrl search = new SearchUrl();
            string urlStr = string.Format("http://www.shousibaocai.com/list/{0}/{1}", keyWord, page);
            search.UrlString = urlStr;

            return search;
        }

        public override string GroupRegexString
        {
            get { return "x-item[\\s\\S]+?</td"; }
        }

        public override string ItemRegexString
        {
            // Groups 4 and 5 are the text between "Files:" and "Size:" and between "Size:" and
            // "Requ". Both are lazy, so each stops at its first following label.
            get { return "info/(.*?)\">(.*?)</a[\\s\\S]+?ctime\">(.*?)</span>[\\s\\S]+?Files:(.*?)Size:(.*?)Requ"; }
        }

        public override ResultItem RegexMatchToItem(Match m)
        {
            ResultItem item = null;
            if (m.Success)
            {
                item = new ResultItem();
                item.ResultContent = "magnet:?xt=urn:btih:" + m.Groups[1].Value.Trim();

                string extName = ProcessToExtName(m.Groups[2].Value.Trim());
                item.ResultName = ProcessToName(extName);
                item.ResultFormat = ProcessToFormat(extName);

                item.ResultDate = m.Groups[3].Value.Trim();
                // This engine is the only one here that fills ResultCount, taking the trimmed
                // file-count capture.
                item.ResultCount = m.Groups[4].Value.Trim();
                // The untrimmed size capture goes to the conversion, and the trimmed copy becomes
                // the description.
                item.ResultSize = ConvertSizeStrToInt64(m.Groups[5].Value);
                item.ResultSizeDes = m.Groups[5].Value.Trim();
            }

            return item;
        }

        private string ProcessToExtName(string resultName)
        {
            // Both the opening and closing span tags are removed, so nested markup inside the
            // title is flattened.
            string extName = resultName.Replace("<span class=\"highlight\">", "");
            extName = extName.Replace("</span>", "");
            return extName;
        }
    }
}

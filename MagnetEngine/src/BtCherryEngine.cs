/*
 * Turns one search site's result page into magnet items. GetSearchUrl builds the page address. The
 * inherited DoAnalyze cuts the HTML into blocks with GroupRegexString and matches each block with
 * ItemRegexString. RegexMatchToItem then maps the five groups onto a ResultItem, stripping
 * highlight markup from the title before splitting it into base name and extension.
 */
using System;
using System.Text.RegularExpressions;

namespace MagnetEngine
{
    public class BtCherryEngine : SingleEngineBase
    {
        public override SearchUrl GetSearchUrl(string keyWord, int page)
        {
            SearchUrl url = new SearchUrl();
            // The keyword and page are placed into the address as given; string.Format does no URL
            // escaping.
            string strUrl = string.Format("http://www.btcerise.com//search?keyword={0}&p={1}", keyWord, page);
            url.UrlString = strUrl;
            return url;
        }

        public override string GroupRegexString
        {
            // Each block runs lazily from a class="r" marker to the next closing div, giving one
            // block per result.
            get { return "class=\"r\"[\\s\\S]*?</div"; }
        }

        public override string ItemRegexString
        {
            // The groups are: 1 the hash after info/, 2 the h5 title, 3 the text after the
            // indexed-time label, 4 the text after the size label, and 5 the text after the file
            // label. The labels must appear in this order.
            get { return "info/(.*?)\".*?>[\\s\\S]*?<h5.*?>(.*?)</h5[\\s\\S]*?收录时间[\\s\\S]*?>(.*?)<[\\s\\S]*?大小[\\s\\S]*?>(.*?)<[\\s\\S]*?文件[\\s\\S]*?>(.*?)<"; }
        }

        public override ResultItem RegexMatchToItem(Match m)
        {
            ResultItem item = null;

            if (m.Success)
            {
                item = new ResultItem();

                item.ResultContent = "magnet:?xt=urn:btih:" + m.Groups[1].Value.Trim();
                string name = ProcessToExtName(m.Groups[2].Value.Trim());
                item.ResultName = ProcessToName(name);
                item.ResultFormat = ProcessToFormat(name);
                item.ResultDate = m.Groups[3].Value.Trim();
                item.ResultSizeDes = m.Groups[4].Value.Trim();
                // The untrimmed text is passed because ConvertSizeStrToInt64 trims and removes
                // spaces itself.
                item.ResultSize = ConvertSizeStrToInt64(m.Groups[4].Value);
                item.ResultCount = m.Groups[5].Value.Trim();
            }

            return item;
        }

        /// <summary>
        /// Removes highlight spans and h5 tags, then cuts at any remaining &lt;span so trailing
        /// markup is dropped; for example "a.mkv&lt;span x" gives "a.mkv".
        /// </summary>
        private string ProcessToExtName(string resultName)
        {
            string name = resultName.Replace("<span class='highlight'>", "");
            name = name.Replace("</span>","");
            name = name.Replace("<h5 class=\"h\">","");
            name = name.Replace("</h5>","");
            int index = name.IndexOf("<span");
            if (index >= 0)
            {
                name = name.Substring(0, index);
            }

            return name;
        }
    }
}

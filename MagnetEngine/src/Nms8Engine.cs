/*
 * Scrapes one more site through the SingleEngineBase pipeline. Blocks run from an x-item class to
 * a closing td. Date and size are plain text between labels. The hash comes from the magnet link
 * at the end of each block, and no file count is captured.
 */
using System;
using System.Text.RegularExpressions;

namespace MagnetEngine
{
    public class Nms8Engine : SingleEngineBase
    {
        public override SearchUrl GetSearchUrl(string keyWord, int page)
        {
            SearchUrl url = new SearchUrl();
            string strUrl = string.Format("http://www.nms8.net/l/{0}-hot-desc-{1}", keyWord, page);
            url.UrlString = strUrl;
            return url;
        }

        private string ProcessToExtName(string resultName)
        {
            // Removes the highlight spans around matched keywords and keeps their text.
            return resultName.Replace("<span class=\"highlight\">", "").Replace("</span>", "");
        }

        public override ResultItem RegexMatchToItem(Match m)
        {
            ResultItem item = null;

            if (m.Success)
            {
                item = new ResultItem();
                // Group 4 is taken from the page's own magnet link, up to the closing quote.
                item.ResultContent = "magnet:?xt=urn:btih:" + m.Groups[4].Value.Trim();
                string name = ProcessToExtName(m.Groups[1].Value.Trim());
                item.ResultName = ProcessToName(name);
                item.ResultFormat = ProcessToFormat(name);
                // Group 2 is the text between the indexed-time label and the size label; group 3
                // runs from the size label up to the next label.
                item.ResultDate = m.Groups[2].Value.Trim();
                item.ResultSizeDes = m.Groups[3].Value.Trim();
                item.ResultSize = ConvertSizeStrToInt64(m.Groups[3].Value);
                item.ResultCount = "";
            }

            return item;
        }

        public override string GroupRegexString
        {
            get
            {
                // Each block runs from an x-item class to the next closing td.
                return "class=\"x-item[\\s\\S]*?</td";
            }
        }

        public override string ItemRegexString
        {
            get
            {
                return "<a.*?/v.*?>([\\s\\S]*?)</a[\\s\\S]*?收录时间:(.*?)文件大小:(.*?)活跃[\\s\\S]*?urn:btih:(.*?)\">";
            }
        }
    }
}

/*
 * Adapts another result site to the SingleEngineBase pipeline. Titles arrive Base64-encoded after
 * a b_a_s_e_6_4 marker, so RegexMatchToItem decodes them as UTF-8. It then strips font highlight
 * fragments before splitting the title into name and extension. The hash, size, file count and
 * date are read directly from the other groups.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace MagnetEngine
{
    public class CiliSouEngine : SingleEngineBase
    {
        public override SearchUrl GetSearchUrl(string keyWord, int page)
        {
            SearchUrl url = new SearchUrl();
            string strUrl = string.Format("http://www.cilisou.cn/s.php?q={0}&p={1}", keyWord, page);
            url.UrlString = strUrl;
            return url;
        }

        private string ProcessToExtName(string resultName)
        {
            // Full tags are removed before partial pieces. Removing "</fo" first would turn
            // "</font>" into "nt>", which no later step clears.
            string name = resultName.Replace("<font style='font-weight:bold;color:#f00'>", "");
            name = name.Replace("</font>", "");
            name = name.Replace("</fo", "");
            name = name.Replace("<font sty", "");
            name = name.Replace("font-weight:bold;color:#f00", "");
            name = name.Replace("font-weight:bold;color:", "");

            return name;
        }

        public override ResultItem RegexMatchToItem(Match m)
        {
            ResultItem item = null;

            if (m.Success)
            {
                item = new ResultItem();

                // Group 2 is the hash between btih: and &dn in the page's own magnet link.
                item.ResultContent = "magnet:?xt=urn:btih:" + m.Groups[2].Value.Trim();
                string temp = m.Groups[1].Value.Trim();
                // Text that is not valid Base64 throws FormatException here;
                // AnalyzeSingleToItemStep1 catches it and the result is skipped.
                byte[] bytes = Convert.FromBase64String(temp);
                temp = Encoding.UTF8.GetString(bytes);
                temp = ProcessToExtName(temp);
                item.ResultName = ProcessToName(temp);
                item.ResultFormat = ProcessToFormat(temp);
                // Group numbers follow page order: 3 is size, 4 is file count and 5 is date.
                item.ResultDate = m.Groups[5].Value.Trim();
                item.ResultSizeDes = m.Groups[3].Value.Trim();
                item.ResultSize = ConvertSizeStrToInt64(m.Groups[3].Value);
                item.ResultCount = m.Groups[4].Value.Trim();
            }

            return item;
        }

        public override string GroupRegexString
        {
            get
            {
                // Each block runs from an idx marker to the next snippet marker.
                return "idx[\\s\\S]*?snippet";
            }
        }

        public override string ItemRegexString
        {
            get
            {
                return "_blank\">b_a_s_e_6_4(.*?)</a>[\\s\\S]*?btih:(.*?)&dn[\\s\\S]*?大小[\\s\\S]*?<span.*?>([\\s\\S]*?)</span>[\\s\\S]*?文件数[\\s\\S]*?<span.*?>([\\s\\S]*?)</span>[\\s\\S]*?时间[\\s\\S]*?<span.*?>([\\s\\S]*?)</span>";
            }
        }
    }
}

/*
 * Parses a further site's results through SingleEngineBase, treating each HTML table as one
 * result. The title can contain script and highlight markup. ProcessToExtName therefore first
 * keeps only the text after the last closing script tag, then strips spans, a New! badge and h4
 * tags. The hash, date and size come from later groups, and no file count is captured.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace MagnetEngine
{
    public class ZhongziSouEngine : SingleEngineBase
    {
        public override SearchUrl GetSearchUrl(string keyWord, int page)
        {
            SearchUrl url = new SearchUrl();
            string strUrl = string.Format("http://www.zhongziso.com/list/{0}/{1}", keyWord, page);
            url.UrlString = strUrl;
            return url;
        }

        public override string GroupRegexString
        {
            get
            {
                // Each result is one table, from <table to the next </table.
                return "<table[\\s\\S]*?</table";
            }
        }

        public override string ItemRegexString
        {
            get
            {
                // The groups are: 1 the title after an info- element, 2 the text after the date
                // label, 3 the text after the size label, 4 the hash up to the closing quote.
                return "info-.*?>([\\s\\S]*?)</a[\\s\\S]*?日期.*?>(.*?)<[\\s\\S]*?大小.*?>(.*?)<[\\s\\S]*?btih:(.*?)\"";
            }
        }

        public override ResultItem RegexMatchToItem(Match m)
        {
            ResultItem item = null;

            if (m.Success)
            {
                item = new ResultItem();
                // Group 4 comes last in the pattern but holds the hash.
                item.ResultContent = "magnet:?xt=urn:btih:" + m.Groups[4].Value.Trim();
                string name = ProcessToExtName(m.Groups[1].Value.Trim());
                item.ResultName = ProcessToName(name);
                item.ResultFormat = ProcessToFormat(name);                 
                item.ResultDate = m.Groups[2].Value.Trim();
                item.ResultSizeDes = m.Groups[3].Value.Trim();
                item.ResultSize = ConvertSizeStrToInt64(m.Groups[3].Value);
                item.ResultCount = "";
            }

            return item;
        }

        /// <summary>
        /// Script text is cut before tags are stripped, so markup inside the script cannot survive.
        /// For example "&lt;script&gt;x&lt;/script&gt;&lt;span
        /// class="highlight"&gt;Foo&lt;/span&gt;.avi" gives "Foo.avi".
        /// </summary>
        private string ProcessToExtName(string resultName)
        {

            //直接有些不该现实的JAVASCRIPT在此，需要排除
            int index=resultName.LastIndexOf("</script>");
            if( index != -1)
            {
                // When the tag ends the string the name is empty.
                resultName = resultName.Substring(index+"</script>".Length);
            }
           
            string name = resultName.Replace("<span class=\"highlight\">", "");
            // The whole New! badge span must go before the bare </span> removal; in the other
            // order the badge text would stay in the name.
            name = name.Replace("<span class=\"text-danger\">New!</span>", "");
            name = name.Replace("</span>", "");
            name = name.Replace("</h4>", "");

            return name;
        }
    }
}

/*
 * Parses a third site's result pages through the SingleEngineBase pipeline. The hash is the link
 * path before .html. The title may carry inline script and highlight tags, which are stripped
 * before name and extension are split. No file count is captured, so ResultCount is left empty.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace MagnetEngine
{
    public class CiliTvEngine : SingleEngineBase
    {
        public override SearchUrl GetSearchUrl(string keyWord, int page)
        {
            SearchUrl url = new SearchUrl();
            // Keyword and page become path segments and are inserted without escaping.
            string strUrl = string.Format("http://www.icili.tv/search/{0}_ctime_{1}.html", keyWord, page);
            url.UrlString = strUrl;
            return url;
        }

        private string ProcessToExtName(string resultName)
        {
            resultName = resultName.Replace("<span class=\"highlight\">", "");
            resultName = resultName.Replace("</span>", "");
            resultName = resultName.Replace("<b class=\"highlight\">", "");
            resultName = resultName.Replace("</b>", "");

            // LastIndexOf keeps only what follows the last script> in the title, so
            // "x</script>Movie.mp4" gives "Movie.mp4".
            int index = resultName.LastIndexOf("script>");
            if (index != -1)
            {
                // When the tag ends the string the name is empty.
                resultName = resultName.Substring(index + "script>".Length);
            }

            return resultName;
        }

        public override ResultItem RegexMatchToItem(Match m)
        {
            ResultItem item = null;

            if (m.Success)
            {
                item = new ResultItem();
                // Group 1 is the link path between / and .html, used as the info hash.
                item.ResultContent = "magnet:?xt=urn:btih:" + m.Groups[1].Value.Trim();
                string name = ProcessToExtName(m.Groups[2].Value.Trim());
                item.ResultName = ProcessToName(name);
                item.ResultFormat = ProcessToFormat(name);
                item.ResultSizeDes = m.Groups[4].Value.Trim();
                item.ResultSize = ConvertSizeStrToInt64(m.Groups[4].Value);
                // Group 3 follows the creation-date label and group 4 the file-size label; both
                // values sit in <b> tags.
                item.ResultDate = m.Groups[3].Value.Trim();
                item.ResultCount = "";
            }

            return item;
        }

        public override string GroupRegexString
        {
            // Each block runs from item"> to the next <hr.
            get { return "item\">[\\s\\S]*?<hr"; }
        }

        public override string ItemRegexString
        {
            get { return "_blank.*?href=\"/(.*?)\\.html\">([\\s\\S]*?)</a>[\\s\\S]*?创建日期.*?>(.*?)</b>[\\s\\S]*?文件大小.*?b>(.*?)</b"; }
        }
    }
}

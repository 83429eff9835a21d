/*
 * Reads another site's result list through SingleEngineBase. Each block runs from a file_title
 * marker to the closing li. RegexMatchToItem maps five groups, with the hash last, onto a
 * ResultItem. Non-breaking spaces are cleared from the size text before it is parsed.
 */
using System;
using System.Text.RegularExpressions;

namespace MagnetEngine
{
    public class DiaosiSou : SingleEngineBase
    {
        public override SearchUrl GetSearchUrl(string keyWord, int page)
        {
            SearchUrl url = new SearchUrl();
            string strUrl = string.Format("http://www.diaosisou.org/list/{0}/{1}", keyWord, page);
            url.UrlString = strUrl;
            return url;
        }
        private string ProcessToExtName(string resultName)
        {
            return resultName.Replace("</span>", "");
        }

        public override ResultItem RegexMatchToItem(Match m)
        {
            ResultItem item = null;

            if (m.Success)
            {
                item = new ResultItem();

                // The hash is the last group, taken from the btih: link that follows the date.
                item.ResultContent = "magnet:?xt=urn:btih:" + m.Groups[5].Value.Trim();
                string name = ProcessToExtName(m.Groups[1].Value.Trim());
                item.ResultName = ProcessToName(name);
                item.ResultFormat = ProcessToFormat(name);
                // The groups in page order are: 1 name, 2 size, 3 file count, 4 date, 5 hash.
                item.ResultDate = m.Groups[4].Value.Trim();
                item.ResultSizeDes = m.Groups[2].Value.Trim();
                // Non-breaking spaces from &nbsp; are not removed by the space stripping in
                // ConvertSizeStrToInt64, so they are removed first.
                item.ResultSize = ConvertSizeStrToInt64(m.Groups[2].Value.Replace("\u00a0",""));//&nbsp;
                item.ResultCount = m.Groups[3].Value.Trim();
            }

            return item;
        }

        public override string GroupRegexString
        {
            get
            {
                // Each block runs from file_title to the next closing li.
                return "file_title[\\s\\S]*?</li>";
            }
        }

        public override string ItemRegexString
        {
            get
            {
                // The size, file-count and date labels must appear in this order, with the magnet
                // link after them.
                return "mhl.*?>(.*?)</a[\\s\\S]*?大小.*?>(.*?)</span[\\s\\S]*?文件数.*?>(.*?)</span>[\\s\\S]*?日期.*?>(.*?)</span[\\s\\S]*?btih:(.*?)\"";
            }
        }
    }
}

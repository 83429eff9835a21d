/*
 * Turns one results page of the site into magnet-link result items. GetSearchUrl puts the keyword
 * and page number into the page address, and the two regex properties and RegexMatchToItem
 * override SingleEngineBase to cut and parse each result block.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;

namespace MagnetEngine
{
    public class BreadSearchEngine : SingleEngineBase
    {
        public override SearchUrl GetSearchUrl(string keyWord, int page)
        {
            SearchUrl turl = new SearchUrl();
            // The keyword is inserted as given, so keyword "abc" and page 2 give
            // ".../search/abc/2".
            string theUrl = string.Format("http://www.breadsearch.com/search/{0}/{1}", keyWord, page);
            turl.UrlString = theUrl;
            return turl;
        }

        public override string GroupRegexString
        {
            get { return @"search-item[\s\S]*?</div>[\s\S]*?</div>"; }
        }



        public override string ItemRegexString
        {
            get
            {
                // Groups are: 1 the link text, 2–4 the span values after the date, size and
                // file-count labels, and 5 the hash up to the closing quote.
                return @"search-item[\s\S]*?<a[\s\S]*?>([\s\S]*?)</a>[\s\S]*?收录时间.*?</span><.*?>(.*?)</span>[\s\S]*?大小.*?</span><.*?>(.*?)</span>[\s\S]*?文件数.*?</span><.*?>(.*?)</span>[\s\S]*?btih:([\s\S]*?)""";
            }
        }
            

        public override ResultItem RegexMatchToItem(Match m)
        {
            ResultItem ri = null;
            // A failed match returns null.
            if (m.Success)
            {
                ri = new ResultItem();
                ri.ResultContent = "magnet:?xt=urn:btih:" + m.Groups[5].Value.Trim();
                string extNameStr = ProcessToExtName(m.Groups[1].Value.Trim());
                ri.ResultName = ProcessToName(extNameStr);
                ri.ResultFormat = ProcessToFormat(extNameStr);
                ri.ResultDate = m.Groups[2].Value.Trim();
                ri.ResultSizeDes = m.Groups[3].Value.Trim();
                // Receives the untrimmed size text.
                ri.ResultSize = ConvertSizeStrToInt64(m.Groups[3].Value);
                ri.ResultCount = m.Groups[4].Value.Trim();
            }
            return ri;
        }

        //去掉加粗
        private string ProcessToExtName(string resultName)
        {
            string tmpName = resultName.Replace("<span class='highlight'>", "");
            // Strips every closing span, so "a<span class='highlight'>b</span>c" becomes "abc".
            tmpName = tmpName.Replace("</span>", "");
            return tmpName;
        }
    }
}

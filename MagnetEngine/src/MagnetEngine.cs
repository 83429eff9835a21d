/*
 * Holds the shared data types and base classes of the search engines. A caller asks an engine for
 * a SearchUrl, puts the fetched HTML into an AnalyzeTask and calls DoAnalyze, which returns an
 * AnalyzeResult of ResultItems; no fetching happens in this code. SingleEngineBase implements
 * DoAnalyze by cutting the HTML into blocks with GroupRegexString and matching each block with
 * ItemRegexString. It hands each match to the subclass's RegexMatchToItem. AnalyzeEngineBase
 * supplies helpers that parse and format sizes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace MagnetEngine
{
    /// <summary>
    /// One search hit. ResultSize is bytes parsed from the size text, while ResultSizeDes keeps the
    /// page's own size text.
    /// </summary>
    [Serializable]
    public class ResultItem
    {
        public string ResultName;
        public string ResultDate;
        public Int64 ResultSize;
        public string ResultSizeDes;
        public string ResultContent;
        public string ResultCount;
        public string ResultFormat;
        public int EngineTypeID;

        /// <summary>
        /// Copies field by field. All fields are strings or value types, so the copy shares nothing
        /// that can change.
        /// </summary>
        public ResultItem Clone()
        {
            ResultItem item = new ResultItem();
            item.ResultName = ResultName;
            item.ResultDate = ResultDate;
            item.ResultSize = ResultSize;
            item.ResultContent = ResultContent;           
            item.ResultCount = ResultCount;
            item.ResultFormat = ResultFormat;
            item.ResultSizeDes = ResultSizeDes;
            item.EngineTypeID = EngineTypeID;

            return item;
        }
    }

    /// <summary>
    /// Only Failed and Finished are set by the engines here; Succeed is never assigned in this library.
    /// </summary>
    public enum AnalyzeResultType
    {
        Succeed = 0,
        Failed = 1,
        Finished = 2,
    }

    /// <summary>
    /// Output of one DoAnalyze call. It starts as Failed with an empty list, so it reports Finished
    /// only when an engine sets that.
    /// </summary>
    public class AnalyzeResult
    {
        public int FinishedStep;
        public List<ResultItem> ResultList;
        public AnalyzeResultType ResultType;
        public Encoding UrlEncoding;
        public int PageFinished;

        public AnalyzeResult()
        {
            ResultList = new List<ResultItem>();
            ResultType = AnalyzeResultType.Failed;

            PageFinished = 0;
        }

        /// <summary>
        /// Clones each item into a new list. UrlEncoding is shared by reference.
        /// </summary>
        public AnalyzeResult Clone()
        {
            AnalyzeResult newResult = new AnalyzeResult();

            newResult.FinishedStep = this.FinishedStep;
            foreach (ResultItem item in ResultList)
            {
                newResult.ResultList.Add(item.Clone());
            }

            newResult.ResultType = ResultType;
            newResult.UrlEncoding = UrlEncoding;
            newResult.PageFinished = this.PageFinished;

            return newResult;
        }
    }

    /// <summary>
    /// Input to DoAnalyze. TaskStep selects the step and HtmlList holds the page HTML;
    /// SingleEngineBase reads only HtmlList[0] at step 1.
    /// </summary>
    public class AnalyzeTask
    {
        public int TaskStep;
        public List<string> HtmlList;

        public AnalyzeTask()
        {
            HtmlList = new List<string>();
        }
    }

    /// <summary>
    /// UrlEncoding is UTF-8 unless an engine sets another.
    /// </summary>
    public class SearchUrl
    {
        public string UrlString;
        public Encoding UrlEncoding;

        public SearchUrl()
        {
            UrlEncoding = Encoding.UTF8;//默认编码
        }
    }

    public abstract class AnalyzeEngineBase
    {
        public abstract SearchUrl GetSearchUrl(string keyWord, int page);
        public abstract AnalyzeResult DoAnalyze(AnalyzeTask task);

        public AnalyzeEngineBase()
        {
            EngineTypeName = "";
        }

        public string EngineTypeName{ get; set; }
        public int EngineTypeID { get; set; }

        /// <summary>
        /// Parses size text into bytes. Spaces are removed, the first run of digits and dots is the
        /// number, and the upper-cased rest is the unit. For example "1.5 GB" gives 1.5 and "GB",
        /// so 1.5 * 1073741824 = 1610612736. Text with no number or no unit gives 0, and an unknown
        /// unit such as "TB" keeps the multiplier at 1.
        /// </summary>
        protected Int64 ConvertSizeStrToInt64(string strSize)
        {
            strSize = strSize.Trim();
            while (strSize.IndexOf(" ") != -1)
            {
                strSize = strSize.Replace(" ", "");
            }

            Match matNum = Regex.Match(strSize, @"[\d\.]+");
            if (!matNum.Success)
            {
                return 0;
            }
            
            // A run like "1.2.3" matches the pattern but throws FormatException here;
            // AnalyzeSingleToItemStep1 catches it and drops the item.
            double num = Convert.ToDouble(matNum.Value, System.Globalization.CultureInfo.InvariantCulture);
            // Replace removes every copy of the number text, so whatever else remains, including
            // other characters, becomes the unit.
            string unit = strSize.Replace(matNum.Value, "");
            unit = unit.ToUpper();
            if (unit == "")
            {
                return 0;
            }

            double mult = 1;

            switch (unit)
            {
                case "GB":
                case "G":
                    // 1024*1024*1024 is 1073741824, which still fits in an int, so the product
                    // does not overflow before it is stored in the double.
                    mult = 1024 * 1024 * 1024;
                    break;

                case "MB":
                case "M":
                    mult = 1024 * 1024;
                    break;

                case "KB":
                case "K":
                    mult = 1024;
                    break;
            }

            // The cast truncates toward zero, so a fraction of a byte is dropped.
            return (Int64)(num * mult);
        }

        /// <summary>
        /// Formats bytes with two decimals using the largest unit that fits. For example 1610612736
        /// gives "1.50GB" and 2048 gives "2.00KB", while anything below 1024 stays in bytes, such
        /// as "512B". F02 uses the current culture's decimal separator.
        /// </summary>
        protected string GetSizeDes(Int64 size)
        {
            Int64 gb = 1024*1024*1024;
            Int64 mb = 1024*1024;
            Int64 kb = 1024;
            double destination = 0;
            if (size >= gb)
            {
                destination = Convert.ToDouble(size) / gb;
                return destination.ToString("F02") + "GB";
            }

            if (size >= mb)
            {
                destination = Convert.ToDouble(size)  / mb;
                return destination.ToString("F02") + "MB";
            }

            if (size >= kb)
            {
                destination = Convert.ToDouble(size) / kb;
                return destination.ToString("F02") + "KB";
            }

            return size.ToString() + "B";
        }
    }

    public abstract class SingleEngineBase : AnalyzeEngineBase
    {
        /// <summary>
        /// Only step 1 is handled; any other TaskStep returns an empty Failed result. An exception
        /// outside item parsing, such as an empty HtmlList, also yields Failed.
        /// </summary>
        public override AnalyzeResult DoAnalyze(AnalyzeTask task)
        {
            AnalyzeResult result = new AnalyzeResult();
            result.FinishedStep = task.TaskStep;
            try
            {
                if (task.TaskStep == 1)
                {
                    List<string> groupList = AnalyzeHtmlToGroupStep1(task.HtmlList[0]);
                    if (groupList != null)
                    {
                        foreach (string strGroup in groupList)
                        {
                            ResultItem item = AnalyzeSingleToItemStep1(strGroup);
                            if (item != null)
                            {
                                result.ResultList.Add(item);
                            }
                        }

                        // A page whose blocks all fail to parse stays Failed, just like a page
                        // with no blocks.
                        if (result.ResultList.Count > 0)
                        {
                            result.ResultType = AnalyzeResultType.Finished;
                        }
                    }
                }
            }
            catch
            {
                result.ResultType = AnalyzeResultType.Failed;
            }

            return result;
        }

        /// <summary>
        /// Returns null rather than an empty list when nothing matches, and DoAnalyze leaves that
        /// result as Failed.
        /// </summary>
        private List<string> AnalyzeHtmlToGroupStep1(string strHtml)
        {
            //切割一次结果，有可能切割出多个记录，多个记录组
            MatchCollection rn = Regex.Matches(strHtml, GroupRegexString);
            List<string> groupList = new List<string>();
            foreach (Match m in rn)
            {
                groupList.Add( m.Value);
            }
            if (groupList.Count == 0)
            {
                return null;
            }

            return groupList;
        }

        private ResultItem AnalyzeSingleToItemStep1(string strHtml)
        {
            try
            {
                Match m = Regex.Match(strHtml, ItemRegexString);
                if (!m.Success)
                {
                    return null;
                }
                ResultItem item = RegexMatchToItem(m);
                // The match already succeeded, so the subclasses here return an item. A null item
                // would throw on this line, and the catch would skip it.
                item.EngineTypeID = this.EngineTypeID;

                return item;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Takes the extension only when one to five characters follow the last dot. "a.mkv" gives
        /// "mkv", while "a." and "a.longext" both give "".
        /// </summary>
        protected string ProcessToFormat(string name)
        {
            string format = "";
            int index = name.LastIndexOf('.');
            if (index != -1 && name.Length > index + 1 && name.Length - index <= 6)
            {//6含"."
                format = name.Substring(index + 1);
            }
            return format;
        }

        /// <summary>
        /// Uses the same length limit but lacks the at-least-one-character check, so "a." becomes
        /// "a" while its format is empty.
        /// </summary>
        protected string ProcessToName(string name)
        {
            string n = name;
            int index = name.LastIndexOf('.');
            if (index != -1 && name.Length - index <= 6)
            {//6含"."
                n = name.Substring(0, index);
            }
            return n;
        }

        abstract public ResultItem RegexMatchToItem(Match regexMatch);

        /// <summary>
        /// This pattern cuts the page into one block per result, and ItemRegexString is applied to
        /// each block separately.
        /// </summary>
        abstract public string GroupRegexString { get; }
        abstract public string ItemRegexString { get; }
    }
}

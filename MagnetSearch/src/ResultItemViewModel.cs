/*
 * Bindable record of one search result: name, date, size text and byte count, format, magnet
 * content and file count. Each property raises PropertyChanged only on an actual change. Every new
 * instance gets a fresh GUID, except that Clone carries the original's GUID over, so copies keep
 * the same identity. ToResultItem converts the record to the engine's ResultItem type.
 */
using System;
using MagnetEngine;

namespace MagnetSearch
{
    public class ResultItemViewModel : BaseViewModel
    {
        string m_resultName;
        string m_resultDate;
        string m_resultSizeDes;
        string m_resultFormat;
        string m_resultContent;
        string m_resultFileCnt;
        long m_resultSize;

        public ResultItemViewModel()
        {
            GUID = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Settable only inside this class, which lets Clone's object initializer overwrite the
        /// GUID generated by the constructor.
        /// </summary>
        public string GUID { get; private set; }

        public string ResultName
        {
            get { return m_resultName; }
            set
            {
                if (value != m_resultName)
                {
                    m_resultName = value;
                    NotifyPropertyChanged("ResultName");
                }
            }
        }

        public string ResultDate
        {
            get { return m_resultDate; }
            set
            {
                if (value != m_resultDate)
                {
                    m_resultDate = value;
                    NotifyPropertyChanged("ResultDate");
                }
            }
        }

        public string ResultSizeDes
        {
            get { return m_resultSizeDes; }
            set
            {
                if (value != m_resultSizeDes)
                {
                    m_resultSizeDes = value;
                    NotifyPropertyChanged("ResultSizeDes");
                }
            }
        }

        public string ResultFormat
        {
            get { return m_resultFormat; }
            set
            {
                if (value != m_resultFormat)
                {
                    m_resultFormat = value;
                    NotifyPropertyChanged("ResultFormat");
                }
            }
        }

        public string ResultContent
        {
            get { return m_resultContent; }
            set
            {
                if (value != m_resultContent)
                {
                    m_resultContent = value;
                    NotifyPropertyChanged("ResultContent");
                }
            }
        }

        /// <summary>
        /// Held as text, not a number; ToResultItem maps it to ResultCount, and the database stores
        /// it in F_FileCount.
        /// </summary>
        public string ResultFileCnt
        {
            get { return m_resultFileCnt; }
            set
            {
                if (value != m_resultFileCnt)
                {
                    m_resultFileCnt = value;
                    NotifyPropertyChanged("ResultFileCnt");
                }
            }
        }

        /// <summary>
        /// The numeric counterpart of ResultSizeDes; LocalDBManager writes values of 0 or less as
        /// NULL.
        /// </summary>
        public long ResultSize
        {
            get { return m_resultSize; }
            set
            {
                if (value != m_resultSize)
                {
                    m_resultSize = value;
                    NotifyPropertyChanged("ResultSize");
                }
            }
        }

        /// <summary>
        /// Copies every field except GUID, renaming ResultFileCnt to ResultCount.
        /// </summary>
        public ResultItem ToResultItem()
        {
            return new ResultItem
            {
                ResultContent = this.ResultContent,
                ResultCount = this.ResultFileCnt,
                ResultDate = this.ResultDate,
                ResultFormat = this.ResultFormat,
                ResultName = this.ResultName,
                ResultSize = this.ResultSize,
                ResultSizeDes = this.ResultSizeDes
            };
        }

        /// <summary>
        /// Copies all seven fields plus GUID through the property setters. The fields are strings
        /// and a long, so later changes to the original do not show in the copy. PropertyChanged
        /// subscribers are not copied.
        /// </summary>
        public ResultItemViewModel Clone()      //深度克隆
        {
            ResultItemViewModel retItem = new ResultItemViewModel
            {
                GUID = this.GUID,
                ResultName = this.ResultName,
                ResultDate = this.ResultDate,
                ResultSizeDes = this.ResultSizeDes,
                ResultFormat = this.ResultFormat,
                ResultContent = this.ResultContent,
                ResultFileCnt = this.ResultFileCnt,
                ResultSize = this.ResultSize
            };

            return retItem;
        }
    }
}

/*
 * Downloads one page as text while staying responsive to an external cancel event. DownloadString
 * runs the blocking WebClient call on a background thread and waits for whichever comes first, the
 * caller's cancel event or its own completion event. The worker inflates gzip bodies, decodes them
 * with the configured encoding and stores the text in a shared field before signalling.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Timers;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;

namespace MagnetSearch
{
    public class EasyWebClient
    {

        public bool Cancelled
        {
            get
            {
                return m_bCancelled;
            }
        }


        /// <summary>
        /// The cancel event belongs to the caller and is only waited on here, never set or reset.
        /// The headers ask for gzip, so BeginDownload must inflate compressed bodies.
        /// </summary>
        public EasyWebClient(ManualResetEvent cancelEvent, Encoding encoding)
        {
            m_waitForCompleteEvent = new ManualResetEvent(false);
            m_outerCancelEvent = cancelEvent;

            m_webClient = new System.Net.WebClient();
            m_webClient.Headers.Add("Accept-Encoding", "gzip");
            m_webClient.Headers.Add("Accept", "text/html, application/xhtml+xml, */*");
            m_webClient.Headers.Add("Accept-Language", "zh-CN");
            m_webClient.Headers.Add("User-Agent", "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; Trident/5.0)");
            m_webClient.Encoding = encoding;
        }

        /// <summary>
        /// Close on the gzip stream writes the remaining compressed data and trailer, so the bytes
        /// are copied out only after it.
        /// </summary>
        public static byte[] CompressToGZIPBytes(byte[] dataToCompress)
        {
            MemoryStream ms_input = new MemoryStream();
            GZipOutputStream out_gz = new GZipOutputStream(ms_input);
            out_gz.SetLevel(7);
            out_gz.Write(dataToCompress, 0, dataToCompress.Length);
            out_gz.Close();

            byte[] result = ms_input.ToArray();
            return result;
        }

        /// <summary>
        /// Inflates in 60 KB chunks until Read returns 0; MemoryStream.ToArray still returns the
        /// bytes after Close.
        /// </summary>
        public static byte[] UnzipToGZIPBytes(byte[] dataToUnzip)
        {
            MemoryStream inputStream = new MemoryStream(dataToUnzip);
            GZipInputStream inputGZipStream = new GZipInputStream(inputStream);

            MemoryStream outputStream = new MemoryStream(61440); //60KB
            int iReadLen = 0;
            byte[] btChunk = new byte[61440]; //60KB
            do
            {
                iReadLen = inputGZipStream.Read(btChunk, 0, btChunk.Length);
                if (iReadLen > 0)
                {
                    outputStream.Write(btChunk, 0, iReadLen);
                }
            } while (iReadLen > 0);

            inputGZipStream.Close();
            outputStream.Close();

            return outputStream.ToArray();
        }

        /// <summary>
        /// Returns null when the cancel event is already set, when cancellation wins the wait, or
        /// when the download failed; Cancelled tells the first two apart from a failure. Each call
        /// starts a new thread but reuses one WebClient and one result field, so calls on one
        /// instance must not overlap.
        /// </summary>
        public string DownloadString(string url)
        {
            if (m_outerCancelEvent.WaitOne(0))
            {
                m_bCancelled = true;
                return null;
            }

            m_bCancelled = false;
            m_strResult = null;
            // Reset before starting the worker, otherwise the Set from the previous call would end
            // the wait at once.
            m_waitForCompleteEvent.Reset();

            WaitHandle[] waitHandle = new WaitHandle[2];
            waitHandle[0] = m_outerCancelEvent;
            waitHandle[1] = m_waitForCompleteEvent;

            Thread thread = new Thread(new ParameterizedThreadStart(BeginDownload));
            thread.IsBackground = true;
            thread.Start(url);

            // WaitAny returns the index of the signalled handle: 0 means cancel, 1 means the
            // worker finished. On cancel the worker thread is not joined.
            int index = WaitHandle.WaitAny(waitHandle);

            if (index == 0)
            {
                m_webClient.CancelAsync();
                m_bCancelled = true;
            }

            return m_strResult;
        }

        private void BeginDownload(object param)
        {
            string strUrl = (string)param;
            byte[] dataRes = null;
            try
            {
                dataRes = m_webClient.DownloadData(new Uri(strUrl));
                if (dataRes == null)
                {
                    m_waitForCompleteEvent.Set();
                    return;
                }
                else
                {
                    // Only a Content-Encoding containing gzip, in any letter case, triggers
                    // decompression; anything else is decoded as received.
                    string contentEncoding = m_webClient.ResponseHeaders["Content-Encoding"];
                    if (contentEncoding != null)
                    {
                        contentEncoding = contentEncoding.ToLower();
                        if (contentEncoding.Contains("gzip"))
                        {
                            dataRes = UnzipToGZIPBytes(dataRes);
                        }
                    }

                    m_strResult = m_webClient.Encoding.GetString(dataRes);
                }
                
            }
            catch (Exception)
            {
                
            }

            // Reached after success or any exception, so the waiting caller is released either
            // way; after an exception m_strResult stays null.
            m_waitForCompleteEvent.Set();
        }

        private System.Net.WebClient m_webClient;
        private ManualResetEvent m_outerCancelEvent;
        private ManualResetEvent m_waitForCompleteEvent;
        private String m_strResult;
        private bool m_bCancelled;

    }
}

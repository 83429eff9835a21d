/*
 * A WebClient whose requests time out after TimeOut milliseconds, 5000 by default, set on each
 * request it creates.
 */
using System;
using System.Net;

namespace MagnetSearch
{
    public class TimeoutWebClient:WebClient
    {
        public int TimeOut
        {
            get;
            set;
        }

        public TimeoutWebClient(int timeOutMillSeconds)
        {
            TimeOut = timeOutMillSeconds;
        }

        public TimeoutWebClient()
        {
            TimeOut = 5000;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest wq = base.GetWebRequest(address);
            wq.Timeout = TimeOut;
            return wq;
        }

    }
}

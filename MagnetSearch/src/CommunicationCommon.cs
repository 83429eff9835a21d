/*
 * Static socket helpers: ReadAllData blocks until exactly size bytes have been read from a network
 * stream into the buffer, and SetKeepAlive turns on TCP keep-alive with caller-chosen timing.
 */
using System;
using System.Text;
using System.Net.Sockets;

namespace MagnetSearch
{
    public static class CommunicationCommon
    {
        public static bool ReadAllData(NetworkStream netStream, byte[] buffer, int size)
        {
            int nRead = 0;
            int nAllRead = 0;

            while (nAllRead < size)
            {
                try
                {
                    // Each read goes in at offset nAllRead for the remaining count, so short reads
                    // add up; for example, size 10 read as 4 then 6 returns true. A zero-byte read
                    // (closed connection) or any exception returns false and can leave the buffer
                    // partly filled.
                    nRead = netStream.Read(buffer, nAllRead, size - nAllRead);
                    if (nRead == 0)
                    {
                        return false;
                    }
                    nAllRead += nRead;
                }
                catch
                {
                    return false;
                }
            }

            return true;
        }

        public static void SetKeepAlive(Socket socketToSet, uint keepalive_time, uint keepalive_interval)
        {
            // 数组中的第一项代表是否启用Keep-Alive，
            // 第二项为保持活动链接的周期（毫秒），
            // 第三项为连续保持活动响应之间的间隔（毫秒） 
            byte[] datas = new byte[12];
            Array.Copy(BitConverter.GetBytes(1), 0, datas, 0, 4);
            Array.Copy(BitConverter.GetBytes(keepalive_time), 0, datas, 4, 4);
            Array.Copy(BitConverter.GetBytes(keepalive_interval), 0, datas, 8, 4);

            socketToSet.IOControl(IOControlCode.KeepAliveValues, datas, null);
        }
    }
}

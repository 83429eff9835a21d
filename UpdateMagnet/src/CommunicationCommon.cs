using System;
using System.Net.Sockets;
using System.Windows;

namespace UpdateMagnet
{
    //额外定义性触发消息
    public delegate void ClientChangedDelegate(String strIP, Boolean bAdd, int curCount);
    public delegate void ProcessErrorDelegate(Exception error);
    public delegate void RecvErrorDataDelegate(byte[] errorData);
    /// <summary>
    /// 网络数据方向
    /// </summary>
    public enum NetDataDirection : uint
    {
        Request = 1,        //请求方
        Reply,              //应答方
        Action              //动作
    }

    public static class CommunicationCommon
    {
        #region 静态公共方法
        /// <summary>
        ///   从指定Stream中读取指定数量的数据
        /// </summary>
        /// <param name="netStream"> 来源 </param>
        /// <param name="buffer"> 存储读取数据的缓冲区 </param>
        /// <param name="size"> 读取数据大小，以字节为单位 </param>
        /// <returns> 如果读取成功，则返回True,否则返回false </returns>
        public static bool ReadAllData(NetworkStream netStream, byte[] buffer, int size)
        {
            int totalBytesRead = 0;
            int bytesRead = 0;
            // Read can return fewer bytes than asked, so loop until size bytes arrive; a size of 0
            // returns true at once.
            while (totalBytesRead < size)
            {
                try
                {
                    bytesRead = netStream.Read(buffer, totalBytesRead, size - totalBytesRead);
                    // Zero means the peer closed the stream early; buffer then holds only a
                    // partial read.
                    if (bytesRead == 0)
                    {
                        return false;
                    }
                    else
                    {
                        totalBytesRead += bytesRead;
                    }
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        ///   设置socket连接保活属性
        /// </summary>
        /// <param name="socketToSet">需要设置的Socket</param>
        /// <param name="keepalive_time">自Socket不发生数据交换起，至第一个探测报文发送时间间隔长度，以毫秒为单位</param>
        /// <param name="keepalive_interval">探测包重发的时间间隔长度，以毫秒为单位</param>
        public static void SetKeepAlive(Socket socketToSet, uint keepalive_time, uint keepalive_interval)
        {
            // Windows tcp_keepalive layout: three 4-byte fields holding the on flag (1), idle
            // time, then probe interval, both in milliseconds.
            byte[] InValue = new byte[3 * 4];
            Array.Copy(BitConverter.GetBytes(1), 0, InValue, 0, 4);
            Array.Copy(BitConverter.GetBytes(keepalive_time), 0, InValue, 4, 4);
            Array.Copy(BitConverter.GetBytes(keepalive_interval), 0, InValue, 8, 4);
            socketToSet.IOControl(IOControlCode.KeepAliveValues, InValue, null);
        }
        #endregion
    }
}

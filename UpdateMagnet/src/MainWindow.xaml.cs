using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Threading;
using System.Windows.Threading;
using System.Net.Sockets;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace UpdateMagnet
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Signalled by the connect callback, so the wait for a connection can be capped at five
        /// seconds.
        /// </summary>
        ManualResetEvent m_connectEvent;
        Thread m_thread;
        int m_updateType;
        /// <summary>
        /// Only ManualClose sets this. Until then OnClosing cancels every close request.
        /// </summary>
        bool m_innerClose;

        public int UpdateResult
        {
            get;
            private set;
        }

        public bool NeedUpdate
        {
            get;
            private set;
        }

        public MainWindow()
        {
            InitializeComponent();

            UpdateResult = -2;
            m_innerClose = false;
            NeedUpdate = false;

            m_connectEvent = new ManualResetEvent(false);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = App.GetAppName();

            string[] cmdArgs = Environment.GetCommandLineArgs();
            // The single argument is the update type, which is sent as the last field of the
            // request.
            if (cmdArgs.Length == 2 && Regex.IsMatch(cmdArgs[1], "[012]"))
            {
                m_updateType = Convert.ToInt32(cmdArgs[1]);

                m_thread = new System.Threading.Thread(CheckProc);
                m_thread.IsBackground = true;
                m_thread.Start(Dispatcher.CurrentDispatcher);
            }
            else
            {
                LocalMsgBox("程序启动参数错误！");
                Process.GetCurrentProcess().Kill();
            }
        }

        private void ConnAsyncCallback(IAsyncResult ar)
        {
            m_connectEvent.Set();
        }

        private void LocalMsgBox(string message)
        {
            MessageBox.Show(message, App.MSGBOX_TITLE, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void ErrorInvoke(string msg)
        {
            LocalMsgBox(msg);
            DialogResult = false;
            ManualClose();
        }

        /// <summary>
        /// Request layout, each field four bytes: header, length, sub-model ID, update type. The
        /// length 8 counts only the two fields after it, so the whole request is 16 bytes.
        /// </summary>
        private byte[] GetRequestData()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(stream);
            uint PackageHeader = 0xF11E2FE5;
            int PackageLength = 8;
            uint SubModelID = 0x00020002;
            bw.Write(PackageHeader);
            bw.Write(PackageLength);
            bw.Write(SubModelID);
            bw.Write(m_updateType);
            return stream.ToArray();
        }

        private void CheckProc(object param)
        {
            Dispatcher mainDispatcher = param as Dispatcher;
            bool bWorkSuccess = false;

            TcpClient client = new TcpClient();
            // A reply that stalls for more than four seconds makes the read throw, which ends in
            // the failure message.
            client.ReceiveTimeout = 4000;

            try
            {
                System.Threading.Thread.Sleep(2000);

                client.BeginConnect(@"203.0.113.10", 43102, new AsyncCallback(ConnAsyncCallback), client);
                // The wait can time out without a connection, so Connected is checked rather than
                // the wait's result.
                m_connectEvent.WaitOne(5000);

                //连接成功
                if (client.Connected)
                {
                    byte[] buffer = new byte[4];
                    NetworkStream netStream = client.GetStream();

                    byte[] requestData = GetRequestData();
                    netStream.Write(requestData, 0, requestData.Length);

                    UInt32 PackageHeader = 0;
                    // Reply layout: the same header value as the request, a four-byte body length,
                    // then the body. A mismatch, a short read, or a length of zero or less falls
                    // through to the failure message.
                    if (CommunicationCommon.ReadAllData(netStream, buffer, 4))
                    {
                        PackageHeader = BitConverter.ToUInt32(buffer, 0);

                        if (PackageHeader == 0xF11E2FE5)
                        {
                            int PackageLength = 0;
                            if (CommunicationCommon.ReadAllData(netStream, buffer, 4))
                            {
                                //包长度
                                PackageLength = BitConverter.ToInt32(buffer, 0);

                                if (PackageLength >= 0)
                                {
                                    if (PackageLength > 0)
                                    {
                                        //包数据
                                        byte[] packageBodyBuffer = new byte[PackageLength];
                                        if (CommunicationCommon.ReadAllData(netStream, packageBodyBuffer, PackageLength))
                                        {
                                            // The connection is closed before the pause so it is
                                            // not held open while waiting.
                                            client.Close();

                                            //延时2秒
                                            System.Threading.Thread.Sleep(2000);

                                            // The body is handed to the UI thread, which writes
                                            // the files. Returning here skips the failure report
                                            // below.
                                            mainDispatcher.BeginInvoke(new Action<byte[]>(SuccessInvoke), packageBodyBuffer);
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }

            client.Close();

            if (!bWorkSuccess)
            {
                mainDispatcher.BeginInvoke(new Action<string>(ErrorInvoke), "更新失败！");
            }
        }

        /// <summary>
        /// Body layout: a four-byte marker, the type n, then length-prefixed file blocks. An n of 0
        /// carries the program and then the engine, 1 only the program, and 2 only the engine.
        /// </summary>
        private void SuccessInvoke(byte[] data)
        {
            try
            {
                MemoryStream stream = new MemoryStream(data);
                BinaryReader br = new BinaryReader(stream);

                uint packageHeader = br.ReadUInt32();
                if (packageHeader != 0x00000102)
                    throw new InvalidDataException();
                int n = br.ReadInt32();
                byte[] programFileData = null;
                byte[] engineFileData = null;
                if (n == 0 || n == 1)
                {
                    int l = br.ReadInt32();
                    programFileData = br.ReadBytes(l);
                }
                if (n == 0 || n == 2)
                {
                    int l = br.ReadInt32();
                    engineFileData = br.ReadBytes(l);
                }
                // Running copies are killed and awaited before writing, because a running
                // executable cannot be overwritten.
                Process[] ps = Process.GetProcessesByName("MagnetSearch");
                if (ps != null)
                {
                    foreach (var p in ps)
                    {
                        p.Kill();
                        p.WaitForExit();
                    }
                }
                string rootDir = AppDomain.CurrentDomain.BaseDirectory;
                string programFilePath = System.IO.Path.Combine(rootDir, "MagnetSearch.exe");
                string engineFilePath = System.IO.Path.Combine(rootDir, "MagnetEngine.dll");
                if (n == 0 || n == 1)
                    File.WriteAllBytes(programFilePath, programFileData);
                if (n == 0 || n == 2)
                    File.WriteAllBytes(engineFilePath, engineFileData);
                LocalMsgBox("更新成功！");
                Process.Start(programFilePath);
            }
            catch
            {
                LocalMsgBox("更新失败！");
            }

            // This runs after both success and failure.
            ManualClose();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (!m_innerClose)
            {
                e.Cancel = true;
            }
            
        }

        void ManualClose()
        {
            // The worker ends right after posting to the UI thread, so this Join only waits for it
            // to finish returning.
            m_thread.Join();
            m_innerClose = true;

            Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Normal closing is cancelled until the check ends, so this button ends the process
            // instead.
            Process.GetCurrentProcess().Kill();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows;

namespace lanrinia
{
    /// <summary>
    /// 连接修改
    /// </summary>
    public class MyTcpClient
    {
        private string ip;
        private int port;

        /// <summary>
        /// Connecting starts here asynchronously. IPAddress.Parse needs a literal address, so a
        /// host name throws FormatException from the constructor.
        /// </summary>
        public MyTcpClient(string ip, int port)
        {
            this.ip = ip;
            this.port = port;
            BeginConnection();
        }

        /// <summary>
        /// tcp客户端
        /// </summary>
        private TcpClient tcpClient = null;

        /// <summary>
        /// 从客户端到服务器的数据流
        /// </summary>
        NetworkStream dataStream = null;

        /// <summary>
        /// 是否与服务多已连接
        /// </summary>
        private bool isOnline = false;
        /// <summary>
        /// Close was called: no callback connects again.
        /// </summary>
        private bool isClosed = false;
        /// <summary>
        /// 开始连接服务器程序
        /// 这里使用异步方式连接以避免阻塞GUI线程
        /// </summary>
        private void BeginConnection()
        {
            // The old client is closed before a new one is created, so only one connection attempt
            // is held at a time. After Close no new connection is made.
            if(!isOnline && !isClosed)
            {
                if (tcpClient != null)
                {
                    tcpClient.Close();
                    tcpClient = null;
                }
                tcpClient = new TcpClient();
                tcpClient.BeginConnect(IPAddress.Parse(ip), port, new AsyncCallback(this.DoBeginConnectCallback), tcpClient);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. On failure it waits 3 seconds on that thread and tries
        /// again, so retries continue for as long as the server cannot be reached and Close
        /// has not been called.
        /// </summary>
        private void DoBeginConnectCallback(IAsyncResult iar)
        {
            try
            {
                ////从IAsyncResult对象中得到原来传入BeginConnect()
                ////方法的第四个参数,这里就是TcpClient对象
                tcpClient = (TcpClient)iar.AsyncState;
                //完成与远端服务器的连接
                tcpClient.EndConnect(iar);
                //取得数据流以便于服务器进行数据传送
                dataStream = tcpClient.GetStream();
                if (tcpClient.Connected)
                {
                    isOnline = true;
                }
                StartRead();
            }
            catch(Exception ex)
            {
                isOnline = false;
                System.Threading.Thread.Sleep(3000);
                BeginConnection();
            }
        }

        /// <summary>
        /// 开始线程，监听服务器发过来的广播信息
        /// </summary>
        public void StartRead()
        {
            // The received bytes are not interpreted. Any data from the server triggers a table
            // refresh.
            byte[] buffer = new byte[1024];
            dataStream.BeginRead(buffer, 0, buffer.Length, new AsyncCallback(DataRec), buffer);
        }

        /// <summary>
        /// 拿到服务器发送过来的广播信息
        /// </summary>
        /// <param name="result"></param>
        protected void DataRec(IAsyncResult result)
        {
            try
            {
                // Every read is handled and followed by the next one, whether or not more data is
                // already waiting.
                {
                    int readLength = dataStream.EndRead(result);
                    // Zero bytes: the server closed the connection, so connect again below.
                    if (readLength == 0)
                    {
                        throw new System.IO.IOException("服务器已断开连接");
                    }
                    List<byte> lstTemp = new List<byte>();
                    lstTemp.AddRange((byte[])result.AsyncState);
                    // Trims the list to the bytes actually read. For example, a 37-byte read
                    // removes 1024 - 37 = 987 entries.
                    lstTemp.RemoveRange(readLength, lstTemp.Count - readLength);
                    // Invoke runs the refresh on the UI thread and blocks this callback until it
                    // finishes, so the next read starts only after the refresh.
                    App.Current.Dispatcher.Invoke(() =>
                    {
                        if (App.mainPage != null && App.mainPage is TablePage)
                        {
                            ((TablePage)App.mainPage).initTable();
                            ((TablePage)App.mainPage).loadOrderInfo();
                        }
                    });
                    StartRead();
                }
            }
            catch (Exception ex)
            {
                // Only the first of a failed read and write on this connection reconnects.
                lock (this)
                {
                    if (!isOnline) return;
                    isOnline = false;
                }
                System.Threading.Thread.Sleep(3000);
                BeginConnection();
            }
        }

        /// <summary>
        /// 发送消息到服务器
        /// </summary>
        public void SendMsg(string msg)
        {
            // While offline, the message is dropped without any error.
            if (isOnline)
            {
                // Text is encoded as GB2312, so the server has to decode it the same way.
                byte[] byteSend = Encoding.GetEncoding("GB2312").GetBytes(msg);
                dataStream.BeginWrite(byteSend, 0, byteSend.Length, new AsyncCallback(writtenCallback), tcpClient);
            }
            
        }

        private void writtenCallback(IAsyncResult ar)
        {
            try
            {
                dataStream.EndWrite(ar);
            }
            catch (Exception)
            {
                // Only the first of a failed read and write on this connection reconnects.
                lock (this)
                {
                    if (!isOnline) return;
                    isOnline = false;
                }
                System.Threading.Thread.Sleep(3000);
                BeginConnection();
            }
        }

        /// <summary>
        /// Also called before a connection was made, when dataStream is still null.
        /// </summary>
        public void Close()
        {
            isClosed = true;
            dataStream?.Dispose();
            tcpClient?.Close();
            dataStream = null;
            tcpClient = null;
        }
    }
}

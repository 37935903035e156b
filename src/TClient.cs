/*
 * 服务器端处理单个客户端的类
 */

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace lanrinia
{
    /// <summary>
    /// Serves one accepted connection. A chain of asynchronous reads refreshes the table page for
    /// each chunk received and relays "reload table" to the other clients, and the client removes
    /// itself from the parent's list when the connection ends.
    /// </summary>
    public class TClient
    {
        TcpClient tcpclient = null;
        NetworkStream networkstream = null;
        MyTcpServer m_Parent = null;

        #region 构造函数
        public TClient(TcpClient tcpclt, MyTcpServer parent)
        {
            tcpclient = tcpclt;
            m_Parent = parent;
            networkstream = tcpclt.GetStream();
            StartRead();
        }
        #endregion

        #region 1.读取数据
        /// <summary>
        /// Each read gets a fresh 1024-byte buffer, passed as AsyncState so DataRec can reach the
        /// bytes; one callback handles at most 1024 bytes.
        /// </summary>
        private void StartRead()
        {
            // 开启异步线程 读取客户端发送的数据信息
            // 开辟存储空间
            byte[] buff = new byte[1024];
            // 读取异步请求 
            networkstream.BeginRead(
                buff, 0, buff.Length, DataRec, buff);
        }
        #endregion

        #region 2.数据处理
        private void DataRec(IAsyncResult result)
        {
            try
            {
                int len = 0;

                // 读取客户端数据
                try
                {
                    // A failed EndRead is handled like a closed connection.
                    len = networkstream.EndRead(result);
                }
                catch (Exception)
                {
                    len = 0;
                }

                // 如果等于0, 目标计算机已关闭, 将客户端对象移除
                if (len == 0)
                {
                    lock (m_Parent.Clients)
                    {
                        tcpclient.Close();
                        m_Parent.Clients.Remove(this);
                    }
                    return;
                }

                // 数据读取完毕
                List<byte> lists = new List<byte>();

                byte[] buff = (byte[])result.AsyncState;
                lists.AddRange(buff);
                // Cuts the buffer to the bytes actually read; for example, len 12 drops the 1012
                // unused bytes.
                lists.RemoveRange(len, lists.Count - len);




                // 每次读到数据都刷新并继续读取，流中是否还有数据都一样
                {

                    // unicode 转换出来的字符显示为汉字 不支持。 GB2312
                    var msg = System.Text.Encoding.GetEncoding("GB2312").GetString(lists.ToArray());
                    // 0.收到消息就要刷新
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (App.mainPage != null && App.mainPage is TablePage)
                        {
                            ((TablePage)App.mainPage).initTable();
                            ((TablePage)App.mainPage).loadOrderInfo();
                        }
                        // Runs inside the dispatcher call, so the relay to every other client
                        // happens after the local refresh, and the sender is excluded.
                        m_Parent.SendMsg("reload table", this);
                    });

                    // The next read starts only after the refresh and relay finish, so at most one
                    // read per client is pending.
                    StartRead();
                }
            }
            catch (Exception)
            {
                // 处理出错后不再读取, 同样关闭并移除客户端
                lock (m_Parent.Clients)
                {
                    tcpclient.Close();
                    m_Parent.Clients.Remove(this);
                }
            }
        }

        #endregion

        #region 3.消息发送
        /// <summary>
        /// Writes synchronously on the caller's thread, using the same GB2312 encoding that DataRec
        /// decodes with.
        /// </summary>
        public void SendMsg(string msg)
        {
            // unicode 转换为汉字  支持

            var data = System.Text.Encoding.GetEncoding("GB2312").GetBytes(msg);
            networkstream.Write(data, 0, data.Length);
        }
        #endregion

        #region 4.关闭客户端
        /// <summary>
        /// Does not remove the client from the parent's list: Shutdown calls it while enumerating
        /// that list, and removing an item during a foreach would throw InvalidOperationException.
        /// </summary>
        public void Close()
        {
            if (networkstream != null)
            {
                networkstream.Close();
                networkstream.Dispose();
            }

            if (tcpclient != null)
            {
                tcpclient.Close();
            }
        }
        #endregion
    }
}

/*
 * Runs the TCP side of a local server. The constructor starts listening, and each accepted
 * connection becomes a TClient kept in Clients. The Clients list is itself the lock object, used
 * here for adding, broadcasting and shutting down, and by TClient when it removes itself, so these
 * changes and enumerations don't overlap. SendMsg broadcasts to all clients or to all but one, and
 * Shutdown closes each client before stopping the listener.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace lanrinia
{
    public class MyTcpServer
    {
        public List<TClient> Clients = new List<TClient>();
        // 用来监听客户端
        TcpListener tcplistener = null;

        #region 构造函数
        public MyTcpServer(string ip, int port)
        {
            // 创建tcp Listener 对象
            // 监听端口, 客户端会根据这个端口号进行连接
            tcplistener = new TcpListener(IPAddress.Parse(ip), port);
            // 开始监听网络连接
            tcplistener.Start();
            // 接受客户端异步请求, 有客户端连接的时候会调用ClientAccept
            tcplistener.BeginAcceptTcpClient(ClientAccept, tcplistener);
        }
        #endregion

        #region 客户端接入处理
        /// <summary>
        /// Each completed accept starts the next BeginAcceptTcpClient, which keeps one accept
        /// pending at a time.
        /// </summary>
        private void ClientAccept(IAsyncResult result)
        {
            // 获取客户端连接
            TcpListener tcplt = (TcpListener)result.AsyncState;
            TcpClient tcpclient = null;
            try
            {
                tcpclient = tcplt.EndAcceptTcpClient(result);
            }
            catch (ObjectDisposedException)
            {
                // 监听已停止(Shutdown), 不再接收客户端
                return;
            }
            // 添加到列表, 与广播、关闭和移除客户端互斥
            TClient tclient = new TClient(tcpclient, this);
            lock (Clients)
            {
                Clients.Add(tclient);
            }
            // 接收下一个客户端
            tcplt.BeginAcceptTcpClient(ClientAccept, tcplt);
        }

        #endregion

        #region 广播消息
        public void SendMsg(string msg)
        {
            lock (Clients)
            {
                foreach (var client in Clients)
                {
                    client.SendMsg(msg);
                }
            }
        }

        /// <summary>
        /// Lets TClient relay a message to everyone except the client whose data triggered it.
        /// </summary>
        public void SendMsg(string msg, TClient excludeClient)
        {
            lock (Clients)
            {
                foreach (var client in Clients)
                {
                    if (client != excludeClient)
                    {
                        client.SendMsg(msg);
                    }

                }
            }
        }
        #endregion

        #region 关闭服务端
        public void Shutdown()
        {
            lock (Clients)
            {
                foreach (var client in Clients)
                {
                    client.Close();
                }
            }
            // Stopping the listener completes the pending accept with ObjectDisposedException,
            // which ClientAccept takes as the end of accepting.
            tcplistener.Stop();
        }
        #endregion

    }
}

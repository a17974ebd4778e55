/*
 * Wraps one TCP client socket to a single IPv4 endpoint. Connect creates the socket when none
 * exists and connects it. Send encodes text with the system default encoding and starts an
 * asynchronous send, which SendCallback completes. DisConnect closes the socket and clears it, so
 * the next Connect builds a new one. Errors are caught and only logged, and each log writes only
 * when its own flag is on.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using log4net;

namespace TORROZO.Framework.Module._00_Communication
{
    public class SocketModule
    {
        public Socket Client { get; private set; }
        public string ip { get; private set; }
        public int port { get; private set; }

        public bool UseExceptionLog { get; set; }
        public bool UseSendLog { get; set; }
        public bool UseReceiveLog { get; set; }

        ILog ExceptionLog = LogManager.GetLogger("ClientException");
        ILog SendLog= LogManager.GetLogger("ClientSend");
        ILog ReceiveLog = LogManager.GetLogger("ClientReceive");

        public SocketModule(string ip, int port)
        {
            this.ip = ip;
            this.port = port;
        }
        #region 로그
        private void WriteExceptionLog(string msg)
        {
            if (UseExceptionLog)
                ExceptionLog.Debug(msg);
        }
        private void WriteSendLog(string msg)
        {
            if (UseSendLog)
                SendLog.Debug(msg);
        }
        private void WriteReceiveLog(string msg)
        {
            if (UseReceiveLog)
                ReceiveLog.Debug(msg);
        }
        #endregion

        #region 통신
        public bool Connect()
        {
            try
            {
                // An existing socket is reused, and after DisConnect this is null, so a fresh
                // socket is created.
                if (Client == null)
                    Client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                // IPAddress.Parse accepts only a literal address; a bad one throws, is logged
                // below, and makes Connect return false.
                IPEndPoint remote_ep = new IPEndPoint(IPAddress.Parse(ip), port);
                Client.Connect(remote_ep);

                return true;
            }
            catch (Exception e)
            {
                WriteExceptionLog(e.Message);
                return false;
            }
        }
        public void DisConnect()
        {
            // Requires a socket from Connect, because called while Client is null this throws.
            Client.Close();
            Client.Dispose();
            Client = null;
        }
        public void Send(string data)
        {
            try
            {
                byte[] byteData = Encoding.Default.GetBytes(data);

                Client.BeginSend(byteData, 0, byteData.Length, SocketFlags.None, new AsyncCallback(SendCallback), Client);
                // Logged when the send starts, before the callback reports whether it completed.
                WriteSendLog(data);
            }
            catch (Exception e)
            {
                WriteExceptionLog(e.Message);
            }
        }
        public void SendCallback(IAsyncResult ar)
        {
            try
            {
                // This is the socket passed as state to BeginSend, and EndSend rethrows any send
                // error so it is logged here.
                Socket handler = (Socket)ar.AsyncState;

                handler.EndSend(ar);
            }
            catch (Exception e)
            {
                WriteExceptionLog(e.Message);
            }
        }
        #endregion


    }
}

/*
 * Accepts TCP connections on one port across all local IPv4 addresses and hands each one to
 * subscribers as a connected TCPLink. Start opens the listener and arms one asynchronous accept.
 * Each completed accept connects a link, raises TCPLinkConnectedEvent, then arms the next accept
 * while IsRunning holds. IsRunning is the flag that Stop and the callback share, and a failure in
 * either Start or the callback ends in Stop.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace CALBETOR.Utilities.Net
{
    /// <summary>
    /// CALBETOR TCPServer is a (mostly) light-weight TCP server that is easy to use.
    /// </summary>
    public class TCPServer
    {
        #region EventHandlers
        /// <summary>
        /// Event that notifies when a TCPLink has been accepted for connection to this TCPServer.
        /// </summary>
        public event EventHandler<TCPLinkEventArgs> TCPLinkConnectedEvent;
        #endregion

        #region TCPServer Constructors
        public TCPServer()
        {
            this.IsRunning = false;
            this.ASyncTcpLinkThread = false;
            // Built once and reused for every BeginAcceptTcpClient, so re-arming the accept in the
            // callback does not create a new delegate each time.
            m_AcceptTcpClientCallback = new AsyncCallback(this.AcceptTcpClientCallback);
        }
        #endregion

        #region TCPServer Methods
        public void Start(int iPort, TCPLink link = null)
        {
            if (IsRunning)
            {
                throw new InvalidOperationException("Error -  TCPServer.Start() : The  TCP Server is already running.");
            }

            try
            {
                this.Port = iPort;
                // Set before the listener exists so that, if anything below throws, the clean-up
                // Stop gets past its IsRunning guard.
                this.IsRunning = true;
                m_TCPLink = link;

                m_Listener = new TcpListener(IPAddress.Any, iPort);

                m_Listener.Start();
                // The listener is passed as the async state, so the callback ends the accept on
                // the same instance that began it.
                m_Listener.BeginAcceptTcpClient(m_AcceptTcpClientCallback, m_Listener);
            }
            catch (Exception)
            {
                // Clean Up
                try { this.Stop(); }
                catch (Exception) { /*noop*/ }

                throw;
            }
        }

        public void Stop()
        {
            if (!this.IsRunning) { return; }

            this.IsRunning = false;    
            m_Listener.Stop();
        }
        #endregion

        #region TCPServer Properties
        public bool IsRunning { get; private set; }

        public int Port { get; private set; }

        public bool ASyncTcpLinkThread { get; set; }

        #endregion


        #region Private/Protected Members
        private void AcceptTcpClientCallback(IAsyncResult ar)
        {
            TcpListener listener = (TcpListener)ar.AsyncState;

            // A callback that arrives after Stop returns here without ending the accept on the
            // stopped listener.
            if(!this.IsRunning) { return; }

            try
            {
                TcpClient client = listener.EndAcceptTcpClient(ar);
                TCPLink link;

                // m_TCPLink will only be used once!
                if (m_TCPLink != null && !m_TCPLink.Connected)
                {
                    link = m_TCPLink;
                }
                else
                {
                    // A fresh link, with 1024 as its argument, is used whenever no unconnected
                    // preset link is waiting.
                    link = new TCPLink(1024);
                }

                link.Connect(client);

                EventHandler<TCPLinkEventArgs> handler = TCPLinkConnectedEvent;
                if (handler != null)
                {
                    // BeginInvoke runs subscribers on a pool thread, so a slow handler does not
                    // hold up the next accept; the direct call makes the next accept wait for
                    // them.
                    if (this.ASyncTcpLinkThread)
                        handler.BeginInvoke(this, new TCPLinkEventArgs(link), null, null);
                    else
                        handler(this, new TCPLinkEventArgs(link));
                }


                // Checked again because Stop may have been called, by a handler or another thread,
                // while the link was connecting or being handed out.
                if(!this.IsRunning) { return; }

                listener.BeginAcceptTcpClient(m_AcceptTcpClientCallback, listener);
            }
            catch (Exception)
            {
                // Clean Up
                try { this.Stop(); }
                catch (Exception) { /*noop*/ }

                // Not thrown again: on this pool thread an unhandled exception would end the
                // process. The stopped server (IsRunning false) shows the failure.
            }
        }



        // Members
        private TcpListener m_Listener;
        private TCPLink m_TCPLink;

        // Callback
        private readonly AsyncCallback m_AcceptTcpClientCallback;
        #endregion
    }
}

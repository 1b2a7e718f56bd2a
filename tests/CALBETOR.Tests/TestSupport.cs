/*
 * Test helpers: a recorder of messenger traffic, a polling wait, and a loopback device peer that
 * speaks the ICD protocol to the application under test. Recorder registers on the default
 * messenger when built and unregisters on Dispose, and its WaitFor builds on Wait.Until. Every
 * DevicePeer opens a listener on a system-chosen loopback port and accepts connections on a
 * background task. It starts a read loop for each connection that answers command messages, and
 * static factories build the ICD reports tests send.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using CALBETOR.ICD;
using CALBETOR.Integration.ICD;
using GalaSoft.MvvmLight.Messaging;
using Xunit;

// The tests share the process-wide default messenger and the singleton controllers on it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CALBETOR.Tests
{
    /// <summary>
    /// Collects the messages of one type that the default messenger delivers until disposed.
    /// </summary>
    internal sealed class Recorder<T> : IDisposable
    {
        /// <summary>
        /// Every access takes the list's lock, since a delivery may come from another thread while
        /// a test is reading All.
        /// </summary>
        private readonly List<T> m_Messages = new List<T>();

        public Recorder()
        {
            Messenger.Default.Register<T>(this, m => { lock (m_Messages) m_Messages.Add(m); });
        }

        public List<T> All
        {
            // Returns a copy, so callers can enumerate it while new messages keep arriving.
            get { lock (m_Messages) return m_Messages.ToList(); }
        }

        public T WaitFor(Func<T, bool> match, int milliseconds = 5000)
        {
            T found = default(T);
            // Any stops at the first match, so found ends up holding that matching message. On
            // timeout the assertion fails with the message type's name.
            Assert.True(Wait.Until(() => All.Any(m => { found = m; return match(m); }), milliseconds),
                        "no " + typeof(T).Name + " arrived in time");
            return found;
        }

        public void Dispose()
        {
            Messenger.Default.Unregister(this);
        }
    }

    internal static class Wait
    {
        /// <summary>
        /// Checks the condition at least once, then every 20 ms, and gives up only once more than
        /// the limit has elapsed. With the default 5000 ms that is at most about 250 checks.
        /// </summary>
        public static bool Until(Func<bool> condition, int milliseconds = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }
    }

    /// <summary>
    /// A device peer on 127.0.0.1 that speaks through the project's ICDWriter and ICDReader: it
    /// listens for the app to dial it, or dials the app; it answers PING while AnswerPings is set.
    /// </summary>
    internal sealed class DevicePeer : IDisposable
    {
        private readonly TcpListener m_Listener;
        private TcpClient m_Client;
        private ICDWriter m_Writer;

        public int Port { get; private set; }
        public bool AnswerPings { get; set; }
        public int Accepted { get; private set; }
        public int PingsAnswered { get; private set; }

        public DevicePeer()
        {
            AnswerPings = true;
            // Port 0 lets the system pick a free loopback port, which is read back into Port for
            // the app to dial.
            m_Listener = new TcpListener(IPAddress.Loopback, 0);
            m_Listener.Start();
            Port = ((IPEndPoint)m_Listener.LocalEndpoint).Port;
            Task.Factory.StartNew(AcceptLoop, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// The returned peer also keeps its own listener open, and the outbound connection becomes
        /// its current one.
        /// </summary>
        public static DevicePeer Dial(int port)
        {
            var peer = new DevicePeer();
            peer.Use(new TcpClient("127.0.0.1", port));
            return peer;
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    // Each accepted client replaces the current connection, so Send and SendRaw go
                    // to the latest one. Stopping the listener makes this call throw, which ends
                    // the loop.
                    var client = m_Listener.AcceptTcpClient();
                    Accepted++;
                    Use(client);
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        private void Use(TcpClient client)
        {
            // The pair shares the client's network stream, and the read loop gets its own pair, so
            // replies go back on the connection the request came in on.
            var writer = new ICDWriter(client.GetStream());
            var reader = new ICDReader(client.GetStream());
            Task.Factory.StartNew(() => ReadLoop(reader, writer), TaskCreationOptions.LongRunning);
            m_Writer = writer;
            m_Client = client;
        }

        public bool IsConnected
        {
            // Turns true at the first connection and stays true after CloseConnection, since the
            // field is never cleared.
            get { return m_Client != null; }
        }

        private void ReadLoop(ICDReader reader, ICDWriter writer)
        {
            try
            {
                object message;
                // Runs until Read returns null at end of stream or throws when the connection
                // closes. Any CommandMessage, whatever its command, is answered with a PING
                // response echoing its RequestId and identification.
                while ((message = reader.Read()) != null)
                {
                    var ping = message as CommandMessage;
                    if (ping == null || !AnswerPings)
                        continue;
                    writer.Write(new CommandMessage
                    {
                        Command = new CommandType { Item = SimpleCommandType.PING },
                        MessageType = MessageType.Response,
                        RequestId = ping.RequestId,
                        DeviceIdentification = ping.DeviceIdentification,
                        Status = ConfigurationStatusType.OK
                    });
                    PingsAnswered++;
                }
            }
            catch (Exception)
            {
                // The connection was closed.
            }
        }

        public void Send(object message)
        {
            m_Writer.Write(message);
        }

        /// <summary>
        /// Writes the UTF-8 bytes unframed and bypasses ICDWriter, so tests can send malformed XML.
        /// </summary>
        public void SendRaw(string xml)
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(xml);
            m_Client.GetStream().Write(bytes, 0, bytes.Length);
        }

        public void CloseConnection()
        {
            m_Client.Close();
        }

        public void Dispose()
        {
            m_Listener.Stop();
            if (m_Client != null)
                m_Client.Close();
        }

        public static DeviceIdentificationType Id(string name, string type = "Detector")
        {
            return new DeviceIdentificationType { DeviceName = name, DeviceType = type };
        }

        public static PlatformStatusReport Platform(string name, params DeviceStatusReport[] devices)
        {
            return new PlatformStatusReport
            {
                PlatformIdentification = new DeviceIdentificationType { DeviceName = name, DeviceType = "Platform", OEM = "OEM", Model = "M1" },
                Status = new StatusType { DeviceState = StateType.ENABLED },
                DeviceStatusReport = devices
            };
        }

        public static DeviceStatusReport Device(string name, StateType state, string type = "Detector")
        {
            return new DeviceStatusReport { DeviceIdentification = Id(name, type), Status = new StatusType { DeviceState = state } };
        }

        public static DeviceDetectionReport Detection(string name, DetectionEventType detectionEvent)
        {
            return new DeviceDetectionReport
            {
                DeviceDetectionRecord = new[]
                {
                    new DeviceDetectionRecord { DeviceIdentification = Id(name), Items = new object[] { new DetectionType { DetectionEvent = detectionEvent } } }
                }
            };
        }
    }
}

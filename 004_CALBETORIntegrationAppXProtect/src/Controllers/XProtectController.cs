/*
 * Forwards device events to an XProtect server as ASCII text over TCP, and writes a file listing
 * every event string that can be sent. Device messages from the bus become text such as
 * P1:Z3:ALARM and wait in a bounded queue. One background task drains the queue and opens a new
 * connection for each event. Each send reports Connected or Disconnected, and failures go to the
 * bus as error messages. Test requests skip the queue and send on the caller's thread. The host
 * and port come from connect messages and are kept under a lock. Export asks for a device tree and
 * relies on the bus answering synchronously.
 */
namespace CALBETOR.Integration.App.XProtect.Controllers
{
  using System;
  using System.Diagnostics;
  using System.Collections.Concurrent;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.IO;
  using System.Net.Sockets;
  using System.Text;
  using System.Threading.Tasks;
  using GalaSoft.MvvmLight.Messaging;
  using Integration.Controllers;
  using Integration.Messages;
  using Messages;

  [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
  sealed class XProtectController
  {
    /// <summary>
    /// The queue's capacity. With 100 events pending, adding another blocks the bus sender until
    /// the background task takes one.
    /// </summary>
    const int c_MaxPendingXProtectMessages = 100;
    
    /// <summary>
    /// ToString of these members is the exact event word sent to the server and written to the
    /// export, so renaming one changes that text.
    /// </summary>
    private enum GenericEventName
    {
      ALARM,
      COMMFAILOFF,
      COMMFAILON,
      FAULTOFF,
      FAULTON,
      TAMPEROFF,
      TAMPERON
    };

    /// <summary>
    /// An event whose text is fixed when it is created. The ICD device name is kept so a failed
    /// send can be reported against its device.
    /// </summary>
    private class XProtectMessage
    {
      public string Text { get; private set; }
      public string ICDDeviceName { get; private set; }

      public XProtectMessage(CanonicalDeviceMessage message)
      {
        // A device whose name equals its root is the panel itself, so the zone is empty. Root P1,
        // device P1, Tamper gives P1::TAMPERON. Root P1, device Z3, Intrusion gives P1:Z3:ALARM.
        bool isAPU = (message.DeviceName == message.RootDeviceName);
        string apuName = message.RootDeviceName;
        string zoneName = isAPU ? string.Empty : message.DeviceName;

        Text = GenerateEventString(apuName, zoneName, GetGenericEventName(message.EventName, isAPU), false);

        ICDDeviceName = message.ICDDeviceName;
      }

      /// <summary>
      /// For P1, Z3, ALARM the result is "P1:Z3:ALARM" with quotes, or P1:Z3:ALARM without them.
      /// Live events use the unquoted form and the export list uses the quoted one.
      /// </summary>
      public static string GenerateEventString(string apuName, string zoneName, string eventName, bool addQuotes = true)
      {
        if (addQuotes)
        {
          return '"' + apuName + ':' + zoneName + ':' + eventName + '"';
        }
        else
        {
          return apuName + ':' + zoneName + ':' + eventName;
        }
      }

      /// <summary>
      /// An unknown event name maps to an empty string, so the text ends in a colon, for example
      /// P1:Z3:.
      /// </summary>
      private static string GetGenericEventName(string eventName, bool isAPU)
      {
        switch (eventName)
        {
          case "Intrusion":
            return GenericEventName.ALARM.ToString();
          
          case "Fault":
            return GenericEventName.FAULTON.ToString();
          
          case "Tamper":
            return GenericEventName.TAMPERON.ToString();
          
          // Secure clears a tamper on a panel but a fault on a zone.
          case "Secure":
            if (isAPU)
            {
              return GenericEventName.TAMPEROFF.ToString();
            }
            else
            {
              return GenericEventName.FAULTOFF.ToString();
            }
          
          case CanonicalDeviceController.c_CommunicationsLost:
            return GenericEventName.COMMFAILON.ToString();
            
          case CanonicalDeviceController.c_CommunicationsRestored:
            return GenericEventName.COMMFAILOFF.ToString();
        }
        return "";
      }
    }
    
    public static XProtectController Singleton
    {
      get
      {
        return singleton;
      }
    }
    
    /// <summary>
    /// Set once by the static constructor. The private constructor makes this the only instance.
    /// </summary>
    private static readonly XProtectController singleton;

    // XProtect fields and properties
    public string ServerAddress { get; private set; }
    
    public int ServerPort { get; private set; }

    // Held while the address and port are changed or read as a pair.
    private readonly object m_ServerLock = new object();

    /// <summary>
    /// Nothing here calls CompleteAdding, so the consuming loop waits for new items rather than
    /// ending.
    /// </summary>
    BlockingCollection<XProtectMessage> m_XProtectMessageQueue;

    private IMessenger MessageBus
    {
      get { return Messenger.Default; }
    }
    
    /// <summary>
    /// Maps a panel name to its zone names. It is filled only by OnDeviceNameTreeMessage.
    /// </summary>
    private Dictionary<string, string[]> DeviceNameTreeCache { get; set; }

    static XProtectController()
    {
      singleton = new XProtectController();
    }
    
    private XProtectController()
    {
      // Created before the handlers and the consumer task start, because both use it at once.
      m_XProtectMessageQueue = new BlockingCollection<XProtectMessage>(c_MaxPendingXProtectMessages);
      
      //message handlers
      MessageBus.Register<ConnectXProtectServerMessage>(this, OnConnectXProtectServerMessage);
      MessageBus.Register<GetXProtectServerInfoMessage>(this, OnGetXProtectServerInfoMessage);
      MessageBus.Register<CanonicalDeviceMessage>(this, OnCanonicalDeviceMessage);
      MessageBus.Register<TestICDDeviceMessage>(this, OnTestICDDeviceMessage);
      MessageBus.Register<ExportEventListMessage>(this, OnExportEventListMessage);
      MessageBus.Register<DeviceNameTreeMessage>(this, OnDeviceNameTreeMessage);
      
      // There is a single consumer, so queued events reach the server one at a time in the order
      // they were added.
      Task.Factory.StartNew(SendXProtectMessagesTask);
    }
    
    void OnCanonicalDeviceMessage(CanonicalDeviceMessage message)
    {
      m_XProtectMessageQueue.Add(new XProtectMessage(message));
    }

    /// <summary>
    /// Sends every test event for the device directly and synchronously, so a failure can be passed
    /// back through TestFailureAction. The first exception stops the loop, and later test events
    /// are not sent.
    /// </summary>
    void OnTestICDDeviceMessage(TestICDDeviceMessage message)
    {
      // generate and serialize events for each test event
      List<string> testMessages = CanonicalDeviceController.GetTestEventDescriptions(message.DeviceName == message.RootDeviceName);

      string testEvent = null;  // just used for logging in catch clauses
      try
      {
        foreach (var text in testMessages)
        {
          testEvent = text;

          string zoneName = CanonicalDeviceController.Instance.GetReportedName(message.DeviceName);
          // Root and zone become reported names here, the same names the export list uses.
          var canonicalMessage = new CanonicalDeviceMessage(CanonicalDeviceController.Instance.GetReportedName(message.RootDeviceName), zoneName, message.DeviceName, text);
          SendIncomingEvent(new XProtectMessage(canonicalMessage));
        }
      }
      catch (SocketException se)
      {
        var xProtectErrorMessage = new XProtectErrorMessage(se, message.DeviceName, testEvent);
        if (message.TestFailureAction != null)
        {
          message.TestFailureAction(string.Format("Test failure:\r\n{0}\r\nSending message '{1}' to '{2}'", se.Message, testEvent, message.DeviceName));
        }
        MessageBus.Send(xProtectErrorMessage);
      }
      catch (Exception e)
      {
        if (message.TestFailureAction != null)
        {
          message.TestFailureAction(e.Message);
        }
        MessageBus.Send(new UnknownErrorMessage(e));
      }
    }
    
    /// <summary>
    /// Each message has its own try/catch, so a failed event is reported and dropped rather than
    /// retried, and the loop keeps running.
    /// </summary>
    private void SendXProtectMessagesTask()
    {
      foreach (var message in m_XProtectMessageQueue.GetConsumingEnumerable())
      {
        try
        {
          SendIncomingEvent(message);
        }
        catch (SocketException se)
        {
          MessageBus.Send(new XProtectErrorMessage(se, message.ICDDeviceName, message.Text));
        }
        catch (Exception e)
        {
          MessageBus.Send(new UnknownErrorMessage(e));
        }
      }
    }
    
    private void SendIncomingEvent(XProtectMessage message)
    {
      // Opens a fresh connection for every event, with no reuse. An unreachable or unset server
      // throws here, before anything is written. Each attempt reports the server's status.
      try
      {
        string address;
        int port;
        // Address and port are read together so a connect message arriving at the same time can't
        // pair one update's host with another's port.
        lock (m_ServerLock)
        {
          address = ServerAddress;
          port = ServerPort;
        }
        // Disposed on every path, so a failed write does not leave the socket open.
        using (var client = new TcpClient(address, port))
        {
          // ASCII turns any non-ASCII character into '?'. No separator is added, so each
          // connection carries exactly one event.
          byte[] data = new ASCIIEncoding().GetBytes(message.Text);

          client.GetStream().Write(data, 0, data.Length);
          client.Close();
        }
      }
      catch
      {
        MessageBus.Send(new ServerConnectionStatusMessage(ServerConnectionStatus.Disconnected));
        throw;
      }
      // Connected is reported only after the write succeeds.
      MessageBus.Send(new ServerConnectionStatusMessage(ServerConnectionStatus.Connected));
    }

    private void OnConnectXProtectServerMessage(ConnectXProtectServerMessage message)
    {
      lock (m_ServerLock)
      {
        // No reconnect is needed after a change, because each send reads the pair fresh.
        if (ServerAddress != message.Host || ServerPort != message.Port)
        {
          ServerPort = message.Port;
          ServerAddress = message.Host;
        }
      }
    }

    private void OnGetXProtectServerInfoMessage(GetXProtectServerInfoMessage message)
    {
      // Before any connect message, ServerAddress is null. The dialog ignores an empty host.
      MessageBus.Send(new XProtectServerInfoMessage(ServerAddress, ServerPort));
    }

    // This is a potentially very long-running task that is executed on the UI thread if we don't get creative
    private void OnExportEventListMessage(ExportEventListMessage message)
    {
      // get out first if we don't have a tree to save
      DeviceNameTreeCache = null;
      MessageBus.Send(new RequestDeviceNameTreeMessage());
      if (DeviceNameTreeCache == null)
      {
        return;
      }

      // Each section has a header, then one quoted line per zone, then two lines per panel with an
      // empty zone. Blank lines separate the intrusion, trouble-on and trouble-off sections.
      List<string> outputLines = new List<string>();

      // Intrusions
      outputLines.Add(Globalization.Resources.ExportListIntrusionsHeader);
      foreach (var kvp in DeviceNameTreeCache)
      {
        // for each panel (top level device)...

        var panelName = CanonicalDeviceController.Instance.GetReportedName(kvp.Key);
        foreach (var zoneName in kvp.Value)
        {
          // for each zone on this panel...
          var zoneReportedName = CanonicalDeviceController.Instance.GetReportedName(zoneName);
          outputLines.Add(XProtectMessage.GenerateEventString(panelName, zoneReportedName, GenericEventName.ALARM.ToString()));
        }
      }

      outputLines.Add(string.Empty );
      outputLines.Add(Globalization.Resources.ExportListTroubleDetailsHeader);
      // Trouble (on)
      foreach (var kvp in DeviceNameTreeCache)
      {
        // for each panel (top level device)...

        var panelName = CanonicalDeviceController.Instance.GetReportedName(kvp.Key);
        foreach (var zoneName in kvp.Value)
        {
          // for each zone on this panel...
          var zoneReportedName = CanonicalDeviceController.Instance.GetReportedName(zoneName);
          outputLines.Add(XProtectMessage.GenerateEventString(panelName, zoneReportedName, GenericEventName.FAULTON.ToString()));
        }
      }

      // Tamper (on), Comm Fail (on)
      foreach (var kvp in DeviceNameTreeCache)
      {
        // for each panel (top level device)...

        var panelName = CanonicalDeviceController.Instance.GetReportedName(kvp.Key);

        // one line per panel
        outputLines.Add(XProtectMessage.GenerateEventString(panelName, "", GenericEventName.COMMFAILON.ToString()));
        // An empty zone matches the text built for live panel events, for example "P1::TAMPERON".
        outputLines.Add(XProtectMessage.GenerateEventString(panelName, "", GenericEventName.TAMPERON.ToString()));
      }
  
      outputLines.Add(string.Empty );
      outputLines.Add(Globalization.Resources.ExportListTroubleDetailsOffHeader);
      // Trouble (off)
      foreach (var kvp in DeviceNameTreeCache)
      {
        // for each panel (top level device)...

        var panelName = CanonicalDeviceController.Instance.GetReportedName(kvp.Key);
        foreach (var zoneName in kvp.Value)
        {
          // for each zone on this panel...
          var zoneReportedName = CanonicalDeviceController.Instance.GetReportedName(zoneName);
          outputLines.Add(XProtectMessage.GenerateEventString(panelName, zoneReportedName, GenericEventName.FAULTOFF.ToString()));
        }
      }

      // Tamper (off), Comm Fail (off)
      foreach (var kvp in DeviceNameTreeCache)
      {
        // for each panel (top level device)...

        var panelName = CanonicalDeviceController.Instance.GetReportedName(kvp.Key);

        // one line per panel
        outputLines.Add(XProtectMessage.GenerateEventString(panelName, "", GenericEventName.COMMFAILOFF.ToString()));
        outputLines.Add(XProtectMessage.GenerateEventString(panelName, "", GenericEventName.TAMPEROFF.ToString()));
      }

      // now write all of the lines to a file
      File.WriteAllLines(message.FileName, outputLines);
      
      // finally, open the file for editing
      try
      {
        // The path is quoted so a name with spaces reaches Notepad as one argument. The file is
        // already written, so a failure here is ignored.
        Process.Start("notepad.exe", "\"" + message.FileName + "\"");
      }
      catch (Exception)
      {
        // we don't really care if this causes the file to not open
      }
    }

    private void OnDeviceNameTreeMessage(DeviceNameTreeMessage message)
    {
      // Runs during the Send of RequestDeviceNameTreeMessage when a handler answers on the bus.
      DeviceNameTreeCache = message.Tree;
    }
  }
}

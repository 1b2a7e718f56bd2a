// Stand-in for the OnGuard DataConduIT server at the System.Management (WMI) API that the OnGuard
// integrator calls. It connects only to this machine, knows the class Lnl_IncomingEvent with its
// method SendIncomingEvent, and records each event it is sent as one line in the file named by the
// environment variable DATACONDUIT_EVENT_FILE (standard output when unset). Only the members that
// the integrator calls are here.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;

namespace System.Management
{
    public enum ImpersonationLevel { Default, Anonymous, Identify, Impersonate, Delegate }

    public class ConnectionOptions
    {
        public string Username { get; set; }
        public SecureString SecurePassword { get; set; }
        public ImpersonationLevel Impersonation { get; set; }
    }

    /// <summary>
    /// Both option classes are empty in this stub, so no timeout or other setting exists; the real
    /// ones carry settings such as Timeout.
    /// </summary>
    public class ObjectGetOptions
    {
    }

    public class InvokeMethodOptions
    {
    }

    public class ManagementPath
    {
        public string Path { get; private set; }

        public ManagementPath(string path)
        {
            Path = path;
        }
    }

    public class ManagementScope
    {
        private readonly string m_Path;

        public ConnectionOptions Options { get; private set; }
        public bool IsConnected { get; private set; }

        public ManagementScope(string path, ConnectionOptions options)
        {
            m_Path = path;
            Options = options ?? new ConnectionOptions();
        }

        /// <summary>
        /// The path reads \\server\namespace; only this machine answers, under root\OnGuard.
        /// </summary>
        public void Connect()
        {
            string[] parts = m_Path.TrimStart('\\').Split(new[] { '\\' }, 2);
            string server = parts[0];
            bool local = server == "." || string.Equals(server, "localhost", StringComparison.OrdinalIgnoreCase)
                || string.Equals(server, Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(server, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase);
            if (!local)
                throw new COMException("The RPC server is unavailable.", unchecked((int)0x800706BA));
            if (parts.Length < 2 || !string.Equals(parts[1], @"root\OnGuard", StringComparison.OrdinalIgnoreCase))
                throw new ManagementException("Invalid namespace", "The namespace " + (parts.Length < 2 ? "" : parts[1]) + " does not exist.");

            IsConnected = true;
        }
    }

    public class PropertyData
    {
        public string Name { get; private set; }
        public object Value { get; set; }

        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }
    }

    public class PropertyDataCollection : IEnumerable
    {
        private readonly List<PropertyData> m_Properties;

        internal PropertyDataCollection(IEnumerable<string> names)
        {
            m_Properties = names.Select(n => new PropertyData(n, null)).ToList();
        }

        internal PropertyData Find(string name)
        {
            var property = m_Properties.FirstOrDefault(p => p.Name == name);
            if (property == null)
                throw new ManagementException("Not found", "The property " + name + " does not exist.");
            return property;
        }

        public IEnumerator GetEnumerator()
        {
            return m_Properties.GetEnumerator();
        }
    }

    public class ManagementBaseObject : IDisposable
    {
        public PropertyDataCollection Properties { get; private set; }

        // The stand-in holds no handles to release.
        public void Dispose()
        {
        }

        internal ManagementBaseObject(params string[] propertyNames)
        {
            Properties = new PropertyDataCollection(propertyNames);
        }

        public object this[string propertyName]
        {
            get { return Properties.Find(propertyName).Value; }
            set { Properties.Find(propertyName).Value = value; }
        }
    }

    public class ManagementException : SystemException
    {
        public ManagementBaseObject ErrorInformation { get; private set; }

        internal ManagementException(string message, string description, Exception innerException = null)
            : base(message, innerException)
        {
            ErrorInformation = new ManagementBaseObject("Description");
            ErrorInformation["Description"] = description;
        }
    }

    public class ManagementClass : ManagementBaseObject
    {
        private const string c_EventClass = "Lnl_IncomingEvent";
        private const string c_EventMethod = "SendIncomingEvent";
        private static readonly string[] s_EventParameters = { "Source", "Device", "SubDevice", "Description" };
        private static readonly object s_RecordLock = new object();

        private readonly ManagementScope m_Scope;
        private readonly string m_ClassName;

        public ManagementClass(ManagementScope scope, ManagementPath path, ObjectGetOptions options)
        {
            m_Scope = scope;
            m_ClassName = path.Path;
            if (!scope.IsConnected)
                scope.Connect();
            // The stub connects and rejects an unknown class here in the constructor; the real
            // ManagementClass binds lazily, so such errors come only on first use.
            if (m_ClassName != c_EventClass)
                throw new ManagementException("Not found", "The class " + m_ClassName + " does not exist.");
        }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            CheckMethod(methodName);
            return new ManagementBaseObject(s_EventParameters);
        }

        /// <summary>
        /// Records the event as one line: the method, the user that connected, then each parameter
        /// that was set, as name=value separated by tabs.
        /// </summary>
        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            CheckMethod(methodName);
            string user = m_Scope.Options.Username ?? Environment.UserName;
            string line = methodName + "\tUser=" + user + string.Concat(
                inParameters.Properties.OfType<PropertyData>().Where(p => p.Value != null).Select(p => "\t" + p.Name + "=" + p.Value));

            string file = Environment.GetEnvironmentVariable("DATACONDUIT_EVENT_FILE");
            try
            {
                lock (s_RecordLock)
                {
                    if (string.IsNullOrEmpty(file))
                        Console.WriteLine(line);
                    else
                        File.AppendAllText(file, line + Environment.NewLine);
                }
            }
            catch (Exception ex)
            {
                throw new ManagementException("Generic failure", "The event could not be recorded: " + ex.Message, ex);
            }

            // ReturnValue stays null in this stub; the real InvokeMethod returns the method's
            // out-parameters with ReturnValue set by the method.
            return new ManagementBaseObject("ReturnValue");
        }

        private void CheckMethod(string methodName)
        {
            if (methodName != c_EventMethod)
                throw new ManagementException("Method not found", "The class " + m_ClassName + " has no method " + methodName + ".");
        }
    }
}

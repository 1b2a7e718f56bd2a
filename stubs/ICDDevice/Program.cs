// Stand-in for an ICD sensor platform, which these machines lack. It speaks the ICD protocol
// through the project's own ICDReader and ICDWriter: it listens on a port for the app to dial it,
// or dials the app's listen server; on connecting it reports its platform and devices, answers each
// PING request, and sends what its standard input asks for, one command a line:
//   detect <device> <event>   a DeviceDetectionReport, e.g. "detect Zone1 Intrusion"
//   state <device> <STATE>    a PlatformStatusReport with that device's state changed
//   close                     closes the connection and ends the program
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using CALBETOR.ICD;
using CALBETOR.Integration.ICD;

namespace CALBETOR.Stubs.ICDDevice
{
    internal static class Program
    {
        private const string c_Usage =
            "usage: mono ICDDevice.exe listen <port> <platform> [device ...]\n" +
            "       mono ICDDevice.exe dial <host> <port> <platform> [device ...]";

        private static DeviceIdentificationType s_Platform;
        private static readonly Dictionary<string, StateType> s_DeviceStates = new Dictionary<string, StateType>();

        public static int Main(string[] args)
        {
            bool listen = args.Length >= 3 && args[0] == "listen";
            bool dial = args.Length >= 4 && args[0] == "dial";
            if (!listen && !dial)
            {
                Console.Error.WriteLine(c_Usage);
                return 2;
            }

            int first = listen ? 2 : 3;
            s_Platform = new DeviceIdentificationType { DeviceName = args[first], DeviceType = "Platform", OEM = "Stand-in", Model = "ICDDevice", SerialNumber = "0001", SoftwareVersion = "1.0" };
            foreach (var device in args.Skip(first + 1))
                s_DeviceStates[device] = StateType.ENABLED;

            TcpClient client;
            if (listen)
            {
                var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[1]));
                listener.Start();
                Console.WriteLine("listening on {0}", ((IPEndPoint)listener.LocalEndpoint).Port);
                client = listener.AcceptTcpClient();
                listener.Stop();
            }
            else
            {
                client = new TcpClient(args[1], int.Parse(args[2]));
            }
            Console.WriteLine("connected");

            var stream = client.GetStream();
            var writer = new ICDWriter(stream);
            var reader = new ICDReader(stream);
            Task.Factory.StartNew(() => AnswerPings(reader, writer), TaskCreationOptions.LongRunning);

            writer.Write(MakePlatformStatusReport());

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                if (words[0] == "close")
                    break;

                if (words[0] == "detect" && words.Length == 3)
                    writer.Write(MakeDetectionReport(words[1], (DetectionEventType)Enum.Parse(typeof(DetectionEventType), words[2])));
                else if (words[0] == "state" && words.Length == 3)
                {
                    s_DeviceStates[words[1]] = (StateType)Enum.Parse(typeof(StateType), words[2]);
                    writer.Write(MakePlatformStatusReport());
                }
                else
                {
                    Console.Error.WriteLine("unknown command: {0}", line);
                    continue;
                }
                Console.WriteLine("sent {0}", line);
            }

            client.Close();
            return 0;
        }

        private static string FullName(string device)
        {
            return s_Platform.DeviceName + "." + device;
        }

        private static PlatformStatusReport MakePlatformStatusReport()
        {
            return new PlatformStatusReport
            {
                PlatformIdentification = s_Platform,
                Status = new StatusType { DeviceState = StateType.ENABLED },
                DeviceStatusReport = s_DeviceStates.Select(d => new DeviceStatusReport
                {
                    DeviceIdentification = new DeviceIdentificationType { DeviceName = FullName(d.Key), DeviceType = "Detector" },
                    Status = new StatusType { DeviceState = d.Value }
                }).ToArray()
            };
        }

        private static DeviceDetectionReport MakeDetectionReport(string device, DetectionEventType detectionEvent)
        {
            string name = device == s_Platform.DeviceName ? device : FullName(device);
            return new DeviceDetectionReport
            {
                DeviceDetectionRecord = new[]
                {
                    new DeviceDetectionRecord
                    {
                        DeviceIdentification = new DeviceIdentificationType { DeviceName = name, DeviceType = "Detector" },
                        Items = new object[] { new DetectionType { DetectionEvent = detectionEvent } }
                    }
                }
            };
        }

        /// <summary>
        /// Answers each PING request with a PING response that carries the request's id.
        /// </summary>
        private static void AnswerPings(ICDReader reader, ICDWriter writer)
        {
            try
            {
                object message;
                while ((message = reader.Read()) != null)
                {
                    var command = message as CommandMessage;
                    if (command == null || command.MessageType != MessageType.Request || command.Command == null
                        || !(command.Command.Item is SimpleCommandType) || (SimpleCommandType)command.Command.Item != SimpleCommandType.PING)
                        continue;

                    writer.Write(new CommandMessage
                    {
                        Command = new CommandType { Item = SimpleCommandType.PING },
                        MessageType = MessageType.Response,
                        RequestId = command.RequestId,
                        DeviceIdentification = s_Platform,
                        RequestorIdentification = command.RequestorIdentification,
                        Status = ConfigurationStatusType.OK
                    });
                    Console.WriteLine("answered PING {0}", command.RequestId);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("connection ended: {0}", ex.Message);
            }
            Console.WriteLine("disconnected");
            Environment.Exit(0);
        }
    }
}

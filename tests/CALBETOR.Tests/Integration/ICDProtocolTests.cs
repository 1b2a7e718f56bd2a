/*
 * Round-trips ICD messages through ICDWriter and ICDReader over an in-memory stream, checks how
 * ICDReader handles malformed input, and checks that two resource classes return their strings.
 * The writer and reader share one stream, so the test writes every message first and then rewinds
 * to read them back in the same order. Read yields null once the stream is exhausted.
 */
using System.IO;
using System.Text;
using System.Xml;
using CALBETOR.ICD;
using CALBETOR.Integration.ICD;
using Xunit;

namespace CALBETOR.Tests.Integration
{
    public class ICDProtocolTests
    {
        [Fact]
        public void EachMessageTypeRoundTripsOverOneStream()
        {
            var stream = new MemoryStream();
            var writer = new ICDWriter(stream);
            // The platform carries one device report in ERROR and a nested sub-platform, so the
            // read-back checks nesting at both levels; its Model value of M1 comes from the
            // DevicePeer.Platform helper.
            var platform = DevicePeer.Platform("APU1", DevicePeer.Device("APU1.Z1", StateType.ERROR));
            platform.PlatformIdentification.DeviceCategoryNullable = DeviceCategoryType.ICD_CLIENT;
            platform.PlatformStatusReport1 = new[] { DevicePeer.Platform("APU1.Sub") };
            writer.Write(platform);
            writer.Write(DevicePeer.Device("APU1.Z2", StateType.Offline));
            writer.Write(DevicePeer.Detection("APU1.Z1", DetectionEventType.Tamper));
            writer.Write(new CommandMessage
            {
                Command = new CommandType { Item = SimpleCommandType.PING },
                MessageType = MessageType.Response,
                RequestId = "000042",
                DeviceIdentification = DevicePeer.Id("APU1"),
                Status = ConfigurationStatusType.OK
            });

            // Rewinding is required because the reader consumes from the stream's current
            // position, which the writes left at the end.
            stream.Position = 0;
            var reader = new ICDReader(stream);

            var readPlatform = Assert.IsType<PlatformStatusReport>(reader.Read());
            Assert.Equal("APU1", readPlatform.PlatformIdentification.DeviceName);
            Assert.Equal("M1", readPlatform.PlatformIdentification.Model);
            Assert.Equal(DeviceCategoryType.ICD_CLIENT, readPlatform.PlatformIdentification.DeviceCategoryNullable);
            Assert.Equal(StateType.ERROR, readPlatform.DeviceStatusReport[0].Status.DeviceState);
            Assert.Equal("APU1.Sub", readPlatform.PlatformStatusReport1[0].PlatformIdentification.DeviceName);

            var readDevice = Assert.IsType<DeviceStatusReport>(reader.Read());
            Assert.Equal(StateType.Offline, readDevice.Status.DeviceState);
            // The category was never set on this device, so it must come back as null rather than
            // as a default enum value.
            Assert.Null(readDevice.DeviceIdentification.DeviceCategoryNullable);

            var readDetection = Assert.IsType<DeviceDetectionReport>(reader.Read());
            Assert.Equal(DetectionEventType.Tamper, Assert.IsType<DetectionType>(readDetection.DeviceDetectionRecord[0].Items[0]).DetectionEvent);

            var readCommand = Assert.IsType<CommandMessage>(reader.Read());
            Assert.Equal(SimpleCommandType.PING, readCommand.Command.Item);
            Assert.Equal(MessageType.Response, readCommand.MessageType);
            Assert.Equal("000042", readCommand.RequestId);

            Assert.Null(reader.Read());
        }

        private static ICDReader ReaderOf(string xml)
        {
            return new ICDReader(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
        }

        [Fact]
        public void UnreadableElementsThrowAndReadingGoesOnWithTheNext()
        {
            // Four top-level elements: an unknown element, a report whose state is outside
            // StateType, a report with a mismatched closing tag, and a valid report preceded by a
            // comment. The quoted '>' and the '<x>' inside the comment must not be taken as
            // element boundaries, or the last read would not reach the ENABLED report.
            var reader = ReaderOf("<?xml version=\"1.0\"?><Bogus a='>'><x/></Bogus>\n" +
                                  "<DeviceStatusReport><Status><DeviceState>Melting</DeviceState></Status></DeviceStatusReport>" +
                                  "<DeviceStatusReport></Wrong><!-- <x> --><DeviceStatusReport><Status><DeviceState>ENABLED</DeviceState></Status></DeviceStatusReport>");

            Assert.Throws<ICDSerializationException>(() => reader.Read());
            Assert.Throws<ICDSerializationException>(() => reader.Read());
            // After each failure the reader keeps its place, so the next Read resumes with the
            // following element.
            Assert.Throws<XmlException>(() => reader.Read());
            Assert.Equal(StateType.ENABLED, Assert.IsType<DeviceStatusReport>(reader.Read()).Status.DeviceState);
            Assert.Null(reader.Read());
        }

        [Fact]
        public void TheWindowLibraryAndXProtectReadTheirStringsFromTheirManifests()
        {
            Assert.Equal("Total Devices: {0}", CALBETOR.Integration.App.Globalization.Resources.TotalDevicesStatusBarText_numDevices);
            Assert.Equal("Intrusions", CALBETOR.Integration.App.XProtect.Globalization.Resources.ExportListIntrusionsHeader);
        }
    }
}

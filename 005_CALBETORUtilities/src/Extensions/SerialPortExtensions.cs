using System;
using System.IO.Ports;

namespace CALBETOR.Utilities.Extensions {
  public static class SerialPortExtensions {
    /// <summary>
    /// Reads a 2 byte signed int from the serial port, optinally you can use this method 
    /// if the other end of the communication is coming through big endian.
    /// </summary>
    /// <param name="serialPort"></param>
    /// <param name="dataIsLittleEndian">Should this data be treated as little endian or big endian.</param>
    /// <returns></returns>
    public static short ReadShort(this SerialPort serialPort, bool dataIsLittleEndian = true) {
      byte[] bytes = new byte[2];
      int firstIndex = 1;
      int secondIndex = 0;

      // The byte order is swapped only when the machine's byte order differs from the data's, so
      // BitConverter reads the bytes correctly either way.
      if (BitConverter.IsLittleEndian != dataIsLittleEndian) {
        firstIndex = 0;
        secondIndex = 1;
      }

      bytes[secondIndex] = (byte)serialPort.ReadByte();
      bytes[firstIndex] = (byte)serialPort.ReadByte();

      return BitConverter.ToInt16(bytes, 0);
    }
  }
}

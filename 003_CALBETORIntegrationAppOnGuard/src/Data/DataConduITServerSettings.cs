/*
 * Holds the DataConduIT host, user and password for serialization. The password is kept in memory
 * as a SecureString and exposed for storage only as machine-scoped DPAPI bytes. Reading
 * EncryptedPassword copies the SecureString's UTF-16 bytes out of an unmanaged BSTR, protects them
 * and wipes the copies. Writing it unprotects and decodes the bytes, then rebuilds a read-only
 * SecureString.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace CALBETOR.Integration.App.OnGuard.Data
{
    #region public class DataConduITServerSettings

    [DataContract]
    public class DataConduITServerSettings
    {
        [DataMember]
        public string HostName { get; set; }
        [DataMember]
        public string Username { get; set; }
        [DataMember]
        public byte[] EncryptedPassword
        {
            get { return EncryptSecureString(Password); }
            set { Password = DecryptSecureString(value); }
        }

        // ignore since this service is running as system and can't decrypt using DPAPI of the DataConduIT user.
        [IgnoreDataMember]
        public SecureString Password { get; set; }

        public DataConduITServerSettings()
        {
            HostName = "";
        }
        private byte[] EncryptSecureString(SecureString secureString)
        {
            if (secureString == null) return null;
            var data = new byte[] {};
            var clrPtr = Marshal.SecureStringToBSTR(secureString);
            try
            {
                // A BSTR stores its length in bytes in the four bytes before the character data,
                // so a 5-character password gives 10 bytes to copy.
                data = new byte[Marshal.ReadInt32(clrPtr, -4)];
                for (var i = 0; i < data.Length; i++)
                {
                    data[i] = Marshal.ReadByte(clrPtr, i);
                }
                // LocalMachine scope, matching the Unprotect call below, lets any account on this
                // machine unprotect the bytes, but they cannot be unprotected on another machine.
                return ProtectedData.Protect(data, null, DataProtectionScope.LocalMachine);
            }
            finally
            {
                Array.Clear(data, 0, data.Length);
                Marshal.ZeroFreeBSTR(clrPtr);
            }
        }

        private SecureString DecryptSecureString(byte[] data)
        {
            if (data == null) return null;
            var rawData = new byte[] { };
            var chars = new char[] {};

            try
            {
                var secureString = new SecureString();
                rawData = ProtectedData.Unprotect(data, null, DataProtectionScope.LocalMachine);
                chars = Encoding.Unicode.GetChars(rawData); // decode in UTF-16LE format
                for (var i = 0; i < chars.Length; i++)
                {
                    secureString.AppendChar(chars[i]);
                }
                secureString.MakeReadOnly();
                return secureString;
            }
            finally
            {
                Array.Clear(rawData, 0, rawData.Length);
                Array.Clear(chars, 0, chars.Length);
            }
        }
    }
    #endregion
}

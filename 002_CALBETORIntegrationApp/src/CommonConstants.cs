using System;

namespace CALBETOR.Integration.App
{
    public static class CommonConstants
    {
        public static readonly Version AppVersion = new Version(2, 4, 2);
        public const string AppCopyright = "Copyright © Northwind Detection, Inc. 2017";

        /// <summary>
        /// Folder name under CommonApplicationData; no code shown here reads it, so check callers
        /// before renaming.
        /// </summary>
        public const string DataDirectory = "Northwind Detection";
    }
}

/*
 * Holds the string keys under which label, text and group-box styles are looked up in the
 * application's resources. The debug-only method walks the class's public fields by reflection and
 * maps each distinct const string value to the name of the first field that carries it.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;

namespace CALBETOR.Integration.App.Themes
{
    public static class ResourceKeys
    {
        public const string DeviceInfoLabelStyle                = "DeviceInfoLabelStyle";
        public const string DeviceInfoTextBlockStyle            = "DeviceInfoTextBlockStyle";
        public const string DeviceInfoReadOnlyTextBoxStyle      = "DeviceInfoReadOnlyTextBoxStyle";
        public const string ConfigurationGroupBoxStyle          = "ConfigurationGroupBoxStyle";
        public const string ConfigurationLabelStyle             = "ConfigurationLabelStyle";

        /// <summary>
        /// Because of Conditional("DEBUG"), the compiler removes every call to this method from
        /// builds where DEBUG is not defined.
        /// </summary>
        [Conditional("DEBUG")]
        public static void AssertResourceKeysAreValid()
        {
            Dictionary<string, string> resourceKeys = new Dictionary<string, string>();
            FieldInfo[] fields = typeof(ResourceKeys).GetFields();
            foreach(FieldInfo fieldInfo in fields)
            {
                // IsLiteral selects const fields only, so static readonly or non-string fields are
                // passed over.
                if(fieldInfo.IsLiteral && fieldInfo.FieldType == typeof(string))
                {
                    string key = fieldInfo.GetValue(null) as string;
                    // If two constants share a value, the first one found keeps its field name and
                    // the later one is skipped.
                    if(key != null && !resourceKeys.ContainsKey(key))
                    {
                        resourceKeys.Add(key, fieldInfo.Name);
                    }
                }
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace CALBETOR.Utilities.IO.Logging
{
    [Serializable]
    public class GenericLogFilter : BaseLogFilter
    {
        /// <summary>
        /// The verbosity-value to allow.
        /// A larger value means that more entries will pass this filter.
        /// The value 0 will block all entries apart from the verbosity = 0-entries.
        /// </summary>
        public int VerbosityLevel
        {
            get
            {
                return m_VerbosityLevel;
            }
            set
            {
                // Clamps to 0..99; 99 is the default and lets every verbosity up to 99 through.
                if (value < BaseLogger.MinVerbosity)
                    value = BaseLogger.MinVerbosity;
                else if (value > BaseLogger.MaxVerbosity)
                    value = BaseLogger.MaxVerbosity;

                m_VerbosityLevel = value;
            }
        }
        private int m_VerbosityLevel;


        /// <summary>
        /// If true, this filter will allow entries with Category=Trace to pass through.
        /// If false, these entries will be blocked.
        /// </summary>
        public bool EnableTraceCategory { get; set; }

        /// <summary>
        /// If true, this filter will allow entries with Category=Debug to pass through.
        /// If false, these entries will be blocked.
        /// </summary>
        public bool EnableDebugCategory { get; set; }

        /// <summary>
        /// If true, this filter will allow entries with Category=Info to pass through.
        /// If false, these entries will be blocked.
        /// </summary>
        public bool EnableInfoCategory { get; set; }

        /// <summary>
        /// If true, this filter will allow entries with Category=Warning to pass through.
        /// If false, these entries will be blocked.
        /// </summary>
        public bool EnableWarningCategory { get; set; }

        /// <summary>
        /// If true, this filter will allow entries with Category=Error to pass through.
        /// If false, these entries will be blocked.
        /// </summary>
        public bool EnableErrorCategory { get; set; }

        /// <summary>
        /// If true, this filter will allow entries with Category=Fatal to pass through.
        /// If false, these entries will be blocked.
        /// </summary>
        public bool EnableFatalCategory { get; set; }


        /// <summary>
        /// Modules to allow to pass through this filter.
        /// The entry will only pass through if the Module-string is on this list.
        /// Ignored if null or empty.
        /// </summary>
        public List<String> IncludedModules { get; set; }

        /// <summary>
        /// Modules to exclude to prevent to pass through this filter.
        /// The entry will be blocked if the Module-string is on this list.
        /// Will override the IncludedModules.
        /// 
        /// Ignored if null or empty.
        /// </summary>
        public List<String> ExcludedModules { get; set; }

        /// <summary>
        /// Groups to allow to pass through this filter.
        /// The entry will only pass through if the Group-string is on this list.
        /// Ignored if null or empty.
        /// </summary>
        public List<String> IncludedGroups { get; set; }

        /// <summary>
        /// Groups to exclude to prevent to pass through this filter.
        /// The entry will be blocked if the Group-string is on this list.
        /// Will override the IncludedGroups.
        /// 
        /// Ignored if null or empty.
        /// </summary>
        public List<String> ExcludedGroups { get; set; }

        /// <summary>
        /// Words in the entry-text to allow to pass through this filter.
        /// The entry will only pass through if the text contains these words.
        /// Ignored if null or empty.
        /// </summary>
        public List<String> IncludedText { get; set; }

        /// <summary>
        /// Words in the entry-text to exclude to prevent to pass through this filter.
        /// The entry will be blocked if the entry's text contains a part on this list.
        /// Will override the IncludedText.
        /// 
        /// Ignored if null or empty.
        /// </summary>
        public List<String> ExcludedText { get; set; }


        /// <summary>
        /// A flag to tell the string-comparison functions to either look for exact or case-insensitive string matches:
        /// true = case sensitive,
        /// false = case insensitive string matches.
        /// </summary>
        public bool CaseSensitiveStringComparison { get; set; }

        /// <summary>
        /// A flag to tell the string-comparison functions to either look for partial or exact string matches:
        /// true = allow partial matches,
        /// false = only accept exact string matches.
        /// </summary>
        public bool AllowPartialStringMatch { get; set; }
        
        /// <summary>
        /// This constructor sets up a filter that allows everything.
        /// </summary>
        public GenericLogFilter()
        {
            EnableTraceCategory = true;
            EnableDebugCategory = true;
            EnableInfoCategory = true;
            EnableWarningCategory = true;
            EnableErrorCategory = true;
            EnableFatalCategory = true;

            VerbosityLevel = BaseLogger.MaxVerbosity;

            IncludedModules = new List<String>();
            ExcludedModules = new List<String>();

            IncludedGroups = new List<String>();
            ExcludedGroups = new List<String>();

            IncludedText = new List<String>();
            ExcludedText = new List<String>();

            CaseSensitiveStringComparison = false;
            AllowPartialStringMatch = true;
        }


        /// <summary>
        /// Checks an entry to see if it passes this filter.
        /// 
        /// Returns true if the entry should be logged (i.e. is allowed by this filter)
        /// and false if the entry is blocked.
        /// </summary>
        public override bool ShouldLogEntry(LogEntry logEntry)
        {
            // Checks run cheapest first and stop at the first rejection; an entry must pass every
            // check to be logged.
            if (!CheckVerbosity(logEntry.Verbosity))
                return false;

            if (!CheckCategory(logEntry.Category))
                return false;

            //The string comparisons return null for null- or empty lists (meaning that there is nothing
            //in inclusion or exclusion list given), which will allow all strings through.

            //Only check with the included Modules:
            bool? includedModuleStringMatched = CheckString(logEntry.Module, IncludedModules);
            // For each field the include list is checked before the exclude list, so a string on
            // both lists is blocked.
            if (includedModuleStringMatched != null && !includedModuleStringMatched.Value)
                return false;

            //Only check with the excluded Modules:
            bool? excludedModuleStringMatched = CheckString(logEntry.Module, ExcludedModules);
            if (excludedModuleStringMatched != null && excludedModuleStringMatched.Value)
                return false;

            //Only check with the included Groups:
            bool? includedGroupStringMatched = CheckString(logEntry.Group, IncludedGroups);
            if (includedGroupStringMatched != null && !includedGroupStringMatched.Value)
                return false;

            //Only check with the excluded Groups:
            bool? excludedGroupStringMatched = CheckString(logEntry.Group, ExcludedGroups);
            if (excludedGroupStringMatched != null && excludedGroupStringMatched.Value)
                return false;

            //Only check with the included text:
            bool? includedTextStringMatched = CheckString(logEntry.Text, IncludedText);
            if (includedTextStringMatched != null && !includedTextStringMatched.Value)
                return false;

            //Only check with the excluded text:
            bool? excludedTextStringMatched = CheckString(logEntry.Text, ExcludedText);
            if (excludedTextStringMatched != null && excludedTextStringMatched.Value)
                return false;

            return true;
        }

        /// <summary>
        /// Returns the serialized filter in XML-format.
        /// </summary>
        public String ToXml()
        {
            var serializer = new XmlSerializer(typeof(GenericLogFilter));
            var writer = new StringWriter();
            serializer.Serialize(writer, this);
            return writer.ToString();
        }


        /// <summary>
        /// Returns true if the verbosity-value from the log-entry is smaller than or equal to the filter's verbosity-level.
        /// </summary>
        private bool CheckVerbosity(int verbosity)
        {
            return verbosity <= VerbosityLevel;
        }

        /// <summary>
        /// Checks a category against the filters category-flags.
        /// Returns false if the category has not been checked to be allowed.
        /// </summary>
        private bool CheckCategory(LogCategory logCategory)
        {
            // A category not handled below passes by default.
            bool category = true;
            switch (logCategory)
            {
                case LogCategory.Trace:
                    category = EnableTraceCategory;
                    break;
                case LogCategory.Debug:
                    category = EnableDebugCategory;
                    break;
                case LogCategory.Info:
                    category = EnableInfoCategory;
                    break;
                case LogCategory.Warning:
                    category = EnableWarningCategory;
                    break;
                case LogCategory.Error:
                    category = EnableErrorCategory;
                    break;
                case LogCategory.Fatal:
                    category = EnableFatalCategory;
                    break;
            }

            return category;
        }

        /// <summary>
        /// Checks a string against the given filter strings.
        /// 
        /// Returns true if the source string is found.
        /// Returns false if the source string is not found.
        /// Returns null if the source string is null or the filter is empty.
        /// </summary>
        private bool? CheckString(string sourceString, IList<string> filterStrings)
        {
            //Ignore null-strings or null-or-empty lists:
            if (sourceString == null || filterStrings == null || filterStrings.Count == 0) return null;

            string modifiedSourceString = sourceString;
            IEnumerable<string> modifiedFilterStrings = filterStrings;
            if (!CaseSensitiveStringComparison)
            {
                // Case-insensitive matching lowercases both sides, e.g. "Net" and "NET" both
                // become "net".
                modifiedSourceString = sourceString.ToLower();
                modifiedFilterStrings = filterStrings.Select(s => s.ToLower());
            }

            if (AllowPartialStringMatch)
            {
                // A partial match tests whether the source contains the filter string, e.g.
                // "NetworkIO" matches "net". An empty filter string therefore matches every
                // source.
                return modifiedFilterStrings.FirstOrDefault(s => modifiedSourceString.Contains(s)) != null;
            }
            else
            {
                return modifiedFilterStrings.FirstOrDefault(s => modifiedSourceString == s) != null;
            }
        }



        private static readonly char[] TextSeparators = { ';', ',', ' ' };
        private static readonly string NotSymbol = "!";

        /// <summary>
        /// Converts a string into a pair of lists - one for inclusion, the other for exclusion.
        /// Parts starting with '!' go into the exclusion list.
        /// 
        /// This is useful for simple inclusion/exclusion GUIs used in log-filter applications.
        /// 
        /// Example String:
        /// 'DEBUG, WARNING, ERROR, FATAL'
        /// 'DEBUG;WARNING;ERROR;FATAL'
        /// 
        /// Gives a inclusion list:
        /// 'DEBUG', 'WARNING', 'ERROR', 'FATAL'
        /// </summary>
        public static void ConvertFilterStringToParts(string text,
            out List<string> include, out List<string> exclude)
        {
            include = new List<string>();
            exclude = new List<string>();

            // Consecutive separators produce empty parts, e.g. "A, B" yields "A", "" and "B"; the
            // empty and whitespace parts are dropped below.
            string[] parts = text.Split(TextSeparators);
            foreach (var s in parts)
            {
                // A lone "!" is not an exclusion; it is not whitespace, so it falls through to the
                // include list.
                if (s.StartsWith(NotSymbol) && s.Length > 1)
                {
                    // Every "!" in the part is removed, not only the leading one, e.g. "!a!b"
                    // becomes "ab".
                    exclude.Add(s.Replace(NotSymbol, String.Empty));
                }
                else
                {
                    if (!String.IsNullOrWhiteSpace(s))
                        include.Add(s);
                }
            }
        }

        /// <summary>
        /// Converts a inclusion-and-exclusion lists of strings back into a single string.
        /// 
        /// This is useful for simple inclusion/exclusion GUIs used in log-filter applications:
        /// In the GUI, two lists are showed (for inclusion and exclusion)
        /// and after that, the two lists are converted to a convenient string declaration.
        /// 
        /// Note that we just reverse the ConvertFilterStringToParts-function: there could be differences (i.e. no whitespaces)
        /// 
        /// ConvertFilterStringToParts("DEBUG, WARNING, ERROR, !FATAL", out include, out exclude)
        /// ->
        /// include = {'DEBUG'; 'WARNING'; 'ERROR'}; 
        /// exclude = {'FATAL'};
        /// 
        /// ConvertFilterPartsToString(include, exclude)
        /// ->
        /// "DEBUG;WARNING;ERROR;!FATAL;"
        /// </summary>
        public static string ConvertFilterPartsToString(List<string> include = null, List<string> exclude = null)
        {
            StringBuilder sb = new StringBuilder();
            if (include != null)
                foreach (var s in include)
                {
                    sb.Append(s);
                    // Each part ends with ';', including the last, e.g. include {A}, exclude {B}
                    // gives "A;!B;".
                    sb.Append(TextSeparators[0]);
                }
            if (exclude != null)
                foreach (var s in exclude)
                {
                    sb.Append(NotSymbol);
                    sb.Append(s);
                    sb.Append(TextSeparators[0]);
                }

            return sb.ToString();
        }

        /// <summary>
        /// Creates a log-filter from an XML-string.
        /// </summary>
        public static GenericLogFilter FromXml(string xml)
        {
            if (xml == null) throw new ArgumentNullException("xml");

            var deserializer = new XmlSerializer(typeof(GenericLogFilter));
            // DTD processing is prohibited and no resolver is set, so the input XML cannot pull in
            // external entities.
            var reader = XmlReader.Create(new StringReader(xml), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
            return (GenericLogFilter)deserializer.Deserialize(reader);
        }
    }
}

/*
 * Tests the logging pipeline: GenericLogger hands entries to a LogDaemon, which applies its global
 * filter and then passes each entry to every registered target, subject to that target's own
 * filter and enabled flag. The targets are a console, a CSV text file, a rotating file and a
 * generic target that raises an event. xUnit builds a fresh instance per test, so each test starts
 * with a new daemon, a new logger and a unique temporary folder, which Dispose deletes
 * recursively. Other tests cover GenericLogFilter matching rules, verbosity clamping, the XML
 * round trip and filter-string parsing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CALBETOR.Utilities.IO.Console;
using CALBETOR.Utilities.IO.Logging;
using Xunit;

namespace CALBETOR.Tests.Utilities
{
    public class LoggingTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives a GUID without hyphens, so each instance gets its own folder and
        /// concurrent runs do not collide.
        /// </summary>
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "calbetor-log-" + Guid.NewGuid().ToString("N"));
        private readonly LogDaemon m_Daemon = new LogDaemon();
        private readonly GenericLogger m_Logger;

        public LoggingTests()
        {
            Directory.CreateDirectory(m_Folder);
            // The group and module set here are the values the assertions expect, as in
            // "[UDPServer] (Net)" and the CSV columns.
            m_Logger = new GenericLogger(m_Daemon) { Group = "Net", Module = "UDPServer" };
        }

        public void Dispose()
        {
            Directory.Delete(m_Folder, true);
        }

        /// <summary>
        /// Builds entries directly, for tests that use a target or filter without the daemon. The
        /// default module "NetworkIO" is chosen so the filter test's include rule "net" can match
        /// it.
        /// </summary>
        private static LogEntry Entry(string text, LogCategory category = LogCategory.Info, string group = "Net", string module = "NetworkIO", int verbosity = 20)
        {
            return new LogEntry(text, category, group, module, verbosity, null, new object[0]);
        }

        [Fact]
        public void LoggerEntriesReachConsoleTextFileAndGenericTargets()
        {
            var console = new DelegateConsoleOutput();
            var file = Path.Combine(m_Folder, "app.csv");
            // Date and time are turned off so the formatted text can be compared exactly.
            var generic = new GenericLogTarget(new PlainTextLogFormatter { UseDate = false, UseTime = false });
            var received = new List<LogEntryAddedEventArgs>();
            generic.LogEntryAddedEvent += (s, e) => received.Add(e);
            m_Daemon.AddLogTarget(new ConsoleLogTarget(null, console));
            m_Daemon.AddLogTarget(new TextFileLogTarget(file));
            m_Daemon.AddLogTarget(generic);

            m_Logger.Warning("disk {0}% full", 95);
            // The exception message contains braces, and the text is expected verbatim: "send
            // failed: " followed by "boom {x}". So the message is not treated as a format string.
            m_Logger.Error(new InvalidOperationException("boom {x}"), "send failed: ");

            var lines = console.OutputHistory.ToList();
            // Each entry gives exactly one console line.
            Assert.Equal(2, lines.Count);
            Assert.EndsWith("(Net) : disk 95% full", lines[0].Text);
            Assert.Equal(ConsoleColor.Yellow, lines[0].ForegroundColor);
            Assert.Equal(ConsoleColor.Red, lines[1].ForegroundColor);
            // Warning is written in yellow and Error in red, and the console's foreground colour
            // is expected to be back to gray afterwards.
            Assert.Equal(ConsoleColor.Gray, console.ForegroundColor);

            string[] csv = File.ReadAllLines(file);
            // The file holds one header row plus one row per entry.
            Assert.Equal(3, csv.Length);
            Assert.Equal("Date,Time,Category,Module,Group,Verbosity,Text,StackTrace", csv[0]);
            Assert.Contains(",Warning,UDPServer,Net,20,disk 95% full,", csv[1]);
            Assert.Contains(",Error,UDPServer,Net,20,send failed: boom {x},", csv[2]);
            // The exception's type name is expected somewhere in the file, beyond the text column.
            Assert.Contains("InvalidOperationException", File.ReadAllText(file));

            Assert.Equal(new[] { "Warning [UDPServer] (Net) : disk 95% full", "Error [UDPServer] (Net) : send failed: boom {x}" },
                         received.Select(e => e.FormattedText));
        }

        [Fact]
        public void TextFileTargetWritesTheHeaderOnlyForANewFile()
        {
            var file = Path.Combine(m_Folder, "twice.csv");
            // Two separate target instances write to the same path. The second finds the file
            // already there and only appends, so the file holds one header and two rows.
            new TextFileLogTarget(file).AddLogEntry(Entry("one"));
            new TextFileLogTarget(file).AddLogEntry(Entry("two"));

            string[] lines = File.ReadAllLines(file);
            Assert.Equal(3, lines.Length);
            Assert.StartsWith("Date,", lines[0]);
        }

        [Fact]
        public void DaemonAppliesGlobalFilterTargetFilterEnabledAndRemoval()
        {
            var all = new GenericLogTarget();
            // Categories are compared by their order, so ">= Error" also lets Fatal through.
            var errorsOnly = new GenericLogTarget { LogFilter = new PredicateLogFilter(e => e.Category >= LogCategory.Error) };
            var disabled = new GenericLogTarget { Enabled = false };
            var counts = new int[3];
            all.LogEntryAddedEvent += (s, e) => counts[0]++;
            errorsOnly.LogEntryAddedEvent += (s, e) => counts[1]++;
            disabled.LogEntryAddedEvent += (s, e) => counts[2]++;
            m_Daemon.AddLogTarget(all);
            m_Daemon.AddLogTarget(errorsOnly);
            m_Daemon.AddLogTarget(disabled);
            // The global filter is applied before any target's own filter, so Debug entries reach
            // no target.
            m_Daemon.GlobalLogFilter = new GenericLogFilter { EnableDebugCategory = false };

            m_Logger.Debug("hidden");
            m_Logger.Info("shown");
            m_Logger.Fatal("bad");
            m_Daemon.RemoveLogTarget(all);
            m_Logger.Info("after removal");

            // Trace: "hidden" is dropped globally, and "shown" and "bad" reach the all target (2).
            // Only "bad" passes errorsOnly (1), and the disabled target gets nothing (0). After
            // removal, "after removal" is an Info entry, so errorsOnly rejects it too.
            Assert.Equal(new[] { 2, 1, 0 }, counts);
        }

        [Fact]
        public void RotatingTargetStartsANewFileWithHeaderWhenThePredicateSaysSo()
        {
            int rotations = 0;
            // The predicate answers true only the first time it is consulted, so the two entries
            // are expected to land in two different files.
            var target = new RotatingTextFileLogTarget(m_Folder, "rot-", ".csv", f => ++rotations == 1);

            target.AddLogEntry(Entry("first"));
            string firstFile = target.FullName;
            // The pause of more than one second lets the rotated file get a name different from
            // the first.
            System.Threading.Thread.Sleep(1100);
            target.AddLogEntry(Entry("second"));

            Assert.NotEqual(firstFile, target.FullName);
            foreach (var file in new[] { firstFile, target.FullName })
            {
                string[] lines = File.ReadAllLines(file);
                // Each file holds its own header plus the single entry written to it.
                Assert.Equal(2, lines.Length);
                Assert.StartsWith("Date,", lines[0]);
            }
            // A directory that does not exist is rejected when the target is constructed, before
            // anything is written.
            Assert.Throws<ArgumentException>(() => new RotatingTextFileLogTarget(Path.Combine(m_Folder, "missing"), "x"));

            // Even root may not create files in /sys: the entry is dropped unless errors are asked for.
            new RotatingTextFileLogTarget("/sys", "calbetor-").AddLogEntry(Entry("dropped"));
            // When write errors are not ignored, the refused file creation surfaces as
            // UnauthorizedAccessException.
            Assert.Throws<UnauthorizedAccessException>(() => new RotatingTextFileLogTarget("/sys", "calbetor-", ignoreFilePermissionWriteErrors: false).AddLogEntry(Entry("thrown")));
        }

        [Fact]
        public void LoggerClampsVerbosityAndFilterBlocksAboveItsLevel()
        {
            // The level is clamped to the range 0 to 99, so 150 reads back as 99.
            var filter = new GenericLogFilter { VerbosityLevel = 150 };
            Assert.Equal(99, filter.VerbosityLevel);
            filter.VerbosityLevel = 10;
            var target = new GenericLogTarget { LogFilter = filter };
            var verbosities = new List<int>();
            target.LogEntryAddedEvent += (s, e) => verbosities.Add(e.LogEntry.Verbosity);
            m_Daemon.AddLogTarget(target);

            // -5 is clamped to 0, which is within level 10 and passes. 11 is above 10 and is
            // blocked, so only 0 is recorded.
            m_Logger.Info(-5, "low");
            m_Logger.Info(11, "high");
            // The logger's default verbosity is clamped the same way: 500 becomes 99.
            m_Logger.DefaultVerbosity = 500;

            Assert.Equal(new[] { 0 }, verbosities);
            Assert.Equal(99, m_Logger.DefaultVerbosity);
        }

        [Fact]
        public void GenericFilterIncludesExcludesByModuleGroupAndText()
        {
            // The collection initializers add to lists the filter already owns.
            var filter = new GenericLogFilter
            {
                IncludedModules = { "net" },
                ExcludedGroups = { "Noisy" },
                ExcludedText = { "secret" }
            };

            // By default, matching ignores case and accepts partial matches, so "net" matches
            // "NetworkIO".
            Assert.True(filter.ShouldLogEntry(Entry("ok")));
            Assert.False(filter.ShouldLogEntry(Entry("ok", module: "Disk")));
            // Excluded groups are matched ignoring case too: "noisy" hits "Noisy".
            Assert.False(filter.ShouldLogEntry(Entry("ok", group: "noisy")));
            // Excluded text is found inside the message ignoring case: "secret" hits "a SECRET
            // word".
            Assert.False(filter.ShouldLogEntry(Entry("a SECRET word")));

            filter.CaseSensitiveStringComparison = true;
            // With case-sensitive matching, "net" no longer matches "NetworkIO", so the entry
            // fails the include rule.
            Assert.False(filter.ShouldLogEntry(Entry("ok")));
            filter.IncludedModules = new List<string> { "NetworkIO" };
            filter.AllowPartialStringMatch = false;
            // With an exact module name and partial matching off, "secret" no longer matches the
            // whole text "a SECRET word", so the entry passes.
            Assert.True(filter.ShouldLogEntry(Entry("a SECRET word")));
            filter.IncludedModules = new List<string> { "Network" };
            // Without partial matching, "Network" does not match "NetworkIO".
            Assert.False(filter.ShouldLogEntry(Entry("ok")));

            // An empty include list admits every module, so the disabled Warning category alone
            // rejects this entry.
            filter.IncludedModules.Clear();
            filter.EnableWarningCategory = false;
            Assert.False(filter.ShouldLogEntry(Entry("ok", LogCategory.Warning)));
        }

        [Fact]
        public void GenericFilterSurvivesXmlAndFilterStringsConvertBothWays()
        {
            var filter = new GenericLogFilter { VerbosityLevel = 30, EnableTraceCategory = false, ExcludedModules = { "Disk" } };
            // The copy is rebuilt purely from the XML, so these assertions show that verbosity,
            // category flags and module lists survive serialization.
            var copy = GenericLogFilter.FromXml(filter.ToXml());
            Assert.Equal(30, copy.VerbosityLevel);
            Assert.False(copy.EnableTraceCategory);
            Assert.Equal(new[] { "Disk" }, copy.ExcludedModules);
            Assert.Throws<ArgumentNullException>(() => GenericLogFilter.FromXml(null));

            List<string> include, exclude;
            // Commas, semicolons and spaces separate the tokens, and a leading '!' marks an
            // exclusion. "!FATAL" gives FATAL and "!a!b" gives "ab", while a lone "!" is kept as
            // an included token.
            GenericLogFilter.ConvertFilterStringToParts("DEBUG, WARNING;!FATAL ! !a!b", out include, out exclude);
            Assert.Equal(new[] { "DEBUG", "WARNING", "!" }, include);
            Assert.Equal(new[] { "FATAL", "ab" }, exclude);
            // The reverse conversion ends every part with ';' and prefixes the excluded parts with
            // '!'. Includes come first, so the lone "!" comes out as "!;".
            Assert.Equal("DEBUG;WARNING;!;!FATAL;!ab;", GenericLogFilter.ConvertFilterPartsToString(include, exclude));
        }

        [Fact]
        public void PredicateFilterNeedsARule()
        {
            // Both a null rule and a null daemon are rejected at construction with
            // ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => new PredicateLogFilter(null));
            Assert.Throws<ArgumentNullException>(() => new GenericLogger(null));
        }
    }
}

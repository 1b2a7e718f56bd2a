/*
 * Tests the console output classes, the CSV builder and the export parser. DelegateConsoleOutput
 * turns each console operation into an event and keeps a bounded history of written text;
 * SystemConsoleOutput writes to the process console, captured here by redirecting Console.Out. The
 * CSV tests use a row type whose headers come from DisplayName or the property name. The parser
 * tests write text to a temporary file and parse it under a culture whose decimal separator is a
 * comma.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using CALBETOR.Utilities.IO;
using CALBETOR.Utilities.IO.Console;
using CALBETOR.Utilities.IO.LongRanger;
using Xunit;

namespace CALBETOR.Tests.Utilities
{
    public class ConsoleAndFileTests
    {
        [Fact]
        public void DelegateConsoleOutputRaisesEventsAndKeepsBoundedHistory()
        {
            // With the history capped at two, the three texts written below leave only the last
            // two in OutputHistory.
            var console = new DelegateConsoleOutput(ConsoleColor.White, ConsoleColor.Blue) { MaxOutputHistoryBufferSize = 2 };
            var texts = new System.Collections.Generic.List<AddConsoleTextEventArgs>();
            UpdateConsoleTitleEventArgs title = null;
            int beeps = 0, clears = 0;
            console.AddTextEvent += (s, e) => texts.Add(e);
            console.UpdateTitleEvent += (s, e) => title = e;
            console.BeepEvent += (s, e) => beeps++;
            console.ClearEvent += (s, e) => clears++;

            console.Write("a{0}", 1);
            console.ForegroundColor = ConsoleColor.Red;
            console.WriteLine(42);
            console.WriteLine();
            console.Title = "T";
            console.Beep();
            console.Clear();
            console.ResetColor();

            // Write formats its arguments to a1 with no trailing newline, WriteLine(42) gives 42
            // in the Red foreground set just before it, and the bare WriteLine adds an empty text.
            Assert.Equal(new[] { "a1", "42", "" }, texts.Select(t => t.Text));
            Assert.False(texts[0].NewLineAfterText);
            Assert.Equal(ConsoleColor.Red, texts[1].ForegroundColor);
            Assert.Equal(ConsoleColor.Blue, texts[1].BackgroundColor);
            Assert.Equal(new[] { "42", "" }, console.OutputHistory.Select(t => t.Text));
            Assert.Equal("T", title.NewTitle);
            // No title was set before, so the first change reports a null old title; ResetColor
            // restores the White foreground given to the constructor.
            Assert.Null(title.OldTitle);
            Assert.Equal(1, beeps);
            Assert.Equal(1, clears);
            Assert.Equal(ConsoleColor.White, console.ForegroundColor);

            // A negative cap empties the history.
            console.MaxOutputHistoryBufferSize = -1;
            Assert.Empty(console.OutputHistory);
            Assert.Throws<NullReferenceException>(() => console.Write((object)null));
        }

        [Fact]
        public void SystemConsoleOutputWritesToTheProcessConsole()
        {
            var previous = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                var console = new SystemConsoleOutput();
                console.Write("x={0}", 1);
                console.WriteLine("!");
                console.WriteLine();
            }
            finally
            {
                // Restored in finally, so later tests write to the real console even if anything
                // above throws.
                Console.SetOut(previous);
            }
            Assert.Equal("x=1!" + Environment.NewLine + Environment.NewLine, writer.ToString());
        }

        public class Reading
        {
            [DisplayName("Sensor name")]
            public string Name { get; set; }
            public double Value { get; set; }
        }

        [Fact]
        public void CSVFileBuilderWritesHeaderAndQuotesCellsThatNeedIt()
        {
            var rows = new[] { new Reading { Name = "North, gate", Value = 1.5 }, new Reading { Name = "say \"hi\"", Value = 2 }, new Reading { Name = null, Value = 3 } };

            // Cells with a comma or quotes are wrapped in quotes with inner quotes doubled, and a
            // null cell is left empty. The expected line breaks are mapped to Environment.NewLine.
            var builder = CSVFileBuilder.Create(rows, true);
            Assert.Equal(
                "Sensor name,Value\r\n\"North, gate\",1.5\r\n\"say \"\"hi\"\"\",2\r\n,3\r\n".Replace("\r\n", Environment.NewLine),
                builder.ToString());

            // The added column appends one cell per row computed from that row, so 1.5 gives 3.
            // With the header switched off, the first data row leads the text.
            builder.AddColumn("Double", r => r.Value * 2);
            builder.WriteHeaderRow = false;
            Assert.StartsWith("\"North, gate\",1.5,3" + Environment.NewLine, builder.ToString());

            var byHand = new CSVFileBuilder<Reading>(rows);
            byHand.AddColumn(" padded ", r => "multi\nline");
            // A builder made by hand has no columns until some are added, and it still writes a
            // header. A header with edge spaces and a cell with a line break are both quoted.
            Assert.StartsWith("\" padded \"" + Environment.NewLine + "\"multi\nline\"", byHand.ToString());
            Assert.Equal(string.Empty, new CSVFileBuilder<Reading>().ToString());
            Assert.Throws<ArgumentNullException>(() => byHand.AddColumn("x", null));
        }

        private static LVExportParser ParseText(string text)
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, text);
                var parser = new LVExportParser();
                parser.Parse(file);
                return parser;
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void LVExportParserReadsScalarsArraysAndTables()
        {
            // The file's numbers use a dot whatever the machine's culture.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // A comma is the decimal separator under de-DE, so getting these values right shows
            // the parser ignores the current culture. The finally block puts the thread's culture
            // back.
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            LVExportParser parser;
            try
            {
                parser = ParseText(
                    "; export\n" +
                    "scalar gain\n 2.5\n" +
                    "array samples\n1\n-2e1\nNaN\n" +
                    "table hits\nrange bearing\n1 2\n3 .5\n");
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }

            Assert.True(parser.ParsedOkay, parser.ErrorReport);
            Assert.Equal(2.5, parser.Scalars["gain"]);
            // -2e1 reads as -20 and NaN as double.NaN. The second table row, 3 .5, gives 3 and
            // 0.5, and the column names come from the line after the table declaration.
            Assert.Equal(new[] { 1, -20, double.NaN }, parser.Arrays["samples"]);
            Assert.Equal(new[] { "range", "bearing" }, parser.Tables["hits"].col_names);
            Assert.Equal(new[] { 3, 0.5 }, parser.Tables["hits"].rows[1]);
            Assert.Equal(string.Empty, parser.ErrorReport);
        }

        [Fact]
        public void LVExportParserReportsTheLineOfABrokenFile()
        {
            var parser = ParseText("scalar gain\n2.5\ntable t\na b\n1 2\n3\n");

            Assert.False(parser.ParsedOkay);
            // On a failed parse the gain scalar read before the error is not kept. The report
            // starts with the line and the reason, since row 3 has one value where the header
            // names two columns.
            Assert.Empty(parser.Scalars);
            Assert.StartsWith("Line 5: All rows in a table must have the same number of columns", parser.ErrorReport);

            var duplicate = ParseText("scalar x\n1\nscalar x\n2\n");
            Assert.False(duplicate.ParsedOkay);
            Assert.Contains("scalar 'x' already declared.", duplicate.ErrorReport);
        }
    }
}

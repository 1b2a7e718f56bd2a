/*
 * Parses a line-based text export into named scalars, arrays and tables using a hand-written PEG
 * (parsing expression grammar) recursive-descent parser. Each rule method reads bytes from a
 * seekable stream and returns true or false. On failure, a rule rewinds the stream position,
 * output buffer and line count to a saved ParseState. Results are written into shared dictionaries
 * as rules succeed. The furthest failure position decides which error messages are kept in the
 * report. Successive Parse calls add to the same dictionaries and file-name list.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace CALBETOR.Utilities.IO.LongRanger
{
	public class LVExportParser
	{
		// Result of last parsing run.
		private bool m_parsed_okay;
		/// <summary>
		/// Collects failure messages from rules that backtracked. It is emptied again when parsing
		/// moves past m_error_file_offset, or when the whole parse succeeds.
		/// </summary>
		private StringBuilder m_error_report;
		/// <summary>
		/// Stream offset of the furthest-into-the-file rule failure seen so far; -1 means none is
		/// pending.
		/// </summary>
		private long m_error_file_offset;

		// Name of the source file that produced this parser...
		private string m_src_filename;

		//
		// Type aliases.
		//
		public class ScalarDict : Dictionary<string, double>
		{ public ScalarDict() : base() { } };
		public class ArrayDict : Dictionary<string, List<double>>
		{ public ArrayDict() : base() { } };
		/// <summary>
		/// Column names plus numeric rows; when names are given, each row's length equals their
		/// count, otherwise each row matches the first row's length.
		/// </summary>
		public class Table
		{
			public List<string> col_names; // Empty if NO_NAMES is used.
			public List<List<double>> rows;
			public Table()
			{
				col_names = new List<string>();
				rows = new List<List<double>>();
			}
		}
		public class TableDict : Dictionary<string, Table>
		{ public TableDict() : base() { } };

		//
		// PUBLIC INTERFACE
		//
		public LVExportParser()
		{
			m_src_filename = "";

			m_error_report = new StringBuilder();
			m_parsed_okay = false;

			m_scalars = new ScalarDict();
			m_arrays = new ArrayDict();
			m_tables = new TableDict();

			// Initialize the peg rules...
			m_additional_result_rule = AdditionalResultRule;
			m_eol_rule = EOLRule;
			m_comment_rule = CommentRule;

			m_ws_rule = WSRule;
			m_cr_rule = CRRule;
			m_any_not_cr_rule = AnyNotCRRule;
			m_peg_match_any_char = PEGMatchAnyChar;
			m_number_char_rule = NumberCharRule;
			m_floating_point_rule = FloatingPointRule;
			m_sign_rule = SignRule;
			m_exponent_rule = ExponentRule;
			m_name_char_rule = NameCharRule;
			m_scalar_value_rule = ScalarValueRule;
			m_row_of_values_rule = RowOfValuesRule;
		}

		/// <summary>
		/// Parse the LongVision export file...
		/// </summary>
		/// <param name="name">Name of the file to parse</param>
		public void Parse(string name)
		{
			// The rules seek backwards one byte at a time, so the file's bytes are copied into a
			// buffer sized to the file's length and parsed from a MemoryStream over it.
			using (Stream fs_in = new FileStream(name, FileMode.Open, FileAccess.Read))
			{
				Byte[] all_bytes = new Byte[fs_in.Length];
				fs_in.Read(all_bytes, 0, (int)fs_in.Length);
				using (Stream ms_in = new MemoryStream(all_bytes))
				{
					Parse(ms_in, name);
				}
			}
		}

        public void Parse(Stream fs, string name)
		{
			// Names are accumulated across calls, e.g. parsing "a.txt" then "b.txt" leaves "a.txt,
			// b.txt"; a null name is recorded as "(Unknown)".
			if (m_src_filename.Length != 0)
			{
				m_src_filename += ", ";
			}
			m_src_filename += (name == null ? "(Unknown)" : name);

			fs.Seek(0, SeekOrigin.Begin);
			m_parsed_okay = Parse(fs);
			if (m_parsed_okay == false)
			{
				// The dictionaries are not cleared before parsing, so results from earlier
				// successful files stay, and a name already present makes this parse fail; on
				// failure, earlier results are discarded too.
				m_scalars.Clear();
				m_arrays.Clear();
				m_tables.Clear();
			}
		}

		/// <summary>
		/// Did last parse run go okay?
		/// </summary>
		public bool ParsedOkay
		{
			get { return m_parsed_okay; }
		}

		public ScalarDict Scalars
		{
			get { return m_scalars; }
		}

		public ArrayDict Arrays
		{
			get { return m_arrays; }
		}

		public TableDict Tables
		{
			get { return m_tables; }
		}

		public string Filename
		{
			get { return m_src_filename; }
		}

		public string ErrorReport
		{
			get { return m_error_report.ToString(); }
		}

		/// <summary>
		/// # of times rules were pushed.
		/// </summary>
		public ulong PushCount
		{
			get { return m_push_count; }
		}

		/// <summary>
		/// # of lines in file...
		/// </summary>
		public long LineCount
		{
			get { return m_cur_line_count; }
		}

		//
		// Parser state variables...
		//
		double m_cur_numeric_value;
		List<double> m_cur_array_value;
		Table m_cur_table_value;
		string m_cur_result_name;
		long m_cur_line_count;
		List<ParseState> m_cur_parse_state_stack;

		// Named results of a parse run...
		ScalarDict m_scalars;
		ArrayDict m_arrays;
		TableDict m_tables;

		ulong m_push_count;
		
		//
		// PEG Parser Implementation
		//
		// Object Member Delegate Type
		// This syntax or something very like it is necessary to type the PEG rule
		// calls properly.
		//
		private delegate bool PEGRuleDelegate(Stream fs, StringBuilder sb);

		private bool EOF(Stream fs)
		{
			return (fs.Length == fs.Position);
		}

		//
		// To start, parse the basic top level rule.
		//
		private bool Parse(Stream fs)
		{
			m_push_count = 0;	// Reset the push counter.
			m_error_file_offset = -1;
			m_error_report.Remove(0, m_error_report.Length);

			m_cur_parse_state_stack = new List<ParseState>();
			// Parsing always (?) starts at line 1...
			m_cur_line_count = 1;

			bool result = false;
			try
			{
				result = FormatRule(fs, null);
			}
			finally
			{
				m_cur_parse_state_stack = null;
			}
			if (result == true)
			{
				// A successful parse still leaves messages from alternatives that failed along the
				// way, so they are wiped here.
				m_error_report.Remove(0, m_error_report.Length);
			}
			return result;
		}

		 //
		// Parser state manipulation
		//
		class ParseState
		{
			/// <summary>
			/// Snapshot taken on rule entry: buffer length (0 when no buffer), stream position and
			/// line count, which are exactly what PopParseState restores on failure.
			/// </summary>
			public ParseState(long file_pos, StringBuilder sb, long line_count)
			{
				SBLength = (sb != null ? sb.Length : 0);
				FilePos = file_pos;
				LineCount = line_count;
			}
			public int SBLength { get; private set; }
			public long LineCount { get; private set; }
			public long FilePos { get; private set; }
		}

		/// <summary>
		/// Every rule that consumes more than a single byte pairs this with one PopParseState, so
		/// the stack depth follows the rule call depth.
		/// </summary>
		private void PushParseState(Stream fs, StringBuilder sb)
		{
			++m_push_count;
			ParseState state = new ParseState(fs.Position, sb, m_cur_line_count);
			m_cur_parse_state_stack.Add(state);
		}

		/// <summary>
		/// Removes the matching snapshot; on failure it rewinds the buffer, line count and stream,
		/// so the caller can try another alternative as if nothing was read.
		/// </summary>
		private void PopParseState(bool okay, Stream fs, StringBuilder sb, string errmsg = null)
		{
			int stack_loc = m_cur_parse_state_stack.Count;
			if (stack_loc > 0)
			{
				--stack_loc;

				ParseState state = m_cur_parse_state_stack[stack_loc];
				if (okay == false)
				{
					if (sb != null)
					{
						// Well, it was okay when we started, use that...
						sb.Length = state.SBLength;
					}
					m_cur_line_count = state.LineCount;
					fs.Seek(state.FilePos, SeekOrigin.Begin);

					// Save the position of latest (furthest into the file) error...
					if (m_error_file_offset < state.FilePos)
					{
						m_error_file_offset = state.FilePos;
					}
					if (errmsg != null)
					{
						ReportError(errmsg);
					}
				}
				else
				{
					// Clear error report. If we're at or beyond the error position...
					if (fs.Position > m_error_file_offset)
					{
						m_error_file_offset = -1;
						m_error_report.Remove(0, m_error_report.Length);
					}
				}
				m_cur_parse_state_stack.RemoveAt(stack_loc);
			}
		}

		private void ReportError(string msg)
		{
			if (m_error_report.Length != 0)
				m_error_report.Append("\r\n");

			m_error_report.Append("Line ");
			m_error_report.Append(m_cur_line_count.ToString());

			m_error_report.Append(": ");
			m_error_report.Append(msg);

			// Find the peg rule that most recently called this...
			m_error_report.Append(" [PEG: ");
			// Frame 0 is ReportError and frame 1 is PopParseState, so frame 2 is the rule method
			// whose failure produced the message.
			StackFrame peg_rule = new StackFrame(2);
			MethodBase methodBase = peg_rule.GetMethod();
			m_error_report.Append(methodBase.Name);
			m_error_report.Append("]");
		}

		//
		// PEG Rules...
		//
		private bool FormatRule(Stream fs, StringBuilder sb)
		{
			PushParseState(fs, sb);
			// Grammar: a first result, then any number of line-break-plus-result pairs, then
			// trailing blank or comment lines, and finally end of input.
			bool result =
				ResultRule(fs, sb)
				&& PEGZeroOrMore(fs, sb, m_additional_result_rule)
				&& PEGZeroOrMore(fs, sb, m_eol_rule)
				&& EOFRule(fs, sb);
			PopParseState(result, fs, sb);
			return result;
		}

		private bool ResultRule(Stream fs, StringBuilder sb)
		{
			PushParseState(fs, sb);
			// Leading blank or comment lines are skipped, then the three result kinds are tried in
			// order; each failed kind rewinds before the next one is tried.
			bool result = PEGZeroOrMore(fs, sb, m_eol_rule)
						  && (ScalarResultRule(fs, sb) || ArrayResultRule(fs, sb) || TableResultRule(fs, sb));
			PopParseState(result, fs, sb, "Expected a scalar or array result.");
			return result;
		}

		private bool AdditionalResultRule(Stream fs, StringBuilder sb)
		{
			PushParseState(fs, sb);
			bool result = EOLRule(fs, sb) && ResultRule(fs, sb);
			PopParseState(result, fs, sb);
			return result;
		}

		private bool EOLRule(Stream fs, StringBuilder sb)
		{
			PushParseState(fs, sb);
			// Optional spaces or tabs, an optional ';' comment, then one or more line breaks, so a
			// run of blank lines is consumed as one end of line.
			bool result = PEGZeroOrMore(fs, sb, m_ws_rule) 
						&& PEGZeroOrOne(fs, sb, m_comment_rule)
						&& PEGOneOrMore(fs, sb, m_cr_rule);
			PopParseState(result, fs, sb);
			return result;
		}

		private bool CommentRule(Stream fs, StringBuilder sb)
		{
			PushParseState(fs, sb);
			bool result = PEGMatchChar(fs, sb, ';')
						  && PEGZeroOrMore(fs, sb, m_any_not_cr_rule);
			PopParseState(result, fs, sb);
			return result;
		}

		private bool AnyNotCRRule(Stream fs, StringBuilder sb)
		{
			// Lookahead on the line break keeps a comment from swallowing the newline that EOLRule
			// still needs.
			return PEGNotPredicate(fs, m_cr_rule) && PEGMatchAnyChar(fs, sb);
		}

		/// <summary>
		/// Succeeds only when no further byte can be read, and never moves the position.
		/// </summary>
		private bool EOFRule(Stream fs, StringBuilder sb)
		{
			// ! ALREADY doesn't need pushstate...
			return PEGNotPredicate(fs, m_peg_match_any_char);
		}

		private bool WSRule(Stream fs, StringBuilder sb)
		{
			// ALREADY doesn't need pushstate
			return PEGMatchChar(fs, sb, ' ')
				|| PEGMatchChar(fs, sb, '\t');
		}

		private bool CRRule(Stream fs, StringBuilder sb)
		{
			// "\r\n" is tried before the single characters so a CRLF pair counts as one line, not
			// two.
			bool result = PEGMatchString(fs, sb, "\r\n")
					   || PEGMatchChar(fs, sb, '\r')
					   || PEGMatchChar(fs, sb, '\n');
			if (result == true)
			{
				// Line counting happens here, and PopParseState restores the count on failure, so
				// breaks read during backtracked attempts are not counted.
				++m_cur_line_count;
			}
			return result;
		}

		private bool SignRule(Stream fs, StringBuilder sb)
		{
			// ALREADY doesn't need push state
			return PEGMatchChar(fs, sb, '-') || PEGMatchChar(fs, sb, '+');
		}

		private bool ExponentRule(Stream fs, StringBuilder sb)
		{
			PushParseState(fs, sb);
			bool result = (PEGMatchChar(fs, sb, 'e') || PEGMatchChar(fs, sb, 'E'))
						  && PEGZeroOrOne(fs, sb, m_sign_rule)
						  && PEGOneOrMore(fs, sb, m_number_char_rule);
			PopParseState(result, fs, sb);
			return result;
		}

		private bool FloatingPointRule(Stream fs, StringBuilder sb)
		{
			// ALREADY doesn't need pushstate...
			return PEGMatchChar(fs, sb, '.');
		}

		private bool NumberRule(Stream fs, StringBuilder sb)
		{
			// ALREADY doesn't need pushstate
			return Number1Rule(fs, sb) || Number2Rule(fs, sb);
		}

		private bool Number1Rule(Stream fs, StringBuilder sb)
		{
			PushParseState(fs, sb);
			// Digits, a point, then at least one digit, e.g. "12.5" or ".5"; tried before
			// Number2Rule so "12.5" is not cut off after "12.".
			bool result = PEGZeroOrMore(fs, sb, m_number_char_rule)
						  && FloatingPointRule(fs, sb)
						  && PEGOneOrMore(fs, sb, m_number_char_rule);
			PopParseState(result, fs, sb);
			return result;
		}

		private bool Number2Rule(Stream fs, StringBuilder sb)
		{
			PushParseState(fs, sb);
			// Whole numbers with an optional trailing point, e.g. "12" or "12.".
			bool result = PEGOneOrMore(fs, sb, m_number_char_rule)
						  && PEGZeroOrOne(fs, sb, m_floating_point_rule);
			PopParseState(result, fs, sb);
			return result;
		}

		private bool RealNumericValueRule(Stream fs, StringBuilder sb)
		{
			// Sign, number and exponent together; e.g. "-1.5e+3" is taken as '-', "1.5", "e+3",
			// and Double.Parse later gives -1500.
			PushParseState(fs, sb);
			bool result = false;
			// Accepts text such as "-1.5e+3". That text must still pass Double.Parse, which reads
			// it in the invariant culture.
			if (PEGZeroOrOne(fs, sb, m_sign_rule)
					  && NumberRule(fs, sb)
					  && PEGZeroOrOne(fs, sb, m_exponent_rule))
			{
				result = true;
			}
			PopParseState(result, fs, sb);
			return result;
		}

		private bool NumericValueRule(Stream fs, StringBuilder sb)
		{
			PushParseState(fs, sb);
			bool result = false;
			// Digits are gathered into a private buffer so the number can be converted as one
			// string, and reach the caller's buffer only on success.
			StringBuilder temp_sb = new StringBuilder();

			if (RealNumericValueRule(fs, temp_sb))
			{
				try
				{
					m_cur_numeric_value = Double.Parse(temp_sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
					result = true;
				}
				catch (FormatException)
				{
					// The string to parse was not in a valid floating point format. Fall through, which will clear
					// out the string.
				}
				catch (OverflowException)
				{
					// The string to parse is out of the range of double. Fall through, which will clear out the
					// string.
				}
			}
			else if (PEGMatchString(fs, temp_sb, "NaN") || PEGMatchString(fs, temp_sb, "nan"))
			{
				m_cur_numeric_value = Double.NaN;
				result = true;
			}

			if (result == true)
			{
				// While an array or table row is being built, m_cur_array_value is non-null and
				// each parsed number is appended to it; for scalars it is null and only
				// m_cur_numeric_value is used.
				if (m_cur_array_value != null)
				{
					m_cur_array_value.Add(m_cur_numeric_value);
				}
				if (sb != null)
				{
					sb.Append(temp_sb);
				}
			}
			PopParseState(result, fs, sb, "Expected a numeric value.");
			return result;
		}

		private bool NameRule(Stream fs, StringBuilder sb)
		{
			PushParseState(fs, sb);
			StringBuilder temp_sb = new StringBuilder();
			bool result = false;

			// m_cur_result_name is overwritten on each match, so callers must copy it before
			// parsing another name.
			if (PEGOneOrMore(fs, temp_sb, m_name_char_rule))
			{
				m_cur_result_name = temp_sb.ToString();
				if (sb != null)
				{
					sb.Append(temp_sb);
				}
				result = true;
			}
			PopParseState(result, fs, sb, "Expected a name");
			return result;
		}

		/// <summary>
		/// Any printable ASCII character except space, so names may contain digits and punctuation.
		/// </summary>
		private bool NameCharRule(Stream fs, StringBuilder sb)
		{
			// ALREADY doesn't need push
			return PEGMatchCharRange(fs, sb, '!', '~');
		}

		private bool AlphaCharRule(Stream fs, StringBuilder sb)
		{
			// ALREADY doesn't need push state...
			return PEGMatchCharRange(fs, sb, 'a', 'z')
				|| PEGMatchCharRange(fs, sb, 'A', 'Z')
				|| PEGMatchChar(fs, sb, '-')
				|| PEGMatchChar(fs, sb, '_');
		}

		private bool NumberCharRule(Stream fs, StringBuilder sb)
		{
			// ALREADY doesn't need push state
			return PEGMatchCharRange(fs, sb, '0', '9');
		}

		private bool ScalarResultRule(Stream fs, StringBuilder sb)
		{
			PushParseState(fs, sb);

			string state_msg = "expected a scalar result.";
			bool result = false;
			// Form: optional indent, "scalar", whitespace, a name, then the value on a later line,
			// e.g. "scalar gain" followed by a line holding "1.5" stores gain = 1.5.
			if (PEGZeroOrMore(fs, sb, m_ws_rule)
				&& PEGMatchString(fs, sb, "scalar")
				&& PEGOneOrMore(fs, sb, m_ws_rule)
				&& NameRule(fs, sb)
				&& ScalarValueRule(fs, sb)
			)
			{
				// A repeated scalar name fails the rule with its own message, which then makes the
				// whole parse fail.
				if (m_scalars.ContainsKey(m_cur_result_name))
				{
					state_msg = "scalar '" + m_cur_result_name + "' already declared.";
				}
				else
				{
					m_scalars.Add(m_cur_result_name, m_cur_numeric_value);
					result = true;
				}
			}
			PopParseState(result, fs, sb, state_msg);
			return result;
		}

		private bool ScalarValueRule(Stream fs, StringBuilder sb)
		{
			PushParseState(fs, sb);
			bool result = false;
			// The value must sit after at least one line break, optionally indented.
			result = (PEGOneOrMore(fs, sb, m_eol_rule)
					  && PEGZeroOrMore(fs, sb, m_ws_rule)
					  && NumericValueRule(fs, sb));
			PopParseState(result, fs, sb, "expected numerical value");
			return result;
		}

		private bool ArrayResultRule(Stream fs, StringBuilder sb)
		{
			PushParseState(fs, sb);
			bool result = false;
			string state_msg = "expected an array result";
			// Every ScalarValueRule match below appends its number to this list, so "array x"
			// followed by lines holding 1, 2 and 3 yields x = [1, 2, 3].
			m_cur_array_value = new List<double>();
			if (PEGZeroOrMore(fs, sb, m_ws_rule)
				&& PEGMatchString(fs, sb, "array")
				&& PEGOneOrMore(fs, sb, m_ws_rule)
				&& NameRule(fs, sb)
				&& PEGOneOrMore(fs, sb, m_scalar_value_rule)
			)
			{
				if (m_arrays.ContainsKey(m_cur_result_name))
				{
					state_msg = "array '" + m_cur_result_name + "' already decalred.";
				}
				else
				{
					m_arrays.Add(m_cur_result_name, m_cur_array_value);
					result = true;
				}
			}
			// Reset so later scalars do not append into this list.
			m_cur_array_value = null;
			PopParseState(result, fs, sb, state_msg);
			return result;
		}

		private bool TableResultRule(Stream fs, StringBuilder sb)
		{
			PushParseState(fs, sb);
			bool result = false;
			string state_msg = "expected a table result";

			m_cur_table_value = new Table();
			if (PEGZeroOrMore(fs, sb, m_ws_rule)
				&& PEGMatchString(fs, sb, "table")
				&& PEGOneOrMore(fs, sb, m_ws_rule)
				&& NameRule(fs, sb)
			)
			{
				// The table name is saved here because the column-name parsing that follows
				// overwrites m_cur_result_name.
				string table_name = m_cur_result_name;
				if (RowOfNamesRule(fs, sb) && PEGOneOrMore(fs, sb, m_row_of_values_rule))
				{
					if (m_tables.ContainsKey(table_name))
					{
						state_msg = "table '" + table_name + "' already declared.";
					}
					else
					{
						m_tables.Add(table_name, m_cur_table_value);
						result = true;
					}
				}
			}
			PopParseState(result, fs, sb, state_msg);
			return result;
		}

		private bool RowOfNamesRule(Stream fs, StringBuilder sb)
		{
			PushParseState(fs, sb);
			// The literal NO_NAMES is tried first, so it leaves col_names empty instead of being
			// read as a column called NO_NAMES.
			bool result = PEGOneOrMore(fs, sb, m_eol_rule)
						  && PEGZeroOrMore(fs, sb, m_ws_rule)
						  && (PEGMatchString(fs, sb, "NO_NAMES") || ColumnNamesRule(fs, sb));
			PopParseState(result, fs, sb);
			return result;
		}

		private bool ColumnNamesRule(Stream fs, StringBuilder sb)
		{
			PushParseState(fs, sb);
			bool result = false;
			if (NameRule(fs, sb))
			{
				result = true;
				m_cur_table_value.col_names.Add(m_cur_result_name);
				// Further names must be separated from the previous one by spaces or tabs on the
				// same line.
				while (PEGOneOrMore(fs, sb, m_ws_rule) 
					   && NameRule(fs, sb))
				{
					m_cur_table_value.col_names.Add(m_cur_result_name);
				}
			}
			PopParseState(result, fs, sb);
			return result;
		}

		private bool RowOfValuesRule(Stream fs, StringBuilder sb)
		{
			PushParseState(fs, sb);
			bool result = false;
			string state_msg = "Expected a row of values";
			m_cur_array_value = new List<double>();
			// A row is one line of whitespace-separated numbers; each number is appended to
			// m_cur_array_value by NumericValueRule.
			if (PEGOneOrMore(fs, sb, m_eol_rule)
				&& PEGZeroOrMore(fs, sb, m_ws_rule)
				&& NumericValueRule(fs, sb)
			)
			{
				while (PEGOneOrMore(fs, sb, m_ws_rule) && NumericValueRule(fs, sb));
				// check for size validity*****
				if (((m_cur_table_value.col_names.Count != 0)
				    && (m_cur_array_value.Count != m_cur_table_value.col_names.Count))
				    || ((m_cur_table_value.rows.Count != 0) 
					&& (m_cur_array_value.Count != m_cur_table_value.rows[0].Count)))
				{
					// E.g. with names "a b c", a row "1 2" is rejected; with NO_NAMES the first
					// row accepted sets the width.
					state_msg = "All rows in a table must have the same number of columns";
				}
				else
				{
					m_cur_table_value.rows.Add(m_cur_array_value);
					result = true;
				}
			}
			m_cur_array_value = null;
			PopParseState(result, fs, sb, state_msg);
			return result;
		}

		//
		// Here are the elementary PEG rules / functions.
		// For efficiency, log only on failure...(at least for terminal rules).
		//
		private bool PEGNotPredicate(Stream fs, PEGRuleDelegate rule)
		{
			return !PEGAndPredicate(fs, rule);
		}

		private bool PEGAndPredicate(Stream fs, PEGRuleDelegate rule)
		{
			// Lookahead: the rule runs without a buffer, and the state is always popped as failed,
			// so the stream and line count return to where they were whatever the result.
			PushParseState(fs, null);
			bool result = rule(fs, null);
			PopParseState(false, fs, null);
			return result;
		}

		private bool PEGMatchString(Stream fs, StringBuilder sb, string tomatch)
		{
			PushParseState(fs, sb);
			bool result = true;
			foreach (char c in tomatch)
			{
				if (PEGMatchChar(fs, sb, c) == false)
				{
					result = false;
					break;
				}
			}
			PopParseState(result, fs, sb);
			return result;
		}

		private bool PEGMatchChar(Stream fs, StringBuilder sb, char tomatch)
		{
			bool result = false;
			if (EOF(fs) == false)
			{
				// One byte is read and compared as a char, so input is treated byte-by-byte with
				// no text decoding.
				int c = fs.ReadByte();
				if ((char)c == tomatch)
				{
					if (sb != null)
					{
						sb.Append((char)c);
					}
					result = true;
				}
				else
				{
					// A mismatch steps back one byte, which lets single-character rules skip
					// PushParseState.
					fs.Seek(-1, SeekOrigin.Current);
				}
			}
			return result;
		}

		private bool PEGMatchAnyChar(Stream fs, StringBuilder sb)
		{
			// ALREADY doesn't need push state...
			bool result = false;
			if (EOF(fs) == false)
			{
				int c = fs.ReadByte();
				if (sb != null)
				{
					sb.Append((char)c);
				}
				result = true;
			}
			return result;
		}

		private bool PEGMatchCharRange(Stream fs, StringBuilder sb, char first, char second)
		{
			bool result = false;
			if (EOF(fs) == false)
			{
				int c = fs.ReadByte();
				if ((c >= first) && (c <= second))
				{
					if (sb != null)
					{
						sb.Append((char)c);
					}
					result = true;
				}
				else
				{
					fs.Seek(-1, SeekOrigin.Current);
				}
			}
			return result;
		}

		private bool PEGZeroOrMore(Stream fs, StringBuilder sb, PEGRuleDelegate rule)
		{
			return PEGRecurMtoN(fs, sb, rule, 0, -1);
		}

		private bool PEGOneOrMore(Stream fs, StringBuilder sb, PEGRuleDelegate rule)
		{
			return PEGRecurMtoN(fs, sb, rule, 1, -1);
		}

		private bool PEGZeroOrOne(Stream fs, StringBuilder sb, PEGRuleDelegate rule)
		{
			return PEGRecurMtoN(fs, sb, rule, 0, 1);
		}

		/// <summary>
		/// Repeats rule greedily; max &lt;= 0 means no upper limit.
		/// </summary>
		private bool PEGRecurMtoN(Stream fs, StringBuilder sb, PEGRuleDelegate rule, int min, int max)
		{
			PushParseState(fs, sb);
			bool result = false; // must have at least 1 if min > 1...

			int recur = 0;

			// The loop ends only when the rule fails or max is reached, so a repeated rule must
			// consume input whenever it succeeds.
			while (true == rule(fs, sb))
			{
				// Without an upper limit, counting stops once min is reached, since only recur >=
				// min is checked; e.g. ZeroOrOne (0, 1) counts the first match and stops there.
				if ((recur < min) || (max > 0))
				{
					++recur;
				}
				if ((max > 0) && (recur == max)) break;
			}
			if (recur >= min)
			{
				result = true;
			}
			PopParseState(result, fs, sb);
			return result;
		}
		
		//
		// All rule function pointers...
		//
		PEGRuleDelegate m_additional_result_rule;
		/// <summary>
		/// Rule methods are stored once as delegates in the constructor, because passing a method
		/// group to the combinators would create a new delegate on each call.
		/// </summary>
		PEGRuleDelegate m_eol_rule;
		PEGRuleDelegate m_comment_rule;
		PEGRuleDelegate m_any_not_cr_rule;
		PEGRuleDelegate m_ws_rule;
		PEGRuleDelegate m_cr_rule;
		PEGRuleDelegate m_sign_rule;
		PEGRuleDelegate m_exponent_rule;
		PEGRuleDelegate m_floating_point_rule;
		PEGRuleDelegate m_name_char_rule;
		PEGRuleDelegate m_number_char_rule;
		PEGRuleDelegate m_scalar_value_rule;
		PEGRuleDelegate m_row_of_values_rule;

		// pervasive...
		PEGRuleDelegate m_peg_match_any_char;
	}
}

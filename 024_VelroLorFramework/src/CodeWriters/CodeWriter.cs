/*
 * Builds indented text in an in-memory StringWriter, one line at a time. Each line starts with
 * LeadingText plus the current indent, added once per line through a line-in-progress flag, and
 * ends with TrailingText and an optional LineSeparator. Indents nest through a stack of saved
 * positions. BeginRepeat and EndRepeat bracket a list: items written with WriteSeparated each
 * carry the current separator, and EndRepeat deletes the one surplus separator so the list reads
 * "a, b, c" rather than "a, b, c, ".
 */
using System;
using System.Collections.Generic;
using System.IO;
using VelroLor.Framework.Application;
using VelroLor.Framework.DataStructures;
using VelroLor.Framework.Properties;

namespace VelroLor.Framework.CodeWriters
{
	public class CodeWriter : ICodeWriter, IDisposable
	{
		public enum SeparatorPosition{Before, After}

		/// <summary>
		/// Number of spaces the parameterless BeginIndent adds.
		/// </summary>
		private const int DEFAULT_INDENT = 3;

		private readonly StringWriter _stringWriter;
		private readonly Stack<int> _indentStack;
		/// <summary>
		/// Only grows, holding as many spaces as the widest indent used so far, so IndentSpace can
		/// always cut the current indent from it.
		/// </summary>
		private string _spacing;
		private Stack<Separator> _separatorStack;
		private bool _writingLine;

		public string LineSeparator { get; set; }
		public string LeadingText { get; set; }
		public string TrailingText { get; set; }
		public int Indent { get; private set; }
		private string IndentSpace => _spacing.Substring(0, Indent);
		public int Length => _stringWriter.GetStringBuilder().Length;

		public CodeWriter()
		{
			_stringWriter = new StringWriter();
			_spacing = string.Empty;
			Indent = 0;
			_indentStack = new Stack<int>();
			_separatorStack = null;
			_writingLine = false;
		}

		public void BeginIndent()
		{
			BeginIndent(DEFAULT_INDENT);
		}

		public void BeginIndent(int offset)
		{
			BeginIndentAt(Indent + offset);
		}

		public void BeginIndentAt(int position)
		{
			Guard.Condition(position < 0, nameof(position), "Indent position must be equal to or greater than 0.");
			// The previous indent is saved so EndIndent() restores it exactly, even after a jump
			// to an absolute column.
			_indentStack.Push(Indent);
			Indent = position;
			if(Indent > _spacing.Length)
			{
				_spacing += new string(' ', Indent - _spacing.Length);
			}
		}

		public void EndIndent()
		{
			// Unmatched calls are ignored instead of popping an empty stack.
			if (_indentStack.IsEmpty())
			{
				return;
			}
			Indent = _indentStack.Pop();
		}

		public void EndIndent(int offset)
		{
			// Discards the saved indent and moves back by offset from the current one; Pop throws
			// InvalidOperationException when nothing was begun.
			_indentStack.Pop();
			Indent -= offset;
		}

		[StringFormatMethod("format")]
		public void Write(string format, object arg0)
		{
			// Wrapping arg0 in an array routes the call to the params overload instead of back
			// into this one.
			Write(format, new[] { arg0 });
		}

		[StringFormatMethod("format")]
		public void Write(string format, params object[] arg)
		{
			Write(format, true, arg);
		}

		[StringFormatMethod("format")]
		public void Write(string format, bool withLineSeparator, params object[] arg)
		{
			// Only the first write on a line gets the leading text and indent; later writes
			// continue the same line.
			if(!_writingLine)
			{
				format = format.Insert(0, LeadingText + IndentSpace);
				_writingLine = true;
			}
			if(withLineSeparator)
			{
				format += LineSeparator;
			}
			_stringWriter.Write(format, arg);
		}

		public void WriteSeparated()
		{
			WriteSeparated(string.Empty);
		}

		[StringFormatMethod("format")]
		public void WriteSeparated(string format, object arg0)
		{
			WriteSeparated(format, new[] { arg0 });
		}

		[StringFormatMethod("format")]
		public void WriteSeparated(string format, params object[] arg)
		{
			// Needs an open BeginRepeat: the separator on top of the stack is attached before or
			// after this item's text.
			var separator = _separatorStack.Peek();
			switch(separator.Position)
			{
				case SeparatorPosition.Before:
					Write(separator.Text + format, arg);
					break;
				case SeparatorPosition.After:
					Write(format + separator.Text, arg);
					break;
			}
		}

		[StringFormatMethod("format")]
		public void WriteSeparatedItems(string format, IEnumerable<IConvertible> data, string separatorText, bool onSeparateLine)
		{
			WriteSeparatedItems(format, data, separatorText, onSeparateLine, SeparatorPosition.After);
		}

		[StringFormatMethod("format")]
		public void WriteSeparatedItems(string format, IEnumerable<IConvertible> data, string separatorText, bool onSeparateLine, SeparatorPosition position)
		{
			BeginRepeat(separatorText, position);
			foreach (var item in data)
			{
				// With ", " after each item, items 1, 2, 3 give "1, 2, 3, " and EndRepeat then
				// strips the trailing ", ".
				WriteSeparated(format, item);
				if (onSeparateLine)
				{
					WriteLine();
				}
			}
			EndRepeat();
		}

		public void WriteLine()
		{
			WriteLine(string.Empty);
		}

		[StringFormatMethod("format")]
		public void WriteLine(string format, object arg0)
		{
			WriteLine(format, new[] { arg0 });
		}

		[StringFormatMethod("format")]
		public void WriteLine(string format, params object[] arg)
		{
			WriteLine(format, true, arg);
		}

		[StringFormatMethod("format")]
		public void WriteLine(string format, bool withLineSeparator, params object[] arg)
		{
			if(!_writingLine)
			{
				format = format.Insert(0, LeadingText + IndentSpace);
			}
			format += TrailingText;
			if(withLineSeparator)
			{
				format += LineSeparator;
			}
			_stringWriter.WriteLine(format, arg);
			// Clearing the flag makes the next write start a new line with leading text and
			// indent.
			_writingLine = false;
		}

		public void WriteMultiLine(string text)
		{
			// Empty lines are dropped by the split, and each line goes through "{0}" so braces in
			// the text aren't read as format items.
			foreach(var line in text.Split(new []{ Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries))
			{
				WriteLine("{0}", line);
			}
		}

		public string CurrentSeparator => _separatorStack.Peek()?.Text;

		public void BeginRepeat(string separator)
		{
			BeginRepeat(separator, SeparatorPosition.After);
		}

		public void BeginRepeat(string separator, SeparatorPosition position)
		{
			if(_separatorStack == null)
			{
				_separatorStack = new Stack<Separator>();
			}
			// For After, the current length marks where the repeat starts, so EndRepeat never
			// deletes a separator written before it.
			var repeatSeparator = new Separator { Text = separator, Position = position, Index = Length };
			if(position == SeparatorPosition.Before)
			{
				// Records where the first separator will be written, so EndRepeat can remove the
				// separator written before the first item.
				repeatSeparator.Index = _writingLine ? Length : Length + (LeadingText + IndentSpace).Length;
			}            
			_separatorStack.Push(repeatSeparator);
		}

		public void EndRepeat()
		{
			var separator = _separatorStack.Pop();
			var builder = _stringWriter.GetStringBuilder();
			switch (separator.Position)
			{
				case SeparatorPosition.Before:
					// The first item's leading separator sits exactly at the recorded index.
					builder.Remove(separator.Index, separator.Text.Length);
					break;
				case SeparatorPosition.After:
					var text = builder.ToString();
					// The quick path removes a separator that ends the text; when LineSeparator or
					// line breaks follow it, the last occurrence at or after the start index is
					// removed instead.
					if(text.EndsWith(separator.Text) && builder.Length - separator.Text.Length >= separator.Index)
					{
						builder.Remove(builder.Length - separator.Text.Length, separator.Text.Length);
					}
					else
					{
						var startIdx = text.LastIndexOf(separator.Text, StringComparison.Ordinal);
						if(startIdx >= separator.Index)
						{
							builder.Remove(startIdx, separator.Text.Length);
						}
					}
					break;
			}			
		}

		public void Clear()
		{
			// Only the text is cleared; indent, separator stack and the line-in-progress flag keep
			// their state.
			_stringWriter.GetStringBuilder().Clear();
		}

		public override string ToString()
		{
			return _stringWriter.ToString();
		}

		public void Dispose()
		{
			_stringWriter.Dispose();
		}

		private class Separator
		{
			public string Text { get; set; }
			public SeparatorPosition Position { get; set; }
			public int Index { get; set; }
		}
	}
}

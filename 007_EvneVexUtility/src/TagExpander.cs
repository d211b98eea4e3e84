using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace EvneVex.Utility
{
	/// <summary>
	/// An object that can expand out tags into a text buffer.
	/// </summary>
	public class TagExpander
	{
		/// <summary>
		/// Gets or sets the expansion mapping.
		/// </summary>
		private Dictionary<string, ExpansionHandler> ExpansionMap { get; set; }

		/// <summary>
		/// Create a new TagExpander.
		/// </summary>
		public TagExpander()
		{
			this.ExpansionMap = new Dictionary<string, ExpansionHandler>();
		}

		/// <summary>
		/// Add an expansion tag.
		/// </summary>
		/// <param name="tag">The tag name to add.</param>
		/// <param name="state">The state to pass to the handler when invoked.</param>
		/// <param name="handler">The callback to invoke when the tag is expanded.</param>
		public void Add(string tag, Object state, Func<string, object, string> handler)
		{
			// Dictionary.Add throws on a duplicate tag, so each tag can be registered only once.
			this.ExpansionMap.Add(
				tag,
				new ExpansionHandler
				{
					State = state,
					Handler = handler
				});
		}

		/// <summary>
		/// Add an expansion tag.
		/// </summary>
		/// <param name="tag">The tag name to add.</param>
		/// <param name="handler">The callback to invoke when the tag is expanded.</param>
		public void Add(string tag, Func<string, string> handler)
		{
			this.ExpansionMap.Add(
				tag,
				new ExpansionHandler
				{
					State = null,
					Handler = (string tagValue, object state) => handler(tagValue),
				});
		}

		/// <summary>
		/// Expand all the known tags within the specified string.
		/// </summary>
		/// <param name="inputText">The string containing the tags to expand.</param>
		/// <returns>The expanded text.</returns>
		public string Expand(string inputText)
		{
			// With no tags the pattern is empty and matches everywhere with empty text; the
			// callback then returns it unchanged, so the output equals the input.
			StringBuilder pattern = new StringBuilder();

			foreach (var tag in this.ExpansionMap.Keys)
			{
				if (0 < pattern.Length)
				{
					pattern.Append('|');
				}

				// Each tag is inserted unescaped, both as a group name and as the pattern, so it
				// must be a valid regex group name. For example, "Name" matches "$Name$".
				pattern.AppendFormat("(\\$(?<{0}>{0})\\$)", tag);
			}

			return Regex.Replace(inputText, pattern.ToString(), (match) =>
			{
				// The first tag whose group succeeded wins; because of IgnoreCase, "$name$" also
				// expands the tag "Name".
				foreach (string tag in this.ExpansionMap.Keys)
				{
					if (match.Groups[tag].Success)
					{
						var expansionHandler = this.ExpansionMap[tag];
						// The handler receives the text as written in the input, which can differ
						// in case from the registered tag.
						return expansionHandler.Handler(match.Groups[tag].Value, expansionHandler.State);
					}
				}

				return match.Value;
			}, RegexOptions.IgnoreCase | RegexOptions.Multiline);
		}

		private class ExpansionHandler
		{
			/// <summary>
			/// Gets or sets the state to pass to the handler when invoked.
			/// </summary>
			internal Object State { get; set; }

			/// <summary>
			/// Gets or sets the callback to invoke when the tag is expanded.
			/// </summary>
			internal Func<string, object, string> Handler { get; set; }
		}
	}
}

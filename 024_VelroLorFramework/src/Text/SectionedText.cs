using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VelroLor.Framework.Text
{
	/// <summary>
	/// A script kept as separate sections; written out, the sections are joined by the separator
	/// (e.g. "GO" lines), so each section can also be executed on its own.
	/// </summary>
	[Serializable]
	public class SectionedText : IDisposable
	{
		private readonly List<string> _sections = new List<string>();

		public SectionedText(string separator)
		{
			Separator = separator;
		}

		public string Separator { get; }

		public IEnumerable<string> Sections => _sections;

		/// <summary>
		/// The sections with the separator between each two of them.
		/// </summary>
		public IEnumerable<string> SectionsWithSeparator => _sections.SelectMany((section, index) => index == 0 ? new[] { section } : new[] { Separator, section });

		public bool IsEmpty => _sections.All(string.IsNullOrWhiteSpace);

		public void AddSection(string section)
		{
			_sections.Add(section);
		}

		public void Write(string filePath)
		{
			File.WriteAllText(filePath, ToString());
		}

		public override string ToString() => string.Concat(SectionsWithSeparator);

		public void Dispose()
		{
			_sections.Clear();
		}
	}
}

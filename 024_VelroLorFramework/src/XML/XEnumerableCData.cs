using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;

namespace VelroLor.Framework.XML
{
	/// <summary>
	/// CDATA content written from a sequence of strings while the document is saved, so a large
	/// text (e.g. in an XStreamingElement) is never built up in memory as a whole.
	/// </summary>
	public class XEnumerableCData : XCData
	{
		private readonly IEnumerable<string> _values;

		public XEnumerableCData(IEnumerable<string> values)
			: base(string.Empty)
		{
			_values = values;
		}

		public override void WriteTo(XmlWriter writer)
		{
			foreach (var value in _values)
			{
				writer.WriteCData(value);
			}
		}
	}
}

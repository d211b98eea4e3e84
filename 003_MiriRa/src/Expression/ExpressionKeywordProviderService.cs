/*
 * Supplies a fixed list of time-unit keywords for expressions. The list is built once in the
 * constructor, and the private setter keeps it from being replaced afterwards.
 */
using System.Collections.Generic;

namespace MiriRa.Expression
{
	public class ExpressionKeywordProviderService : IExpressionKeywordProviderService
	{
		public IEnumerable<string> Keywords { get; private set; }

		public ExpressionKeywordProviderService()
		{
			InitializeKeywords();
		}

		private void InitializeKeywords()
		{
			Keywords =
				new List<string>()
				{
					"Days",
					"Months",
					"Years",
					"Hours",
					"Minutes",
					"Seconds",
					"Milliseconds"
				};
		}
	}
}

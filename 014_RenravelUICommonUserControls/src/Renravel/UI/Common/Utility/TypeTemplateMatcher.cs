using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Renravel.Common;
using Renravel.Common.Extension;

namespace Renravel.UI.Common.Utility
{
	/// <summary>Defines a default <see cref="IDataTemplateMatcher" /> implementation where the <see cref="DataTemplate" /> is determined by the <see cref="System.Type" />.</summary>
	public class TypeTemplateMatcher : IDataTemplateMatcher
	{
		#region Properties

		/// <summary>The <see cref="System.Type" /> to evaluate.</summary>
		public Type DataType { get; set; }

		/// <summary>The <see cref="DataTemplate" /> to use when the item is the <see cref="DataType" />.</summary>
		public DataTemplate Template { get; set; }
		#endregion


		#region Methods

		/// <summary>Determines whether the specified item is of the specified <see cref="System.Type" />.</summary>
		/// <param name="item">The item that is being checked for a match.</param>
		/// <returns><see langword="true" /> if the item is of the indicated type ; otherwise, false.</returns>
		/// <exception cref="Exception">An error occurred.</exception>
		public virtual bool Matches(object item)
		{
			try
			{
				// IsInstanceOfType also accepts derived types and interface implementations. A
				// null item returns false before DataType is used, but a null DataType throws
				// here.
				return (item != null) && (DataType.IsInstanceOfType(item));
			}
			catch (Exception ex)
			{
				// The type name is read through Try so that a null DataType cannot raise a second
				// exception while the first is being logged.
				var dataTypeName = ExceptionLogger.Try(() => DataType.Name);
				ExceptionLogger.LogException(ex, "determining whether the specified object is an instance of {0}", dataTypeName);
				throw;
			}
		}
		#endregion
	}
}

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Renravel.Common;
using Renravel.Common.Extension;

namespace Renravel.UI.Common.Utility
{
	/// <summary>Defines a <see cref="IDataTemplateMatcher" /> implementation whose <see cref="DataTemplate" /> is used when the selected value is equal to the <see cref="EnumValue" />.</summary>
	public sealed class EnumTemplateMatcher : IDataTemplateMatcher
	{
		#region Properties

		/// <summary>The <see cref="System.Enum" /> value to compare to the selected item <see cref="object" />.</summary>
		public System.Enum EnumValue { get; set; }

		/// <summary>The <see cref="DataTemplate" /> to use when the selected item <see cref="object" /> is equal to the <see cref="EnumValue" />.</summary>
		public DataTemplate Template { get; set; }

		/// <summary>If not null, specifies an exposed <i>System.Enum</i> property name of the <i>object</i> instance that compared to <see cref="EnumValue" />.</summary>
		public string PropertyName { get; set; }
		#endregion


		#region Methods

		/// <summary>Determines whether the specified item, or its <see cref="PropertyName" /> property, is equal to the <see cref="EnumValue" />.</summary>
		/// <param name="item">The item that is being checked for a match.</param>
		/// <returns><see langword="true" /> if the item is the same as <see cref="EnumValue" /> ; otherwise, false.</returns>
		/// <exception cref="Exception">An error occurred.</exception>
		public bool Matches(object item)
		{
			try
			{
				if (item != null)
				{
					// With PropertyName set, the named property of the item is compared instead of
					// the item itself. Object.Equals compares the boxed enum values, so a value
					// from a different enum type never matches, even when the underlying number is
					// the same.
					return (PropertyName != null)
						? Equals(EnumValue, item.PropertyValue<object>(PropertyName))
						: Equals(EnumValue, item);
				}
				// A null item never matches, even when EnumValue is also null.
				return false;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "determining whether the specified object is valid.");
				throw;
			}
		}
		#endregion
	}
}

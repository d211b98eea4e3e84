using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Renravel.Common;
using Renravel.Common.Extension;
using Renravel.UI.Common.UserControls;

namespace Renravel.UI.Common.Utility
{
	/// <summary>Defines a <see cref="DataTemplateSelector" /> implementation where the collection of <see cref="IDataTemplateMatcher" /> <see cref="Templates" /> is used to determine the selected <see cref="DataTemplate" />.</summary>
	[ContentProperty("Templates")]
	public class MatchingTemplateSelector : DataTemplateSelector
	{
		#region Fields

		/// <summary>The collection of <see cref="IDataTemplateMatcher" /> that is evaluated in order.</summary>
		private readonly Collection<IDataTemplateMatcher> _templates;

		private DataTemplate _defaultTemplate;
		#endregion


		#region Constructors

		/// <summary>Initializes a new instance of the <see cref="MatchingTemplateSelector" /> class.</summary>
		public MatchingTemplateSelector()
		{
			_templates = new Collection<IDataTemplateMatcher>();
		}
		#endregion


		#region Properties

		/// <summary>Gets or sets the <see cref="DataTemplate" /> that is used when an object does not match any <see cref="IDataTemplateMatcher" /> in the <see cref="Templates" /> collection.</summary>
		public DataTemplate DefaultTemplate
		{
			get { return _defaultTemplate; }
			set { _defaultTemplate = value; }
		}

		/// <summary>Gets the collection of <see cref="IDataTemplateMatcher" />.</summary>
		public Collection<IDataTemplateMatcher> Templates { get { return _templates; } }
		#endregion


		#region Methods

		/// <summary>Gets the <see cref="DataTemplate" /> from the <see cref="Templates" /> collection that corresponds to the data <see cref="object" /> as determined by <see cref="IDataTemplateMatcher.Matches" />.</summary>
		/// <param name="item">The data content.</param>
		/// <param name="container">The iteam selector's container.</param>
		/// <returns>
		/// The <see cref="DataTemplate" /> to use.
		/// </returns>
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			// Matchers are tried in collection order and the first match wins, so a general
			// matcher placed earlier hides more specific ones after it.
			foreach (var template in _templates)
				if (template.Matches(item))
					return template.Template;

			// When nothing matches, or the collection is empty, the result is the default
			// template, which may be null.
			return DefaultTemplate;
		}
		#endregion
	}
}

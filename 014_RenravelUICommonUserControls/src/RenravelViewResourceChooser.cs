/*
 * Declares a templated WPF control that holds, as dependency properties, a set of theme resources
 * and the identifier of the chosen one. It adds no logic of its own, and its template is declared
 * to contain a Canvas named PART_HostCanvas.
 */
using Renravel.Common.Identifiers;
using MiriRa.Project;
using MiriRa.View;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Renravel.UI.Common.UserControls
{

	/// <summary>
	/// The ViewResourceChooser widget
	/// </summary>
	[TemplatePart(Name = "PART_HostCanvas", Type = typeof(Canvas))]
	public class RenravelViewResourceChooser : Control
	{
		#region Constructors
		/// <summary>
		/// Create an instance of a RenravelViewResourceChooser.
		/// </summary>
		public RenravelViewResourceChooser()
			: base()
		{
		}
		#endregion

		#region Properties
		/// <summary>
		/// Property: AvailableResources
		/// </summary>
		public static readonly DependencyProperty AvailableResourcesProperty = DependencyProperty.Register("AvailableResources", typeof(IEnumerable<ThemeResource>), typeof(RenravelViewResourceChooser), new FrameworkPropertyMetadata(null));
		/// <summary>
		/// Both dependency properties default to null.
		/// </summary>
		public IEnumerable<ThemeResource> AvailableResources
		{
			get { return (IEnumerable<ThemeResource>)GetValue(AvailableResourcesProperty); }
			set { SetValue(AvailableResourcesProperty, value); }
		}

		/// <summary>
		/// Property: SelectedResource
		/// </summary>
		public static readonly DependencyProperty SelectedResourceProperty = DependencyProperty.Register("SelectedResource", typeof(Identifier), typeof(RenravelViewResourceChooser), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		/// <summary>
		/// This property binds two-way by default, so a binding on it writes the chosen identifier
		/// back to its source without setting Mode explicitly.
		/// </summary>
		public Identifier SelectedResource
		{
			get { return (Identifier)GetValue(SelectedResourceProperty); }
			set { SetValue(SelectedResourceProperty, value); }
		}
		#endregion
	}

}

using Renravel.Common.Attribute;
using Renravel.Common;

namespace MiriRa.View
{
	#region Interface: IViewElementUiActionProvider

	/// <summary>
	/// Provides a container for defining the available UI actions for a <see cref="IViewElementDefinition"/>
	/// or <see cref="IViewElementPackDefinition"/>
	/// </summary>
	[ModelTypeAssociation(ModelType.ViewElement)]
	public interface IViewElementUiActionProvider
	{
		#region Public Properties

		/// <summary>
		/// Gets and sets the Ui actions.
		/// </summary>
		ViewElementUiActionCollection UiActions { get; set; }

		/// <summary>
		/// Gets the number of UI actions.
		/// </summary>
		int UiActionsCount { get; }
		
		#endregion
	}

	#endregion
}

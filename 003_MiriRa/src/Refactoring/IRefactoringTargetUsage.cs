using System.ComponentModel;

using MiriRa.Common;

namespace MiriRa.Refactoring
{
	/// <summary>
	/// Defines the contract of a refactoring target usage.
	/// </summary>
	public interface IRefactoringTargetUsage : INotifyPropertyChanged
	{
		#region Public Properties

		/// <summary>
		/// Gets the target model definition.
		/// </summary>
		IModelDefinition TargetModelDefinition { get; }

		/// <summary>
		/// Gets the target model definition resource.
		/// </summary>
		IModelDefinitionResource TargetModelDefinitionResource { get; }

		/// <summary>
		/// Gets the usage.
		/// </summary>
		IFoundUsage Usage { get; }

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Gets a value indicating whether this refactoring target is actionable.
		/// </summary>
		/// <returns>A value indicating whether this refactoring target is actionable.</returns>
		bool IsActionable();

		#endregion Public Methods
	}
}

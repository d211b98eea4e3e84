using Renravel.Common;
using Renravel.Common.Attribute;

namespace MiriRa.Refactoring
{
	/// <summary>
	/// Defines the contract of a usage.
	/// </summary>
	public interface IFoundUsage
	{
		#region Public Properties

		/// <summary>
		/// Gets the display name.
		/// </summary>
		string DisplayName { get; }

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="IFoundUsage" /> is passive.
		/// </summary>
		/// <remarks>
		/// See <see cref="IRefactoringWindowViewModel.AddPassiveReferences"/> for more information.
		/// </remarks>
		bool IsPassive { get; set; }

		/// <summary>
		/// Gets the usage location.
		/// </summary>
		[NotNull]
		IUsageLocation UsageLocation { get; }

		/// <summary>
		/// Gets the usage type.
		/// </summary>
		UsageType UsageType { get; }

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Accepts the specified usage visitor.
		/// </summary>
		/// <param name="usageVisitor">The usage visitor.</param>
		void Accept(IUsageVisitor usageVisitor);

		#endregion Public Methods
	}

	/// <summary>
	/// Defines the contract of a typed usage.
	/// </summary>
	/// <typeparam name="TUsageVisitor">Used type of visitor.</typeparam>
	public interface IFoundUsage<in TUsageVisitor> : IFoundUsage where TUsageVisitor : IUsageVisitor
	{
		#region Public Methods

		/// <summary>
		/// Accepts a visitor.
		/// </summary>
		/// <param name="visitor">The visitor.</param>
		void Accept(TUsageVisitor visitor);

		#endregion Public Methods
	}
}

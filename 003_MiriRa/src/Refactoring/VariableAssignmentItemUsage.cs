#region Namespace Imports

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Collection;
using Renravel.Common.Utility;
using MiriRa.Entity;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using MiriRa.View;

#endregion

namespace MiriRa.Refactoring
{
	/// <summary>
	/// A variable assignment item usage.
	/// </summary>
	public class VariableAssignmentItemUsage : IFoundUsage<IMemberUsageVisitor>, IFoundUsage, IFoundUsage<IEnumUsageVisitor>, IFoundUsage<IParameterUsageVisitor>, IFoundUsage<IEntityUsageVisitor>
	{
		#region Fields

		private readonly OrderedHashSet<IFoundUsage> nameUsages;
		private readonly IUsageLocation usageLocation;
		private readonly UsageType usageType;
		private readonly OrderedHashSet<IFoundUsage> valueUsages;
		private readonly VariableAssignmentItem variableAssignmentItem;

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets a value indicating whether this instance is passive.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is passive; otherwise, <c>false</c>.
		/// </value>
		public bool IsPassive { get; set; }

		/// <summary>
		/// Gets the type of the usage.
		/// </summary>
		/// <value>
		/// The type of the usage.
		/// </value>
		public UsageType UsageType { get { return this.usageType; } }

		/// <summary>
		/// Gets the name usages.
		/// </summary>
		/// <value>
		/// The usages.
		/// </value>
		public ReadOnlyCollection<IFoundUsage> NameUsages { get { return nameUsages.ToReadOnlyCollection(); } }

		/// <summary>
		/// Gets the value usages.
		/// </summary>
		/// <value>
		/// The usages.
		/// </value>
		public ReadOnlyCollection<IFoundUsage> ValueUsages { get { return valueUsages.ToReadOnlyCollection(); } }

		/// <summary>
		/// Gets the variable assignment item.
		/// </summary>
		/// <value>
		/// The variable assignment item.
		/// </value>
		public VariableAssignmentItem VariableAssignmentItem { get { return this.variableAssignmentItem; } }

		/// <summary>
		/// Gets the usage location.
		/// </summary>
		/// <value>
		/// The usage location.
		/// </value>
		public IUsageLocation UsageLocation { get { return this.usageLocation; } }

		/// <summary>
		/// Gets the display name.
		/// </summary>
		/// <value>
		/// The display name.
		/// </value>
		public string DisplayName { get { return string.Format("{0} = {1}", this.VariableAssignmentItem.Name, this.VariableAssignmentItem.Value); } }

		#endregion

		#region Methods

		/// <summary>
		/// 	<para>Initializes a new instance of the <see cref="VariableAssignmentItemUsage"/> class.</para>
		/// </summary>
		/// <param name="variableAssignmentItem">The variable assignment item.</param>
		/// <param name="usageLocation">The usage location.</param>
		/// <param name="usageType">Type of the usage.</param>
		public VariableAssignmentItemUsage([NotNull] VariableAssignmentItem variableAssignmentItem, [NotNull] IUsageLocation usageLocation, UsageType usageType)
		{
			Guard.NullArgument(variableAssignmentItem, "variableAssignmentItem");
			Guard.NullArgument(usageLocation, "usageLocation");

			this.variableAssignmentItem = variableAssignmentItem;
			this.usageLocation = usageLocation;
			this.usageType = usageType;
			// Ordered hash sets keep usages in insertion order and drop duplicates, so a usage
			// added twice is visited only once.
			this.nameUsages = new OrderedHashSet<IFoundUsage>();
			this.valueUsages = new OrderedHashSet<IFoundUsage>();
		}

		/// <summary>
		/// Accepts the specified usage visitor.
		/// </summary>
		/// <param name="usageVisitor">The usage visitor.</param>
		void IFoundUsage.Accept(IUsageVisitor usageVisitor)
		{
			try
			{
				// Each cast yields null for interfaces the visitor does not implement, and the
				// typed Accept overloads skip null, so a visitor implementing several interfaces
				// is visited once per interface.
				this.Accept(usageVisitor as IMemberUsageVisitor);
				this.Accept(usageVisitor as IEnumUsageVisitor);
				this.Accept(usageVisitor as IParameterUsageVisitor);
				// IViewUsageVisitor is not among the IFoundUsage interfaces declared on this
				// class, yet it is still dispatched here through its own Accept overload.
				this.Accept(usageVisitor as IViewUsageVisitor);
				this.Accept(usageVisitor as IViewElementContainerNodeUsageVisitor);
				this.Accept(usageVisitor as IEntityUsageVisitor);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "accepting visitor [{0}]", usageVisitor);
				throw;
			}
		}

		/// <summary>
		/// Accepts the specified visitor.
		/// </summary>
		/// <param name="visitor">The visitor.</param>
		public void Accept(IMemberUsageVisitor visitor)
		{
			try
			{
				if (visitor != null)
					visitor.Visit(this);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "accepting visitor [{0}]", visitor);
				throw;
			}
		}

		/// <summary>
		/// Accepts the specified visitor.
		/// </summary>
		/// <param name="visitor">The visitor.</param>
		public void Accept(IEnumUsageVisitor visitor)
		{
			try
			{
				if (visitor != null)
					visitor.Visit(this);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "visiting {0}", this);
				throw;
			}
		}

		/// <summary>
		/// Accepts the specified visitor.
		/// </summary>
		/// <param name="visitor">The visitor.</param>
		public void Accept(IParameterUsageVisitor visitor)
		{
			try
			{
				if (visitor != null)
					visitor.Visit(this);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "visiting {0}", this);
				throw;
			}
		}

		/// <summary>
		/// Accepts the specified visitor.
		/// </summary>
		/// <param name="visitor">The visitor.</param>
		public void Accept(IEntityUsageVisitor visitor)
		{
			try
			{
				if (visitor != null)
					visitor.Visit(this);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "accepting the visitor [{0}]", visitor);
				throw;
			}
		}

		/// <summary>
		/// Accepts the specified visitor.
		/// </summary>
		/// <param name="visitor">The visitor.</param>
		public void Accept(IViewUsageVisitor visitor)
		{
			try
			{
				if (visitor != null)
					visitor.Visit(this);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "accepting the visitor [{0}]", visitor);
				throw;
			}
		}

		/// <summary>
		/// Accepts the specified visitor.
		/// </summary>
		/// <param name="visitor">The visitor.</param>
		public void Accept(IViewElementContainerNodeUsageVisitor visitor)
		{
			try
			{
				if (visitor != null)
					visitor.Visit(this);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "accepting the visitor [{0}]", visitor);
				throw;
			}
		}

		/// <summary>
		/// Adds usages for the variable's name to this instance.
		/// </summary>
		/// <param name="memberUsages">New usages.</param>
		public void AddNameUsages(IEnumerable<IFoundUsage> memberUsages)
		{
			try
			{
				// An empty or null sequence is rejected rather than ignored, so callers must only
				// add when usages were found.
				Guard.EmptyArgument(memberUsages, "memberUsages");

				this.nameUsages.AddRange(memberUsages);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "adding name usages for to [{0}]", this);
				throw;
			}
		}

		/// <summary>
		/// Adds usages for the variable's value to this instance.
		/// </summary>
		/// <param name="memberUsages">New usages.</param>
		public void AddValueUsages(IEnumerable<IFoundUsage> memberUsages)
		{
			try
			{
				Guard.EmptyArgument(memberUsages, "memberUsages");

				this.valueUsages.AddRange(memberUsages);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "adding value usages to [{0}]", this);
				throw;
			}
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			return string.Format("VariableAssignmentItem: {0}, UsageLocation: {1}", this.VariableAssignmentItem, this.UsageLocation);
		}

		#endregion
	}
}

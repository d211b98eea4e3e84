namespace MiriRa.Refactoring 
{
	using System;

	using Renravel.Common;
	using Renravel.Common.Attribute;
	using Renravel.Common.Utility;
	using MiriRa.WebService;

	/// <summary>
	/// A class that represents a uses of a service process definition.
	/// </summary>
	public class ServiceProcessUsage : IFoundUsage<IServiceProcessUsageVisitor>
	{
		#region Private Members...

		/// <summary>
		/// The only state that can change after construction; the other members have private
		/// setters used by the constructor alone.
		/// </summary>
		private bool isPassive;
		private IServiceProcessDefinition serviceProcessDefinition;
		private IUsageLocation usageLocation;
		private UsageType usageType;

		#endregion

		#region Public Properties...

		/// <summary>
		/// Gets the display name of the usage.
		/// </summary>
		/// <value>
		/// The display name.
		/// </value>
		public string DisplayName
		{
			get
			{
				// Throws if the definition is null, which the constructor prevents since the
				// setter is private.
				return this.ServiceProcessDefinition.QualifiedName;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is passive.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is passive; otherwise, <c>false</c>.
		/// </value>
		public bool IsPassive
		{
			get
			{
				return this.isPassive;
			}

			set
			{
				this.isPassive = value;
			}
		}

		/// <summary>
		/// Gets the service process definition.
		/// </summary>
		/// <value>
		/// The service process definition.
		/// </value>
		public IServiceProcessDefinition ServiceProcessDefinition
		{
			get
			{
				return this.serviceProcessDefinition;
			}

			private set
			{
				this.serviceProcessDefinition = value;
			}
		}

		/// <summary>
		/// Gets the usage location.
		/// </summary>
		/// <value>
		/// The usage location.
		/// </value>
		public IUsageLocation UsageLocation
		{
			get
			{
				return this.usageLocation;
			}

			private set
			{
				this.usageLocation = value;
			}
		}

		/// <summary>
		/// Gets the type of the usage.
		/// </summary>
		/// <value>
		/// The type of the usage.
		/// </value>
		public UsageType UsageType
		{
			get
			{
				return this.usageType;
			}

			private set
			{
				this.usageType = value;
			}
		}

		#endregion

		#region Public Methods...

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceProcessUsage"/> class.
		/// </summary>
		/// <param name="serviceProcessDefinition">The service process definition.</param>
		/// <param name="usageLocation">The usage location.</param>
		/// <param name="usageType">Type of the usage.</param>
		public ServiceProcessUsage([NotNull] IServiceProcessDefinition serviceProcessDefinition, IUsageLocation usageLocation, UsageType usageType)
		{
			Guard.NullArgument(serviceProcessDefinition, nameof(serviceProcessDefinition));
			this.ServiceProcessDefinition = serviceProcessDefinition;
			// The location is not checked for null, unlike the definition, so ToString may print
			// an empty location.
			this.UsageLocation = usageLocation;
			this.UsageType = usageType;
		}

		/// <summary>
		/// Accepts the specified visitor.
		/// </summary>
		/// <param name="visitor">The visitor.</param>
		public void Accept(IServiceProcessUsageVisitor visitor)
		{
			try
			{
				// A null visitor causes an exception here, which is logged and rethrown.
				visitor.Visit(this);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "accepting the visitor [{0}]", visitor);
				throw;
			}
		}

		/// <summary>
		/// Accepts the specified visitor.
		/// </summary>
		/// <param name="usageVisitor">The usage visitor.</param>
		void IFoundUsage.Accept(IUsageVisitor usageVisitor)
		{
			try
			{
				// The cast throws for any other visitor kind; the failure is logged and rethrown.
				this.Accept((IServiceProcessUsageVisitor) usageVisitor);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "accepting the visitor [{0}]", usageVisitor);
				throw;
			}
		}

		#endregion

		#region Object Overrides...

		/// <summary>
		/// Converts this instance to a <see cref="System.String" />.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String" /> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			// Reads DisplayName, so this relies on the definition being set.
			return string.Format("DisplayName: {0}, ServiceProcessDefinition: {1}, UsageLocation: {2}", this.DisplayName, this.ServiceProcessDefinition, this.UsageLocation);
		}

		#endregion
	}
}

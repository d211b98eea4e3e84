/*
 * Defines the usage location types: each wraps the model element where a usage was found, tags it
 * with a UsageLocationType through the base constructor, and gives a ModelDefinition and a
 * readable DisplayName. A definition such as an entity or query service is its own
 * ModelDefinition, while a property, event or parameter reports its Owner instead. Each class
 * passes itself to the matching Visit overload of an IUsageLocationVisitor, so callers handle
 * every kind through double dispatch. Any exception from a visit is logged with the visitor and
 * location and then rethrown unchanged. Most ToString overrides append DisplayName to the base
 * text.
 */
using System;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.ExternalService;
using MiriRa.Process;
using MiriRa.QueryService;
using MiriRa.TypeDefinition;
using MiriRa.View;
using MiriRa.WebService;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Marks a data transfer definition itself as the place of a usage, so its ModelDefinition and
    /// Location are the same object.
    /// </summary>
    public class DataTransferDefinitionUsageLocation : UsageLocation<IDataTransferDefinition>
	{
		public override IModelDefinition ModelDefinition
		{
			get { return Location; }
		}

		public override string DisplayName
		{
			get { return Location.Name; }
		}


        public DataTransferDefinitionUsageLocation([NotNull] IDataTransferDefinition location)
			: base(UsageLocationType.DataTransferDefinition, location)
		{
		}

		/// <summary>
		/// The bare throw keeps the original stack trace after logging, so the caller still sees
		/// where the visitor failed; every Accept below follows this same pattern.
		/// </summary>
		public override void Accept(IUsageLocationVisitor usageLocationVisitor)
		{
			try
			{
                usageLocationVisitor.Visit(this);
			}
			catch (Exception e)
			{
                ExceptionLogger.LogException(e, "[{0}] visiting [{1}]", usageLocationVisitor, this);
				throw;
			}
		}

		public override string ToString()
		{
			// The result is the base description followed by the name, for example "<base text>,
			// DisplayName: Customer" for a definition named Customer.
			return String.Format("{0}, DisplayName: {1}", base.ToString(), DisplayName);
		}
	}

    /// <summary>
    /// Marks an entity definition itself as the place of a usage; the name shown is the entity's
    /// Name.
    /// </summary>
    public class EntityDefinitionUsageLocation : UsageLocation<IEntityDefinition>
	{
		public override IModelDefinition ModelDefinition
		{
			get { return Location; }
		}

		public override string DisplayName
		{
			get { return Location.Name; }
		}

        public EntityDefinitionUsageLocation([NotNull] IEntityDefinition location)
			: base(UsageLocationType.EntityDefinition, location)
		{
		}

		public override void Accept(IUsageLocationVisitor usageLocationVisitor)
		{
			try
			{
                usageLocationVisitor.Visit(this);
			}
			catch (Exception e)
			{
                ExceptionLogger.LogException(e, "[{0}] visiting [{1}]", usageLocationVisitor, this);
				throw;
			}
		}

		public override string ToString()
		{
			return String.Format("{0}, DisplayName: {1}", base.ToString(), DisplayName);
		}
	}

    /// <summary>
    /// Marks an external process definition as the place of a usage; unlike entity and data
    /// transfer locations it shows the definition's DisplayName rather than its Name.
    /// </summary>
    public class ExternalProcessDefinitionUsageLocation : UsageLocation<IExternalProcessDefinition>
    {
	    public override IModelDefinition ModelDefinition
	    {
		    get { return Location; }
	    }

	    public override string DisplayName
	    {
		    get { return Location.DisplayName; }
	    }

	    public ExternalProcessDefinitionUsageLocation(IExternalProcessDefinition location) : base(UsageLocationType.ExternalProcessDefinition, location) { }

	    public override void Accept(IUsageLocationVisitor usageLocationVisitor)
	    {
		    try
		    {
			    usageLocationVisitor.Visit(this);
		    }
		    catch (Exception e)
		    {
			    ExceptionLogger.LogException(e, "[{0}] visiting [{1}]", usageLocationVisitor, this);
			    throw;
		    }
		}

	    public override string ToString()
	    {
		    return String.Format("{0}, DisplayName: {1}", base.ToString(), DisplayName);
	    }
    }

    /// <summary>
    /// Locates a usage in a parameter of an external process; the location is grouped under the
    /// process that owns the parameter.
    /// </summary>
    public class ExternalProcessParameterUsageLocation : UsageLocation<ExternalProcessParameter>
    {
	    public override IModelDefinition ModelDefinition
	    {
		    // The parameter is not a model definition, so its Owner is reported; DisplayName
		    // relies on that Owner to name the process.
		    get { return Location.Owner; }
	    }

	    public override string DisplayName
	    {
		    // For a parameter named Id on a process shown as Import, this yields "Parameter Id on
		    // Import".
		    get { return "Parameter " + ExternalProcessParameter.Name + " on " + ModelDefinition.DisplayName; }
	    }

	    /// <summary>
	    /// Holds the same object as Location, kept under its concrete type for visitors and
	    /// DisplayName.
	    /// </summary>
	    public ExternalProcessParameter ExternalProcessParameter { get; set; }

        public ExternalProcessParameterUsageLocation([NotNull] ExternalProcessParameter externalProcessParameter) : base(UsageLocationType.ExternalProcessParameter, externalProcessParameter)
	    {
		    // This check runs after the base constructor has already received the argument.
		    Guard.Null(externalProcessParameter);
		    ExternalProcessParameter = externalProcessParameter;
	    }

        public override void Accept([NotNull] IUsageLocationVisitor usageLocationVisitor)
	    {
		    try
		    {
			    // The check sits inside the try, so a null visitor is logged like any visitor
			    // failure before the exception propagates.
			    Guard.NullArgument(usageLocationVisitor, "usageLocationVisitor");
			    usageLocationVisitor.Visit(this);
		    }
		    catch (Exception e)
		    {
			    ExceptionLogger.LogException(e, "[{0}] visiting [{1}]", usageLocationVisitor, this);
			    throw;
		    }
	    }

	    public override string ToString()
	    {
		    return String.Format("{0}, DisplayName: {1}", base.ToString(), DisplayName);
	    }
    }

	/// <summary>
	/// Locates a usage in an external reference resource, which is a resource rather than a model
	/// definition, so the location carries its owning reference definition alongside it.
	/// </summary>
	public class ExternalReferenceResourceUsageLocation : UsageLocation<IExternalReferenceResource>
	{
		public override IModelDefinition ModelDefinition
		{
			// A resource has no model definition of its own; code reading this property must allow
			// for null and use ModelDefinitionResource instead.
			get { return null; }
		}

		public override IModelDefinitionResource ModelDefinitionResource
		{
			// Exposes the resource through the resource-level property that the other location
			// kinds do not override.
			get { return Location; }
		}

		public override string DisplayName
		{
			get { return Location.Name; }
		}

		/// <summary>
		/// The external reference definition the resource belongs to, supplied by the constructor.
		/// </summary>
		public IExternalReferenceDefinition ExternalReferenceDefinition { get; set; }

		public ExternalReferenceResourceUsageLocation([NotNull] IExternalReferenceResource location, [NotNull] IExternalReferenceDefinition externalReferenceDefinition)
			: base(UsageLocationType.ExternalReferenceResource, location)
		{
			ExternalReferenceDefinition = externalReferenceDefinition;
		}

		public override void Accept(IUsageLocationVisitor usageLocationVisitor)
		{
			try
			{
                usageLocationVisitor.Visit(this);
			}
			catch (Exception e)
			{
                ExceptionLogger.LogException(e, "[{0}] visiting [{1}]", usageLocationVisitor, this);
				throw;
			}
		}

		public override string ToString()
		{
			return String.Format("{0}, DisplayName: {1}", base.ToString(), DisplayName);
		}
	}

	/// <summary>
	/// Marks an external reference definition itself as the place of a usage.
	/// </summary>
	public class ExternalReferenceUsageLocation : UsageLocation<IExternalReferenceDefinition>
	{
		public override IModelDefinition ModelDefinition
		{
			get { return Location; }
		}

		public override string DisplayName
		{
			get { return Location.Name; }
		}

        public ExternalReferenceUsageLocation([NotNull] IExternalReferenceDefinition location)
			: base(UsageLocationType.ExternalReferenceDefinition, location)
		{
		}

		public override void Accept(IUsageLocationVisitor usageLocationVisitor)
		{
			try
			{
                usageLocationVisitor.Visit(this);
			}
			catch (Exception e)
			{
                ExceptionLogger.LogException(e, "[{0}] visiting [{1}]", usageLocationVisitor, this);
				throw;
			}
		}

		public override string ToString()
		{
			return String.Format("{0}, DisplayName: {1}", base.ToString(), DisplayName);
		}
	}

    /// <summary>
    /// Locates a usage in an entity property, tagged as UsageLocationType.ModelProperty; the owning
    /// definition stands as ModelDefinition while DisplayName shows only the property name.
    /// </summary>
    public class PropertyUsageLocation : UsageLocation<EntityDefinitionProperty>
	{
		public override IModelDefinition ModelDefinition
		{
			get { return Location.Owner; }
		}

		public override string DisplayName
		{
			get { return Location.Name; }
		}

        public PropertyUsageLocation([NotNull] EntityDefinitionProperty location) : base(UsageLocationType.ModelProperty, location)
		{
		}

		public override void Accept(IUsageLocationVisitor usageLocationVisitor)
		{
			try
			{
                usageLocationVisitor.Visit(this);
			}
			catch (Exception e)
			{
                ExceptionLogger.LogException(e, "[{0}] visiting [{1}]", usageLocationVisitor, this);
				throw;
			}
		}

		public override string ToString()
		{
			return String.Format("{0}, DisplayName: {1}", base.ToString(), DisplayName);
		}
	}

    /// <summary>
    /// Locates a usage in an event; it reports the event's owner as ModelDefinition and has no
    /// ToString override, so its text is only the base description without DisplayName.
    /// </summary>
    public class EventDefinitionUsageLocation : UsageLocation<EventDefinition>
	{
		public override IModelDefinition ModelDefinition
		{
			get { return Location.Owner; }
		}

		public override string DisplayName
		{
			get { return Location.DisplayName; }
		}

        public EventDefinitionUsageLocation(EventDefinition location) : base(UsageLocationType.EntityEvent, location)
		{
		}

		public override void Accept(IUsageLocationVisitor usageLocationVisitor)
		{
			try
			{
                usageLocationVisitor.Visit(this);
			}
			catch (Exception e)
			{
                ExceptionLogger.LogException(e, "[{0}] visiting [{1}]", usageLocationVisitor, this);
				throw;
			}
		}
	}

    /// <summary>
    /// Locates a usage in a process parameter, but Location is the process itself; the parameter
    /// travels separately, so ModelDefinition is simply the process.
    /// </summary>
    public class ProcessParameterUsageLocation : UsageLocation<IProcessDefinition>
	{
		public override IModelDefinition ModelDefinition
		{
			get { return Location; }
		}
		public override string DisplayName
		{
			// For a parameter whose MemberName is Amount on a process shown as Approve, this
			// yields "Parameter Amount on Approve".
			get { return "Parameter " + Parameter.MemberName + " on " + Location.DisplayName; }
		}
		/// <summary>
		/// Set once in the constructor and read-only afterwards, unlike the public setters on the
		/// other parameter locations.
		/// </summary>
		public IVariableDefinition Parameter { get; private set; }

        public ProcessParameterUsageLocation([NotNull] IProcessDefinition location, [NotNull] IVariableDefinition parameter) : base(UsageLocationType.ProcessParameter, location)
		{
			// Both arguments are checked even though location has already been handed to the base
			// constructor.
			Guard.NullArgument(location, "location");
			Guard.NullArgument(parameter, "parameter");
			Parameter = parameter;
		}

		public override void Accept([NotNull] IUsageLocationVisitor usageLocationVisitor)
		{
			try
			{
				Guard.NullArgument(usageLocationVisitor, "usageLocationVisitor");
				usageLocationVisitor.Visit(this);
			}
			catch (Exception e)
			{
                ExceptionLogger.LogException(e, "[{0}] visiting [{1}]", usageLocationVisitor, this);
				throw;
			}
		}

		public override string ToString()
		{
			return String.Format("{0}, DisplayName: {1}", base.ToString(), DisplayName);
		}
	}

    /// <summary>
    /// Marks a query service definition itself as the place of a usage, shown by its DisplayName.
    /// </summary>
    public class QueryServiceUsageLocation : UsageLocation<IQueryServiceDefinition>
	{
		public override IModelDefinition ModelDefinition
		{
			get { return Location; }
		}

		public override string DisplayName
		{
			get { return Location.DisplayName; }
		}

        public QueryServiceUsageLocation([NotNull] IQueryServiceDefinition location) : base(UsageLocationType.QueryServiceDefinition, location)
		{
		}

		public override void Accept(IUsageLocationVisitor usageLocationVisitor)
		{
			try
			{
                usageLocationVisitor.Visit(this);
			}
			catch (Exception e)
			{
                ExceptionLogger.LogException(e, "[{0}] visiting [{1}]", usageLocationVisitor, this);
				throw;
			}
		}

		public override string ToString()
		{
			return String.Format("{0}, DisplayName: {1}", base.ToString(), DisplayName);
		}
	}

    /// <summary>
    /// Locates a usage in a REST service process parameter, reporting the owning process as
    /// ModelDefinition and labelling the parameter by direction.
    /// </summary>
    public class RestProcessParameterUsageLocation : UsageLocation<RestServiceProcessParameter>
    {
	    public override IModelDefinition ModelDefinition
	    {
		    get { return Location.Owner; }
	    }

	    public override string DisplayName
	    {
		    get
		    {
				// ParameterType is a flag set: any value containing Input is shown as Input, even
				// one that also carries Output, and every other value is shown as Output.
				var parameterDirection = RestProcessParameter.ParameterType.HasFlag(RestProcessParameterType.Input) ? RestProcessParameterType.Input : RestProcessParameterType.Output;
				// For an input parameter named id on a process shown as GetOrder, this yields
				// "Input Parameter id on GetOrder".
				return parameterDirection + " Parameter " + RestProcessParameter.Name + " on " + ModelDefinition.DisplayName;
		    }
	    }

	    /// <summary>
	    /// Holds the same object as Location, under its concrete type for DisplayName and visitors.
	    /// </summary>
	    public RestServiceProcessParameter RestProcessParameter { get; set; }

	    public RestProcessParameterUsageLocation([NotNull] RestServiceProcessParameter restProcessParameter) : base(UsageLocationType.RestServiceProcessParameter, restProcessParameter)
	    {
		    Guard.Null(restProcessParameter);
		    RestProcessParameter = restProcessParameter;
	    }

	    public override void Accept([NotNull] IUsageLocationVisitor usageLocationVisitor)
	    {
		    try
		    {
			    Guard.NullArgument(usageLocationVisitor, "usageLocationVisitor");
			    usageLocationVisitor.Visit(this);
		    }
		    catch (Exception e)
		    {
			    ExceptionLogger.LogException(e, "[{0}] visiting [{1}]", usageLocationVisitor, this);
			    throw;
		    }
	    }

	    public override string ToString()
	    {
		    return String.Format("{0}, DisplayName: {1}", base.ToString(), DisplayName);
	    }
    }
}

namespace MiriRa.Refactoring;

using System;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.Expression;
using MiriRa.Process;
using MiriRa.TypeDefinition;

/// <summary>
///   Found usage of process parameter
/// </summary>
/// <seealso cref = "IFoundUsage` 1" />
public class ProcessParameterUsage
  : IFoundUsage < IParameterUsageVisitor >
{
  /// <summary>
  ///   The process containing this found usage
  /// </summary>
  private IProcessDefinition processDefinition;

  /// <summary>
  ///   A value indicating whether this parameter May be Passive
  /// </summary>
  private bool isPassive;

  /// <summary>
  ///   The expression usage location
  /// </summary>
  private IExpression parameterExpression;

  /// <summary>
  ///   The parameter
  /// </summary>
  private IVariableDefinition parameter;

  /// <summary>
  ///   The usage location
  /// </summary>
  private IUsageLocation usageLocation;

  /// <summary>
  ///   The usage type
  /// </summary>
  private UsageType usageType;

  /// <summary>
  ///   Gets the process containing this usage.
  /// </summary>
  /// <value>
  ///   The process containing this usage.
  /// </value>
  public IProcessDefinition ProcessDefinition { get => processDefinition; private set => processDefinition = value; }

  /// <summary>
  ///   Gets a value indicating whether this usage is not important.
  /// </summary>
  /// <value>
  ///   <c>true</c> if this instance is passive; otherwise, <c>false</c>.
  /// </value>
  public bool IsPassive { get => isPassive; set => isPassive = value; }

  /// <summary>
  ///   Gets the parameter expression.
  /// </summary>
  /// <value>
  ///   The expression.
  /// </value>
  [ CanBeNull ]
  public IExpression ParameterExpression { get => parameterExpression; private set => parameterExpression = value; }

  /// <summary>
  ///   Gets the parameter.
  /// </summary>
  /// <value>
  ///   The parameter.
  /// </value>
  [ CanBeNull ]
  public IVariableDefinition Parameter { get => parameter; private set => parameter = value; }

  /// <summary>
  ///   Gets a display of this found usage.
  /// </summary>
  /// <value>
  ///   The display text.
  /// </value>
  public string DisplayName
  {
    // The text shown depends on which constructor built the usage: a variable comes first, then an
    // expression, then the process itself.
    get
    {
      if ( Parameter != null )
      {
        // The display name is the short process name plus the member, for example Order.Amount.
        return ProcessDefinition.Name + "." + Parameter.MemberName;
      }
      if ( ParameterExpression != null )
      {
        // Convert.ToString returns an empty string for null, but this branch runs only when the
        // expression is set.
        return Convert.ToString ( ParameterExpression );
      }
      // With neither a variable nor an expression, the usage is described by the process's
      // qualified name.
      return ProcessDefinition.QualifiedName;
    }
  }

  /// <summary>
  ///   Gets the usage location.
  /// </summary>
  /// <value>
  ///   The usage location.
  /// </value>
  public IUsageLocation UsageLocation { get => usageLocation; private set => usageLocation = value; }

  /// <summary>
  ///   Gets the type of the found usage.
  /// </summary>
  /// <value>
  ///   The type of the found usage.
  /// </value>
  public UsageType UsageType { get => usageType; private set => usageType = value; }

  /// <summary>
  ///   Initializes a new instance of the <see cref = "ProcessParameterUsage" /> class.
  /// </summary>
  /// <param name = "processDefinition">The process containing this found usage</param>
  /// <param name = "parameter">The process parameter this is a usage of</param>
  /// <param name = "usageLocation">The usage location.</param>
  /// <param name = "usageType">Type of the usage.</param>
  public ProcessParameterUsage ( [ NotNull ] IProcessDefinition processDefinition ,
                                [ NotNull ] IVariableDefinition parameter ,
                                [ NotNull ] IUsageLocation usageLocation ,
                                UsageType usageType )
    : this ( processDefinition ,
             usageLocation ,
             usageType )
  {
    // The chained constructor has already validated the process and location, so only the variable
    // is checked here.
    Guard.NullArgument ( parameter ,
                         nameof ( parameter ) );
    Parameter = parameter;
  }

  /// <summary>
  ///   Initializes a new instance of the <see cref = "ProcessParameterUsage" /> class.
  /// </summary>
  /// <param name = "processDefinition">The process containing this found usage</param>
  /// <param name = "parameterExpression">The expression of the process parameter this is a usage of</param>
  /// <param name = "usageLocation">The usage location.</param>
  /// <param name = "usageType">Type of the usage.</param>
  public ProcessParameterUsage ( [ NotNull ] IProcessDefinition processDefinition ,
                                [ NotNull ] IExpression parameterExpression ,
                                [ NotNull ] IUsageLocation usageLocation ,
                                UsageType usageType )
    : this ( processDefinition ,
             usageLocation ,
             usageType )
  {
    // Exactly one of Parameter or ParameterExpression is set, depending on the public constructor
    // used.
    Guard.NullArgument ( parameterExpression ,
                         nameof ( parameterExpression ) );
    ParameterExpression = parameterExpression;
  }

  /// <summary>
  ///   Initializes a new instance of the <see cref = "ProcessParameterUsage" /> class.
  /// </summary>
  /// <param name = "processDefinition">The process containing this found usage</param>
  /// <param name = "usageLocation">The usage location.</param>
  /// <param name = "usageType">Type of the usage.</param>
  private ProcessParameterUsage ( [ NotNull ] IProcessDefinition processDefinition ,
                                 [ NotNull ] IUsageLocation usageLocation ,
                                 UsageType usageType )
  {
    // This shared constructor holds the rules common to all usages: a process and a location are
    // always present.
    Guard.NullArgument ( processDefinition ,
                         nameof ( processDefinition ) );
    Guard.NullArgument ( usageLocation ,
                         nameof ( usageLocation ) );
    ProcessDefinition = processDefinition;
    UsageLocation = usageLocation;
    UsageType = usageType;
  }

  /// <summary>
  ///   Accepts the specified visitor.
  /// </summary>
  /// <param name = "visitor">
  ///   The visitor.
  /// </param>
  public void Accept ( IParameterUsageVisitor visitor )
  {
    try
    {
      visitor.Visit ( this );
    }
    catch ( Exception exception )
    {
      ExceptionLogger.LogException ( exception ,
                                    "accepting the visitor [{0}]" ,
                                    visitor );
      throw;
    }
  }

  /// <summary>
  ///   Accepts the specified visitor.
  /// </summary>
  /// <param name = "usageVisitor">
  ///   The visitor.
  /// </param>
  void IFoundUsage.Accept ( IUsageVisitor usageVisitor )
  {
    try
    {
      // The cast throws InvalidCastException for any visitor that is not an
      // IParameterUsageVisitor; it is logged and rethrown.
      Accept ( ( IParameterUsageVisitor ) usageVisitor );
    }
    catch ( Exception exception )
    {
      ExceptionLogger.LogException ( exception ,
                                    "accepting the visitor [{0}]" ,
                                    usageVisitor );
      throw;
    }
  }
  
  /// <summary>
  /// Returns a string that represents the current object.
  /// </summary>
  /// <returns>
  /// A string that represents the current object.
  /// </returns>
  public override string ToString () => $"UsageType: {UsageType}, ProcessDefinition: {ProcessDefinition}, ParameterExpression: {ParameterExpression}, Parameter: {Parameter}, UsageLocation: {UsageLocation}";
}

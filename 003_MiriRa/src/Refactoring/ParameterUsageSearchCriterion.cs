namespace MiriRa.Refactoring;

using System;
using MiriRa.TypeDefinition;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.Process;

/// <summary>
///   Search criterion for usages of a parameter.
/// </summary>
/// <seealso cref = "SearchCriterion" />
public class ParameterUsageSearchCriterion
  : SearchCriterion
{
  /// <summary>
  ///   The name of the parameter that is being searched for usages of
  /// </summary>
  private readonly string searchedParameterName;

  /// <summary>
  ///   The process definition that contains this parameter
  /// </summary>
  private readonly IProcessDefinition processToFind;

  /// <summary>
  ///   The identifier of this parameter
  /// </summary>
  private readonly Identifier parameterId;

  /// <summary>
  ///   Gets the process to search for usages of the parameter within.
  /// </summary>
  /// <value>
  ///   The process to find.
  /// </value>
  public IProcessDefinition ProcessToFind => processToFind;

  /// <summary>
  ///   Initializes a new instance of the <see cref = "ParameterUsageSearchCriterion" /> class.
  /// </summary>
  /// <param name = "processToFind">The process to search for usages of the parameter in</param>
  /// <param name = "parameterName">The name of the parameter that is being searched for usages of</param>
  /// <param name = "parameterId">The identifier of the parameter being found</param>
  public ParameterUsageSearchCriterion ( [ NotNull ] IProcessDefinition processToFind ,
                                        [ NotNull ] string parameterName ,
                                        Identifier parameterId )
  {
    Guard.NullArgument ( processToFind ,
                         nameof ( processToFind ) );
    // An empty parameter name is rejected here, so name comparisons in the match methods never see
    // a blank searched name.
    Guard.EmptyArgument ( parameterName ,
                         nameof ( parameterName ) );
    // The parameter identifier is not guarded, because it is used only to find an overridden
    // variable in a derived process.
    this.processToFind = processToFind;
    searchedParameterName = parameterName;
    this.parameterId = parameterId;
  }
  
  /// <summary>
  ///   Determines if there is a match on the definition of the process with the specified name.
  /// </summary>
  /// <param name = "processDefinition">
  ///   The process definition to search in.
  /// </param>
  /// <param name = "parameterName">
  ///   The name of the parameter to find.
  /// </param>
  /// <param name = "parameterType">
  ///   The type of the parameter where it was found
  /// </param>
  /// <param name = "usageLocationType">
  ///   The type of usage location that is being checked for a match.
  /// </param>
  /// <param name = "usageType">
  ///   The type of usage was found
  /// </param>
  /// <returns>
  ///   True if the process parameter was found at the location; otherwise false.
  /// </returns>
  /// <exception cref = "RenravelException"></exception>
  public bool IsMatch ( [ NotNull ] IProcessDefinition processDefinition ,
                       [ NotNull ] string parameterName ,
                       [ NotNull ] ITypeDefinition parameterType ,
                       UsageLocationType usageLocationType ,
                       out UsageType usageType )
  {
    try
    {
      Guard.NullArgument ( processDefinition ,
                           nameof ( processDefinition ) );
      Guard.NullArgument ( parameterName ,
                           nameof ( parameterName ) );
      Guard.NullArgument ( parameterType ,
                           nameof ( parameterType ) );
      // The out value starts as None, so every path that returns false reports no usage type.
      usageType = UsageType.None;
      // A definition-level match on the declaring process, compared by Id, is the parameter's own
      // declaration.
      if ( ( usageLocationType == UsageLocationType.ProcessDefinition ) &&
           ( processDefinition.Id == processToFind.Id ) &&
           ( searchedParameterName == parameterName ) )
      {
        usageType = UsageType.Self;
        return true;
      }
      // Every other case below needs the name to be equal, and a different name is never a match.
      if ( parameterName == searchedParameterName )
      {
        if ( usageLocationType == UsageLocationType.ProcessDefinition )
        {
          // A derived process counts only when it overrides this exact parameter, matched by
          // identifier; inheriting it without overriding is not a usage.
          if ( !processDefinition.Equals ( processToFind ) &&
               processDefinition.DerivesFrom ( processToFind ) &&
               processDefinition.RetrieveInputOutputVariables ()
                                .OfType < OverridableVariableDefinition > ()
                                .Any ( o => ( o.Id == parameterId ) &&
                                            o.IsOverridden ) )
          {
            usageType = UsageType.Descendant;
            return true;
          }
          return false;
        }
        if ( usageLocationType == UsageLocationType.ProcessNode )
        {
          // Reference is set before the check, so a false result from a process node can still
          // carry Reference in the out value.
          usageType = UsageType.Reference;
          // The name comparison repeats the outer check; what decides the result is whether the
          // process is the declaring one or derived from it.
          return ( parameterName == searchedParameterName ) &&
                 ( ( processDefinition.Id == processToFind.Id ) ||
                   processDefinition.DerivesFrom ( processToFind ) );
        }
      }
      // Usage location types other than process definition and process node never match.
      return false;
    }
    catch ( Exception exception )
    {
      ExceptionLogger.LogException ( exception ,
                                    "determining if [{0}] on [{1}] is a match" ,
                                    parameterName ,
                                    processDefinition );
      throw;
    }
  }

  /// <summary>
  ///   Determines if there is a match on the definition of the process with the specified name.
  /// </summary>
  /// <param name = "processParameterContainerType"></param>
  /// <param name = "parameterName">
  ///   The name of the parameter to find.
  /// </param>
  /// <param name = "parameterType">
  ///   The type of the parameter where it was found
  /// </param>
  /// <param name = "usageLocationType">
  ///   Type of the usage location.
  /// </param>
  /// <param name = "usageType">
  ///   Type of the usage
  /// </param>
  /// <returns>
  ///   True if the process parameter was found at the location; otherwise false.
  /// </returns>
  /// <exception cref = "RenravelException"></exception>
  public bool IsMatch ( [ NotNull ] ITypeDefinition processParameterContainerType ,
                       [ NotNull ] string parameterName ,
                       [ NotNull ] ITypeDefinition parameterType ,
                       UsageLocationType usageLocationType ,
                       out UsageType usageType )
  {
    try
    {
      Guard.NullArgument ( processParameterContainerType ,
                           nameof ( processParameterContainerType ) );
      Guard.NullArgument ( parameterName ,
                           nameof ( parameterName ) );
      Guard.NullArgument ( parameterType ,
                           nameof ( parameterType ) );
      // The container type's Id is reduced to its primary identifier, which is used to look up the
      // owning process definition.
      var id = Identifier.ExtractPrimaryIdentifier ( processParameterContainerType.Id );
      // The lookup uses the current global process service, so the result depends on which
      // processes that service holds.
      var containingProcessDefinition = ProcessDefinitionService.Current.FindById ( id );
      usageType = UsageType.None;
      // A type that does not belong to a known process is no match, and the out value stays None.
      return ( containingProcessDefinition != null ) && IsMatch ( containingProcessDefinition ,
                                                                 parameterName ,
                                                                 parameterType ,
                                                                 usageLocationType ,
                                                                 out usageType );
    }
    catch ( Exception exception )
    {
      ExceptionLogger.LogException ( exception ,
                                    "determining if [{0}] on [{1}] is a match" ,
                                    parameterName ,
                                    processParameterContainerType );
      throw;
    }
  }
  
  /// <summary>
  /// Returns a string that represents the current object.
  /// </summary>
  /// <returns>
  /// A string that represents the current object.
  /// </returns>
  public override string ToString () => $"ProcessDefinition: {processToFind}, ParameterName: {searchedParameterName}";
}

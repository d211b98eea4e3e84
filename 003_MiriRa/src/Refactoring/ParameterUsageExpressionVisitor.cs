namespace MiriRa.Refactoring;

using System;
using System.Collections.ObjectModel;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Collection;
using Renravel.Common.Utility;
using MiriRa.Expression;

/// <summary>
///   Expression visitor for usages of the process parameter in an expression
/// </summary>
/// <seealso cref = "ExpressionVisitorBase" />
public class ParameterUsageExpressionVisitor
  : ExpressionVisitorBase
  , IUsageExpressionVisitor
{
  /// <summary>
  ///   The expression containing the visited expressions
  /// </summary>
  private readonly IExpression containingExpression;

  /// <summary>
  ///   The parameter usage search criterion
  /// </summary>
  private readonly ParameterUsageSearchCriterion usageSearchCriterion;

  /// <summary>
  ///   A collection of the found usage expressions
  /// </summary>
  private readonly OrderedHashSet < ExpressionParameterUsage > foundUsages =
    new OrderedHashSet < ExpressionParameterUsage >();

  /// <summary>
  ///   The usage location
  /// </summary>
  private readonly IUsageLocation usageLocation;

  /// <summary>
  ///   Initializes a new instance of the <see cref = "ParameterUsageExpressionVisitor" /> class.
  /// </summary>
  /// <param name = "containingExpression">The expression containing the visited expressions.</param>
  /// <param name = "usageSearchCriterion">The parameter usage search criterion.</param>
  /// <param name = "usageLocation">The usage location.</param>
  public ParameterUsageExpressionVisitor ( [ NotNull ] IExpression containingExpression ,
                                          [ NotNull ] ParameterUsageSearchCriterion usageSearchCriterion ,
                                          [ NotNull ] IUsageLocation usageLocation )
  {
    // All three arguments are required, because every usage found refers to the containing
    // expression and the location.
    Guard.NullArgument ( containingExpression ,
                         nameof ( containingExpression ) );
    Guard.NullArgument ( usageSearchCriterion ,
                         nameof ( usageSearchCriterion ) );
    Guard.NullArgument ( usageLocation ,
                         nameof ( usageLocation ) );
    this.containingExpression = containingExpression;
    this.usageSearchCriterion = usageSearchCriterion;
    this.usageLocation = usageLocation;
  }

  /// <summary>
  ///   Gets the found usages of the parameter within the referenced expressios.
  /// </summary>
  /// <value>
  ///   The found usages.
  /// </value>
  public ReadOnlyCollection < IFoundUsage > FoundUsages => foundUsages.Cast < IFoundUsage > ()
                                                                      .ToReadOnlyCollection ();
    
  
  /// <summary>
  /// Visit a member access expression
  /// </summary>
  /// <param name="expression">The member access expression</param>
  /// <exception cref="RenravelException"></exception>
  public override void Visit ( IMemberAccessExpression expression )
  {
    try
    {
      Guard.NullArgument ( expression ,
                           nameof ( expression ) );
      // Owner is used without a null check, so every member access is expected to have an owner.
      var owner = expression.Owner;
      var member = expression.Member as IMemberAccessExpression;
      var ident = expression.Member as IIdentifierExpression;
      // For a chained access such as a.b.c, the member is itself a member access, and the
      // identifier checked is that member's owner, here b.
      if ( ident == null && member != null )
      {
        ident = member.Owner as IIdentifierExpression;
      }
      // Matching needs both data types and a non-empty name, because the owner type is resolved to
      // its process and the name is compared with the searched parameter.
      if ( ident != null &&
           ident.DataType != null &&
           owner.DataType != null &&
           ident.StringValue.IsNotEmpty () &&
           usageSearchCriterion.IsMatch ( owner.DataType ,
                                          ident.StringValue ,
                                          ident.DataType ,
                                          usageLocation.LocationType ,
                                          out UsageType usageType ) )
      {
        // The whole containing expression is stored together with the matching identifier, so the
        // usage can be shown and rewritten in context.
        foundUsages.Add ( new ExpressionParameterUsage ( containingExpression ,
                                                         ident ,
                                                         usageLocation ,
                                                         usageType ) );
      }
      // The base visit is always made, so nested accesses inside this expression are searched even
      // after a match.
      base.Visit ( expression );
    }
    catch ( Exception exception )
    {
      ExceptionLogger.LogException ( exception ,
                                    "visiting the expression [{0}]" ,
                                    expression );
      throw;
    }
  }
}

using System;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Expression;
using Renravel.Common.Attribute;

namespace MiriRa.Refactoring
{
  /// <summary>
  /// A particular found usage of a ProcessParameterProperty. This is usually an expression, but could also be other things.
  /// </summary>
  public class ExpressionParameterUsage : IFoundUsage<IParameterUsageVisitor>
  {
    /// <summary>
    /// Flag indicating whether the usage is passive (i.e. just used as an argument, not assigned or invoked).
    /// </summary>
    private bool isPassive;

    /// <summary>
    /// Flag indicating whether the usage is passive (i.e. just used as an argument, not assigned or invoked).
    /// </summary>
    public bool IsPassive
    {
      // IsPassive is neither set by the constructor nor used in equality or hashing, so changing
      // it never affects set membership.
      get { return this.isPassive; }
      set { this.isPassive = value; }
    }

    /// <summary>
    /// The IExpression that contains an 'IIdentifierExpression' that references a ProcessParameterProperty value.
    /// </summary>
    [NotNull]
    public IExpression ContainingExpression => this.containingExpression;

    /// <summary>
    /// The usage type.
    /// </summary>
    public UsageType UsageType => this.usageType;

    /// <summary>
    /// The member access Expression portion that actually references a ProcessParameterProperty value.
    /// Example: a.b.c.value, this might be 'value'. Or it might be 'this.value' or any other direct reference that might exist.
    /// </summary>
    public IIdentifierExpression MemberExpression => this.memberExpression;
    private readonly IExpression containingExpression;
    private readonly IIdentifierExpression memberExpression;
    private readonly IUsageLocation usageLocation;
    private readonly UsageType usageType;

    /// <summary>
    /// The IUsageLocation branch that leads to the IExpression containing this ProcessParameterProperty found usage.
    /// </summary>
    public IUsageLocation UsageLocation => this.usageLocation;

    /// <summary>
    /// The display name.
    /// </summary>
    public string DisplayName => this.ContainingExpression.ToString();

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="containingExpression">The parent Expression that is being evaluated.</param>
    /// <param name="memberExpression">The actual reference expression to the ProcessParameterProperty or an invokable expression.</param>
    /// <param name="usageLocation">The IUsageLocation that leads to the IExpression containing found process parameter.</param>
    /// <param name="usageType">The type of usage.</param>
    public ExpressionParameterUsage([NotNull] IExpression containingExpression, [NotNull] IIdentifierExpression memberExpression, 
      [NotNull] IUsageLocation usageLocation, UsageType usageType)
    {
      // The usage location is required, but the usage type is a value and can take any value.
      Guard.NullArgument(containingExpression, nameof(containingExpression));
      Guard.NullArgument(memberExpression, nameof(memberExpression));
      Guard.NullArgument(usageLocation, nameof(usageLocation));

      this.containingExpression = containingExpression;
      this.memberExpression = memberExpression;
      this.usageLocation = usageLocation;
      this.usageType = usageType;
    }

    /// <summary>
    /// Accepts a IUsageVisitor.
    /// </summary>
    /// <param name="usageVisitor">The visitor.</param>
    void IFoundUsage.Accept([NotNull] IUsageVisitor usageVisitor)
    {
      try
      {
        Guard.NullArgument(usageVisitor, nameof(usageVisitor));
        // A visitor that is not an IParameterUsageVisitor throws InvalidCastException here, which
        // is logged and rethrown.
        this.Accept((IParameterUsageVisitor)usageVisitor);
      }
      catch (Exception e)
      {
        ExceptionLogger.LogException(e, "accepting visitor [{0}]",
          usageVisitor);
        throw;
      }
    }

    /// <summary>
    /// Accepts a IUsageVisitor.
    /// </summary>
    /// <param name="visitor">The visitor.</param>
    public void Accept([NotNull] IParameterUsageVisitor visitor)
    {
      try
      {
        Guard.NullArgument(visitor, nameof(visitor));

        visitor.Visit(this);
      }
      catch (Exception e)
      {
        ExceptionLogger.LogException(e, "accepting the visitor [{0}]",
          visitor);
        throw;
      }
    }

    /// <summary>
    /// Display the string version of a ProcessParameter.
    /// </summary>
    public override string ToString()
    {
      // DisplayName is the containing expression's text, so it repeats ContainingExpression in
      // this output.
      return string.Format("UsageType: {0}, ContainingExpression: {1}, UsageLocation: {2}, DisplayName: {3}", this.UsageType, this.ContainingExpression, this.UsageLocation, this.DisplayName);
    }

    /// <summary>
    /// Equality.
    /// </summary>
    public override bool Equals(object other)
    {
      if (other == null)
      {
        return false;
      }

      if (ReferenceEquals(this, other))
      {
        return true;
      }

      // Exact type comparison means an instance of a subclass never equals an instance of this
      // class, even with the same member expression.
      if (other.GetType() != this.GetType())
      {
        return false;
      }

      return this.Equals((ExpressionParameterUsage) other);
    }
    
    /// <summary>
    /// Hashcode.
    /// </summary>
    public override int GetHashCode()
    {
      // Only the member expression affects equality. Two usages of the same identifier object are
      // the same entry, even in different locations or with different usage types, and a set keeps
      // the first one added.
      return this.memberExpression.GetHashCode();
    }

    /// <summary>
    /// Equality.
    /// </summary>
    protected bool Equals(ExpressionParameterUsage other)
    {
      // This assumes other is non-null. The public Equals checks that before calling it.
      return this.memberExpression.Equals(other.memberExpression);
    }
  }
}

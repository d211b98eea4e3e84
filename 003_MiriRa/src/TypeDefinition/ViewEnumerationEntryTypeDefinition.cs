/*
 * Builds a complex type that mirrors a view definition, taking its name, namespace and identifier
 * from the view and keeping the view itself. It is built-in, cannot be declared or initialized,
 * and raises a change notification when its view is set.
 */
using Renravel.Common.Utility;
using System.Linq.Expressions;
using System;
using MiriRa.View;

namespace MiriRa.TypeDefinition
{
  public class ViewEnumerationEntryTypeDefinition : ComplexTypeDefinition
  {
    /// <summary>
    /// Turns a lambda such as p =&gt; p.ViewDefinition into its property name for the string-based
    /// notification.
    /// </summary>
    private void OnPropertyChanged(Expression<Func<ViewEnumerationEntryTypeDefinition, object>> propertyExpression)
    {
      OnPropertyChanged(PropertyUtil.GetNameFor(propertyExpression));
    }

      public ViewEnumerationEntryTypeDefinition(IViewDefinition viewDefinition)
          : base(viewDefinition.Name, viewDefinition.Namespace, viewDefinition.Id)
      {
          ViewDefinition = viewDefinition;
      }

    #region Fields

    private IViewDefinition _viewDefinition;

    #endregion

    #region Properties

    public override TypeInitializationMode TypeInitializationMode => TypeInitializationMode.NotInitializable;

    public IViewDefinition ViewDefinition
    {
      get => _viewDefinition;

      private set
      {
        if (Equals(_viewDefinition, value))
          return;

        _viewDefinition = value;
        OnPropertyChanged(p => p.ViewDefinition);
      }
    }

    public override TypeDefinitionClassification Classification => TypeDefinitionClassification.BuiltIn;

    public override bool IsDeclarable => false;

    #endregion
  }
}

namespace MiriRa.View
{
  #region Using Directives

  using Renravel.Common;
  using System;
  using System.ComponentModel;
  using System.Diagnostics.CodeAnalysis;

  using Renravel.Common.Identifiers;
  using Renravel.Common.Utility;

  #endregion

  /// <summary>
  /// Specifies the allowances for a container widget to that of another, the compatible widget.  If the property <see cref="Allowed"/> is
  /// <em>true</em> then the widget is allowed to be inside that other widget.  If <em>false</em>, the opposite is true.
  /// </summary>
  public class CompatibleViewElement : IdentifierProvider, INotifyPropertyChanged
  {
    #region Fields

    private bool allowed;
    private CompatibleContainerElement compatibleContainer;
    private Identifier compatibleElementId;
    private bool isImmutable;

    /// <summary>
    /// Whether a view element may be placed in a container element's list property; keyed by the container and element ids.
    /// </summary>
    public CompatibleViewElement(CompatibleContainerElement compatibleContainer, Identifier compatibleElementId, bool allowed)
      : base(new CompoundIdentifier(compatibleContainer.Id, compatibleElementId))
    {
      this.compatibleContainer = compatibleContainer;
      this.compatibleElementId = compatibleElementId;
      this.allowed = allowed;
    }

    #endregion

    #region Events

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets a value indicating whether the widget defining this compatibility instance is allowed to live
    /// inside the widget defined by <see cref="CompatibleElementId"/>.
    /// </summary>
    /// <value><c>true</c> if [allowed]; otherwise, <c>false</c>.</value>
    public bool Allowed
    {
      get
      {
        return this.allowed;
      }

      set
      {
        // An unchanged value returns before the immutability guard, so setting the same value
        // never throws.
        if (this.allowed == value)
        {
          return;
        }

        Guard.State(this.IsImmutable, "Cannot modify an immutable entry.");

        this.allowed = value;
      }
    }

    /// <summary>
    /// Gets or sets the compatible widget identifier.
    /// </summary>
    /// <value>The compatible widget identifier.</value>
    public Identifier CompatibleElementId
    {
      get
      {
        return this.compatibleElementId;
      }

      set
      {
        if (this.compatibleElementId == value)
        {
          return;
        }

        Guard.State(this.IsImmutable, "Cannot modify an immutable entry.");

        this.compatibleElementId = value;
      }
    }

    /// <summary>
    /// Gets the compatible widget definition.
    /// </summary>
    /// <value>The compatible widget definition.</value>
    public IViewElementDefinition CompatibleElement
    {
      // Looked up by Id on every read; the result follows whatever the definition service holds at
      // that time.
      get { return ViewElementDefinitionService.Current.FindById(this.CompatibleElementId); }
    }

    public CompatibleContainerElement CompatibleContainer
    {
      get { return this.compatibleContainer; }

      set
      {
        if (Equals(this.compatibleContainer, value))
        {
          return;
        }

        Guard.State(this.IsImmutable, "Cannot modify an immutable entry.");

        this.compatibleContainer = value;
      }
    }

    public bool IsImmutable
    {
      get
      {
        return this.isImmutable;
      }

      set
      {
        if (this.isImmutable == value)
        {
          return;
        }

        this.isImmutable = value;
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Returns a new instance of <see cref="CompatibleViewElement"/> with the same settings as the current instance,
    /// and assigns the specified <paramref name="newOwner" /> as owner of the new instance.
    /// </summary>
    /// <returns>A copy of the current instance.</returns>
    [SuppressMessage("ReSharper", "RedundantCatchClause")]
    public CompatibleViewElement CopyTo(CompatibleContainerElement newOwner)
    {
      try
      {
        // A shallow copy: reference fields such as the identifier are shared with the source.
        var compatibleWidget = (CompatibleViewElement)this.MemberwiseClone();
        // Drops the copied subscribers so listeners of the source are not told about changes to
        // the copy.
        compatibleWidget.PropertyChanged = null;
        // The copy is unlocked before its container is set, because that setter checks
        // immutability. Only then does it take the new owner's state.
        compatibleWidget.IsImmutable = false;
        compatibleWidget.CompatibleContainer = newOwner;
        compatibleWidget.IsImmutable = newOwner.IsImmutable;
        return compatibleWidget;
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "copying compatible view element [{0}] to container [{1}]", this, newOwner);
        throw;
      }
    }

    public override string ToString()
    {
      return string.Format("CompatibleViewElement: {0}, Allowed: {1}, Container: {2}", this.CompatibleElementId, this.Allowed, this.CompatibleContainer);
    }
    #endregion
  }
}

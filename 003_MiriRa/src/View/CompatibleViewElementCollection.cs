/*
 * Keeps the compatibility entries of one container element in a list. Adding an entry replaces any
 * entry with the same id, and a CollectionChanged event is raised after each add, remove or clear.
 * Every change first checks the collection's immutability flag. Add also checks that the entry
 * names the container this collection was built for. Setting IsImmutable pushes the flag down to
 * each entry held at that moment.
 */
namespace MiriRa.View
{
  #region Using Directives

  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Collections.Specialized;
  using System.Diagnostics.CodeAnalysis;
  using System.Linq;

  using Renravel.Common;
  using Renravel.Common.Identifiers;
  using Renravel.Common.Utility;

  #endregion

  public class CompatibleViewElementCollection : IEnumerable<CompatibleViewElement>, INotifyCollectionChanged
  {
    #region Fields
    /// <summary>
    /// Entries keep insertion order; re-adding an id moves it to the end, because the old entry is
    /// removed before the new one is appended.
    /// </summary>
    private readonly IList<CompatibleViewElement> widgets;
    /// <summary>
    /// Owner given at construction; Add compares each entry's CompatibleContainer against it with
    /// Equals.
    /// </summary>
    private readonly CompatibleContainerElement compatibleContainerElement;
    private bool isImmutable;
    #endregion

    #region Events

    public event NotifyCollectionChangedEventHandler CollectionChanged;

    #endregion

    #region Construction
    public CompatibleViewElementCollection(CompatibleContainerElement compatibleContainerElement)
    {
      this.compatibleContainerElement = compatibleContainerElement;
      this.widgets = new List<CompatibleViewElement>();
    }
    #endregion

    #region Properties
    public bool IsImmutable
    {
      get
      {
        return this.isImmutable;
      }

      set
      {
        // Sets its own flag first, then copies it to each entry held now; entries added later keep
        // whatever flag they already carry.
        this.isImmutable = value;
        foreach (var widget in this.widgets)
        {
          widget.IsImmutable = this.isImmutable;
        }
      }
    }
    #endregion

    #region Methods
    public IEnumerator<CompatibleViewElement> GetEnumerator()
    {
      return this.widgets.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return this.GetEnumerator();
    }

    /// <summary>
    /// Adds the specified compatibility.
    /// </summary>
    /// <param name="compatibility">The compatibility.</param>
    public void Add(CompatibleViewElement compatibility)
    {
      try
      {
        // Both checks run before the list is touched; the second means an entry can only join the
        // collection of the container it already names.
        Guard.State(this.IsImmutable, "Cannot modify an immutable view element.");
        Guard.State(!Equals(compatibility.CompatibleContainer, this.compatibleContainerElement), "Invalid container.");

        // The entry's Id is the compound of container id and element id built in its constructor,
        // so one container keeps one entry per element: adding X as allowed, then X as not
        // allowed, leaves a single entry for X that is not allowed.
        this.widgets.RemoveWhere(currentCompatibility => currentCompatibility.Id == compatibility.Id);
        this.widgets.Add(compatibility);
        // The event reports an Add even when an older entry was replaced.
        this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, compatibility));
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "adding CompatibleViewElement[{0}]", compatibility);
        throw;
      }
    }

    /// <summary>
    /// Adds the specified compatible element identifier.
    /// </summary>
    /// <param name="compatibleElementId">The compatible element identifier.</param>
    /// <param name="allowed">if set to <c>true</c> [allowed].</param>
    [SuppressMessage("ReSharper", "RedundantCatchClause")]
    public CompatibleViewElement Add(Identifier compatibleElementId, bool allowed)
    {
      try
      {
        // The entry constructor reads the container's Id, so a missing container is checked here
        // before it gets that far.
        Guard.Null(this.compatibleContainerElement, "Container is not present");
        Guard.State(this.IsImmutable, "Cannot modify an immutable view element.");

        // Built with this collection's own container, so the container check in the other Add
        // overload holds by construction.
        var compatibility = new CompatibleViewElement(this.compatibleContainerElement, compatibleElementId, allowed);
        this.Add(compatibility);
        return compatibility;
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "adding compatibility for ViewElement[{0}] to Container[{1}]", compatibleElementId, this.compatibleContainerElement);
        throw;
      }
    }

    /// <summary>
    /// Removes the specified compatibility.
    /// </summary>
    /// <param name="compatibility">The compatibility.</param>
    public void Remove(CompatibleViewElement compatibility)
    {
      try
      {
        Guard.State(this.IsImmutable, "Cannot modify an immutable view element.");
        this.widgets.Remove(compatibility);

        this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new[] { compatibility }));
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "removing CompatibleViewElement[{0}]", compatibility);
        throw;
      }
    }

    /// <summary>
    /// Removes all widgets.
    /// </summary>
    [SuppressMessage("ReSharper", "RedundantCatchClause")]
    public void Clear()
    {
      try
      {
        Guard.State(this.IsImmutable, "Cannot modify an immutable view element.");
        // Snapshot taken before clearing so the Remove event can list the removed entries; on an
        // empty collection the event carries an empty list.
        var items = this.widgets.ToList();
        this.widgets.Clear();

        this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, items));
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "clearing View Element Compatibility");
        throw;
      }
    }

    protected void OnCollectionChanged(NotifyCollectionChangedEventArgs eventArgs)
    {
      // Copied to a local so a handler removed between the null check and the call cannot cause a
      // null invocation.
      NotifyCollectionChangedEventHandler handler = this.CollectionChanged;
      if (handler != null)
      {
        handler(this, eventArgs);
      }
    }
    #endregion
  }
}

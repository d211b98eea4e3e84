/*
 * Presents one display field's property values as a string-keyed dictionary, with values the user
 * set layered over the field's default values. Every read rebuilds the merged view from the
 * display field's DefaultValues and the private userPropertyValues store, so nothing merged is
 * cached. Only the indexer setter and Remove(string) write to that store. The two Retrieve methods
 * run the same merge helper with different starting sets and filters, comparing user values
 * against defaults through a serializer chosen by the field's editor type, and any Lazy<object>
 * value is resolved on the way out.
 */
namespace MiriRa.View
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using System.Collections;
  using System.Collections.Specialized;

  using Renravel.Common.Attribute;
  using Renravel.Common.ServiceLocation;
  using Renravel.Common.Utility;

  using Renravel.Common;

  public class FieldPropertyValueCollection
    : IDictionary<string, object>
      , INotifyCollectionChanged
  {
    private readonly ViewElementDisplayField displayFieldDetail;
    private readonly string                  fieldName;
    /// <summary>
    /// Built on first use by ExplicitProperties and then kept, so later changes to the display
    /// field's defaults do not change it.
    /// </summary>
    private          HashSet<string>         explicitProperties;
    /// <summary>
    /// Holds only values set through the indexer; defaults are never copied in here but are merged
    /// at read time.
    /// </summary>
    private          Dictionary<string, object> userPropertyValues;

    private event NotifyCollectionChangedEventHandler CollectionChangedEvent;
    public        event NotifyCollectionChangedEventHandler CollectionChanged
    {
      add
      {
        // Compare-and-swap loop: if another thread replaced the delegate between the read and the
        // exchange, it retries, so concurrent subscriptions are not lost.
        NotifyCollectionChangedEventHandler eventHandler = this.CollectionChangedEvent;
        NotifyCollectionChangedEventHandler comparand;
        do
        {
          comparand = eventHandler;
          NotifyCollectionChangedEventHandler newHandler = (NotifyCollectionChangedEventHandler) Delegate.Combine(comparand, value);
          eventHandler = System.Threading.Interlocked.CompareExchange<NotifyCollectionChangedEventHandler>(ref this.CollectionChangedEvent, newHandler, comparand);
        }
        while (eventHandler != comparand);
      }
      remove
      {
        // Uses the same retry loop as add, so concurrent removals and additions cannot overwrite
        // each other.
        NotifyCollectionChangedEventHandler eventHandler = this.CollectionChangedEvent;
        NotifyCollectionChangedEventHandler comparand;
        do
        {
          comparand = eventHandler;
          NotifyCollectionChangedEventHandler newHandler = (NotifyCollectionChangedEventHandler) Delegate.Remove(comparand, value);
          eventHandler = System.Threading.Interlocked.CompareExchange<NotifyCollectionChangedEventHandler>(ref this.CollectionChangedEvent, newHandler, comparand);
        }
        while (eventHandler != comparand);
      }
    }

    public string FieldName
    {
      get
      {
        return this.fieldName;
      }
    }

    public ViewElementDisplayField DisplayFieldDetail
    {
      get
      {
        return this.displayFieldDetail;
      }
    }

    public ISet<string> ExplicitProperties
    {
      get
      {
        if (this.explicitProperties == null)
        {
          // Only names of defaults flagged IsExplicit go into the set; the set is returned as a
          // mutable ISet.
          IEnumerable<string> propertyNames = this.DisplayFieldDetail.DefaultValues.Where(defaultValue => defaultValue.IsExplicit).Select(defaultValue => defaultValue.PropertyName);
          this.explicitProperties = new HashSet<string>(propertyNames);
        }

        return this.explicitProperties;
      }
    }

    /// <summary>
    /// Changes go only through the indexer setter and the public Remove(string); the interface's
    /// Add, Clear, CopyTo and pair Remove throw NotSupportedException.
    /// </summary>
    bool ICollection<KeyValuePair<string, object>>.IsReadOnly
    {
      get
      {
        return true;
      }
    }

    ICollection<string> IDictionary<string, object>.Keys
    {
      get
      {
        return this.FieldPropertyValues.Keys;
      }
    }

    ICollection<object> IDictionary<string, object>.Values
    {
      get
      {
        return this.FieldPropertyValues.Values;
      }
    }

    /// <summary>
    /// Counts merged keys only, so a name that only GetDefaultValue answers for is missing from
    /// Count and enumeration even when ContainsKey returns true for it.
    /// </summary>
    public int Count
    {
      get
      {
        return this.FieldPropertyValues.Count;
      }
    }

    private Dictionary<string, object> FieldPropertyValues
    {
      get
      {
        // Rebuilt on every access. ToDictionary throws ArgumentException if two defaults share a
        // PropertyName. The merge then lets user values replace defaults: a default Width=100 and
        // a user Width=200 yield Width=200.
        var defaultValues = this.DisplayFieldDetail.DefaultValues.ToDictionary(defaultValue => defaultValue.PropertyName, defaultValue => (object)defaultValue.DefaultValue);
        return this.MergeWithUserProperties(defaultValues);
      }
    }

    public FieldPropertyValueCollection([NotNull] string fieldName, ViewElementDisplayField displayFieldDetail)
    {
      // displayFieldDetail is not checked here, yet almost every member dereferences it.
      Guard.NullArgument(fieldName, "fieldName");

      this.fieldName           = fieldName;
      this.displayFieldDetail  = displayFieldDetail;
      this.userPropertyValues  = new Dictionary<string, object>();
    }

    [CanBeNull]
    public object this[[NotNull] string propertyName]
    {
      get
      {
        Guard.NullArgument(propertyName, "propertyName");

        // Names missing from the merged set fall back to GetDefaultValue, so a null result can
        // mean no value anywhere.
        if (!this.FieldPropertyValues.TryGetValue(propertyName, out object propertyValue))
        {
          propertyValue = this.DisplayFieldDetail.GetDefaultValue(propertyName);
        }

        return propertyValue;
      }
      set
      {
        // The Add action is raised even when an existing user value is replaced. A null name makes
        // the Dictionary indexer throw ArgumentNullException.
        this.userPropertyValues[propertyName] = value;
        this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, propertyName));
      }
    }

    void IDictionary<string, object>.Add(string key, object value)
    {
      throw new NotSupportedException();
    }

    void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item)
    {
      throw new NotSupportedException();
    }

    void ICollection<KeyValuePair<string, object>>.Clear()
    {
      throw new NotSupportedException();
    }

    bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item)
    {
      // Pair equality compares both key and value, so a match needs the value's own Equals to
      // agree.
      return this.FieldPropertyValues.Contains(item);
    }

    void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
    {
      throw new NotSupportedException();
    }

    bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item)
    {
      throw new NotSupportedException();
    }

    bool IDictionary<string, object>.ContainsKey(string key)
    {
      return this.FieldPropertyValues.ContainsKey(key) || this.DisplayFieldDetail.GetDefaultValue(key) != null;
    }

    /// <summary>
    /// Removes only the user override, so a default of the same name shows again; no
    /// CollectionChanged is raised.
    /// </summary>
    public bool Remove(string propertyName)
    {
      return this.userPropertyValues.Remove(propertyName);
    }

    bool IDictionary<string, object>.TryGetValue(string key, out object value)
    {
      if (this.FieldPropertyValues.TryGetValue(key, out value))
      {
        return true;
      }

      value = this.DisplayFieldDetail.GetDefaultValue(key);

      if (value != null)
      {
        return true;
      }

      return false;
    }

    public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
    {
      return this.FieldPropertyValues.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return this.GetEnumerator();
    }

    public Dictionary<string, object> RetrieveUserDefinedPropertyValues()
    {
      try
      {
        var displayFieldDefaultValues = this.DisplayFieldDetail.DefaultValues.ToDictionary(defaultValue => defaultValue.PropertyName, defaultValue => (object)defaultValue.DefaultValue);

        // With the defaults as the filter, a user value is kept only when its serialized form
        // differs from the default of the same name, and user values with no default are always
        // kept. For example, a default Width="100" drops a user Width=100 that serializes to
        // "100", while a user Height with no default stays. Defaults are never in the result.
        return this.MergeWithUserProperties(null, displayFieldDefaultValues);
      }
      catch (Exception exception)
      {
        Renravel.Common.ExceptionLogger.LogException(exception, $"retrieving user defined property values");
        throw;
      }

    }

    public Dictionary<string, object> RetrieveEffectivePropertyValues()
    {
      try
      {
        var displayFieldExplicitPropertyValues = this.DisplayFieldDetail.DefaultValues.Where(defaultValue => defaultValue.IsExplicit).ToDictionary(defaultValue => defaultValue.PropertyName, defaultValue => (object)defaultValue.DefaultValue);
        var displayFieldDefaultValues         = this.DisplayFieldDetail.DefaultValues.Where(defaultValue => !defaultValue.IsExplicit).ToDictionary(defaultValue => defaultValue.PropertyName, defaultValue => (object)defaultValue.DefaultValue);

        // Explicit defaults form the base, so they always appear unless a user value of the same
        // name replaces them. Non-explicit defaults only act as the filter: they drop user values
        // equal to them and are left out of the result themselves.
        return this.MergeWithUserProperties(displayFieldExplicitPropertyValues, displayFieldDefaultValues);
      }
      catch (Exception exception)
      {
        Renravel.Common.ExceptionLogger.LogException(exception, $"retrieving effective values");
        throw;
      }
    }

    public FieldPropertyValueCollection Clone()
    {
      try
      {
        // The user dictionary is copied, but its values stay shared references. Event subscribers
        // are not carried over, and the display field is copied through its own Clone.
        var clone = new FieldPropertyValueCollection(this.FieldName, (ViewElementDisplayField)this.DisplayFieldDetail.Clone()) { userPropertyValues = this.userPropertyValues.ToDictionary(entry => entry.Key, entry => entry.Value) };

        return clone;
      }
      catch (Exception exception)
      {
        Renravel.Common.ExceptionLogger.LogException(exception, string.Format("cloning [{0}]", this.GetType().Name));
        throw;
      }
    }

    protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs eventArgs)
    {
      // The local copy means an unsubscribe on another thread between the null check and Invoke
      // cannot leave a null delegate.
      NotifyCollectionChangedEventHandler eventHandler = this.CollectionChangedEvent;

      if (eventHandler != null)
      {
        eventHandler.Invoke(this, eventArgs);
      }
    }

    private Dictionary<string, object> MergeWithUserProperties(IDictionary<string, object> initialProperties, IDictionary<string, object> preventEffectiveValues = null)
    {
      // The initial set is copied, so the caller's dictionary is never changed by the overrides
      // below.
      var mergedProperties = initialProperties.IsNotEmpty() ? new Dictionary<string, object>(initialProperties) : new Dictionary<string, object>();

      foreach (string propertyName in this.userPropertyValues.Keys)
      {
        object propertyValue = this.userPropertyValues[propertyName];

        if (preventEffectiveValues.IsNotEmpty() && preventEffectiveValues.TryGetValue(propertyName, out object effectiveValue))
        {
          // The mapper is looked up again for each user property that has a filter entry, using
          // the field's editor type.
          IViewFieldEditorPropertyMapper mapper = Renravel.Common.ServiceLocation.ServiceFactory.Current.GetSingleton<IViewFieldEditorPropertyMapperFactory>().Create(this.DisplayFieldDetail.EditorType);

          // The static Equals compares the serialized user value with the stored default; equality
          // means the user value adds nothing and is skipped.
          if (!Equals(mapper.SerializePropertyValue(propertyName, propertyValue), effectiveValue))
          {
            mergedProperties[propertyName] = propertyValue;
          }
        }
        else
        {
          mergedProperties[propertyName] = propertyValue;
        }
      }

      // Lazy<object> values are evaluated here, so callers get the produced value, while the Lazy
      // itself stays in userPropertyValues and keeps its cached result.
      return mergedProperties.ToDictionary(entry => entry.Key, entry => { if (entry.Value is Lazy<object> lazyV) { return lazyV.Value; } return entry.Value; });
    }
  }
}

using System;
using System.Linq;
using System.Linq.Expressions;
using Renravel.Common;
using Renravel.Common.Identifiers;
using MiriRa.CorrectionProcess;
using MiriRa.Entity;
using MiriRa.View;

namespace MiriRa.Process
{
  /// <summary>
  /// Changes are announced through PropertyChanged using names taken from expression trees, so
  /// renaming a property keeps its notifications in step.
  /// </summary>
  public class EventDefinition : IEntityDataItem
  {
    private readonly Identifier m_Id;

    public Identifier Id
    {
      get { return m_Id; }
    }
    
    private IEntityDefinition m_Owner;

    /// <summary>
    /// Gets and sets the owner of the event.
    /// </summary>
    public IEntityDefinition Owner
    {
      get { return m_Owner; }
      private set
      {
        if (Equals(m_Owner, value)) return;

        m_Owner = value;
        // Name and ProcessProperty are both resolved through the owner, so they are announced
        // along with Owner itself.
        OnPropertyChanged(p => p.Name);
        OnPropertyChanged(p => p.ProcessProperty);
        OnPropertyChanged(p => p.Owner);
      }
    }


    private string m_DisplayName;

    /// <summary>
    /// Gets and sets name of this event object.
    /// </summary>
    public string DisplayName
    {
      get
      {
        return m_DisplayName;
      }
      set
      {
        if (string.Equals(m_DisplayName, value, StringComparison.Ordinal)) return;

        m_DisplayName = value;

        OnPropertyChanged(p => p.DisplayName);
      }
    }
    
    public string Name
    {
      get
      {
        return GetQualifiedName();
      }
    }
    
    private Identifier m_ProcessPropertyId;

    /// <summary>
    /// Represents the property of the Renravel settings that specifies the behavior upon the event occurrence.
    /// </summary>
    public Identifier ProcessPropertyId
    {
      get { return m_ProcessPropertyId; }
      set 
      {
        if (m_ProcessPropertyId == value)
          return;

        m_ProcessPropertyId = value;

        // ProcessProperty and Name both depend on this id and are announced before the id itself.
        OnPropertyChanged(p => p.ProcessProperty);
        OnPropertyChanged(p => p.Name);
        OnPropertyChanged(p => p.ProcessPropertyId);
      }
    }

    public ProcessEntityDefinitionProperty ProcessProperty
    {
      get
      {
        // Returns null when there is no owner or no id, or when the owner holds no process
        // property with this id; FirstOrDefault takes the first match if ids repeat.
        return Owner == null || ProcessPropertyId == null
          ? null
          : Owner.ProcessProperties.FirstOrDefault(o => Equals(o.Id, ProcessPropertyId));
      }
    }

    private ICorrectionProcessDefinition m_RedoCorrectionProcessDefinition;

    /// <summary>
    /// Gets/Sets correction process definition that is executed on AppliedFailed on regular execution.
    /// </summary>
    public ICorrectionProcessDefinition RedoProcessDefinition
    {
      get
      {
        return m_RedoCorrectionProcessDefinition;
      }
      set
      {
        if (Equals(m_RedoCorrectionProcessDefinition, value)) return;
        
        m_RedoCorrectionProcessDefinition = value;

        OnPropertyChanged(p => p.HasRedo);
        OnPropertyChanged(p => p.RedoProcessDefinition);
      }
    }

    private ICorrectionProcessDefinition m_ReversalCorrectionProcessDefinition;

    /// <summary>
    /// Gets/Sets correction process definition that is run on the event reversal.
    /// </summary>
    public ICorrectionProcessDefinition ReversalProcessDefinition
    {
      get
      {
        return m_ReversalCorrectionProcessDefinition;
      }
      set
      {
        if (Equals(m_ReversalCorrectionProcessDefinition, value)) return;
        
        m_ReversalCorrectionProcessDefinition = value;

        OnPropertyChanged(p => p.HasReversal);
        OnPropertyChanged(p => p.ReversalProcessDefinition);
      }
    }

    public bool HasRedo
    {
      get { return RedoProcessDefinition != null; }
    }
    

    public bool HasReversal
    {
      get { return ReversalProcessDefinition != null; }
    }


    private int m_Priority;

    /// <summary>
    /// Offers an individual execution order of events for each individual flow schema.
    /// </summary>
    public int ExecutionPriority
    {
      get { return m_Priority; }
      set
      {
        if (m_Priority == value)
          return;

        m_Priority = value;
        OnPropertyChanged(p => p.ExecutionPriority);
      }
    }


    private IViewDefinition m_InputView;

    /// <summary>
    /// The input view defined for events that provide additional parameters.
    /// Is null if no needed parameters.
    /// </summary>
    public IViewDefinition InputView
    {
      get { return m_InputView; }
      set
      {
        if (Equals(m_InputView, value)) return;

        m_InputView = value;
        OnPropertyChanged(p => p.InputView);
      }
    }

    private IViewDefinition m_ResultView;

    /// <summary>
    /// The result view defined for events that provide additional parameters.
    /// Is null if no results exist.
    /// </summary>
    public IViewDefinition ResultView
    {
      get { return m_ResultView; }
      set
      {
        if (Equals(m_ResultView, value)) return;

        m_ResultView = value;
        OnPropertyChanged(p => p.ResultView);
      }
    }

    private string m_Tags;

    /// <summary>
    /// Gets/Sets the tags used to categorize this event and is analogue to the "Tags" field of standard event.
    /// </summary>
    public string Tags
    {
      get { return m_Tags; }
      set
      {
        if (string.Equals(m_Tags, value, StringComparison.Ordinal)) return;

        m_Tags = value;
        OnPropertyChanged(p => p.Tags);
      }
    }

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    
    public EventDefinition(Identifier id, string displayName, IEntityDefinition owner, Identifier processPropertyId,
      string tags, int priority, IViewDefinition inputView, IViewDefinition resultView)
    {
      m_Id = id;
      // The setters run in the constructor, but PropertyChanged has no subscribers yet, so nothing
      // is raised. Owner is assigned after ProcessPropertyId, so ProcessProperty can only resolve
      // once both are set.
      ProcessPropertyId = processPropertyId;
      DisplayName = displayName;
      Owner = owner;
      Tags = tags;
      ExecutionPriority = priority;
      InputView = inputView;
      ResultView = resultView;
    }

    #region support for basic object interface like Clone, Equals, ToString, etc

    public object Clone()
    {
      try
      {
        // The new definition keeps the same Id and Owner, and the correction processes are copied
        // afterwards because the constructor does not take them.
        return new EventDefinition(Id, DisplayName, Owner, ProcessPropertyId, Tags, ExecutionPriority, InputView, ResultView)
        {
          ReversalProcessDefinition = ReversalProcessDefinition,
          RedoProcessDefinition = RedoProcessDefinition
        };
      }
      catch (Exception ex)
      {
        // The failure is logged with this event's ToString text and then rethrown, so callers
        // still see the original exception.
        ExceptionLogger.LogException(ex, "cloning event [{0}]", this);
        throw;
      }
    }
    
    public bool Equals(IIdentifierProvider other)
    {
      // Equality is by Id alone, and GetHashCode uses the Id as well. A null argument throws
      // NullReferenceException.
      return Id == other.Id;
    }

    public override int GetHashCode()
    {
      unchecked
      {
        // The hash uses only the read-only Id, matching Equals, so it stays the same when other
        // fields are set.
        return m_Id != null ? m_Id.GetHashCode() : 0;
      }
    }
    
    public override string ToString()
    {
      return $"DisplayName: {DisplayName} Category: {Tags}, Priority: {ExecutionPriority}, Behavior: {ProcessPropertyId}";
    }

    #endregion

    public virtual EventDefinition CopyTo(IEntityDefinition newOwner)
    {
      try
      {
        // MemberwiseClone shares the id, views, correction processes and subscriber list with the
        // source, so the subscribers are cleared before the new owner is set and the source's
        // listeners hear nothing about the copy.
        var newDefinition = (EventDefinition)MemberwiseClone();
        newDefinition.PropertyChanged = null;
        newDefinition.Owner = newOwner;
        return newDefinition;
      }
      catch (Exception e)
      {
        ExceptionLogger.LogException(e, "copying event [{0}] to entity [{1}]", this, newOwner);
        throw;
      }
    }

    /// <summary>
    /// Gets the qualified name of the event.
    /// </summary>
    public string TryGetName()
    {
      try
      {
        // "Missing" stands in when the process property cannot be resolved, for example
        // "Order.Process.MissingProcess". A null Owner still throws and is logged before the
        // exception is rethrown.
        var behaviorName = "Missing";
        if (ProcessProperty != null)
          behaviorName = ProcessProperty.Name;

        return $"{Owner.QualifiedName}.Process.{behaviorName}Process";
      }
      catch (Exception e)
      {
        ExceptionLogger.LogException(e, "trying to get name for [{0}]", this);
        throw;
      }
    }

    protected void OnPropertyChanged<TProperty>(Expression<Func<EventDefinition, TProperty>> property)
    {
      // Only plain property accesses such as p => p.Name produce a notification; any other
      // expression is ignored without a notice.
      var member = property.Body as MemberExpression;
      if (member == null) return;

      PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(member.Member.Name));
    }

    #region private helper methods

    /// <summary>
    /// Gets the qualified name of the event.
    /// </summary>
    private string GetQualifiedName()
    {
      // Unlike TryGetName, this throws NullReferenceException when Owner or ProcessProperty is
      // null.
      return $"{Owner.QualifiedName}.Process.{ProcessProperty.Name}Process";
    }

    #endregion
  }
}

/*
 * Describes each list action kind with a display label and the preposition that joins it to the
 * target list, such as Add to or Merge into. A shared static table holds one entry per listed
 * kind. Each property raises PropertyChanged only when its value actually changes.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace MiriRa.Process
{
  public class ListActionTypeDescription : INotifyPropertyChanged
  {
    private ListActionType m_ListActionType;
    private string m_Description;
    private string m_Preposition;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Built once from an array, so the list has a fixed length. Clear takes an empty preposition
    /// rather than null.
    /// </summary>
    public static IList<ListActionTypeDescription> ListActionTypeDescriptions { get; private set; } =
      new[]
      {
        new ListActionTypeDescription(ListActionType.Add, "Add", "to"),
        new ListActionTypeDescription(ListActionType.AddRange, "Add range", "to"),
        new ListActionTypeDescription(ListActionType.Merge, "Merge", "into"),
        new ListActionTypeDescription(ListActionType.MergeRange, "Merge range", "into"),
        new ListActionTypeDescription(ListActionType.Remove, "Remove", "from"),
        new ListActionTypeDescription(ListActionType.Replace, "Replace", "into"),
        new ListActionTypeDescription(ListActionType.Clear, "Clear", string.Empty)
      };

    public ListActionType ListActionType
    {
      get
      {
        return m_ListActionType;
      }
      set
      {
        if (m_ListActionType == value) return;
        m_ListActionType = value;
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(ListActionType)));
      }
    }

    public string Description
    {
      get
      {
        return m_Description;
      }
      set
      {
        // string.Equals compares by value and accepts null on either side, so setting the same
        // text again raises no event.
        if (string.Equals(m_Description, value)) return;
        m_Description = value;
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(Description)));
      }
    }

    public string Preposition
    {
      get
      {
        return m_Preposition;
      }
      set
      {
        if (string.Equals(m_Preposition, value)) return;
        m_Preposition = value;
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(Preposition)));
      }
    }

    public ListActionTypeDescription(ListActionType listActionType, string description, string preposition)
    {
      // Assigns through the properties, so the change checks run, although no handler can be
      // attached yet during construction.
      ListActionType = listActionType;
      Description = description;
      Preposition = preposition;
    }

    protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
    {
      PropertyChanged?.Invoke(this, eventArgs);
    }
  }
}

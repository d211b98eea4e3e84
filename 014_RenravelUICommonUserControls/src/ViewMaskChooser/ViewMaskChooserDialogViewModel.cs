/*
 * The view model builds mask groups once from MaskProvider.Current, one per category, each holding
 * the templates whose Category matches that category. It keeps a single selection across the
 * groups: UpdateSelectedMask clears every group and then marks the group that contains the chosen
 * template. When changes are committed, it reads the first group with a selection and raises
 * MaskSelected with that template, or raises nothing if no group has one. MaskGroup carries each
 * category's expansion, template list and selection, and raises PropertyChanged only when a value
 * actually changes.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Attribute;
using MiriRa.Configuration;
using Renravel.Common.Configuration;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using Prism.Regions;
using EnumerableExtensions = System.EnumerableExtensions;

namespace Renravel.UI.Common.UserControls.ViewMaskChooser
{
  public class ViewMaskChooserDialogViewModel : DataEditorViewModel, IViewMaskChooserDialogViewModel
  {
    #region Event

    /// <summary>
    /// Occurs when a new mask is chosen from the list
    /// </summary>
    public event EventHandler<MaskSelectedEventArgs> MaskSelected;

    #endregion Event

    #region Fields

    /// <summary>
    /// Filled on the first MaskGroups access and never rebuilt, so provider changes made after that
    /// access are not reflected.
    /// </summary>
    private ObservableCollection<MaskGroup> mMaskGroups;

    #endregion Fields

    #region IViewMaskChooserDialogViewModel Implementation

    /// <summary>
    /// Gets the mask templates grouped by their category
    /// </summary>
    public ObservableCollection<MaskGroup> MaskGroups => mMaskGroups ?? (mMaskGroups = CreateMaskGroupCollection());

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateSelectedMask(MaskTemplate selectedMask)
    {
      // Clearing every group first is what keeps the selection unique: picking a template in group
      // B after one in group A leaves A with nothing selected.
      foreach (var group in MaskGroups)
      {
        group.SelectedMask = null;
      }
      // A null or unknown template matches no group, unless some group's Masks holds that value,
      // so everything stays cleared.
      var matchingGroup = MaskGroups.FirstOrDefault(group => group.Masks.Contains(selectedMask));
      if (matchingGroup != null)
      {
        matchingGroup.SelectedMask = selectedMask;
      }
    }
    #endregion IViewMaskChooserDialogViewModel Implementation

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="ViewMaskChooserDialogViewModel" /> class.
    /// </summary>
    /// <param name="view">The view.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public ViewMaskChooserDialogViewModel(IViewMaskChooserDialogView view)
      : base(view)
    {
    }

    #endregion Constructor

    #region Methods

    /// <summary>
    /// Commits the changes back to the data that this edit view model represents.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void PerformCommitChanges()
    {
      var selectedMask = GetSelectedMask();
      if (selectedMask != null)
      {
        RaiseMaskSelected(selectedMask);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private MaskTemplate GetSelectedMask()
    {
      // When selection goes only through UpdateSelectedMask, at most one group has a SelectedMask,
      // so the first one found is the chosen template.
      var matchingGroup = MaskGroups.FirstOrDefault(group => group.SelectedMask != null);
      return matchingGroup?.SelectedMask;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private ObservableCollection<MaskGroup> CreateMaskGroupCollection()
    {
      var maskGroups = new List<MaskGroup>();
      // Group order follows MaskCategories. A template whose category is not listed ends up in no
      // group, and a repeated category produces two groups with the same templates.
      foreach (var category in MaskProvider.Current.MaskCategories)
      {
        var group = new MaskGroup(category);
        group.Masks = MaskProvider.Current.MaskTemplates.Where(template => template.Category == group.Category).ToObservable();
        maskGroups.Add(group);
      }

      return maskGroups.ToObservable();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RaiseMaskSelected(MaskTemplate mask)
    {
      // With no subscribers, committing has no visible effect.
      MaskSelected?.Invoke(this, new MaskSelectedEventArgs(mask));
    }

    #endregion Methods
  }

  /// <summary>
  /// Carries the template chosen at commit time to MaskSelected subscribers.
  /// </summary>
  public class MaskSelectedEventArgs : EventArgs
  {
    /// <summary>
    /// Gets or sets the currently selected mask
    /// </summary>
    public MaskTemplate SelectedMask { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="MaskSelectedEventArgs" /> class.
    /// </summary>
    /// <param name="selectedMask">The selected mask.</param>
    public MaskSelectedEventArgs(MaskTemplate selectedMask)
    {
      SelectedMask = selectedMask;
    }
  }

  public class MaskGroup : INotifyPropertyChanged
  {
    #region Events

    /// <summary>
    /// Occurs when a property value changes.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    #endregion Events

    #region Fields

    private string mCategory;
    private bool mIsExpanded;
    private ObservableCollection<MaskTemplate> mMasks;
    private MaskTemplate mSelectedMask;

    #endregion Fields

    #region Properties

    public string Category
    {
      get => mCategory;
      set
      {
        // The comparison is ordinal, so a change in letter case alone counts as a change and
        // raises PropertyChanged.
        if (string.Equals(mCategory, value, StringComparison.Ordinal))
          return;
        mCategory = value;
        OnPropertyChanged(nameof(Category));
      }
    }

    public bool IsExpanded
    {
      get => mIsExpanded;
      set
      {
        if (mIsExpanded == value)
          return;
        mIsExpanded = value;
        OnPropertyChanged(nameof(IsExpanded));
      }
    }

    public ObservableCollection<MaskTemplate> Masks
    {
      get => mMasks;
      set
      {
        // ObservableCollection uses reference equality, so only assigning a different collection
        // notifies. Item changes are reported by the collection itself.
        if (Equals(mMasks, value))
          return;
        mMasks = value;
        OnPropertyChanged(nameof(Masks));
      }
    }

    public MaskTemplate SelectedMask
    {
      get => mSelectedMask;
      set
      {
        // Setting null when the value is already null raises nothing, so the clearing loop in
        // UpdateSelectedMask only notifies groups that had a selection.
        if (Equals(mSelectedMask, value))
          return;
        mSelectedMask = value;
        OnPropertyChanged(nameof(SelectedMask));
      }
    }

    #endregion Properties

    public MaskGroup(string category)
    {
      // Masks stays null until it is assigned after construction, as CreateMaskGroupCollection
      // does.
      Category = category;
    }

    #region Event trigger methods

    /// <summary>
    /// Called when a property has changed value.
    /// </summary>
    /// <param name="propertyName">The name of the property that has changed.</param>
    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion Event trigger methods
  }

  /// <summary>
  /// Adds no members. It gives the dialog's navigation its own parameter type.
  /// </summary>
  public class ViewMaskChooserNavigationParameters : RenravelNavigationParameters
  {
  }
}

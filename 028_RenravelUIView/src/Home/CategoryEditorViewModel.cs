/*
 * Edits a single category name and, on commit, asks the tag aggregation service to create that
 * category. The OK command is enabled only for a non-empty name that differs from the current
 * project's name and from every existing category tag name. The CategoryName setter raises
 * CanExecuteChanged, so this check reruns on each edit.
 */
using System;
using System.Linq;
using Renravel.Common.Utility;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Project;
using MiriRa.Taxonomy;
using Prism.Regions;

namespace Renravel.UI.View.Home
{
  /// <summary>
  /// Provides a view model that handles the creation of a category.
  /// </summary>
  public class CategoryEditorViewModel : DataEditorViewModel, ICategoryEditorViewModel
  {
    #region Fields

    private string _categoryName;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the CategoryEditorViewModel class.
    /// </summary>
    /// <param name="view">The view.</param>
    public CategoryEditorViewModel(ICategoryEditorView view)
      : base(view)
    {
    }

    #endregion
    protected override void PerformCommitChanges()
    {
      TagAggregationService.Current.CreateCategory(CategoryName);
    }

    protected override bool CanExecuteOkCommand()
    {
      // These are exact string comparisons, so case differences count as distinct: "tools" passes
      // when a tag "Tools" exists.
      return CategoryName.IsEmpty() == false &&
        CategoryName != ProjectDefinition.Current.Name &&
        TagAggregationService.Current.RetrieveCategoryTags(OperatingContext).All(o =>
          o.TagName != CategoryName);
    }

    #region Properties

    public string CategoryName
    {
      get
      {
        return _categoryName;
      }
      set
      {
        if (string.Equals(_categoryName, value, StringComparison.Ordinal))
          return;

        OnPropertyChanging("CategoryName");

        _categoryName = value;
        OnPropertyChanged("CategoryName");
        // This runs after the field is updated, so the re-evaluated check sees the new name.
        OkButtonCommand.RaiseCanExecuteChanged();
      }
    }

    #endregion
  }
}

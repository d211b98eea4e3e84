/*
 * Presents a model definition's tags for editing. SynchronizeData rebuilds a bound, name-sorted
 * Tags list of the non-category tags and pulls the category tag out into Category. Commands delete
 * a tag in place or open a tag editor dialog to add a tag or to add or edit the category.
 * ConfigureCommands must run before SynchronizeData, because FindCategory raises CanExecuteChanged
 * on the commands it creates. After a deletion, the change monitor is notified and the list is
 * rebuilt from the model.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Renravel.Common;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Common;
using MiriRa.Taxonomy;
using MiriRa.Enumeration;
using Renravel.UI.Common.UserControls;
using Renravel.UI.View.EntityEditor;
using Prism.Commands;
using Renravel.Infrastructure;

namespace Renravel.UI.View.EntityEditor
{
    public class TagListEditorViewModel<TModelDefinition> : ModelEditorComponentViewModel<TModelDefinition>, ITagListEditorViewModel<TModelDefinition> where TModelDefinition : class, IModelDefinition
	{
		#region properties

        #region Commands
        /// <summary>
        /// Command to delete a tag.
        /// </summary>
        public DelegateCommand<Tag> DeleteTagCommand
        {
            get { return deleteTagCommand; }
            set
            {
                OnPropertyChanging("DeleteTagCommand");

                if (Equals(DeleteTagCommand, value))
                {
                    return;
                }

                deleteTagCommand = value;
                OnPropertyChanged("DeleteTagCommand");
            }
        }
        private DelegateCommand<Tag> deleteTagCommand;

        /// <summary>
        /// Command to add or edit the category tag.
        /// </summary>
        public DelegateCommand EditCategoryCommand
        {
            get { return editCategoryCommand; }
            set
            {
                if (editCategoryCommand == value)
                {
                    return;
                }

                if (Equals(EditCategoryCommand, value))
                {
                    return;
                }

                OnPropertyChanging("EditCategoryCommand");

                editCategoryCommand = value;
                OnPropertyChanged("EditCategoryCommand");
            }
        }
        private DelegateCommand editCategoryCommand;

        /// <summary>
        /// Command to add the nwe tag.
        /// </summary>
        public DelegateCommand AddTagCommand
        {
            get { return addTagCommand; }
            set
            {
                if (addTagCommand == value)
                {
                    return;
                }

                if (Equals(AddTagCommand, value))
                {
                    return;
                }

                OnPropertyChanging("AddTagCommand");

                addTagCommand = value;
                OnPropertyChanged("AddTagCommand");
            }
        }
        private DelegateCommand addTagCommand;


        #endregion Commands

        /// <summary>
        /// Is the tag edited part of the presentationf or a biv (true) or the business logic (false)?
        /// </summary>
        public bool IsViewRelated
        {
            get
            {
                // True only when the model definition's type is BusinessIntelligenceView.
                return ModelDefinition.ModelType == ModelType.BusinessIntelligenceView ||
                       ModelDefinition.ModelType == ModelType.BusinessIntelligenceView;
            }
        }

        public string CategoryButtonText
        {
            get
            {
                // Depends on Category, so the Category setter also raises change notifications for
                // this property.
                return Category != null ? "Edit Category" : "Add Category";
            }
        }

        /// <summary>
        /// Contains the category tag..
        /// </summary>
        public Tag Category
        {
            get { return category; }
            set
            {
                if (category == value)
                {
                    return;
                }

                if (Equals(Category, value))
                {
                    return;
                }

		// The button label derives from Category, so its bindings are notified together with
		// Category itself.
		OnPropertyChanging("CategoryButtonText");
			
                OnPropertyChanging("Category");

                category = value;
                OnPropertyChanged("CategoryButtonText");
                OnPropertyChanged("Category");
            }
        }
        private Tag category;

		/// <summary>
		/// Contains the collection of tags we want to display in our list.
		/// </summary>
		public ObservableCollection<Tag> Tags
		{
			get { return tags; }
			set
			{
				OnPropertyChanging("Tags");

				if (Equals(Tags, value))
				{
					return;
				}

				tags = value;
				OnPropertyChanged("Tags");
			}
		}
		private ObservableCollection<Tag> tags;

        /// <summary>
        /// True when the model definition is an enumeration entity definition.
        /// </summary>
        public bool IsOwnerEnumeration => ModelDefinition is IEnumerationEntityDefinition;
        #endregion


		#region Construction
		/// <summary>
		/// Constructs the view model.
		/// </summary>
		/// <param name="view">The view acting as view.</param>
		public TagListEditorViewModel(ITagListEditorView view) : base(view)
		{
		}
		#endregion

		#region Methods
        /// <summary>
        /// Initializes the view model.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            Title = "Tags";
            LastUpdateTimestamp = DateTime.Now.Ticks;

            return;
        }

        /// <summary>
        /// Connects the commands to methods.
        /// </summary>
        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();

            // Deletion edits the model definition directly, flags the change to the editor's
            // change monitor, then rebuilds the displayed list so it matches the model again.
            DeleteTagCommand = new DelegateCommand<Tag>
                (tag =>
                {
                    ModelDefinition.Tags.Remove(tag);
                    SourceEditor.ChangeMonitor.RaiseChangeDetectedEvent();

                    SynchronizeData();
                });
            
            // Adding passes no tag and the Default type, and CanAddTag enables this only while a
            // category tag exists.
            this.AddTagCommand = new DelegateCommand(() => AddEditTag(null, TagType.Default), CanAddTag);
            // Passes the current Category, null when none exists, so one command serves both
            // adding and editing; it has no CanExecute check.
            this.EditCategoryCommand = new DelegateCommand(() => AddEditTag(Category, TagType.Category));

        }

        /// <summary>
        /// Fills the tag list from the tags of the model definition.
        /// </summary>
        protected override void SynchronizeData()
        {

            IsInitializing = true;

            // The model's tag collection is registered on every synchronization, including the one
            // after each deletion.
            ChangeMonitor.MonitorCollection(ModelDefinition.Tags);

            // Refreshes Category and command availability before the rebuild; the commands from
            // ConfigureCommands must already exist.
            FindCategory();

            // Clearing keeps the same collection instance bound to the view; a new one, raising a
            // Tags change, is created only on the first call.
            if (Tags != null)
            {
                Tags.Clear();
            }
            else
            {
                Tags = new ObservableCollection<Tag>();
            }

            // Category tags stay out because Category shows them; for example, model tags b and a
            // plus category c give the list a, b.
            foreach (var tag in ModelDefinition.Tags.Where(tag => tag.TagType != TagType.Category).OrderBy(tag => tag.TagName))
            {
                Tags.Add(tag);
            }

            IsInitializing = false;

            return;
        }


        void AddEditTag(Tag tag, TagType tagType)
        {
            // The wait cursor covers the navigation and is released when the using block ends,
            // even on an exception.
            using (WaitCursor.StartWait())
            {

                // Opens the tag editor in the dialog region; the lambda receives the editor's view
                // model to set it up.
                NavigationService.Current.NavigateTo<ITagEditorViewModel>
                    (RegionNames.DialogRegion,
                        viewModel =>
                    {
                        viewModel.Tags = ModelDefinition.Tags;
                        viewModel.TagType = tagType;
                        // Icons are allowed only for the BusinessIntelligenceViewTest model type.
                        viewModel.AllowIcon = ModelDefinition.ModelType == ModelType.BusinessIntelligenceViewTest;
                        viewModel.LibraryDco = ModelDefinition.LibraryDefinition.LibraryDco;
                        // Null when adding a tag; otherwise the category tag to edit.
                        viewModel.Tag = tag;
                        
                    });
            }
        }

        void FindCategory()
        {
            // Yields null when the model has no category tag, and the first one in model order if
            // there are several.
            Category = ModelDefinition.Tags.FirstOrDefault(tag => tag.TagType == TagType.Category);
            // Both commands are re-queried because CanAddTag depends on Category.
            EditCategoryCommand.RaiseCanExecuteChanged();
            AddTagCommand.RaiseCanExecuteChanged();
        }

        private bool CanAddTag()
        {
            return Category != null;
        }
		#endregion
	}
}

namespace Renravel.UI.View.ProcessEditor
{
   using System;
   using System.Collections.Generic;
   using System.ComponentModel;
   using System.Linq;
   using Renravel.Common.Extension;
   using Renravel.Infrastructure.Composition;
   using Renravel.Infrastructure.UserInterface;
   using MiriRa.Common;
   using MiriRa.Expression;
   using MiriRa.TypeDefinition;
   using MiriRa.VariableDefinition;
   using MiriRa.Process;

   /// <summary>
   /// Represents the view model for the <see cref="CreateFromNodeEditorView"/> view.
   /// </summary>
   public class CreateFromNodeEditorViewModel : ProcessNodeViewModelBase, ICreateFromNodeEditorViewModel
   {
      #region Fields

      /// <summary>
      /// The monitor is created and stopped through AutoCleanupAction, so its lifetime follows this
      /// view model's cleanup.
      /// </summary>
      private ChangeMonitor ChangeMonitor;
      private String targetVariable;
      private ITypeDefinition createAsType;
      private String fromExpressionText;

      #endregion

#region Constructors

      /// <summary>
      /// Constructs a new instance of <see cref="CreateFromNodeEditorViewModel"/> with the specified
      /// <see cref="View"/> object.
      /// </summary>
      /// <param name="view">
      /// The view to be bound by this instance.
      /// </param>
      public CreateFromNodeEditorViewModel(ICreateFromNodeEditorView view) : base(view)
      {
         this.Title = "Create From";

         // This must run before MonitorProperties below, which dereferences the monitor the first
         // action assigns.
         this.AutoCleanupAction(
            () => this.ChangeMonitor = new ChangeMonitor(this),
            () => this.ChangeMonitor.StopMonitoring());

         // Only these four properties mark the editor dirty and re-evaluate the OK command; a new
         // user-editable property must be added here too.
         this.ChangeMonitor.MonitorProperties<CreateFromNodeEditorViewModel>(
             this,
             m => m.FromExpressionText,
             m => m.CreateAsType,
             m => m.TargetVariable,
             m => m.Description);

         // The handler is attached after monitoring is configured and detached on cleanup, so a
         // disposed editor no longer reacts to changes.
         this.AutoCleanupAction(
             () => this.ChangeMonitor.ChangeDetected += HandleTrackableValuesChanged,
             () => this.ChangeMonitor.ChangeDetected -= HandleTrackableValuesChanged);
      }

       #endregion
       #region Properties

      /// <summary>
      /// Gets or sets the <see cref="CreateFromNode"/> being displayed in the editor.
      /// </summary>
      public new CreateFromNode SourceNode
      {
         get
         {
            return (CreateFromNode)base.SourceNode;
         }

         set
         {
            // PropertyChanging is raised even when the value turns out to be equal, so listeners
            // may see a changing notification with no matching changed one.
            this.OnPropertyChanging(nameof(this.SourceNode));

            if (Object.Equals(this.SourceNode, value))
            {
               return;
            }

            base.SourceNode = value;
            this.OnPropertyChanged(nameof(this.SourceNode));
         }
      }

      /// <summary>
      /// Gets or sets the name of the target variable being specified.
      /// </summary>
      public String TargetVariable
      {
         get
         {
            return this.targetVariable;
         }

         set
         {
            if (this.targetVariable == value)
            {
               return;
            }

            this.OnPropertyChanging(nameof(this.TargetVariable));
            this.targetVariable = value;
            this.OnPropertyChanged(nameof(this.TargetVariable));
         }
      }

      /// <summary>
      /// Gets or sets the type as which the expression will be created.
      /// </summary>
      public ITypeDefinition CreateAsType
      {
         get
         {
            return this.createAsType;
         }

         set
         {
            if (Object.Equals(this.createAsType, value))
            {
               return;
            }

            this.OnPropertyChanging(nameof(this.CreateAsType));
            this.createAsType = value;
            this.OnPropertyChanged(nameof(this.CreateAsType));
         }
      }

      /// <summary>
      /// Gets or the expression text being used to create.
      /// </summary>
      public String FromExpressionText
      {
         get
         {
            return this.fromExpressionText;
         }

         set
         {
            if (this.fromExpressionText == value)
            {
               return;
            }

            // FromExpression and CompatibleDataTypes are computed from this text, so bindings to
            // them are notified alongside it.
            this.OnPropertyChanging(nameof(this.FromExpression));
            this.OnPropertyChanging(nameof(this.CompatibleDataTypes));
            this.OnPropertyChanging(nameof(this.FromExpressionText));
            this.fromExpressionText = value;
            this.OnPropertyChanged(nameof(this.FromExpression));
            this.OnPropertyChanged(nameof(this.CompatibleDataTypes));
            this.OnPropertyChanged(nameof(this.FromExpressionText));
         }
      }

      /// <summary>
      /// Gets the list of variables that can be assigned to from within the Create From node.
      /// </summary>
      public IVariableDefinitionCollection AssignableVariableDefinitions
      {
         get
         {
            // A new collection is built on every read; callers relying on identity see a fresh
            // instance after each AvailableVariables change.
            return new VariableDefinitionCollection(this.AvailableVariables.Where(variableDefinition => variableDefinition.IsSettable));
         }
      }


      /// <summary>
      /// Gets a list of type definitions that can be created as via the from expression specified.
      /// </summary>
      public IEnumerable<ITypeDefinition> CompatibleDataTypes
      {
         get
         {
            // With no parseable expression or no known result type, every declarable type is
            // offered instead of only descendants.
            if (this.FromExpression != null
               && this.FromExpression.DataType != null)
            {
               // Only declarable descendants of the expression's type are offered, so the created
               // value can hold the expression's result.
               return TypeDefinitionService.Current.FindDescendants(this.FromExpression.DataType, this.OperatingContext)
                  .Where(type => type.IsDeclarable)
                  .ToObservable();
            }

            return TypeDefinitionService.Current.RetrieveDeclarableDataTypes(this.OperatingContext).ToObservable();
         }
      }

      /// <summary>
      /// Gets the result of parsing the <see cref="FromExpressionText"/>.
      /// </summary>
      private IExpression FromExpression
      {
         get
         {
            if (this.FromExpressionText == null)
            {
               return null;
            }

            // The text is parsed again on every read, so each access may return a new expression
            // object.
            return this.DiagramContext.ParseExpression(this.FromExpressionText);
         }
      }

      #endregion
      #region Event Handling

      /// <inheritdoc />
      public override void OnPropertyChanged(String propertyName)
      {
         base.OnPropertyChanged(propertyName);

         // AssignableVariableDefinitions is derived from AvailableVariables, so its change is
         // forwarded.
         if (propertyName == this.GetPropertyName(model => model.AvailableVariables))
         {
            this.OnPropertyChanged(nameof(this.AssignableVariableDefinitions));
         }
      }

      /// <inheritdoc />
      protected override Boolean CanExecuteOkCommand()
      {
         if (String.IsNullOrWhiteSpace(this.TargetVariable) ||
            this.CreateAsType == null ||
            this.FromExpressionText.IsEmpty())
         {
            return false;
         }

         return true;
      }

      /// <inheritdoc />
      protected override void UpdateNode()
      {
         // The expression is re-parsed here from the current text rather than cached from an
         // earlier read.
         this.SourceNode.CreateAsType = this.CreateAsType;
         this.SourceNode.FromExpression = this.FromExpression;
         this.SourceNode.RegisterTargetVariableFromName(this.TargetVariable);
      }

      /// <inheritdoc />
      protected override void InitializeNodeEditorViewModel()
      {
         // Convert.ToString turns a null node value into an empty string, so these fields start as
         // text rather than null.
         this.TargetVariable = Convert.ToString(this.SourceNode.TargetVariable);
         this.CreateAsType = this.SourceNode.CreateAsType;
         this.FromExpressionText = Convert.ToString(this.SourceNode.FromExpression);
      }

      /// <summary>
      /// Handles the change to the trackable properties of the underlying model.
      /// </summary>
      /// <param name="sender">
      /// The sender of the event.
      /// </param>
      /// <param name="args">
      /// Arguments passed with the event itself.
      /// </param>
      private void HandleTrackableValuesChanged(Object sender, EventArgs args)
      {
         // Queued on the dispatcher so the command refresh and dirty flag run on the UI thread
         // even when a change is raised elsewhere.
         this.Dispatcher.QueueAction(() =>
         {
            this.OkButtonCommand.RaiseCanExecuteChanged();
            this.MarkDirty();
         });
      }

      #endregion
   }
}

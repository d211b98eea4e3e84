using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Infrastructure.Composition;
using MiriRa;
using MiriRa.Analysis;
using MiriRa.BoundedContext;
using MiriRa.Configuration;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using Renravel.UI.View.EntityEditor;

namespace Renravel.UI.View.DataTransferEditor
{
   /// <summary>Describes a view model for an instance of <see cref="IDataTransferPropertyEditorView" />.</summary>
   public class DataTransferPropertyEditorViewModel : PropertyEditorViewModel<IDataTransferDefinition>, IDataTransferPropertyEditorViewModel
   {
      private IList<ITypeDefinition> builtInTypes;
      private IOperatingContext operatingContext;
      private ITypeDefinition yesNoQuestionTypeDefinition;

      /// <summary>Gets the operating context that is used by the view model.</summary>
      public override IOperatingContext OperatingContext
      {
         // Created lazily once and cached, so every call shares one editor context wrapping the
         // base context.
         get { return operatingContext ?? (operatingContext = new DataTransferEditorOperatingContext(base.OperatingContext)); }
      }

      /// <summary>Gets a value indicating whether relationships are allowed for this data type or not. Relationships allow the editor to connect the data type to any items.</summary>
      /// <value>
      /// <c>true</c> if the editor allows relations; otherwise, <c>false</c>.
      /// </value>
      public override bool AllowRelationships
      {
         get { return false; }
      }

      /// <summary>Gets a value indicating whether the editor supports a contract name or not.</summary>
      /// <value>
      /// <c>true</c> if the editor can set contract name; otherwise, <c>false</c>.
      /// </value>
      public override bool SupportsContractName
      {
         get { return true; }
      }

      /// <summary>Gets a value indicating whether the editor supports a contract type or not.</summary>
      /// <value>
      /// <c>true</c> if the editor can set contract type; otherwise, <c>false</c>.
      /// </value>
      public override bool SupportsContractType
      {
         get { return true; }
      }

      /// <summary>Gets a list of built-in types that are allowed to be selectable as data type.</summary>
      /// <value>
      /// The list of allowed built-in types.
      /// </value>
      protected IList<ITypeDefinition> AllowedBuiltInTypes
      {
         get
         {
            // Built once per view model; membership checks against this list depend on equality of
            // type definitions, not identity.
            return builtInTypes ?? (builtInTypes = new List<ITypeDefinition>
                                                   {
                                                       new IntegerTypeDefinition(),
                                                       new DecimalTypeDefinition(),
                                                       new DateTypeDefinition(),
                                                       new CurrencyTypeDefinition(),
                                                       new TextTypeDefinition(),
                                                       new SecuredTextTypeDefinition(),
                                                       new TimespanTypeDefinition()
                                                   });
         }
      }

      /// <summary>Gets the yes/no question type definition.</summary>
      protected ITypeDefinition YesNoQuestionTypeDefinition
      {
         get
         {
            // Resolved on first use and cached for the life of the view model, so later project
            // changes are not reflected.
            return yesNoQuestionTypeDefinition ?? (yesNoQuestionTypeDefinition = DetermineYesNoQuestionTypeDefinition());
         }
      }

      /// <summary>Initializes a new instance of the <see cref="DataTransferPropertyEditorViewModel" /> class.</summary>
      /// <param name="view">The instance of <see cref="IPropertyEditorView" /> this view model is attached to.</param>
      public DataTransferPropertyEditorViewModel(IPropertyEditorView view)
         : base(view)
      {
      }

      /// <summary>Synchronizes the data types which should be listed in the drop down list.</summary>
      protected override void SynchronizeDataTypes()
      {
         // The current selection is captured before the list is cleared so it can be restored
         // afterwards by equality, not by reference.
         var selectedDataType = SelectedDataType;

         DataTypes.Clear();

         IList<ITypeDefinition> availableDataTypes = new List<ITypeDefinition>();
         // Inherited properties may only narrow to types derived from the inherited type, so they
         // skip the general built-in, yes/no and origin filters.
         var dataTransferEntityDefinitionProperty = Property as DataTransferEntityDefinitionProperty;
         if (dataTransferEntityDefinitionProperty != null && dataTransferEntityDefinitionProperty.IsInherited)
         {
            availableDataTypes.AddRange(
               dataTransferEntityDefinitionProperty.DetermineSuitableDerivedDataTypes(OperatingContext));
         }
         else
         {
            availableDataTypes.AddRange(
               TypeDefinitionService
                  .Current
                  .RetrieveDeclarableDataTypes(OperatingContext)
                  .Where(o =>
                            IsItemAllowedBecauseOfBuiltInType(o)
                            || IsItemAllowedBecauseOfDataTransfer(o)
                            || o.Equals(YesNoQuestionTypeDefinition)));
         }

         // The circular filter runs after both branches, so even an inherited property cannot
         // offer a descendant of the edited definition.
         availableDataTypes = RemoveItemsWhichWouldResultInCircularTransferReference(availableDataTypes);

         DataTypes.AddRange(availableDataTypes);

         // If the previous type is no longer offered, FirstOrDefault clears the selection to null
         // rather than keeping a type that is not in the list.
         if (selectedDataType != null)
         {
            SelectedDataType = DataTypes.FirstOrDefault(type => type.Equals(selectedDataType));
         }
      }

      /// <summary>
      /// Creates the data transfer property.
      /// </summary>
      protected override EntityDefinitionProperty CreateDataTransferProperty()
      {
         // Asynchronous-process origins pass an extra true flag to the property collection; every
         // other origin uses the overload without it.
         if (ModelDefinition.OriginatorModelType == ModelType.AsynchronousProcess)
         {
            // Optionality is the inverse of IsRequired.
            return ModelDefinition.Properties.AddDataTransferProperty(Name,
                                                                       ContractName,
                                                                       ContractType,
                                                                       EffectiveDataType,
                                                                       !IsRequired,
                                                                       true);
         }

         return ModelDefinition.Properties.AddDataTransferProperty(Name,
                                                                    ContractName,
                                                                    ContractType,
                                                                    EffectiveDataType,
                                                                    !IsRequired);
      }

      /// <summary>
      /// Removes the edited definition's descendants, archived ones included, so a field cannot
      /// point at a type that already builds on this definition.
      /// </summary>
      private IList<ITypeDefinition> RemoveItemsWhichWouldResultInCircularTransferReference(IList<ITypeDefinition> dataTypes)
      {
         var listWithoutUnwantedItems = new List<ITypeDefinition>(dataTypes);

         // Without a model definition, or when it is not registered as a type, the list is
         // returned unchanged.
         if (ModelDefinition != null)
         {
            var inPolicyModelTypeDefinition = TypeDefinitionService.Current.FindById(ModelDefinition.Id);
            if (inPolicyModelTypeDefinition != null)
            {
               var descendants = TypeDefinitionService
                  .Current
                  .FindDescendants(inPolicyModelTypeDefinition, OperatingContext)
                  .ToList();
               if (descendants.IsNotEmpty())
               {
                  foreach (var descendant in descendants)
                  {
                     // Remove relies on type definition equality; descendants not present in the
                     // list are ignored.
                     listWithoutUnwantedItems.Remove(descendant);
                  }
               }
            }
         }

         return listWithoutUnwantedItems;
      }

      /// <summary>
      /// In implementation projects the yes/no type is mapped to its implementation-library
      /// version; otherwise any replacement type for the context is used.
      /// </summary>
      private ITypeDefinition DetermineYesNoQuestionTypeDefinition()
      {
         var yesNoQuestion = TypeDefinitionService.Current.FindById(MiriRa.Configuration.Settings.Current.YesNoQuestionIdentifier);
         if (ProjectDefinition.Current.ProjectType == Dal.Interface.DataCarrier.Project.ProjectType.Implementation)
         {
            return ImplementationManagementService.Current.GetImplementationVersionOfDataType(
               ProjectDefinition.Current.ImplementationLibrary, yesNoQuestion);
         }

         return yesNoQuestion.FindReplacementType(OperatingContext);
      }

      /// <summary>
      /// A data transfer is selectable only when it has the same originator as the definition being
      /// edited.
      /// </summary>
      private bool IsItemAllowedBecauseOfDataTransfer(ITypeDefinition o)
      {
         if (o.IsDataTransfer())
         {
            var dataTransferDefinition = o.ModelDefinition as IDataTransferDefinition;
            if (dataTransferDefinition != null
                && Equals(
                   dataTransferDefinition.Originator,
                   ModelDefinition.Originator)
               ) //If the data transfer is part of the process' data transfer list, it is defined in this context and can be used.
            {
               return true;
            }
         }

         return false;
      }

      /// <summary>
      /// Built-in types pass only if they appear in the fixed allowed list, which relies on type
      /// definition equality for Contains.
      /// </summary>
      private bool IsItemAllowedBecauseOfBuiltInType(ITypeDefinition o)
      {
         if (o.IsBuiltIn() && AllowedBuiltInTypes.Contains(o))
         {
            return true;
         }

         return false;
      }
   }
}

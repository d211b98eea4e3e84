using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Identifiers;

namespace MiriRa.Change
{
   /// <summary>
   /// Defines the properties and behaviours of a model change
   /// </summary>
   public abstract class ModelChange : ChangeContainer
   {
      #region ModelAttributeChanges

      /// <summary>
      /// Gets the model attribute changes.
      /// </summary>
      public IEnumerable<ModelAttributeChange> ModelAttributeChanges
      {
         get
         {
            // Only ModelAttributeChange items are yielded. Derived changes keep their own item
            // types, such as parameter changes, in the same ChangeItems list.
            return ChangeItems.OfType<ModelAttributeChange>();
         }
      }

      #endregion
      #region Constructors and Finalizers

      /// <summary>
      /// Initialises an instance of the receiver
      /// </summary>
      /// <param name="modelId">Model change id</param>
      /// <param name="changeType">Model change type</param>
      protected ModelChange(Identifier modelId, ChangeType changeType) : base(modelId, changeType)
      {
      }
      #endregion

      #region Methods

      /// <summary>
      /// Gets a model attribute change
      /// </summary>
      /// <param name="attributeChangeIdType">Type of the model attribute change id.</param>
      /// <returns>The model attribute change</returns>
      public ModelAttributeChange GetModelAttributeChange(ModelAttributeChangeIdType attributeChangeIdType)
      {
         try
         {
            // The Id value of each attribute change is compared with the enum member name. Null is
            // returned when the attribute was not changed, and the first match when several share
            // a name.
            return ModelAttributeChanges.FirstOrDefault(attributeChange =>
                     attributeChange.Id.Value == attributeChangeIdType.ToString());
         }
         catch (Exception processException)
         {
            // Failures are logged with the attribute type and model id, then rethrown with throw;
            // so callers still see the original exception and stack trace.
            ExceptionLogger.LogException(processException,
               "getting the [{0}] attribute change for model change [{1}]",
               attributeChangeIdType, Id);
            throw;
         }
      }

      /// <summary>
      /// Adds an model attribute change
      /// </summary>
      /// <param name="attributeChange">Change to add</param>
      public void AddModelAttributeChange(ModelAttributeChange attributeChange)
      {
         try
         {
            AddChangeItem(attributeChange);
         }
         catch (Exception processException)
         {
            ExceptionLogger.LogException(processException,
               "adding attribute change [{0}] for model change [{1}]",
               attributeChange.Id, Id);
            throw;
         }
      }

      /// <summary>
      /// Removes a model attribute change
      /// </summary>
      /// <param name="attributeChange">Change to remove</param>
      public void RemoveModelAttributeChange(ModelAttributeChange attributeChange)
      {
         try
         {
            RemoveChangeItem(attributeChange);
         }
         catch (Exception processException)
         {
            ExceptionLogger.LogException(processException,
               "removing attribute change [{0}] from model change [{1}]",
               attributeChange.Id, Id);
            throw;
         }
      }

      #endregion
   }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common.Identifiers;
using Renravel.Common;

namespace MiriRa.Change
{
   /// <summary>
   /// Defines the properties and behaviours of an external process parameter change
   /// </summary>
   public class ExternalProcessParameterChange : ChangeContainer
   {
      #region AttributeChanges

      /// <summary>
      /// The external process parameter attribute changes.
      /// </summary>
      /// <value>The attribute changes.</value>
      public IEnumerable<ExternalProcessParameterAttributeChange> AttributeChanges
      {
         get
         {
            // Yields only ExternalProcessParameterAttributeChange items from ChangeItems,
            // evaluated each time the sequence is enumerated.
            return ChangeItems.OfType<ExternalProcessParameterAttributeChange>();
         }
      }

      #endregion
      #region Constructors and Finalizers

      /// <summary>
      /// Initialises an instance of the receiver
      /// </summary>
      /// <param name="parameterId">Change id</param>
      /// <param name="changeType">Change type</param>
      public ExternalProcessParameterChange(Identifier parameterId, ChangeType changeType)
         : base(parameterId, changeType)
      {
      }

      #endregion
      
      #region Methods

      /// <summary>
      /// Gets a external process parameter change
      /// </summary>
      /// <param name="attributeChangeIdType">Type of the attribute change id.</param>
      /// <returns>The external process parameter attribute change</returns>
      public ExternalProcessParameterAttributeChange GetAttributeChange(ExternalProcessParameterAttributeChangeIdType attributeChangeIdType)
      {
         try
         {
            // Matches an attribute change whose Id value equals the enum member name, for example
            // Name or DataType. The external process filters depend on this returning null when
            // that attribute was not changed.
            return AttributeChanges.FirstOrDefault(attributeChange =>
                     attributeChange.Id.Value == attributeChangeIdType.ToString());
         }
         catch (Exception processException)
         {
            ExceptionLogger.LogException(processException,
               "getting the [{0}] attribute change", attributeChangeIdType);
            throw;
         }
      }

      /// <summary>
      /// Adds an external process parameter attribute change
      /// </summary>
      /// <param name="attributeChange">Change to add</param>
      public void AddAttributeChange(ExternalProcessParameterAttributeChange attributeChange)
      {
         try
         {
            // The item goes into the shared ChangeItems list, so it is visible through
            // AttributeChanges and GetAttributeChange straight away.
            AddChangeItem(attributeChange);
         }
         catch (Exception processException)
         {
            ExceptionLogger.LogException(processException,
               "adding attribute change [{0}] for external process parameter change [{1}]",
               attributeChange.Id, Id);
            throw;
         }
      }

      /// <summary>
      /// Removes a external process parameter attribute change
      /// </summary>
      /// <param name="attributeChange">Change to remove</param>
      public void RemoveAttributeChange(ExternalProcessParameterAttributeChange attributeChange)
      {
         try
         {
            // Removal also goes through the container, so a removed item is absent from
            // AttributeChanges on the next enumeration.
            RemoveChangeItem(attributeChange);
         }
         catch (Exception processException)
         {
            ExceptionLogger.LogException(processException,
               "removing attribute change [{0}] from external process parameter change [{1}]",
               attributeChange.Id, Id);
            throw;
         }
      }

      #endregion
   }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common.Identifiers;
using Renravel.Common;

namespace MiriRa.Change
{
   /// <summary>
   /// Defines the properties and behaviours of a element pack change
   /// </summary>
   public class ElementPackChange : ViewElementContainerChange
   {
      #region AttributeChanges

      /// <summary>
      /// The element pack attribute changes.
      /// </summary>
      /// <value>The attribute changes.</value>
      public IEnumerable<ElementPackAttributeChange> AttributeChanges
      {
         get
         {
            // Only ElementPackAttributeChange items are yielded, and other items in ChangeItems
            // are skipped. The sequence is lazy, so it reflects ChangeItems at the time it is
            // enumerated.
            return ChangeItems.OfType<ElementPackAttributeChange>();
         }
      }

      #endregion

      #region Constructors and Finalizers

      /// <summary>
      /// Initialises an instance of the receiver
      /// </summary>
      /// <param name="elementPackId">Change id</param>
      /// <param name="changeType">Change type</param>
      public ElementPackChange(Identifier elementPackId, ChangeType changeType)
         : base(elementPackId, changeType)
      {
      }

      #endregion
      
      #region Methods

      /// <summary>
      /// Gets a element pack change
      /// </summary>
      /// <param name="attributeChangeIdType">Type of the attribute change id.</param>
      /// <returns>The element Pack attribute change</returns>
      public ElementPackAttributeChange GetAttributeChange(ElementPackAttributeChangeIdType attributeChangeIdType)
      {
         try
         {
            // The change's Id value is compared with the enum member name, so attribute changes
            // must be created with ids equal to that name. Returns null when none matches and the
            // first one when several do.
            return AttributeChanges.FirstOrDefault(attributeChange =>
                     attributeChange.Id.Value == attributeChangeIdType.ToString());
         }
         catch (Exception processException)
         {
            // The failure is logged with the attribute type and this change's id, then rethrown
            // with throw; so the original stack trace is kept.
            ExceptionLogger.LogException(processException,
               "getting the [{0}] attribute change for element pack change [{1}]",
               attributeChangeIdType, Id);
            throw;
         }
      }

      /// <summary>
      /// Adds an element pack attribute change
      /// </summary>
      /// <param name="attributeChange">Change to add</param>
      public void AddAttributeChange(ElementPackAttributeChange attributeChange)
      {
         try
         {
            AddChangeItem(attributeChange);
         }
         catch (Exception processException)
         {
            ExceptionLogger.LogException(processException,
               "adding attribute change [{0}] for element pack change [{1}]",
               attributeChange.Id, Id);
            throw;
         }
      }

      /// <summary>
      /// Removes a element pack attribute change
      /// </summary>
      /// <param name="attributeChange">Change to remove</param>
      public void RemoveAttributeChange(ElementPackAttributeChange attributeChange)
      {
         try
         {
            RemoveChangeItem(attributeChange);
         }
         catch (Exception processException)
         {
            ExceptionLogger.LogException(processException,
               "removing attribute change [{0}] from element pack change [{1}]",
               attributeChange.Id, Id);
            throw;
         }
      }

      #endregion
   }
}

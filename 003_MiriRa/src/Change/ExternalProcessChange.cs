using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common.Identifiers;
using Renravel.Common;

namespace MiriRa.Change
{
   /// <summary>
   /// Defines the properties and behaviours of a external process change
   /// </summary>
   public class ExternalProcessChange : ModelChange
   {
      #region ParameterChanges

      /// <summary>
      /// The parameter changes.
      /// </summary>
      /// <value>The parameter changes.</value>
      public IEnumerable<ExternalProcessParameterChange> ParameterChanges
      {
         get
         {
            // Only ExternalProcessParameterChange items are yielded, and other item types in
            // ChangeItems are skipped.
            return ChangeItems.OfType<ExternalProcessParameterChange>();
         }
      }

      #endregion
      #region Constructors and Finalizers

      /// <summary>
      /// Initialises an instance of the receiver
      /// </summary>
      /// <param name="externalProcessId">Model change id</param>
      /// <param name="changeType">Model change type</param>
      public ExternalProcessChange(Identifier externalProcessId, ChangeType changeType)
         : base(externalProcessId, changeType)
      {
      }

      #endregion
      
      #region Methods

      /// <summary>
      /// Gets the delete parameter changes
      /// </summary>
      /// <returns>The delete parameter changes</returns>
      public IEnumerable<ExternalProcessParameterChange> GetParameterDeleteChanges()
      {
         try
         {
            // The filter is deferred. It runs when the caller enumerates the result, after this
            // try block has exited, and it sees ChangeItems as they are at that time.
            return ParameterChanges.Where(parameterChange => parameterChange.ChangeType == ChangeType.Delete);
         }
         catch (Exception processException)
         {
            ExceptionLogger.LogException(processException,
               "getting delete parameter changes containing [{0}] updates for external process change [{1}]", AttributeChangeIdType.Name, Id);
            throw;
         }
      }

      /// <summary>
      /// Gets the parameter name changes
      /// </summary>
      /// <returns>The parameter name changes</returns>
      public IEnumerable<ExternalProcessParameterChange> GetParameterNameUpdateChanges()
      {
         try
         {
            // Only updates that carry a Name attribute change are returned. A parameter update
            // that both renames and retypes appears here and also in
            // GetParameterTypeUpdateChanges.
            return
               ParameterChanges.Where(
                  parameterChange =>
                     parameterChange.ChangeType == ChangeType.Update &&
                     parameterChange.GetAttributeChange(ExternalProcessParameterAttributeChangeIdType.Name) != null);
         }
         catch (Exception processException)
         {
            ExceptionLogger.LogException(processException,
               "getting parameter changes containing [{0}] updates for process change [{1}]", AttributeChangeIdType.Name, Id);
            throw;
         }
      }

      /// <summary>
      /// Gets the parameter data type changes
      /// </summary>
      /// <returns>The parameter data type changes</returns>
      public IEnumerable<ExternalProcessParameterChange> GetParameterTypeUpdateChanges()
      {
         try
         {
            // This has the same shape as the name filter but is keyed on the DataType attribute
            // change; updates without one are left out.
            return
               ParameterChanges.Where(
                  parameterChange =>
                     parameterChange.ChangeType == ChangeType.Update &&
                     parameterChange.GetAttributeChange(ExternalProcessParameterAttributeChangeIdType.DataType) != null);
         }
         catch (Exception processException)
         {
            ExceptionLogger.LogException(processException,
               "getting parameter changes containing [{0}] updates for process change [{1}]", AttributeChangeIdType.DataType, Id);
            throw;
         }
      }
      
      /// <summary>
      /// Gets the update parameter changes.
      /// </summary>
      /// <returns>The update parameter changes.</returns>
      public IEnumerable<ExternalProcessParameterChange> GetParameterUpdateChanges()
      {
         try
         {
            // All updates are returned, whatever attributes they touch, so this is a superset of
            // the name and type update results.
            return ParameterChanges.Where(parameterChange => parameterChange.ChangeType == ChangeType.Update);
         }
         catch (Exception processException)
         {
            ExceptionLogger.LogException(processException,
               "getting update parameter changes containing [{0}] updates for external process change [{1}]", AttributeChangeIdType.Name, Id);
            throw;
         }
      }

      /// <summary>
      /// Adds an external process parameter change
      /// </summary>
      /// <param name="parameterChange">Change to add</param>
      public void AddParameterChange(ExternalProcessParameterChange parameterChange)
      {
         try
         {
            // Adding and removing go through the container's item list, which also backs
            // ParameterChanges. A failure is logged with both ids and rethrown.
            AddChangeItem(parameterChange);
         }
         catch (Exception processException)
         {
            ExceptionLogger.LogException(processException,
               "adding parameter change [{0}] for external process change [{1}]", parameterChange.Id, Id);
            throw;
         }
      }

      /// <summary>
      /// Removes a external process parameter change
      /// </summary>
      /// <param name="parameterChange">Change to remove</param>
      public void RemoveParameterChange(ExternalProcessParameterChange parameterChange)
      {
         try
         {
            RemoveChangeItem(parameterChange);
         }
         catch (Exception processException)
         {
            ExceptionLogger.LogException(processException,
               "removing parameter change [{0}] from external process change [{1}]", parameterChange.Id, Id);
            throw;
         }
      }

      #endregion
   }
}

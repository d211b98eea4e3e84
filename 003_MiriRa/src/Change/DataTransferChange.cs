using Renravel.Common.Identifiers;

namespace MiriRa.Change
{
   /// <summary>
   /// Defines the properties and behaviours of a data transfer change
   /// </summary>
   public class DataTransferChange : PropertiesProviderModelChange
   {
      #region Constructors and Finalizers

      /// <summary>
      /// Initialises an instance of the receiver
      /// </summary>
      /// <param name="modelId">Change id</param>
      /// <param name="changeType">Change type</param>
      public DataTransferChange(Identifier modelId, ChangeType changeType) : base(modelId, changeType)
      {
      }

      #endregion
   }
}

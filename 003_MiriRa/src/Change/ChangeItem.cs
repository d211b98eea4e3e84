using System;
using Renravel.Common.Identifiers;

namespace MiriRa.Change
{
   /// <summary>
   /// Defines the properties and behaviour of an attribute change
   /// </summary>
   public abstract class ChangeItem : ChangeBase
   {
      #region FromValue

      /// <summary>
      /// Gets or sets the from value
      /// </summary>
      public Object FromValue
      {
         // FromValue and ToValue are untyped objects. FromDataTypeId and ToDataTypeId are kept
         // separately, so each side of the change records its own data type.
         get;
         set;
      }

      #endregion

      #region ToValue

      /// <summary>
      /// Gets or sets the to value
      /// </summary>
      public Object ToValue
      {
         get;
         set;
      }

      #endregion

      #region FromDataTypeId

      /// <summary>
      /// Gets or sets the from data type id
      /// </summary>
      public Identifier FromDataTypeId
      {
         // The two data type ids are independent of each other; nothing here requires them to
         // match.
         get;
         set;
      }

      #endregion

      #region ToDataTypeId

      /// <summary>
      /// Gets or sets the to data type id
      /// </summary>
      public Identifier ToDataTypeId
      {
         get;
         set;
      }

      #endregion

      #region Constructors and Finalizers

      /// <summary>
      /// Initialises an instance of the receiver
      /// </summary>
      /// <param name="identifier">ChangeItem id</param>
      /// <param name="changeType">ChangeItem change type</param>
      protected ChangeItem(Identifier identifier, ChangeType changeType)
         : base(identifier, changeType)
      {
      }

      #endregion
   }
}

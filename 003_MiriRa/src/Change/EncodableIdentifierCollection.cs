using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Renravel.Common.Identifiers;
using Renravel.Common;

namespace MiriRa.Change
{
   /// <summary>
   /// Defines the behaviours of an identifier collection
   /// </summary>
   public class EncodableIdentifierCollection
   {
      #region Fields

      /// <summary>
      /// The identifiers
      /// </summary>
      readonly IDictionary<Identifier, Int32> _identifierMap;

      /// <summary>
      /// The packed identifiers
      /// </summary>
      readonly IDictionary<Int32, Identifier> _packedIdentifierMap;

      #endregion

      #region Properties

      /// <summary>
      /// Gets the identifiers
      /// </summary>
      public List<Identifier> Identifiers
      {
         get
         {
            // Always returns a new list, which is empty rather than null when nothing has been
            // packed. Editing it does not change the maps.
            var identifiers = new List<Identifier>();
            if (_identifierMap.IsNotEmpty())
               identifiers = _identifierMap.Keys.ToList();

            return identifiers;
         }
      }

      #endregion

      #region this[]

      /// <summary>
      /// Gets the packed id by specifying the identifier
      /// </summary>
      /// <param name="identifier">The identifier</param>
      /// <returns>The packed identifier</returns>
      public Int32 this[Identifier identifier]
      {
         // Reading this indexer packs the identifier, so looking up an unknown identifier adds it
         // and assigns it the next number.
         get
         {
            return PackIdentifier(identifier);
         }
      }

      /// <summary>
      /// Gets the identifier by specifying the packed id
      /// </summary>
      /// <param name="packedId">The packed identifier</param>
      /// <returns>The identifier</returns>
      public Identifier this[Int32 packedId]
      {
         get
         {
            return UnpackIdentifier(packedId);
         }
      }

      /// <summary>
      /// Gets the identifier by specifying the packed id
      /// </summary>
      /// <param name="packedId">The packed identifier</param>
      /// <returns>The identifier</returns>
      public Identifier this[String packedId]
      {
         get
         {
            // A non-numeric string makes Convert.ToInt32 throw FormatException, and a null string
            // converts to 0.
            return UnpackIdentifier(Convert.ToInt32(packedId));
         }
      }
      #endregion

      #region Construction and Finalization

      /// <summary>
      /// Initialises a new instance of the receiver
      /// </summary>
      public EncodableIdentifierCollection()
      {
         _identifierMap = new Dictionary<Identifier, Int32>();
         _packedIdentifierMap = new Dictionary<Int32, Identifier>();
      }

      #endregion

      #region Serialisation

      /// <summary>
      /// Encodes the specified identifier
      /// </summary>
      /// <param name="identifier">The identifier to encode</param>
      /// <returns>The encoded identifier</returns>
      public static string Encode(Identifier identifier)
      {
         try
         {
            // A Guid identifier is shortened to the Base64 form of its 16 bytes, which is always
            // 24 characters ending in "=="; Decode relies on that suffix. Other identifiers keep
            // their Value as is.
            var guidIdentifier = identifier as GuidIdentifier;
            if (guidIdentifier != null)
            {
               var idAsGuid = new Guid(guidIdentifier.Value);
               return Convert.ToBase64String(idAsGuid.ToByteArray());
            }

            return identifier.Value;
         }
         catch (Exception processException)
         {
            ExceptionLogger.LogException(processException, String.Format("encoding the identifier [{0}]", identifier));
            throw;
         }
      }

      /// <summary>
      /// Decodes the specified encoded identifier
      /// </summary>
      /// <param name="encodedIdentifier">The encoded identifier to decode</param>
      /// <returns>The decoded identifier</returns>
      public static Identifier Decode(String encodedIdentifier)
      {
         try
         {
            Identifier decodedIdentifier;
            // The "==" suffix marks the Base64 form that Encode produces for a Guid. Any other
            // string is handed to Identifier.Parse.
            if (encodedIdentifier.EndsWith("=="))
            {
               decodedIdentifier = new GuidIdentifier(new Guid((Convert.FromBase64String(encodedIdentifier))));
            }
            else
            {
               decodedIdentifier = Identifier.Parse(encodedIdentifier);
            }

            return decodedIdentifier;
         }
         catch (Exception processException)
         {
            ExceptionLogger.LogException(processException, String.Format("decoding the identifier [{0}]", encodedIdentifier));
            throw;
         }
      }

      /// <summary>
      /// Unpacks the Identifier with the given packed Identifier from the Identifier map.
      /// </summary>
      /// <param name="packedId">The packed identifier</param>
      /// <returns>The identifier</returns>
      public Identifier UnpackIdentifier(Int32 packedId)
      {
         try
         {
            Identifier identifier = null;
            if (!_packedIdentifierMap.TryGetValue(packedId, out identifier))
            {
               // An unknown packed id is an error rather than a null result. The exception is
               // logged by the catch below and rethrown.
               throw new SerializationException(String.Format("Error unpacking Id [{0}] from change history",
                  packedId));
            }

            return identifier;
         }
         catch (Exception processException)
         {
            ExceptionLogger.LogException(processException,
               String.Format("unpacking the identifier [{0}] into the change history map",
               packedId));
            throw;
         }
      }

      /// <summary>
      /// Determines whether th elements is populated
      /// </summary>
      /// <returns>True if its not empty, false otherwise</returns>
      public bool IsNotEmpty()
      {
         try
         {
            return _identifierMap.IsNotEmpty();
         }
         catch (Exception processException)
         {
            ExceptionLogger.LogException(processException,
               "checking if the identifier collection contains any entries");
            throw;
         }
      }

      /// <summary>
      /// Packs the specified Identifier into the Identifier map.
      /// </summary>
      /// <param name="identifier">Identifier to pack</param>
      public int PackIdentifier(Identifier identifier)
      {
         try
         {
            Int32 packedId;
            // Numbers are handed out in first-seen order starting from 0, and an identifier
            // already present keeps its number. Example: packing A, B, A gives 0, 1, 0.
            if (!_identifierMap.TryGetValue(identifier, out packedId))
            {
               // Count is the next free number because entries are only ever added and never
               // removed, so the numbers stay dense and unique.
               packedId = _identifierMap.Count;
               _identifierMap[identifier] = packedId;
               // Both maps are written together so that each stays the exact inverse of the other.
               _packedIdentifierMap[packedId] = identifier;
            }

            return packedId;
         }
         catch (Exception processException)
         {
            ExceptionLogger.LogException(processException,
               String.Format("packing the identifier [{0}] into the change history map",
               identifier));
            throw;
         }
      }

      #endregion
   }
}

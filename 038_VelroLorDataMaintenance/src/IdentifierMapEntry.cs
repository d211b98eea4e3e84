/*
 * Pair of a ClientId and an ObjectId that forms one entry of IdentifierMap. The values are set
 * only through the constructor, because the setters are private.
 */
namespace VelroLor.DataMaintenance
{
    internal struct IdentifierMapEntry
    {
        #region Properties
        public string ClientId { get; private set; }

        public string ObjectId { get; private set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Calling this() assigns every field first, which lets the struct constructor then use the
        /// property setters.
        /// </summary>
        public IdentifierMapEntry(string clientId, string objectId) : this()
        {
            ClientId = clientId;
            ObjectId = objectId;
        }
        #endregion
    }
}

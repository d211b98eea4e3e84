/*
 * Gives process-wide access, through the Current instance created on first use, to a single
 * IdentifierMap that links ClientIds to ObjectIds. Load and Save read and write the map file.
 * Lookups wrap any failure in an ApplicationException that names the id that was looked up.
 * AcquireClientId and AcquireObjectId return the existing partner id or create a new GUID string
 * and record the pair. New pairs exist only in memory until Save is called.
 */
using System;

namespace VelroLor.DataMaintenance
{
    public class IdentifierMapService
    {
        #region Fields
        private static IdentifierMapService _identifierMapService;
        private readonly IdentifierMap _identifierMap;
        #endregion

        #region Constructos
        private IdentifierMapService()
        {
            _identifierMap = new IdentifierMap();
        }
        #endregion

        #region Properties
        public static IdentifierMapService Current => _identifierMapService ?? (_identifierMapService = new IdentifierMapService());
        #endregion

        #region Methods
        public void Load(string mapFilePath)
        {
            _identifierMap.Load(mapFilePath);
        }

        public void Save(string mapFilePath)
        {
            _identifierMap.Save(mapFilePath);
        }

        public string GetClientId(string objectId)
        {
            try
            {
                // Any exception from the lookup, such as an unknown ObjectId, is rethrown with
                // that id in the message and the original as the inner exception.
                var item = _identifierMap.GetItemByKey2(objectId);
                return item.ClientId;
            }
            catch (Exception e)
            {
                throw new ApplicationException($"Unable to get ClientId for ObjectId = {objectId}", e);
            }
        }

        public string GetObjectId(string clientId)
        {
            try
            {
                var item = _identifierMap.GetItemByKey1(clientId);
                return item.ObjectId;
            }
            catch (Exception e)
            {
                throw new ApplicationException($"Unable to get ObjectId for ClientId = {clientId}", e);
            }
        }

        public bool ContainsClientId(string clientId)
        {
            return _identifierMap.ContainsKey1(clientId);
        }

        public bool ContainsObjectId(string objectId)
        {
            return _identifierMap.ContainsKey2(objectId);
        }

        /// <summary>
        /// No duplicate check happens here, so the collection's own handling decides what an
        /// existing key does.
        /// </summary>
        public void Add(string clientId, string objectId)
        {
            _identifierMap.Add(new IdentifierMapEntry(clientId, objectId));
        }
        #endregion

        #region Methods (object identifier processing)
        public string AcquireClientId(string objectId)
        {
            string clientId;
            // Example: for an ObjectId not yet in the map, a new GUID becomes its ClientId and the
            // pair is added. A second call with the same ObjectId then finds the pair and returns
            // that same GUID.
            if (ContainsObjectId(objectId))
            {
                clientId = GetClientId(objectId);
            }
            else
            {
                clientId = Guid.NewGuid().ToString();
                Add(clientId, objectId);
            }

            return clientId;
        }

        public string AcquireObjectId(string clientId)
        {
            string objectId;
            // This mirrors AcquireClientId: a known ClientId returns its stored ObjectId, and an
            // unknown one gets a new GUID ObjectId that is recorded with it.
            if (ContainsClientId(clientId))
            {
                objectId = GetObjectId(clientId);
            }
            else
            {
                objectId = Guid.NewGuid().ToString();
                Add(clientId, objectId);
            }

            return objectId;
        }
        #endregion
    }
}

using System.Reflection;
using VelroLor.Core.Model;

namespace VelroLor.Core.Services.Abstract
{
    /// <summary>
    /// Data store access for entities held by ObjectId.
    /// </summary>
    public static class Db
    {
        /// <summary>
        /// Loads the entity through its type's generated static Load(string objectId).
        /// </summary>
        public static T LoadByObjectId<T>(string objectId) where T : PersistableEntity
        {
            var load = typeof(T).GetMethod("Load", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy, null, new[] { typeof(string) }, null);
            return (T)load.Invoke(null, new object[] { objectId });
        }
    }
}

/*
 * Parameter collection that can be enumerated, added to and removed from, and that raises
 * collection-changed notifications so subscribers can follow edits.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace MiriRa.WebService.Interface
{
    public interface IProcessParameterCollection<TProcessParameter> : IEnumerable<TProcessParameter>, INotifyCollectionChanged
        where TProcessParameter : IProcessParameter
    {
        void Add(TProcessParameter parameter);
        void Remove(TProcessParameter parameter);
    }
}

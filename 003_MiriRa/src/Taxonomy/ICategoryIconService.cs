/*
 * Adds saving a category icon from a stream to the editable component service.
 */
using System.IO;
using MiriRa.Common;

namespace MiriRa.Taxonomy
{
    public interface ICategoryIconService : IEditableComponentService
    {
        void Save(CategoryIcon categoryIcon, Stream contentStream);
    }
}

/*
 * A command exposes an instance id and its type, and serializes to XML.
 */
using System.Xml.Linq;

namespace Debugging
{
    internal interface ICommand
    {
        long CommandInstanceId { get; }

        CommandType CommandType { get; }

        XDocument Serialize();
    }
}

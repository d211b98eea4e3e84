/*
 * Continue request with no state of its own: only its name and id travel, and the internal
 * constructor serves Deserialize's reflective call.
 */
using System.Xml.Linq;

// ReSharper disable CheckNamespace

namespace Debugging
{
    internal class ContinueCommand : Command
    {
        public override CommandType CommandType { get { return CommandType.Continue; } }

        public ContinueCommand() { }
        internal ContinueCommand(XElement commandElement, long commandInstanceId) : base(commandElement, commandInstanceId) { }
    }
}

/*
 * Detach request with no state of its own: only its name and id travel, and the internal
 * constructor serves Deserialize's reflective call.
 */
using System.Xml.Linq;

// ReSharper disable CheckNamespace

namespace Debugging
{
    internal class DetachCommand : Command
    {
        public override CommandType CommandType { get { return CommandType.Detach; } }

        public DetachCommand() { }
        internal DetachCommand(XElement commandElement, long commandInstanceId) : base(commandElement, commandInstanceId) { }
    }
}

/*
 * Answers an attach request with the runtime checksum, linked to the request through the
 * response-for id that ResponseCommand carries. The checksum travels as the Checksum attribute and
 * is read back as a required attribute.
 */
using System.Xml.Linq;

// ReSharper disable CheckNamespace

namespace Debugging
{
    internal class AttachResponseCommand : ResponseCommand
    {
        public override CommandType CommandType { get { return CommandType.AttachResponse; } }
        /// <summary>
        /// Set once in either constructor; only readers outside the class see it.
        /// </summary>
        public string RuntimeChecksum { get; private set; }

        public AttachResponseCommand(string runtimeChecksum, long responseForId) : base(responseForId)
        {
            RuntimeChecksum = runtimeChecksum;
        }

        internal AttachResponseCommand(XElement commandElement, long commandInstanceId, long responseForId) : base(commandElement, commandInstanceId, responseForId)
        {
            RuntimeChecksum = commandElement.RequiredAttribute(ATTRIBUTE_CHECKSUM);
        }

        protected override void SerializeState(XElement commandElement)
        {
            commandElement.Add(new XAttribute(ATTRIBUTE_CHECKSUM, RuntimeChecksum));
        }
    }
}

/*
 * Minimal parse target: each instance gets a fresh Guid as its identity, and parse completion
 * notifications are ignored.
 */
using ActiproSoftware.Text.Parsing;
using System;

namespace MiriRa.Expression
{
    public class ParseTarget : IParseTarget
    {
        private readonly Guid _uniqueId;

        public Guid UniqueId => _uniqueId;

        public ParseTarget()
        {
            _uniqueId = Guid.NewGuid();
        }

        public void NotifyParseComplete(IParseRequest request, IParseData result)
        {
        }
    }
}

/*
 * Base for commands exchanged as XML documents with a root Command element that holds the type's
 * simple name and an instance id. Serialize writes that root and then lets the subclass append its
 * own state through SerializeState. Deserialize reads the name, looks up a type with that name in
 * the executing assembly, and invokes its non-public (element, id) constructor, or (element, id,
 * responseForId) for ResponseCommand subtypes. Commands built locally draw their id from a
 * process-wide counter, while deserialized ones keep the id from the document.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;

// ReSharper disable CheckNamespace

namespace Debugging
{
    internal abstract class Command : ICommand
    {
        #region Constants

        protected const string ATTRIBUTE_CHECKSUM = "Checksum";
        protected const string ATTRIBUTE_CLEAR_EXISTING = "ClearExisting";
        protected const string ATTRIBUTE_COMMAND_INSTANCE_ID = "Id";
        protected const string ATTRIBUTE_NAME = "Name";
        protected const string ATTRIBUTE_OBJECT_PATH = "ObjectPath";
        protected const string ATTRIBUTE_RESPONSE_FOR_ID = "ResponseForId";
        protected const string ATTRIBUTE_START_INDEX = "StartIndex";
        protected const string ELEMENT_BREAKPOINTS = "Breakpoints";
        protected const string ELEMENT_CALLSTACK = "CallStack";
        protected const string ELEMENT_COMMAND = "Command";
        protected const string ELEMENT_INSTRUCTION = "Instruction";
        protected const string ELEMENT_PROPERTIES = "Properties";
        protected const string ELEMENT_PROPERTY = "Property";
        protected const string ELEMENT_VARIABLE = "Variable";
        protected const string ELEMENT_VARIABLES = "Variables";

        #endregion

        #region Fields

        /// <summary>
        /// Shared by every Command subclass, so ids are unique across command types within the
        /// process; the first id handed out is 1 because Interlocked.Increment returns the new
        /// value.
        /// </summary>
        private static long _commandId;

        #endregion

        #region Properties

        public abstract CommandType CommandType { get; }
        public long CommandInstanceId { get; private set; }

        #endregion

        /// <summary>
        /// The element is not read here; subclasses read their own state from it. Keeping the
        /// incoming id lets a response refer back to the request it answers.
        /// </summary>
        internal Command(XElement commandElement, long commandInstanceId)
        {
            CommandInstanceId = commandInstanceId;
        }

        protected Command()
        {
            CommandInstanceId = Interlocked.Increment(ref _commandId);
        }

        #region Methods

        public static ICommand Deserialize(XDocument serializedCommand)
        {
            var commandElement = serializedCommand.Element(ELEMENT_COMMAND);
            if (commandElement != null)
            {
                var commandName = (string)commandElement.Attribute(ATTRIBUTE_NAME);
                // The explicit XAttribute-to-long conversion throws if the Id attribute is missing
                // or not numeric, so such a document fails here instead of returning null.
                var commandInstanceId = (long)commandElement.Attribute(ATTRIBUTE_COMMAND_INSTANCE_ID);
                // An unknown name yields null, and Deserialize then falls through to return null.
                var typeToCreate = FindTypeByCommandName(commandName);
                if (typeToCreate != null)
                {
                    // Response types are tested first because their constructors take the extra
                    // responseForId argument; the two-argument call would find no matching
                    // constructor for them.
                    if (typeof(ResponseCommand).IsAssignableFrom(typeToCreate))
                    {
                        var responseForId = (long)commandElement.Attribute(ATTRIBUTE_RESPONSE_FOR_ID);
                        return CreateInstance(typeToCreate, new object[] { commandElement, commandInstanceId, responseForId }) as ResponseCommand;
                    }

                    return CreateInstance(typeToCreate, new object[] { commandElement, commandInstanceId }) as Command;
                }
            }

            return null;
        }

        public XDocument Serialize()
        {
            var serializedCommand = new XDocument();
            var commandElement = CreateCommandElement();
            serializedCommand.Add(commandElement);
            // The root is added to the document before the subclass appends its children, so
            // SerializeState works on an element that is already in the document.
            SerializeState(commandElement);
            return serializedCommand;
        }

        protected virtual void SerializeState(XElement commandElement) { }

        protected virtual XElement CreateCommandElement()
        {
            // The simple type name written here is the exact string that FindTypeByCommandName
            // matches on during Deserialize.
            return new XElement(ELEMENT_COMMAND,
                new XAttribute(ATTRIBUTE_NAME, GetType().Name),
                new XAttribute(ATTRIBUTE_COMMAND_INSTANCE_ID, CommandInstanceId));
        }

        private static Type FindTypeByCommandName(string commandName)
        {
            // Matches only the simple name, so of two types in the assembly with the same name but
            // different namespaces, the first one returned wins.
            return Assembly.GetExecutingAssembly().GetTypes().FirstOrDefault(type => type.Name == commandName);
        }
        private static object CreateInstance(Type typeToCreate, object[] constructorParameters)
        {
            // NonPublic is what allows the internal deserializing constructors to be called; the
            // argument types must match (XElement, long) or (XElement, long, long) exactly.
            return Activator.CreateInstance(typeToCreate, BindingFlags.CreateInstance | BindingFlags.NonPublic | BindingFlags.Instance, null, constructorParameters, null);
        }

        #endregion
    }
}

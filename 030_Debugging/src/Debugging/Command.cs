/*
 * Base for every debugger command: it gives each command an id and converts commands to and from
 * an XML document whose root Command element names the concrete type. Serialize builds that root
 * with the type name and id, then lets the subclass append its own state in SerializeState.
 * Deserialize reads the name back, finds a type in this assembly with that simple name and invokes
 * its non-public XML constructor. It passes the element, the id and, for response types, the
 * ResponseForId value.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml.Linq;

namespace Debugging;

internal abstract class Command : ICommand
{
	protected const string ATTRIBUTE_COMMAND_INSTANCE_ID = "Id";

	protected const string ATTRIBUTE_NAME = "Name";

	protected const string ATTRIBUTE_OBJECT_PATH = "ObjectPath";

	protected const string ATTRIBUTE_RESPONSE_FOR_ID = "ResponseForId";

	protected const string ATTRIBUTE_START_INDEX = "StartIndex";

	protected const string ATTRIBUTE_CHECKSUM = "Checksum";

	protected const string ATTRIBUTE_CLEAR_EXISTING = "ClearExisting";

	protected const string ELEMENT_BREAKPOINTS = "Breakpoints";

	protected const string ELEMENT_CALLSTACK = "CallStack";

	protected const string ELEMENT_COMMAND = "Command";

	protected const string ELEMENT_INSTRUCTION = "Instruction";

	protected const string ELEMENT_PROPERTIES = "Properties";

	protected const string ELEMENT_PROPERTY = "Property";

	protected const string ELEMENT_VARIABLE = "Variable";

	protected const string ELEMENT_VARIABLES = "Variables";

	/// <summary>
	/// Shared by all commands in the process; it is incremented atomically so commands created on
	/// different threads get distinct ids, starting at 1.
	/// </summary>
	private static long _commandId;

	private long _commandInstanceId;

	public abstract Debugging.CommandType CommandType { get; }

	public long CommandInstanceId
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return _commandInstanceId;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private set
		{
			_commandInstanceId = value;
		}
	}

	/// <summary>
	/// Used when rebuilding a received command: it keeps the sender's id instead of drawing a new
	/// one, so a reply's ResponseForId can be compared with it. The element is not read here,
	/// because subclasses parse their own state.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal Command(XElement commandElement, long commandInstanceId)
	{
		CommandInstanceId = commandInstanceId;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	protected Command()
	{
		CommandInstanceId = Interlocked.Increment(ref _commandId);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static ICommand Deserialize(XDocument serializedCommand)
	{
		XElement commandElement = serializedCommand.Element(ELEMENT_COMMAND);
		if (commandElement != null)
		{
			string commandName = (string)commandElement.Attribute(ATTRIBUTE_NAME);
			// The long cast throws if Id is missing or not numeric; a missing Name gives null,
			// which matches no type.
			long commandInstanceId = (long)commandElement.Attribute(ATTRIBUTE_COMMAND_INSTANCE_ID);
			Type commandType = FindTypeByCommandName(commandName);
			if (commandType != null)
			{
				// Response types are checked first because their internal constructors take the
				// extra responseForId; for example, Name="AttachResponseCommand" with
				// ResponseForId="7" is rebuilt with (element, id, 7).
				if (typeof(ResponseCommand).IsAssignableFrom(commandType))
				{
					long responseForId = (long)commandElement.Attribute(ATTRIBUTE_RESPONSE_FOR_ID);
					return CreateInstance(commandType, new object[3] { commandElement, commandInstanceId, responseForId }) as ResponseCommand;
				}
				return CreateInstance(commandType, new object[2] { commandElement, commandInstanceId }) as Command;
			}
		}
		// Null means the root was not a Command element or no type matched the name.
		return null;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public XDocument Serialize()
	{
		XDocument document = new XDocument();
		XElement commandElement = CreateCommandElement();
		document.Add(commandElement);
		// State is appended after the root is in the document, so SerializeState can add
		// attributes or children to it.
		SerializeState(commandElement);
		return document;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	protected virtual void SerializeState(XElement commandElement)
	{
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	protected virtual XElement CreateCommandElement()
	{
		// The simple type name is written so that FindTypeByCommandName can find the same class on
		// the receiving side.
		return new XElement(ELEMENT_COMMAND, new XAttribute(ATTRIBUTE_NAME, GetType().Name), new XAttribute(ATTRIBUTE_COMMAND_INSTANCE_ID, CommandInstanceId));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static Type FindTypeByCommandName(string commandName)
	{
		// Matches on the simple name only, across every type in the assembly, and takes the first
		// match.
		return Assembly.GetExecutingAssembly().GetTypes().FirstOrDefault(type => type.Name == commandName);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static object CreateInstance(Type typeToCreate, object[] constructorParameters)
	{
		// NonPublic | Instance lets the internal XML constructors be found; the argument array
		// must fit one of their signatures.
		return Activator.CreateInstance(typeToCreate, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.CreateInstance, null, constructorParameters, null);
	}
}

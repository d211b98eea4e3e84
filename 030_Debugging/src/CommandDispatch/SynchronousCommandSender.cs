/*
 * Sends one command at a time over a CommandChannel and blocks the caller until the matching reply
 * arrives or five seconds pass. SendSynchronous records the command as pending, sends it and waits
 * on an auto-reset event. ReceiveResponse is called with incoming commands and accepts only a
 * ResponseCommand whose ResponseForId equals the pending command's CommandInstanceId; it stores
 * that reply and signals the event. The pending command, the stored reply and the event are shared
 * by both sides, and _syncRoot guards the pending command.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Debugging;
using Transport;

namespace CommandDispatch;

internal class SynchronousCommandSender
{
	private readonly AutoResetEvent _responseReceivedEvent;

	private readonly object _syncRoot;

	private readonly CommandChannel _channel;

	private ICommand _pendingCommand;

	private ResponseCommand _response;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool HasPendingCommand()
	{
		lock (_syncRoot)
		{
			return _pendingCommand != null;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public SynchronousCommandSender(CommandChannel channel)
	{
		_responseReceivedEvent = new AutoResetEvent(false);
		_syncRoot = new object();
		_channel = channel;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void ReceiveResponse(ICommand responseCommand)
	{
		lock (_syncRoot)
		{
			if (!IsMatchingResponse(responseCommand))
			{
				// Any command that does not answer the current pending command throws here,
				// including a reply that arrives after the pending command was cleared.
				throw new ArgumentException("Invalid response command", "responseCommand");
			}
			_response = (ResponseCommand)responseCommand;
			_responseReceivedEvent.Set();
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool IsMatchingResponse(ICommand command)
	{
		ResponseCommand response = command as ResponseCommand;
		ICommand pendingCommand = _pendingCommand;
		return response != null && pendingCommand != null && response.ResponseForId == pendingCommand.CommandInstanceId;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public Debugging.ResponseCommand SendSynchronous(ICommand command)
	{
		if (HasPendingCommand())
		{
			throw new InvalidOperationException("Cannot send a synchronous command when another command is pending.");
		}
		lock (_syncRoot)
		{
			_pendingCommand = command;
		}
		_channel.Send(command);
		// If five seconds pass with no signal, execution still continues, and _response is
		// returned as it stands, which is null when no reply was stored.
		_responseReceivedEvent.WaitOne(TimeSpan.FromSeconds(5.0));
		lock (_syncRoot)
		{
			_pendingCommand = null;
			// Reset runs under the same lock that clears the pending command, so a signal from a
			// reply that arrived after the timeout is dropped and the next send does not wake at
			// once.
			_responseReceivedEvent.Reset();
		}
		ResponseCommand response = _response;
		_response = null;
		return response;
	}
}

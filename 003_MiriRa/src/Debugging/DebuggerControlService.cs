/*
 * Tracks debug sessions on a stack and exposes the newest one as the active Session, falling back
 * to a DisconnectedDebugSession when none exist. The constructor subscribes to project-load events
 * to dispose old sessions and maybe start a new one. It also subscribes to debugger status and
 * breakpoint events, which only trigger Notify. Notify calls every live registered change handler
 * with this service, so handlers see the current session state.
 */
namespace MiriRa.Debugging
{
   using Renravel.Common;
   using Common;
   using Renravel.Common.Attribute;
   using Renravel.Common.Collection;
   using Renravel.Common.ServiceLocation;
   using Renravel.Common.Utility;
   using Configuration;
   using Newtonsoft.Json;
   using Project;
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Security.Cryptography;
   using Events;
   using Interface;

   [AutoLoadedService]
   public class DebuggerControlService : IDebuggerControlService
   {
      #region Declarations and Constructor

      /// <summary>
      /// Resolves the singleton through ServiceFactory on every access; CurrentSession goes through
      /// it to reach the top session.
      /// </summary>
      public static IDebuggerControlService Current => ServiceFactory.Current.GetSingleton<IDebuggerControlService>();
      public static IDebugSession CurrentSession => Current.Session;
      private readonly List<NullableWeakReference<Action<IDebuggerControlService>>> _changeHandlers;
      private readonly Stack<IDebugSession> _debugSessions;

      public bool IsExecutionPaused
      {
         get
         {
            
            // Returns true if any stacked session is paused, not only the top one, and false when
            // the stack is empty.
            foreach (var session in _debugSessions)
               if (session.IsExecutionPaused)
                  return true;

            return false;
         }
      }

      public bool IsDebuggerAttached
      {
         get
         {
            foreach (var session in _debugSessions)
               if (session.IsAttachedToWorker)
                  return true;

            return false;
         }
      }

      public IDebugSession Session
      {
         get
         {
            if (_debugSessions.Count > 0)
               return _debugSessions.Peek();
            else
               // always return an IDebugSession object, so that we can easily implement null behavior.
               return new DisconnectedDebugSession();
         }
      }

      public DebuggerControlService()
      {
         _changeHandlers = new List<NullableWeakReference<Action<IDebuggerControlService>>>();
         _debugSessions = new Stack<IDebugSession>();

         // On every project load, existing sessions are disposed first, so a reload never keeps
         // the previous project's sessions. A new session starts only when opening succeeded and
         // the user setting enables debugging.
         ProjectLoadedEvent.SubscribeUsing(d =>
         {
            ShutdownDebugSessions();

            if (d.Status == ProjectOpenedStatus.Success
               && Settings.Current.UserSettings.IsDebuggerEnabled)
            {
               StartNewSession(Settings.Current.UserSettings.DebuggingPort);
            }
         });
         // These three events do nothing but fan out to the change handlers.
         DebuggerStatusChangedEvent.SubscribeUsing(d => Notify());
         DebuggerBreakpointHitEvent.SubscribeUsing(d => Notify());
         DebuggerBreakpointResetEvent.SubscribeUsing(d => Notify());
      }
      #endregion

      #region Public Methods

      // Methods
      public string CalculateProjectChecksum()
      {
         try
         {
            // Failures are logged with context and rethrown, the same pattern every public method
            // here follows.
            return FileSystemUtil.GenerateChecksumForFiles(ProjectDefinition.Current.GetLocalPath(), "emx", "pmx", "vmx");
         }
         catch (Exception e)
         {
            ExceptionLogger.LogException(e, "generating project checksum");
            throw;
         }
      }

      public void StartNewSession(int debugPort)
      {
         try
         {
            // The host comes from user settings and the port from the caller; the pushed session
            // becomes Session.
            _debugSessions.Push(new DebugSession(Settings.Current.UserSettings.DebuggingHost, debugPort, true));
         }
         catch (Exception e)
         {
            ExceptionLogger.LogException(e, "starting a new debug session");
            throw;
         }
      }

      public void EndCurrentSession(int debugPort)
      {
         try
         {
            // Only the first session with this port, searching from the top, is disposed, while
            // every session with that port is removed.
            var session = _debugSessions.FirstOrDefault(s => s.Port == debugPort);
            session?.Dispose();

            _debugSessions.RemoveWhere(s => s.Port == debugPort);
         }
         catch (Exception e)
         {
            ExceptionLogger.LogException(e, "ending a debug session");
            throw;
         }
      }

      public void ShutdownDebugSessions()
      {
         try
         {
            // Sessions are popped newest first and disposed. If one Dispose throws, the older
            // sessions stay on the stack and the exception is logged and rethrown.
            while (_debugSessions.Count > 0)
               _debugSessions.Pop().Dispose();

            _debugSessions.Clear();
         }
         catch (Exception e)
         {
            ExceptionLogger.LogException(e, "shutting down debug sessions");
            throw;
         }
      }

      public Action<IDebuggerControlService> RegisterChangeHandler(Action<IDebuggerControlService> handler)
      {
         try
         {
            // The returned delegate is the one UnregisterChangeHandler later compares against each
            // wrapped Target.
            _changeHandlers.Add(new NullableWeakReference<Action<IDebuggerControlService>>(handler));
            return handler;
         }
         catch (Exception e)
         {
            ExceptionLogger.LogException(e, "registering change handler");
            throw;
         }
      }

      public void UnregisterChangeHandler(Action<IDebuggerControlService> handler)
      {
         try
         {
            // Delegate equality applies, so a separately built delegate with the same method and
            // target also matches.
            _changeHandlers.RemoveWhere(reference => reference.Target == handler);
         }
         catch (Exception e)
         {
            ExceptionLogger.LogException(e, "unregistering change handler");
            throw;
         }
      }

      #endregion

      #region Private Methods

      private void Notify()
      {
         // ToList takes a snapshot, so a handler that registers or unregisters during Notify does
         // not break the enumeration. Entries that are not alive are skipped, and the null check
         // covers a target lost after the IsAlive test.
         foreach (var handler in _changeHandlers.Where(reference => reference.IsAlive).Select(reference => reference.Target).ToList())
         {
            handler?.Invoke(this);
         }
      }

      #endregion
   }
}

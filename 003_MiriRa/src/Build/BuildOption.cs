/*
 * Holds a flat set of build settings as mutable auto-properties: flags, strings, a dictionary
 * keyed by Identifier and two lists. It has no logic of its own. Nothing validates, parses or
 * initializes the values, so every reader must handle the defaults of false and null. The
 * constructor and every accessor carry NoInlining, which stops the JIT from inlining them, so each
 * access stays a real method call.
 */
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;

namespace MiriRa.Build
{
   public class BuildOption
   {
      /// <summary>
      /// The empty constructor leaves LibraryBuildOptions and both lists null. A caller that adds
      /// to any of them must assign a collection first, or the Add call throws
      /// NullReferenceException.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public BuildOption()
      {
      }

      public bool DebugMode
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get;
         [MethodImpl(MethodImplOptions.NoInlining)]
         set;
      }

      public string DebuggingLogFilePath
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get;
         [MethodImpl(MethodImplOptions.NoInlining)]
         set;
      }

      public bool TestMode
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get;
         [MethodImpl(MethodImplOptions.NoInlining)]
         set;
      }

      public bool DatabaseMode
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get;
         [MethodImpl(MethodImplOptions.NoInlining)]
         set;
      }

      /// <summary>
      /// Lookups here depend on how Identifier implements equality and hashing. Because the setter
      /// replaces the whole dictionary, code still holding the old dictionary keeps seeing the old
      /// entries.
      /// </summary>
      public Dictionary<Identifier, LibraryBuildOption> LibraryBuildOptions
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get;
         [MethodImpl(MethodImplOptions.NoInlining)]
         set;
      }

      public bool BuildEntity
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get;
         [MethodImpl(MethodImplOptions.NoInlining)]
         set;
      }

      public bool BuildProcess
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get;
         [MethodImpl(MethodImplOptions.NoInlining)]
         set;
      }

      public bool BuildView
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get;
         [MethodImpl(MethodImplOptions.NoInlining)]
         set;
      }		

      /// <summary>
      /// Stored as a plain string, so no date format is enforced here; parsing, and handling of a
      /// null or malformed value, is up to whoever reads it.
      /// </summary>
      public string SystemDate
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get;
         [MethodImpl(MethodImplOptions.NoInlining)]
         set;
      }

      public string CurrencyCode
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get;
         [MethodImpl(MethodImplOptions.NoInlining)]
         set;
      }

      public string CurrencySymbol
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get;
         [MethodImpl(MethodImplOptions.NoInlining)]
         set;
      }

      /// <summary>
      /// From here through MaxJsonLength the count, timeout and size values are strings, not
      /// numbers. A value such as "abc" or null passes through this class unchecked, and any
      /// conversion happens in the reader.
      /// </summary>
      public string CurrencyDecimalCount
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get;
         [MethodImpl(MethodImplOptions.NoInlining)]
         set;
      }

      public string SessionTimeout
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get;
         [MethodImpl(MethodImplOptions.NoInlining)]
         set;
      }

      public string DefaultViewUrl
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get;
         [MethodImpl(MethodImplOptions.NoInlining)]
         set;
      }

      public bool UseSingleSignOn
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get;
         [MethodImpl(MethodImplOptions.NoInlining)]
         set;
      }

      public string ExecutionTimeout
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get;
         [MethodImpl(MethodImplOptions.NoInlining)]
         set;
      }

      public string MaxRequestLength
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get;
         [MethodImpl(MethodImplOptions.NoInlining)]
         set;
      }

      public string MaxJsonLength
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get;
         [MethodImpl(MethodImplOptions.NoInlining)]
         set;
      }

      /// <summary>
      /// Both lists keep entries in the order they were added and accept duplicates. Consumers that
      /// need unique entries must filter them.
      /// </summary>
      public List<EnvironmentWebConfigParameter> ViewElementWebConfigParameters
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get;
         [MethodImpl(MethodImplOptions.NoInlining)]
         set;
      }

      public List<EnvironmentWebConfigMimeMap> ViewElementWebConfigMimeMaps
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get;
         [MethodImpl(MethodImplOptions.NoInlining)]
         set;
      }
   }
}

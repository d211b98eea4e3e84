/*
 * Wraps a connection to a Team Foundation configuration server. Credentials come from the caller,
 * from values saved in the current user's registry, or from the ambient logon. The server object
 * is built and authenticated lazily on first use. Callers can then probe availability, list
 * project collections, or open one as a TfsCollection. Collaborating classes report through
 * internal Raise methods that forward to this object's events. Dispose runs any registered cancel
 * actions before releasing the connection.
 */
using Renravel.Utility.TeamFoundation.Events;
using Renravel.Utility.TeamFoundation.Exceptions;
using Renravel.Utility.TeamFoundation.Interface;
using Renravel.Utility.TeamFoundation.Utility;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Framework.Common;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Renravel.Utility.TeamFoundation
{
	public class TfsServer : ITfsServerProvider, IDisposable
	{
		#region Constructors

		[MethodImpl(MethodImplOptions.NoInlining)]
		public TfsServer(Uri serverUri, ICredentials credentials)
		{
			if (serverUri == null)
			{
				throw new ArgumentNullException(nameof(serverUri));
			}

			CancelActions = new List<Action>();
			server = serverUri;
			managedCredentials = credentials;

			// With no explicit credentials, a saved registry entry for this server URI (or the
			// "default" entry) is tried first, and only if that yields nothing does the ambient
			// Windows logon apply.
			if (managedCredentials == null)
			{
				managedCredentials = GetDefaultCredential(serverUri) ?? CredentialCache.DefaultCredentials; // Default to ambient logon
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public TfsServer(Uri serverUri)
			: this(serverUri, null)
		{
		}

		#endregion

		#region Destructors

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Dispose()
		{
			// Dispose is a no-op when no connection was ever built, and a second call does nothing
			// because tfsServer is cleared.
			if (tfsServer != null)
			{
				// Registered cancel actions run before the connection is disposed, so they can
				// still use it; the list is then emptied so they never run twice.
				foreach (var action in CancelActions)
				{
					action();
				}
				CancelActions.Clear();
				tfsServer.Dispose();
				tfsServer = null;
			}
		}

		#endregion

		#region Overrides

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string ToString()
		{
			return $"ServerUri: {server}";
		}

		#endregion

		#region Methods

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsAvailable()
		{
			// The lock serializes availability probes so two callers do not connect the same
			// lazily created server object at once.
			lock (lockSync)
			{
				bool success = true;

				// Reading ConfigurationServer here builds and authenticates the connection on
				// first use.
				if (ConfigurationServer == null)
				{
					return false;
				}

				try
				{
					// GetConnTimeout yields -1 when the app setting is absent; any negative value
					// takes the unbounded branch below.
					var connTimeout = GetConnTimeout();

					// If the connection timeout was not configured or is infinite then just try to 'connect'
					if (connTimeout < 0)
					{
						ConfigurationServer.Connect(ConnectOptions.None);
						ConfigurationServer.EnsureAuthenticated();
					}
					else // Connect to the tfs server in a separate thread so we can cancel it if we exceed the 'connection timeout'
					{
						var connectThread = new Thread(new ThreadStart(() =>
						{
							try
							{
								ConfigurationServer.Connect(ConnectOptions.None);
								ConfigurationServer.EnsureAuthenticated();
								success = true;
							}
							catch (Exception)
							{
								success = false;
							}
						}));

						connectThread.Start();

						// Example: with the setting at 5000, the probe waits up to 5 seconds for
						// the worker thread; if it has not finished, the result is false
						// regardless of what the thread later does.
						if (!connectThread.Join(TimeSpan.FromMilliseconds(connTimeout)))
						{
							// This does NOT cancel the connection, so if we attempt to close the connection after this failure, it will hang nearly indefinitely.
							// This means that any resources that are held by the connection at the time of the timeout will leak until the process is closed!
							return false;
						}
					}
				}
				catch (TfsException)
				{
					// Only TfsException is turned into false; other exception types from the
					// unbounded branch propagate to the caller.
					return false;
				}

				// Even after a connect with no exception, availability still requires the server
				// to report itself authenticated.
				return success && null != ConfigurationServer && ConfigurationServer.HasAuthenticated;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CancelCurrentOperation()
		{
			// Cancellation only reaches a version-control controller that has been assigned
			// through VersionControl; with none, the call does nothing.
			if (VersionControl != null)
			{
				VersionControl.Cancel();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public List<string> GetCollectionNames()
		{
			return TfsUtil.Try(GetCollectionNamesInternal, $"getting the list of collection names on the server {server}", this).ToList();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public TfsCollection GetCollection(string collectionName, string baseServerPath)
		{
			// An unknown or inaccessible name comes back as Guid.Empty, because the lookup falls
			// through to FirstOrDefault.
			var collectionGuid = GetCollectionGuid(collectionName);

			if (collectionGuid == Guid.Empty)
			{
				throw new InvalidCollectionNameException($"You do not have permission for the collection, {collectionName}, or the collection name is invalid.");
			}

			return new TfsCollection(TfsUtil.Try(() => ConfigurationServer.GetTeamProjectCollection(collectionGuid), $"getting team project collection named {collectionName}", this), this, baseServerPath);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal TfsConfigurationServer GetNativeObject()
		{
			return ConfigurationServer;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void RaiseTfsError(TfsErrorEventArgs eventArgs)
		{
			// Copying the delegate to a local before the null check keeps a concurrent unsubscribe
			// from nulling it between the check and the call.
			var handler = TfsError;
			if (handler != null)
			{
				handler(this, eventArgs);
			}
			else
			{
				// With no TfsError subscriber, errors are not silently dropped but rethrown as a
				// TfsException carrying the formatted message.
				throw new TfsException(eventArgs.FormattedMessage, eventArgs.Exception);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void RaiseItemDeleted(TfsDeletedItemEventArgs eventArgs)
		{
			var handler = DeletedItem;
			if (handler != null)
			{
				handler(this, eventArgs);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal virtual void RaiseOperationFinished(TfsOperationEventArgs eventArgs)
		{
			var handler = OperationFinished;
			if (handler != null) handler(this, eventArgs);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal virtual void RaiseOperationStarting(TfsOperationEventArgs eventArgs)
		{
			var handler = OperationStarting;
			if (handler != null) handler(this, eventArgs);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal virtual void RaiseGetComplete(EventArgs eventArgs)
		{
			var handler = GetComplete;
			if (handler != null) handler(this, eventArgs);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal virtual void RaiseGetItem(TfsGetItemEventArgs eventArgs)
		{
			var handler = GetItem;
			if (handler != null) handler(this, eventArgs);
		}

		#endregion

		#region Helper Methods

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static int GetConnTimeout()
		{
			var connTimeout = -1; // infinite timeout by default
			var connectionTimeoutConfig = ConfigurationManager.AppSettings["TfsConnectionTimeoutMilliseconds"];
			if (!string.IsNullOrEmpty(connectionTimeoutConfig))
			{
				// int.Parse throws on a non-numeric setting, so a malformed value fails the probe
				// with a FormatException instead of defaulting.
				connTimeout = int.Parse(connectionTimeoutConfig);
			}

			return connTimeout;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static NetworkCredential ParseUserNameAndPassword(string value)
		{
			// A stored value has the form user, tab, password; fields past the second are ignored.
			var parts = value.Split(new[] { '\t' });
			var userName = parts[0];
			var password = parts[1];
			if (string.IsNullOrEmpty(userName))
			{
				return null;
			}

			// A password beginning with "$" is stored as plain text after the marker; anything
			// else is Base64 of data protected with the current user's DPAPI scope.
			if (!password.StartsWith("$"))
			{
				password = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(password), null, DataProtectionScope.CurrentUser));
			}
			else
			{
				password = password.TrimStart(new[] { '$' });
			}

			return new NetworkCredential(userName, password);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SaveCredential(Uri server, NetworkCredential networkCredential)
		{
			try
			{
				// A credential without a user name, such as one from the ambient logon, is not
				// persisted.
				if (string.IsNullOrEmpty(networkCredential.UserName))
				{
					return;
				}

				using (var registryAccess = Registry.CurrentUser.CreateSubKey(GLOBAL_REGISTRY_NAMESPACE))
				{
					var encryptedPassword = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(networkCredential.Password), null, DataProtectionScope.CurrentUser));
					// Each entry is keyed by the server URI's string form, so a later
					// GetDefaultCredential for the same URI finds it first.
					registryAccess.SetValue(Convert.ToString(server), $"{networkCredential.UserName}\t{encryptedPassword}", RegistryValueKind.String);
				}
			}
			catch (Exception)
			{

			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private NetworkCredential GetDefaultCredential(Uri server)
		{
			try
			{
				using (var registryAccess = Registry.CurrentUser.CreateSubKey(GLOBAL_REGISTRY_NAMESPACE))
				{
					// A server-specific entry takes priority over the shared "default" entry.
					var networkCredential = Convert.ToString(registryAccess.GetValue(Convert.ToString(server), null));
					if (!string.IsNullOrEmpty(networkCredential))
					{
						return ParseUserNameAndPassword(networkCredential);
					}

					networkCredential = Convert.ToString(registryAccess.GetValue("default", null));
					if (!string.IsNullOrEmpty(networkCredential))
					{
						var credential = ParseUserNameAndPassword(networkCredential);
						// A usable default is rewritten in protected form, converting any "$"
						// plain-text password, and copied under this server's key so later lookups
						// hit the specific entry.
						if (credential != null)
						{
							// Make sure that the default is protected
							var encryptedPassword = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(credential.Password), null, DataProtectionScope.CurrentUser));
							registryAccess.SetValue("default", $"{credential.UserName}\t{encryptedPassword}", RegistryValueKind.String);
							SaveCredential(server, credential);
						}
						return credential;
					}
				}
			}
			catch (Exception)
			{

			}

			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void EnsureAuthenticatedToTfs()
		{
			var retryCount = 0;

			// If we didn't properly authenticate on Connect() that might be because of AD connectivity
			// Let's retry 3 times just to make sure it wasn't a hiccup
			while (!tfsServer.HasAuthenticated && retryCount++ < 3)
			{
				try
				{
					tfsServer.EnsureAuthenticated();
				}
				catch (SystemException)
				{
				}
				catch (TfsException)
				{
					// A TfsException ends retrying at once, since another attempt is not expected
					// to help.
					break;
				}
			}

			if (tfsServer.HasAuthenticated)
			{
				// Save the authenticated connection's credentials to ensure subsequent API calls use a valid set of credentials
				managedCredentials = tfsServer.Credentials;
				// Persisting the accepted credentials lets the next TfsServer for this URI reuse
				// them from the registry without prompting.
				SaveCredential(server, (NetworkCredential)tfsServer.Credentials);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Guid GetCollectionGuid(string collectionName)
		{
			// Matching is an exact, case-sensitive comparison with each collection node's display
			// name; the InstanceId property supplies the Guid.
			return TfsUtil.Try(() => CatalogNodes.Where(collectionNode => collectionNode.Resource.DisplayName == collectionName).Select(collectionNode => new Guid(collectionNode.Resource.Properties["InstanceId"])).FirstOrDefault(), $"finding identifier for collection named {collectionName}", this);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private ReadOnlyCollection<CatalogNode> QueryCollectionNodes()
		{
			// Only direct children of type ProjectCollection are requested, not a recursive walk
			// of the catalog.
			return ConfigurationServer.CatalogNode.QueryChildren(new[] { CatalogResourceTypes.ProjectCollection }, false, CatalogQueryOptions.None);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private IEnumerable<string> GetCollectionNamesInternal()
		{
			return CatalogNodes.Select(collectionNode => collectionNode.Resource.DisplayName);
		}

		#endregion

		#region Events

		public event EventHandler<TfsDeletedItemEventArgs> DeletedItem;
		public event EventHandler GetComplete;
		public event EventHandler<TfsGetItemEventArgs> GetItem;
		public event EventHandler<TfsOperationEventArgs> OperationFinished;
		public event EventHandler<TfsOperationEventArgs> OperationStarting;
		public event EventHandler<TfsErrorEventArgs> TfsError;

		#endregion

		#region Properties

		public TfsServer Server
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this;
			}
		}

		internal ICredentials ManagedCredentials
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return managedCredentials;
			}
		}

		internal List<Action> CancelActions
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set;
		}

		internal TfsController VersionControl
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return versionControl;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				versionControl = value;
			}
		}

		private TfsConfigurationServer ConfigurationServer
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				if (null == tfsServer)
				{
					// The connection is built with managedCredentials, with interactive prompting
					// allowed. managedCredentials is only replaced by what the server
					// accepted after authentication succeeds.
					var credentials = new TfsClientCredentials(new WindowsCredential(managedCredentials)) { AllowInteractive = true };

					tfsServer = new TfsConfigurationServer(server, credentials);
					EnsureAuthenticatedToTfs();
				}

				return tfsServer;
			}
		}

		private IEnumerable<CatalogNode> CatalogNodes
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// The catalog query runs once per instance and its result is reused, so
				// collections added later on the server are not seen by this object.
				return catalogNodes = (catalogNodes ?? TfsUtil.Try(QueryCollectionNodes, $"enumerating collection nodes on server {server}", this));
			}
		}

		#endregion

		#region Member Variables

		private readonly object lockSync = new object();
		private readonly Uri server;
		private ICredentials managedCredentials;
		private ReadOnlyCollection<CatalogNode> catalogNodes;
		private TfsConfigurationServer tfsServer;
		private TfsController versionControl;
		private const string GLOBAL_REGISTRY_NAMESPACE = "Software\\Renravel\\Auth";

		#endregion
	}
}

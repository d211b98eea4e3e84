/*
 * Keeps the security parameters of one REST service process and reports each change through
 * CollectionChanged. Adding a parameter first removes any entries equal to it and announces them
 * as removed, then appends and announces the new one. Since parameter equality is by security
 * definition id, at most one entry per id is kept through Add. Every public method logs any
 * exception with context and rethrows it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;

namespace MiriRa.WebService
{
	public class RestSecurityParameterCollection : IRestSecurityParameterCollection, IEnumerable<IRestSecurityParameter>, INotifyCollectionChanged
	{
		private readonly IRestServiceProcessDefinition ownerRestServiceProcess;

		private readonly IList<IRestSecurityParameter> restSecurityParameters;

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		public RestSecurityParameterCollection(IRestServiceProcessDefinition ownerRestServiceProcess)
		{
			this.ownerRestServiceProcess = ownerRestServiceProcess;
			this.restSecurityParameters = new List<IRestSecurityParameter>();
		}

		public IEnumerator<IRestSecurityParameter> GetEnumerator()
		{
			return this.restSecurityParameters.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		public void Add(IRestSecurityParameter restSecurityParameter)
		{
			try
			{
				Guard.State(!object.Equals(restSecurityParameter.Owner, this.ownerRestServiceProcess), "Invalid owner.");
				// The matches are gathered into a list before RemoveWhere runs, so the Remove
				// event can report exactly what was taken out. For example, adding a parameter
				// with id A when one with id A exists raises Remove with the old one, then Add
				// with the new one.
				var replacedParameters = this.restSecurityParameters.Where(currentSecurityDefinition => object.Equals(currentSecurityDefinition, restSecurityParameter)).ToList();
				this.restSecurityParameters.RemoveWhere(currentSecurityDefinition => object.Equals(currentSecurityDefinition, restSecurityParameter));
				if (replacedParameters.Any())
				{
					this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, replacedParameters));
				}

				this.restSecurityParameters.Add(restSecurityParameter);

				// A replaced item was reported as removed above; the event names the added item.
				this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, restSecurityParameter));
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "adding RestSecurityParameter[{0}]", new object[] { restSecurityParameter });
				throw;
			}
		}

		/// <summary>
		/// Wraps the id in a new parameter owned by this collection's process, then goes through
		/// the replacing Add above.
		/// </summary>
		public void Add(Identifier securityDefinitionId)
		{
			try
			{
				Guard.Null(this.ownerRestServiceProcess, "Owner is not present");

				var restSecurityParameter = new RestSecurityParameter(securityDefinitionId, this.ownerRestServiceProcess);
				this.Add((IRestSecurityParameter)restSecurityParameter);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "adding parameter with identifier [{0}]", new object[] { securityDefinitionId });
				throw;
			}
		}

		public void Remove(IRestSecurityParameter restSecurityParameter)
		{
			try
			{
				this.restSecurityParameters.Remove(restSecurityParameter);

				this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, restSecurityParameter));
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "removing RestSecurityParameter[{0}]", new object[] { restSecurityParameter });
				throw;
			}
		}

		/// <summary>
		/// Returns without raising an event when the collection is already empty.
		/// </summary>
		public void RemoveAll()
		{
			try
			{
				if (!this.restSecurityParameters.Any())
				{
					return;
				}

				// The snapshot is taken before Clear, because the event must still carry the items
				// that were removed.
				var removedItems = this.restSecurityParameters.ToList();
				this.restSecurityParameters.Clear();

				// The cast to IList selects the multi-item event overload. Without it, the whole
				// list would be reported as one removed object.
				this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, (IList)removedItems));
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "clearing rest security parameters");
				throw;
			}
		}

		public bool Exists(Identifier identifier)
		{
			try
			{
				// Tests ids with the == operator on a copied list, which allows List.Exists to be
				// used over the IList field.
				return this.restSecurityParameters.ToList().Exists(restSecurityParameter => restSecurityParameter.SecurityDefinitionId == identifier);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "finding the security definition");
				throw;
			}
		}

		protected void OnCollectionChanged(NotifyCollectionChangedEventArgs eventArgs)
		{
			var handler = this.CollectionChanged;
			if (handler != null)
			{
				handler(this, eventArgs);
			}
		}
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.TypeDefinition;
using MiriRa.WebService.Interface;

namespace MiriRa.ExternalService
{
/// <summary>
/// Represents a collection of <see cref="ExternalProcessParameter"/>.
/// Each parameter in the collection is immutable
/// if the collection itself is immutable.
/// </summary>
public class ExternalProcessParameterCollection : IProcessParameterCollection<ExternalProcessParameter>, INotifyCollectionChanged
{
    /// <summary>
    /// Owner that every added parameter must have; the constructed Add passes it into each new
    /// parameter.
    /// </summary>
    private readonly IExternalProcessDefinition ownerExternalProcess;
    private readonly IList<ExternalProcessParameter> collection;

    /// <summary>
    /// Kept here and pushed onto each parameter through IsImmutable.
    /// </summary>
    private bool isImmutable;

    /// <summary>
    /// Constructor of the <see cref="ExternalProcessParameterCollection"/> class.
    /// </summary>
    /// <param name="ownerExternalProcess">The external process which owns the current collection.</param>
    public ExternalProcessParameterCollection(IExternalProcessDefinition ownerExternalProcess)
    {
        this.ownerExternalProcess = ownerExternalProcess;
        this.collection = new List<ExternalProcessParameter>();
    }

    /// <summary>
    /// Occurs when the collection changed.
    /// </summary>
    public event NotifyCollectionChangedEventHandler CollectionChanged;

    /// <summary>
    /// Gets or sets a value indicating whether the collection and its content is immutable.
    /// </summary>
    /// <value><c>true</c> if this collection is immutable; otherwise, <c>false</c>.</value>
    public bool IsImmutable
    {
        get { return isImmutable; }
        // Only parameters already in the list receive the new value. A parameter added later keeps
        // whatever flag it already had.
        set
        {
            isImmutable = value;
            foreach (var parameter in collection)
            {
                parameter.IsImmutable = isImmutable;
            }
        }
    }

    /// <summary>
    /// Returns an enumerator that iterates through a collection.
    /// </summary>
    /// <returns>
    /// An <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.
    /// </returns>
    public IEnumerator<ExternalProcessParameter> GetEnumerator()
    {
        return collection.GetEnumerator();
    }

    /// <summary>
    /// Returns an enumerator that iterates through a collection.
    /// </summary>
    /// <returns>
    /// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
    /// </returns>
    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    /// Adds the specified <see cref="ExternalProcessParameter"/> to the collection.
    /// </summary>
    /// <param name="parameter">A <see cref="ExternalProcessParameter"/> to add.</param>
    /// <exception cref="InvalidOperationException">Is invoked when the collection is immutable.</exception>
    /// <exception cref="ExpectationViolationException">Is invoked when the owner of the parameter is different from the owning collection.</exception>
    public void Add(ExternalProcessParameter parameter)
    {
        try
        {
            // Both guards run before the list is touched, so a rejected call leaves the list and
            // its listeners unchanged.
            Guard.State(isImmutable, "Cannot modify an immutable collection.");
            Guard.State(!Equals(parameter.Owner, ownerExternalProcess), "Invalid owner.");
            // An equal parameter already in the list is dropped first, so there is never a
            // duplicate and the re-added one moves to the end. A replaced item is reported with a
            // Remove notification before the Add.
            var replacedParameters = collection.Where(currentDependency => Equals(currentDependency, parameter)).ToList();
            collection.RemoveWhere(currentDependency => Equals(currentDependency, parameter));
            if (replacedParameters.Any())
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, replacedParameters));
            }
            collection.Add(parameter);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, parameter));
        }
#pragma warning disable 168
        catch (Exception exception)
#pragma warning restore 168
        {
            // Logs the failure with the parameter for context, then rethrows so the caller still
            // sees the original exception.
            ExceptionLogger.LogException(exception, "adding ExternalProcessParameter[{0}]", parameter);
            throw;
        }
    }

    /// <summary>
    /// Removes the specified <see cref="ExternalProcessParameter"/> from the collection.
    /// </summary>
    /// <param name="parameter">The <see cref="ExternalProcessParameter"/> to remove.</param>
    /// <exception cref="InvalidOperationException"> Is invoked when the collection is immutable.</exception>
    public void Remove(ExternalProcessParameter parameter)
    {
        try
        {
            Guard.State(isImmutable, "Cannot modify an immutable collection.");
            // The Remove notification is raised even when the parameter was not in the list.
            collection.Remove(parameter);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new[] { parameter }));
        }
#pragma warning disable 168
        catch (Exception exception)
#pragma warning restore 168
        {
            ExceptionLogger.LogException(exception, "removing ExternalProcessParameter[{0}]", parameter);
            throw;
        }
    }

    /// <summary>
    /// Adds the specified ExternalProcessParameter to the collection.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="contractName">Name of the contract.</param>
    /// <param name="contractType">Type of the contract.</param>
    /// <param name="dataType">Definition of the data type of the parameter.</param>
    /// <param name="parameterDefinitionIdentifier">Identifier of the parameter definition.</param>
    /// <returns><see cref="ExternalProcessParameter"/> that was added.</returns>
    /// <exception cref="InvalidOperationException">Is invoked when the collection is immutable.</exception>
    public ExternalProcessParameter Add(
        string name,
        string contractName,
        string contractType,
        ITypeDefinition dataType,
        Identifier parameterDefinitionIdentifier)
    {
        try
        {
            // Checked first because the new parameter is built with this owner. The inner Add then
            // checks immutability and ownership again.
            Guard.Null(ownerExternalProcess, "Owner is not present");
            Guard.State(isImmutable, "Cannot modify an immutable view element.");
            var parameter = new ExternalProcessParameter(ownerExternalProcess, name, contractName, contractType, dataType, parameterDefinitionIdentifier);
            Add(parameter);
            return parameter;
        }
#pragma warning disable 168
        catch (Exception exception)
#pragma warning restore 168
        {
            ExceptionLogger.LogException(exception, "adding parameter named [{0}]", name);
            throw;
        }
    }

    /// <summary>
    /// Removes all parameters matching the specified criteria from the collection.
    /// </summary>
    /// <param name="predicate">Param that provides the condition to select the elements to delete.</param>
    public void RemoveWhere(Func<ExternalProcessParameter, bool> predicate)
    {
        try
        {
            Guard.State(isImmutable, "Cannot modify an immutable entity.");
            // The matches are copied out before removal so the notification can list them. A
            // predicate that matches nothing still raises a Remove with an empty list.
            var removed = collection.Where(predicate).ToList();
            collection.RemoveWhere(predicate);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removed));
        }
#pragma warning disable 168
        catch (Exception exception)
#pragma warning restore 168
        {
            ExceptionLogger.LogException(exception, "removing parameters matching the specified criteria from external process [{0}]", ownerExternalProcess);
            throw;
        }
    }

    /// <summary>
    /// Removes all parameters from the collection.
    /// </summary>
    public void RemoveAll()
    {
        try
        {
            // On an empty collection this is a no-op: no immutability check, no exception and no
            // notification.
            if (collection.Any())
            {
                Guard.State(isImmutable, "Cannot modify an immutable collection.");
                // Copied before Clear so the notification still carries the removed items.
                var removed = collection.ToList();
                collection.Clear();
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removed));
            }
        }
#pragma warning disable 168
        catch (Exception exception)
#pragma warning restore 168
        {
            ExceptionLogger.LogException(exception, "clearing parameters");
            throw;
        }
    }

    /// <summary>
    /// Called when collection changes
    /// </summary>
    /// <param name="eventArgs"><see cref="NotifyCollectionChangedEventArgs"/>.</param>
    protected void OnCollectionChanged(NotifyCollectionChangedEventArgs eventArgs)
    {
        // The handler is read into a local once, so a listener unsubscribing between the null
        // check and the call cannot cause a null invocation.
        var handler = CollectionChanged;
        handler?.Invoke(this, eventArgs);
    }
}
}

/*
 * Builds the tree of inspector items that a debugger view shows for variable values at a
 * breakpoint. CreateObjectInspectorItem picks the item kind from the value. A TypeReference or
 * ListSubset gets a lazy children loader, and anything else becomes a simple or null leaf. Loaders
 * query the debugger session with callbacks and apply the results on the WPF dispatcher thread
 * through RunOnUiThread, refilling the item's children collection. Lists are paged, with a
 * load-more item at the end of each full batch. The expandedVariablePaths set is passed down every
 * level so that re-created items keep their expanded state by variable path.
 */
using Renravel.Common.Identifiers;
using MiriRa;
using MiriRa.BoundedContext;
using MiriRa.Entity;
using MiriRa.Enumeration;
using MiriRa.Debugging.Interface;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using MiriRa.View;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using Debugging;

namespace Renravel.UI.View.Debugging
{
    public class ObjectInspectorHelper
    {
        /// <summary>
        /// The session is read from this service on every call instead of being stored, so each
        /// query goes to whatever session the service holds at that moment.
        /// </summary>
        private readonly IDebuggerControlService _debuggerControl;
        /// <summary>
        /// Passed to every type resolution and reference match, so the same TypeReference can
        /// resolve differently under another context.
        /// </summary>
        private readonly IOperatingContext _operatingContext;

        public ObjectInspectorHelper(IDebuggerControlService debuggerControl, IOperatingContext operatingContext)
        {
            _debuggerControl = debuggerControl;
            _operatingContext = operatingContext;
        }

        /// <summary>
        /// Public entry point. ListSubsetItem.Empty marks the variable as not being a list element,
        /// so the list-element wrapper is never chosen here.
        /// </summary>
        public ObjectInspectorItem CreateObjectInspectorItem(ObjectInspectorItem parent, Variable variable, HashSet<string> expandedVariablePaths)
        {
            return CreateObjectInspectorItem(parent, variable, expandedVariablePaths, ListSubsetItem.Empty);
        }

        /// <summary>
        /// Looks the type id up directly first. If that fails and the id is compound, it tries each
        /// part in the order AllIdentifiers yields them, and the first part with a definition wins.
        /// Returns null when nothing matches.
        /// </summary>
        private static IViewElementDefinition FindViewElementDefinition(ITypeDefinition typeDefinition)
        {
            IViewElementDefinition viewElementDefinition = ViewElementDefinitionService.Current.FindById(typeDefinition.Id);
            if (viewElementDefinition == null)
            {
                CompoundIdentifier compoundIdentifier = typeDefinition.Id as CompoundIdentifier;
                if (compoundIdentifier != null)
                {
                    foreach (Identifier identifier in compoundIdentifier.AllIdentifiers())
                    {
                        IViewElementDefinition candidate = ViewElementDefinitionService.Current.FindById(identifier);
                        if (candidate != null)
                        {
                            viewElementDefinition = candidate;
                            break;
                        }
                    }
                }
            }
            return viewElementDefinition;
        }

        private ObjectInspectorItem CreateObjectInspectorItem(ObjectInspectorItem parent, Variable variable, HashSet<string> expandedVariablePaths, ListSubsetItem listItem)
        {
            // Stays null for plain values, which makes the variable a leaf with no expandable
            // children.
            Action<ObjectInspectorItem, ObservableCollection<ObjectInspectorItem>> childrenLoader = null;
            if (variable.Value is TypeReference)
            {
                // Nothing is fetched until the loader runs. It casts the item it is handed to
                // ComplexObjectPropertyInspectorItem, so it must be invoked with such an item.
                childrenLoader = delegate (ObjectInspectorItem thisInspectorItem, ObservableCollection<ObjectInspectorItem> children)
                {
                    ConstructInfoForComplexProperty((ComplexObjectPropertyInspectorItem)(object)thisInspectorItem, variable, children, expandedVariablePaths);
                };
            }
            ListSubset listSubset = variable.Value as ListSubset;
            if (listSubset != null)
            {
                // Uses the batch already held in variable.Value with no session call. Clearing
                // first means a repeated load replaces the children instead of duplicating them.
                childrenLoader = delegate (ObjectInspectorItem thisInspectorItem, ObservableCollection<ObjectInspectorItem> children)
                {
                    RunOnUiThread(() =>
                    {
                        children.Clear();
                        CreateMultipleChildNodes(thisInspectorItem, variable, children, expandedVariablePaths);
                    });
                };
            }
            if (childrenLoader != null)
            {
                // Checked first so that an element of a list keeps its index details even when it
                // is itself an object or list. Such elements also skip the enum lookup below.
                if (listItem != ListSubsetItem.Empty)
                {
                    return new ListItemObjectPropertyInspectorItem(parent, variable, listItem, childrenLoader)
                    {
                        IsExpanded = expandedVariablePaths.Contains(variable.VariablePath)
                    };
                }
                // Only a subset starting at index 0 with no items is shown as an empty list. For
                // example, StartIndex 5 with Count 0 still falls through to a complex item.
                if (listSubset != null && listSubset.StartIndex == 0 && listSubset.Count == 0)
                {
                    return new EmptyListObjectPropertyInspectorItem(parent, variable);
                }
                ComplexObjectPropertyInspectorItem complexItem = new ComplexObjectPropertyInspectorItem(parent, variable, childrenLoader)
                {
                    IsExpanded = expandedVariablePaths.Contains(variable.VariablePath)
                };
                // May return a different instance, so the reassigned value must be the one
                // returned.
                complexItem = SetEnumEntryTypeForComplexTypeDefinition(complexItem);
                return complexItem;
            }
            return GetSimpleObjectPropertyInspectorItem(parent, variable);
        }

        /// <summary>
        /// When the resolved type is an enumeration entity, the item is rebuilt as an enum-entry
        /// item with the same parent, variable and loader. The enumeration property is then
        /// requested. The item is returned at once, and EnumValue is filled in later when the
        /// session's callback runs.
        /// </summary>
        private ComplexObjectPropertyInspectorItem SetEnumEntryTypeForComplexTypeDefinition(ComplexObjectPropertyInspectorItem item)
        {
            ITypeMemberContainer typeDefinition = GetTypeDefinitionFromTypeReference(item);
            if (typeDefinition != null)
            {
                IEnumerationEntityDefinition enumerationDefinition = EntityDefinitionService.Current.FindById(((ITypeDefinition)typeDefinition).Id) as IEnumerationEntityDefinition;
                if (enumerationDefinition != null)
                {
                    item = new EnumEntryComplexObjectPropertyInspectorItem(item.Parent, item.Variable, item.FetchChildrenAction);
                    _debuggerControl.Session.InspectObject(item.Variable.VariablePath, new string[]
                    {
                        enumerationDefinition.EnumerationProperty.Name
                    }, delegate (IEnumerable<Variable> objectProperties)
                    {
                        // Only the first returned variable is used, since exactly one property
                        // name was requested.
                        Variable enumProperty = objectProperties.FirstOrDefault();
                        ((EnumEntryComplexObjectPropertyInspectorItem)item).EnumValue = Convert.ToString(enumProperty.Value);
                    }, false);
                }
            }
            return item;
        }

        private ObjectInspectorItem GetSimpleObjectPropertyInspectorItem(ObjectInspectorItem parent, Variable variable)
        {
            string defaultValue = null;
            // A parent that is missing or is not a complex item yields null here, so no default
            // value is looked up.
            ITypeDefinition parentType = (ITypeDefinition)GetTypeDefinitionFromTypeReference(parent as ComplexObjectPropertyInspectorItem);
            if (parentType != null && parentType.IsViewElement())
            {
                IViewElementDefinition viewElementDefinition = FindViewElementDefinition(parentType);
                if (viewElementDefinition != null)
                {
                    // The display field is matched to the child by FieldName equal to
                    // variable.Name, and only its first default value is taken.
                    ViewElementDisplayField displayField = viewElementDefinition.DisplayFieldDetails.FirstOrDefault((ViewElementDisplayField elementDisplayField) => elementDisplayField.FieldName == variable.Name);
                    if (displayField != null)
                    {
                        ViewElementDisplayFieldPropertyDefaultValue propertyDefaultValue = displayField.DefaultValues.FirstOrDefault<ViewElementDisplayFieldPropertyDefaultValue>();
                        if (propertyDefaultValue != null)
                        {
                            defaultValue = propertyDefaultValue.DefaultValue;
                        }
                    }
                }
            }
            // The variable's own value wins, and the default only fills a null. For example, a
            // null value with default "0" gives a simple item showing "0". When both are null, a
            // null item is created.
            object value = variable.Value ?? defaultValue;
            if (value == null)
            {
                return new NullObjectPropertyInspectorItem(parent, variable);
            }
            return new SimpleObjectPropertyInspectorItem(parent, variable, Convert.ToString(value));
        }

        /// <summary>
        /// Asks the session for the named members of this object. Each returned property goes
        /// through the public CreateObjectInspectorItem with this item as parent, so nested objects
        /// get their own lazy loaders and are only fetched when expanded.
        /// </summary>
        private void ConstructInfoForComplexProperty(ComplexObjectPropertyInspectorItem item, Variable variable, ObservableCollection<ObjectInspectorItem> children, HashSet<string> expandedVariablePaths)
        {
            _debuggerControl.Session.InspectObject(variable.VariablePath, GetVariableNamesForComplexProperty(item), delegate (IEnumerable<Variable> objectProperties)
            {
                RunOnUiThread(() =>
                {
                    // Clearing before adding makes each reload replace the children.
                    children.Clear();
                    foreach (Variable property in objectProperties)
                    {
                        ObjectInspectorItem objectInspectorItem = CreateObjectInspectorItem(item, property, expandedVariablePaths);
                        if (objectInspectorItem != null)
                        {
                            children.Add(objectInspectorItem);
                        }
                    }
                });
            }, false);
        }

        /// <summary>
        /// Member names come from the resolved type and are sorted. An unresolved type gives an
        /// empty name list.
        /// </summary>
        private List<string> GetVariableNamesForComplexProperty(ComplexObjectPropertyInspectorItem item)
        {
            ITypeMemberContainer typeDefinition = GetTypeDefinitionFromTypeReference(item);
            if (typeDefinition == null)
            {
                return new List<string>();
            }
            return (from variable in typeDefinition.Members
                    select variable.MemberName).ToSortedList<string>();
        }

        /// <summary>
        /// Resolution runs in order. First the type service is tried. Then, for a UI breakpoint
        /// process, the owner's dynamic types are tried, followed by the types nested in its
        /// variables. Finally, the parent item's type is resolved and a variable whose data type
        /// matches under any of six reference kinds is used. Returns null for a null item or a
        /// non-TypeReference value.
        /// </summary>
        private ITypeMemberContainer GetTypeDefinitionFromTypeReference(ComplexObjectPropertyInspectorItem item)
        {
            if (item == null || !(item.Variable.Value is TypeReference))
            {
                return null;
            }
            TypeReference typeReference = (TypeReference)item.Variable.Value;
            ITypeMemberContainer result = TypeDefinitionService.Current.ResolveTypeReference(typeReference, _operatingContext) as ITypeMemberContainer;
            if (result == null && _debuggerControl.Session.BreakpointProcessDefinition.Classification.IsUiProcess())
            {
                ViewElementContainerTypeDefinitionAdapter viewElementDefinition = TypeDefinitionService.Current.FindById(_debuggerControl.Session.BreakpointProcessDefinition.Owner.Id) as ViewElementContainerTypeDefinitionAdapter;
                if (viewElementDefinition != null)
                {
                    foreach (IComplexTypeDefinition dynamicType in viewElementDefinition.DynamicTypes)
                    {
                        if (typeReference.IsReferenceFor(dynamicType, _operatingContext))
                        {
                            // A dynamic-type match returns at once, skipping both the nested
                            // search and the parent fallback.
                            return dynamicType;
                        }
                    }
                    result = FindDynamicListTypeDefinitionFromViewElementContainer(viewElementDefinition, typeReference) as ITypeMemberContainer;
                }
            }
            if (result == null && item.Parent != null)
            {
                // Recursion climbs the ancestor chain, and each level repeats the full resolution
                // for its own item.
                ITypeMemberContainer parentType = GetTypeDefinitionFromTypeReference(((object)item.Parent) as ComplexObjectPropertyInspectorItem);
                if (parentType != null)
                {
                    foreach (IVariableDefinition variableDefinition in parentType.Variables)
                    {
                        if (typeReference.IsReferenceFor(variableDefinition.DataType, _operatingContext) 
                            || typeReference.IsProcessReferenceFor(variableDefinition.DataType, _operatingContext)
                            || typeReference.IsExternalProcessReferenceFor(variableDefinition.DataType, _operatingContext)
                            || typeReference.IsSoapServiceProcessReferenceFor(variableDefinition.DataType, _operatingContext)
                            || typeReference.IsRestServiceProcessReferenceFor(variableDefinition.DataType, _operatingContext)
                            || typeReference.IsGrpcServiceProcessReferenceFor(variableDefinition.DataType, _operatingContext))
                        {
                            // Yields null when the matching data type is not a member container.
                            return variableDefinition.DataType as ITypeMemberContainer;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Starts the nested search with an empty visited set.
        /// </summary>
        private ITypeDefinition FindDynamicListTypeDefinitionFromViewElementContainer(ITypeMemberContainer container, TypeReference typeReference)
        {
            HashSet<String> visitedTypeNames = new HashSet<String>();
            return FindDynamicListTypeDefinitionFromViewElementContainer(container, typeReference, visitedTypeNames);
        }

        /// <summary>
        /// Depth-first search through the container's variables for a type that the reference
        /// points to. The match is tested before the visited check, so an already visited type can
        /// still be returned. Only its members are not walked twice, which stops cyclic or
        /// self-referencing types from recursing forever.
        /// </summary>
        private ITypeDefinition FindDynamicListTypeDefinitionFromViewElementContainer(ITypeMemberContainer container, TypeReference typeReference, HashSet<String> visitedTypeNames)
        {
            if (container != null)
            {
                foreach (IVariableDefinition variableDefinition in container.Variables)
                {
                    ITypeDefinition dataType = variableDefinition.DataType;
                    // A list variable is compared and descended as its element type.
                    if (dataType.IsList())
                    {
                        dataType = dataType.InnerTypeDefinition;
                    }
                    if (typeReference.IsReferenceFor(dataType, _operatingContext))
                    {
                        return dataType;
                    }

                    if (!visitedTypeNames.Contains(dataType.QualifiedName))
                    {
                        visitedTypeNames.Add(dataType.QualifiedName);
                        ITypeDefinition found = FindDynamicListTypeDefinitionFromViewElementContainer(dataType as ITypeMemberContainer, typeReference, visitedTypeNames);
                        if (found != null)
                        {
                            return found;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Adds one batch of elements after any existing children. Each element's path is built
        /// from the list path and index; for example, path "orders" and index 3 give "orders[3]".
        /// </summary>
        private void CreateMultipleChildNodes(ObjectInspectorItem parent, Variable variable, ObservableCollection<ObjectInspectorItem> children, HashSet<string> expandedVariablePaths)
        {
            ListSubset listSubset = (ListSubset)variable.Value;
            foreach (ListSubsetItem listItem in listSubset)
            {
                ObjectInspectorItem child = CreateObjectInspectorItem(parent, new Variable(variable.VariablePath + "[" + listItem.Index.ToString() + "]", listItem.Value), expandedVariablePaths, listItem);
                if (child != null)
                {
                    children.Add(child);
                }
            }
            // A load-more item is added only for a non-empty, full batch. For example, StartIndex
            // 0 with Count 50 of 50 requested gives nextStartIndex 50. Count 20 of 50 requested
            // means the end was reached, so no load-more item is added.
            if (listSubset.Count > 0 && listSubset.Count >= listSubset.RequestedCount)
            {
                int nextStartIndex = listSubset.StartIndex + listSubset.Count;
                // Activating the item first shows a placeholder, then requests the batch starting
                // at nextStartIndex.
                children.Add(new LoadMoreInspectorItem(parent, nextStartIndex, delegate
                {
                    AddLoadingPlaceholderItem(parent, children);
                    FetchNextBatchOfListItems(parent, variable, children, nextStartIndex, expandedVariablePaths);
                }));
            }
        }

        /// <summary>
        /// Off the UI thread the action is queued with BeginInvoke and runs later, after this
        /// method returns. On the UI thread it runs synchronously.
        /// </summary>
        private void RunOnUiThread(Action action)
        {
            if (Application.Current.Dispatcher.Thread.ManagedThreadId != Thread.CurrentThread.ManagedThreadId)
            {
                Application.Current.Dispatcher.BeginInvoke(action);
                return;
            }
            action();
        }

        private void AddLoadingPlaceholderItem(ObjectInspectorItem parent, ObservableCollection<ObjectInspectorItem> children)
        {
            RunOnUiThread(() =>
            {
                // Only the first load-more item is replaced, and it is replaced in place so the
                // placeholder keeps its position at the end.
                LoadMoreInspectorItem loadMoreInspectorItem = children.OfType<LoadMoreInspectorItem>().FirstOrDefault<LoadMoreInspectorItem>();
                if (loadMoreInspectorItem != null)
                {
                    int index = children.IndexOf(loadMoreInspectorItem);
                    children[index] = new LoadingPlaceholderInspectorItem(parent);
                }
            });
        }

        /// <summary>
        /// The session returns a variable whose value is the next ListSubset.
        /// CreateMultipleChildNodes casts that value, so it must be a ListSubset. The placeholder
        /// is removed and the new batch is appended without clearing, so earlier elements stay. A
        /// further load-more item is added when this batch is full too.
        /// </summary>
        private void FetchNextBatchOfListItems(ObjectInspectorItem parent, Variable variable, ObservableCollection<ObjectInspectorItem> children, int startIndex, HashSet<string> expandedVariablePaths)
        {
            _debuggerControl.Session.GetMemberValue(variable.VariablePath, startIndex, delegate (Variable memberValue)
            {
                RunOnUiThread(() =>
                {
                    LoadingPlaceholderInspectorItem loadingPlaceholderInspectorItem = children.OfType<LoadingPlaceholderInspectorItem>().FirstOrDefault<LoadingPlaceholderInspectorItem>();
                    if (loadingPlaceholderInspectorItem != null)
                    {
                        children.Remove(loadingPlaceholderInspectorItem);
                    }
                    CreateMultipleChildNodes(parent, memberValue, children, expandedVariablePaths);
                });
            }, false);
        }
    }
}

/*
 * Answers which view elements may be placed inside a given container view element for a given
 * container property, using compatibility definitions loaded from XML. LoadModelDefinitions turns
 * each stored definition's XML into an IViewElementCompatibility through the injected serializer
 * and adds it to the inherited ModelDefinitions by Id, and Persist runs the same serializer the
 * other way. The query methods walk the definitions returned by RetrieveDefinitions for the
 * operating context. In each definition they pick the container entry that matches both the
 * container element and the property, then read its compatible-element entries. Every public
 * method logs a failure with context and rethrows it unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Dal.Interface.DataCarrier;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Project;

namespace MiriRa.View
{
    [Singleton]
    public class ViewElementCompatibilityService : ModelDefinitionServiceBase<IViewElementCompatibility>,
                                                   IViewElementCompatibilityService
    {
        /// <summary>
        /// Converts between compatibility definitions and their XML; LoadModelDefinitions uses it
        /// to read and Persist uses it to write.
        /// </summary>
        private readonly IViewElementCompatibilityXmlSerializer _viewElementCompatibilityXmlSerializer;

        /// <summary>Exposes the current <see cref="IViewElementCompatibilityService"/> object.</summary>
        public static IViewElementCompatibilityService Current
        {
            // Resolves the registered singleton through the service locator on every access rather
            // than holding a reference.
            get { return Renravel.Common.ServiceLocation.ServiceFactory.Current.GetSingleton<IViewElementCompatibilityService>(); }
        }

        /// <summary>Creates an instance of <see cref="ViewElementCompatibilityService"/></summary>
        public ViewElementCompatibilityService(IViewElementCompatibilityXmlSerializer viewElementCompatibilityXmlSerializer)
        {
            _viewElementCompatibilityXmlSerializer = viewElementCompatibilityXmlSerializer;
        }

        /// <inheritdoc/>
        public override ModelType ModelType
        {
            get { return ModelType.ViewElementCompatibility; }
        }

        /// <inheritdoc />
        public IViewElementCompatibility FindCompatibility(ILibraryDefinition libraryDefinition)
        {
            try
            {
                // Returns the first loaded definition whose library equals the given one, or null
                // when none does; this search covers all loaded definitions, not only those
                // retrieved for an operating context.
                return ModelDefinitions.Values.FirstOrDefault(compatibility => Equals(compatibility.LibraryDefinition, libraryDefinition));
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding compatibility for the Library[{0}]", libraryDefinition);
                throw;
            }
        }

        /// <inheritdoc/>
        public bool IsViewElementCompatible(IViewElementDefinition viewElementDefinition, IViewElementDefinition containerViewElementDefinition, SimpleEntityDefinitionProperty containerProperty,
                                                   IOperatingContext operatingContext)
        {
            try
            {
                // First match wins: the loop returns as soon as any definition has an entry for
                // the element under this container and property, so if that first entry has
                // Allowed false the result is false even when a later definition allows it.
                foreach (IViewElementCompatibility compatibility in RetrieveDefinitions(operatingContext))
                {
                    // A container entry matches only when both the container element and the
                    // property are equal, so the same container under another property is a
                    // separate rule.
                    CompatibleContainerElement containerElement = compatibility.ContainerElements.FirstOrDefault(elements => Equals(elements.ContainerViewElement, containerViewElementDefinition) &&
                                                                                                                              Equals(elements.CompatibleProperty, containerProperty));
                    if (containerElement != null)
                    {
                        // Within the matching container, only the first entry for this element is
                        // read.
                        CompatibleViewElement compatibleViewElement = containerElement.CompatibleViewElements.FirstOrDefault(elements => Equals(elements.CompatibleElement, viewElementDefinition));
                        if (compatibleViewElement != null)
                            return compatibleViewElement.Allowed;
                    }
                }

                // No definition mentions the element for this container and property, which counts
                // as not compatible.
                return false;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "checking compatibility for View Element[{0}] in Container View Element[{1}]", viewElementDefinition, containerViewElementDefinition);
                throw;
            }
        }

        /// <inheritdoc/>
        public IEnumerable<IViewElementDefinition> FindCompatibleViewElements(IViewElementDefinition containerViewElementDefinition, SimpleEntityDefinitionProperty containerProperty,
                                                                                     IOperatingContext operatingContext)
        {
            try
            {
                // The sets merge results across all definitions, so an element allowed by two
                // definitions is returned once.
                HashSet<IViewElementDefinition> viewElementDefinitions = new HashSet<IViewElementDefinition>();
                HashSet<CompatibleViewElement> incompatibles = new HashSet<CompatibleViewElement>();
                foreach (IViewElementCompatibility compatibility in RetrieveDefinitions(operatingContext))
                {
                    CompatibleContainerElement containerElement = compatibility.ContainerElements.FirstOrDefault(elements => Equals(elements.ContainerViewElement, containerViewElementDefinition) &&
                                                                                                                              Equals(elements.CompatibleProperty, containerProperty));
                    
                    if (containerElement != null)
                    {
                        IEnumerable<CompatibleViewElement> compatibleElements = containerElement.CompatibleViewElements.Where(elements => elements.Allowed);
                        // Allowed entries whose element reference is null are collected here;
                        // entries with Allowed false are not checked for this.
                        incompatibles.AddRange(compatibleElements.Where(elements => elements.CompatibleElement == null));
                        IEnumerable<IViewElementDefinition> viewElements = containerElement.CompatibleViewElements.Where(elements => elements.Allowed).Select(element => element.CompatibleElement);
                        // Null references are added here too, but any of them makes the check
                        // below throw, so the returned set never holds one.
                        viewElementDefinitions.AddRange(viewElements);
                    }
                }

                // All definitions are scanned before throwing, so the message lists every missing
                // id at once, one per line; the catch below logs this error and rethrows it.
                if (incompatibles.Any())
                {
                    StringBuilder builder = new StringBuilder();
                    foreach (CompatibleViewElement element in incompatibles)
                    {
                        builder.AppendLine(string.Format("Compatibility View Element is missing for View Element Id {0}", element.CompatibleElementId));
                    }
                    
                    throw new ApplicationException(builder.ToString());
                }

                // Empty when no definition has an entry for this container and property.
                return viewElementDefinitions;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding compatible view elements for Container View Element [{0}] having property [{1}]", containerViewElementDefinition, containerProperty);
                throw;
            }
        }

        /// <inheritdoc/>
        public bool HasCompatibleViewElements(IViewElementDefinition containerViewElementDefinition,
                                                     SimpleEntityDefinitionProperty containerProperty,
                                                     IOperatingContext operatingContext)
        {
            try
            {
                bool hasChildElements = false;

                foreach (IViewElementCompatibility compatibility in RetrieveDefinitions(operatingContext))
                {
                    CompatibleContainerElement containerElement = compatibility.ContainerElements.FirstOrDefault(elements => Equals(elements.ContainerViewElement, containerViewElementDefinition) &&
                                                                                                                              Equals(elements.CompatibleProperty, containerProperty));
                    if (containerElement != null)
                    {
                        // The flag is reassigned for each matching definition, which works only
                        // because the loop stops at the first true; a match with no allowed
                        // entries leaves it false and the search goes on.
                        hasChildElements = containerElement.CompatibleViewElements.Any(elements => elements.Allowed);

                        if (hasChildElements)
                            break;
                    }
                }

                return hasChildElements;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding compatible view elements for Container View Element [{0}] having property [{1}]", containerViewElementDefinition,
                                             containerProperty);
                throw;
            }
        }

        /// <inheritdoc />
        public override void LoadModelDefinitions(IList<ModelDefinitionDco> modelDefinitionDcos, IOperatingContext operatingContext)
        {
            try
            {
                // If one entry fails, the loop stops and the definitions added before it stay
                // loaded.
                foreach (ModelDefinitionDco modelDefinitionDco in modelDefinitionDcos)
                {
                    // The serializer returns null for a document without a root element, and such
                    // entries are skipped.
                    IViewElementCompatibility viewElementCompatibility = _viewElementCompatibilityXmlSerializer.Deserialize(modelDefinitionDco.ModelDefinitionXml, modelDefinitionDco.Library);
                    if (viewElementCompatibility != null)
                        ModelDefinitions.Add(viewElementCompatibility.Id, viewElementCompatibility, operatingContext);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "loading view element compatibility definitions");
                throw;
            }
        }

        /// <inheritdoc />
        public override void Persist(IViewElementCompatibility modelDefinition)
        {
            try
            {
                // Writes the serialized XML to the path from the definition's persistence details
                // through the inherited Persist overload.
                Persist(_viewElementCompatibilityXmlSerializer.Serialize(modelDefinition), modelDefinition.PersistencePathDetails.GetPersistencePath());
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "persisting view element compatibility [{0}]", modelDefinition);
                throw;
            }
        }
    }
}

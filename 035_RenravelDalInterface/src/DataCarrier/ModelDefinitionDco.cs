/*
 * Carries a model's definition XML alongside the component data, and registers itself with the
 * base as a Model component.
 */
namespace Renravel.Dal.Interface.DataCarrier
{
    using System.Xml.Linq;

    using Common;
    using Common.Configuration;
    using Common.Identifiers;

    using Project;

    public class ModelDefinitionDco : EditableComponentDco
    {
        #region Public Properties

        public XDocument ModelDefinitionXml { get; private set; }

        #endregion

        #region Constructors and Destructors

        public ModelDefinitionDco(
            ModelType modelType,
            Identifier id,
            string name,
            string modelNamespaceExtension,
            ProjectDco projectDco,
            LibraryDco libraryDco,
            XDocument modelDefinitionXml)
            : base(ComponentType.Model, modelType, id, name, modelNamespaceExtension, projectDco, libraryDco)
        {
            // The XDocument is stored by reference, not copied, and with the private setter only
            // this constructor assigns it.
            this.ModelDefinitionXml = modelDefinitionXml;
        }

        #endregion
    }
}

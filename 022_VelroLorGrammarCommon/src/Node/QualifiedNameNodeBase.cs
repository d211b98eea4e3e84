/*
 * Exposes the naming forms of a qualified-name AST node by forwarding each property and method to
 * its QualifiedName instance. Subclasses assign QualifiedName during Init. Nothing is copied here,
 * so each read reflects the current instance, and most values are computed once and cached inside
 * QualifiedName.
 */
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.Common.Node
{
    public abstract class QualifiedNameNodeBase<TSourceCodeContext> : AstNodeBase<TSourceCodeContext> where TSourceCodeContext : SourceCodeContextBase
    {
        /// <summary>
        /// Must be assigned before any member below is read, because every one of them dereferences
        /// it and a null value throws NullReferenceException.
        /// </summary>
        public QualifiedName QualifiedName { get; set; }
        public string FullyQualifiedName => QualifiedName.FullyQualifiedName;
        public string Name => QualifiedName.Name;
        public string Namespace => QualifiedName.Namespace;
        public string SchemaName => QualifiedName.SchemaName;
        public string DbSetName => QualifiedName.DbSetName;
        public string OwnerQualifiedName => QualifiedName.OwnerQualifiedName;
        public string OwnerName => QualifiedName.OwnerName;
        /// <summary>
        /// Empty when the owner segment is View or Element, otherwise the owner name; e.g.
        /// "App.View.Grid" gives an empty string and "App.Orders.Grid" gives "Orders".
        /// </summary>
        public string ViewOwnerName => QualifiedName.ViewOwnerName;
        public string OwnerNamespace => QualifiedName.OwnerNamespace;
        public string OwnerGroupName => QualifiedName.OwnerGroupName;
        public string ViewOwnerGroupName => QualifiedName.ViewOwnerGroupName;
        public string ProcessSpecificName => QualifiedName.ProcessSpecificName;
        public string ModelSpecificNamespace => QualifiedName.ModelSpecificNamespace;
        public string ProcessSpecificNamespace => QualifiedName.ProcessSpecificNamespace;
        public string OwnerGroupNamespace => QualifiedName.OwnerGroupNamespace;
        public string OwnerGroupQualifiedName => QualifiedName.OwnerGroupQualifiedName;
        public string DataTransferSpecificNamespace => QualifiedName.DataTransferSpecificNamespace;
        public string ServiceModelSpecificNamespace => QualifiedName.ServiceModelSpecificNamespace;
        public string ExternalProcessReferenceSpecificNamespace => QualifiedName.ExternalProcessReferenceSpecificNamespace;
        public string ExternalProcessReferenceSpecificQualifiedName => QualifiedName.ExternalProcessReferenceSpecificQualifiedName;
        public string SoapServiceReferenceSpecificNamespace => QualifiedName.SoapServiceReferenceSpecificNamespace;
        public string GrpcServiceReferenceSpecificNamespace => QualifiedName.GrpcServiceReferenceSpecificNamespace;
        public string RestServiceReferenceSpecificNamespace => QualifiedName.RestServiceReferenceSpecificNamespace;
        public string RestServiceReferenceQualifiedName => QualifiedName.RestServiceReferenceQualifiedName;
        public string SoapServiceReferenceQualifiedName => QualifiedName.SoapServiceReferenceQualifiedName;
        public string GrpcServiceReferenceQualifiedName => QualifiedName.GrpcServiceReferenceQualifiedName;
        public string ModelSpecificQualifiedName => QualifiedName.ModelSpecificQualifiedName;
        public string ProcessSpecificQualifiedName => QualifiedName.ProcessSpecificQualifiedName;
        public string DataTransferSpecificQualifiedName => QualifiedName.DataTransferSpecificQualifiedName;
        public string ServiceModelSpecificQualifiedName => QualifiedName.ServiceModelSpecificQualifiedName;
        /// <summary>
        /// True when the source text ended in "?", which QualifiedName keeps out of
        /// FullyQualifiedName.
        /// </summary>
        public bool MarkedAsOptional => QualifiedName.MarkedAsOptional;

        /// <summary>
        /// Takes the first namespace segment when isImplementation is true and the first two
        /// otherwise; the worked example sits on QualifiedName.GetLibraryName.
        /// </summary>
        public string GetLibraryName(bool isImplementation)
        {
            return QualifiedName.GetLibraryName(isImplementation);
        }

        /// <summary>
        /// Maps a model type name to a qualified-name form; an unlisted type yields an empty string
        /// rather than null.
        /// </summary>
        public string GetTypeSpecificQualifiedName(string modelType)
        {
            return QualifiedName.GetTypeSpecificQualifiedName(modelType);
        }

        /// <summary>
        /// Unlike GetTypeSpecificQualifiedName, this maps DataTransfer to the service-model form
        /// and does not map Process, which therefore yields an empty string.
        /// </summary>
        public string GetTypeSpecificServiceQualifiedName(string modelType)
        {
            return QualifiedName.GetTypeSpecificServiceQualifiedName(modelType);
        }

        /// <summary>
        /// Same as the service mapping except that DataTransfer keeps its own data-transfer form.
        /// </summary>
        public string GetTypeSpecificServiceReferenceQualifiedName(string modelType)
        {
            return QualifiedName.GetTypeSpecificServiceReferenceQualifiedName(modelType);
        }
    }
}

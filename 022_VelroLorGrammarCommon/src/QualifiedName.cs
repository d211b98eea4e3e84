/*
 * Holds a dotted type name and derives many naming forms from it. The last segment is the name and
 * the rest is the namespace; owner and owner-group levels sit further up, and other forms insert a
 * fixed segment between the namespace and the name. The constructor strips a trailing "?" and
 * records it as MarkedAsOptional, which, together with the full name, defines equality and the
 * hash code. Derived strings are computed on first read and cached in private fields;
 * FullyQualifiedName is set only in the constructor, so those caches never need invalidating.
 */
using VelroLor.Grammar.Common.Extensions;

using System;
using System.Linq;

namespace VelroLor.Grammar.Common
{
    public class QualifiedName : IEquatable<QualifiedName>, ICloneable
    {
        /// <summary>
        /// Caches for the lazy properties below, where null means not yet computed; an empty result
        /// is cached as well, because ?? tests only for null.
        /// </summary>
        private string _dataTransferSpecificNamespace;
        private string _dataTransferSpecificQualifiedName;
        private string _dbSetName;
        private string _externalProcessReferenceSpecificNamespace;
        private string _externalProcessReferenceSpecificQualifiedName;
        private string _modelSpecificNamespace;
        private string _modelSpecificQualifiedName;
        private string _name;
        private string _ns;
        private string _ownerGroupName;
        private string _ownerGroupNamespace;
        private string _ownerName;
        private string _ownerNamespace;
        private string _processSpecificName;
        private string _processSpecificNamespace;
        private string _processSpecificQualifiedName;
        private string _restServiceReferenceSpecificNamespace;
        private string _restServiceReferenceSpecificQualifiedName;
        private string _schemaName;
        private string _serviceModelSpecificNamespace;
        private string _serviceModelSpecificQualifiedName;
        private string _soapServiceReferenceSpecificNamespace;
        private string _soapServiceReferenceSpecificQualifiedName;
        private string _grpcServiceReferenceSpecificNamespace;
        private string _grpcServiceReferenceSpecificQualifiedName;

        /// <summary>
        /// Never includes the trailing "?"; only the constructor sets it.
        /// </summary>
        public string FullyQualifiedName { get; private set; }

        /// <summary>
        /// For "Sales.Order.Line", Name is "Line" and Namespace is "Sales.Order"; a name with no
        /// dot is its own Name and has an empty Namespace.
        /// </summary>
        public string Name
        {
            get { return _name ?? (_name = GetName(FullyQualifiedName)); }
        }

        public string Namespace
        {
            get { return _ns ?? (_ns = GetNamespace(FullyQualifiedName)); }
        }

        public string SchemaName
        {
            get { return _schemaName ?? (_schemaName = GetSchemaName()); }
        }

        public string DbSetName
        {
            get { return _dbSetName ?? (_dbSetName = GetDbSetName()); }
        }

        /// <summary>
        /// The owner is one level up: for "Sales.Order.Line", the owner qualified name is
        /// "Sales.Order", the owner name is "Order" and the owner namespace is "Sales". The owner
        /// group is one level further up, giving the group name "Sales" and an empty group
        /// namespace.
        /// </summary>
        public string OwnerQualifiedName
        {
            get { return Namespace; }
        }

        public string OwnerName
        {
            get { return _ownerName ?? (_ownerName = GetName(OwnerQualifiedName)); }
        }

        /// <summary>
        /// View and Element owner names become an empty string; every other owner name, including
        /// an empty one, passes through.
        /// </summary>
        public string ViewOwnerName
        {
            get { return (OwnerName != "View" && OwnerName != "Element") ? OwnerName : string.Empty; }
        }

        public string OwnerNamespace
        {
            get { return _ownerNamespace ?? (_ownerNamespace = GetNamespace(OwnerQualifiedName)); }
        }

        public string OwnerGroupName
        {
            get { return _ownerGroupName ?? (_ownerGroupName = GetName(OwnerGroupQualifiedName)); }
        }

        public string ViewOwnerGroupName
        {
            get { return (OwnerGroupName != "View" && OwnerGroupName != "Element") ? OwnerGroupName : string.Empty; }
        }

        /// <summary>
        /// Appends rather than inserts: the name "Order" gives "OrderProcess".
        /// </summary>
        public string ProcessSpecificName
        {
            get { return _processSpecificName ?? (_processSpecificName = GetSpecificName("Process")); }
        }

        public string ModelSpecificNamespace
        {
            get { return _modelSpecificNamespace ?? (_modelSpecificNamespace = GetSpecificNamespace("Model")); }
        }

        public string ExternalProcessReferenceSpecificNamespace
        {
            get { return _externalProcessReferenceSpecificNamespace ?? (_externalProcessReferenceSpecificNamespace = GetSpecificNamespace("ExternalProcessReference")); }
        }

        public string ProcessSpecificNamespace
        {
            get { return _processSpecificNamespace ?? (_processSpecificNamespace = GetSpecificNamespace("Process")); }
        }

        public string OwnerGroupNamespace
        {
            get { return _ownerGroupNamespace ?? (_ownerGroupNamespace = GetNamespace(OwnerGroupQualifiedName)); }
        }

        public string OwnerGroupQualifiedName
        {
            get { return OwnerNamespace; }
        }

        public string DataTransferSpecificNamespace
        {
            get { return _dataTransferSpecificNamespace ?? (_dataTransferSpecificNamespace = GetSpecificNamespace("DataTransfer")); }
        }

        /// <summary>
        /// The inserted segment itself contains a dot, so the namespace "Sales" gives
        /// "Sales.Service.Model".
        /// </summary>
        public string ServiceModelSpecificNamespace
        {
            get { return _serviceModelSpecificNamespace ?? (_serviceModelSpecificNamespace = GetSpecificNamespace("Service.Model")); }
        }

        public string SoapServiceReferenceSpecificNamespace
        {
            get { return _soapServiceReferenceSpecificNamespace ?? (_soapServiceReferenceSpecificNamespace = GetSpecificNamespace("SoapServiceReference")); }
        }

        public string GrpcServiceReferenceSpecificNamespace
        {
            get { return _grpcServiceReferenceSpecificNamespace ?? (_grpcServiceReferenceSpecificNamespace = GetSpecificNamespace("GrpcServiceReference")); }
        }

        public string RestServiceReferenceSpecificNamespace
        {
            get { return _restServiceReferenceSpecificNamespace ?? (_restServiceReferenceSpecificNamespace = GetSpecificNamespace("RestServiceReference")); }
        }

        public string ModelSpecificQualifiedName
        {
            get { return _modelSpecificQualifiedName ?? (_modelSpecificQualifiedName = GetSpecificQualifiedName("Model")); }
        }

        /// <summary>
        /// This form also appends "Process" after the name: "Sales.Order" gives
        /// "Sales.ExternalProcessReference.OrderProcess".
        /// </summary>
        public string ExternalProcessReferenceSpecificQualifiedName
        {
            get { return _externalProcessReferenceSpecificQualifiedName ?? (_externalProcessReferenceSpecificQualifiedName = $"{GetSpecificQualifiedName("ExternalProcessReference")}{"Process"}"); }
        }

        /// <summary>
        /// With no namespace the result is the bare name plus "Process"; e.g. "Order" gives
        /// "OrderProcess".
        /// </summary>
        public string ProcessSpecificQualifiedName
        {
            get { return _processSpecificQualifiedName ?? (_processSpecificQualifiedName = $"{GetSpecificQualifiedName("Process")}{"Process"}"); }
        }

        public string DataTransferSpecificQualifiedName
        {
            get { return _dataTransferSpecificQualifiedName ?? (_dataTransferSpecificQualifiedName = GetSpecificQualifiedName("DataTransfer")); }
        }

        public string ServiceModelSpecificQualifiedName
        {
            get { return _serviceModelSpecificQualifiedName ?? (_serviceModelSpecificQualifiedName = GetSpecificQualifiedName("Service.Model")); }
        }

        /// <summary>
        /// Follows the same pattern as the process form: "Sales.Order" gives
        /// "Sales.RestServiceReference.OrderProcess", and the SOAP and gRPC forms below do
        /// likewise.
        /// </summary>
        public string RestServiceReferenceQualifiedName
        {
            get { return _restServiceReferenceSpecificQualifiedName ?? (_restServiceReferenceSpecificQualifiedName = $"{GetSpecificQualifiedName("RestServiceReference")}{"Process"}"); }
        }

        public string SoapServiceReferenceQualifiedName
        {
            get { return _soapServiceReferenceSpecificQualifiedName ?? (_soapServiceReferenceSpecificQualifiedName = $"{GetSpecificQualifiedName("SoapServiceReference")}{"Process"}"); }
        }

        public string GrpcServiceReferenceQualifiedName
        {
            get { return _grpcServiceReferenceSpecificQualifiedName ?? (_grpcServiceReferenceSpecificQualifiedName = $"{GetSpecificQualifiedName("GrpcServiceReference")}{"Process"}"); }
        }

        /// <summary>
        /// The public setter lets Clone copy the flag; changing it afterwards alters equality and
        /// the hash code, but none of the cached names.
        /// </summary>
        public bool MarkedAsOptional { get; set; }

        public QualifiedName(string fullyQualifiedName)
        {
            // A null argument throws here, so every instance has a non-null full name.
            MarkedAsOptional = fullyQualifiedName.EndsWith("?");
            FullyQualifiedName = MarkedAsOptional ? fullyQualifiedName.Remove("?") : fullyQualifiedName;
        }

        public object Clone()
        {
            return Clone(this);
        }

        public bool Equals(QualifiedName other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Full names are compared ordinally, and the optional flag must match too, so
            // "Sales.Order" and "Sales.Order?" are unequal.
            return string.Equals(FullyQualifiedName, other.FullyQualifiedName) && MarkedAsOptional == other.MarkedAsOptional;
        }

        /// <summary>
        /// Implementation libraries take the first namespace segment and others take the first two;
        /// e.g. the namespace "Core.Sales.Orders" gives "Core" or "Core.Sales". A namespace with no
        /// dot, including an empty one, is returned unchanged.
        /// </summary>
        public string GetLibraryName(bool isImplementation)
        {
            string libraryName;

            if (Namespace.Contains("."))
            {
                var splitNamespace = Namespace.Split('.');
                libraryName = isImplementation ? $"{splitNamespace[0]}" : $"{splitNamespace[0]}.{splitNamespace[1]}";
            }
            else
            {
                libraryName = Namespace;
            }

            return libraryName;
        }

        /// <summary>
        /// Entity, QueryService and the view types use the model form, while DataTransfer and
        /// Process use their own forms; any other type, including null, yields an empty string.
        /// </summary>
        public string GetTypeSpecificQualifiedName(string modelType)
        {
            var specificNamepsace = string.Empty;

            switch (modelType)
            {
                case "Entity":
                case "View":
                case "ViewElement":
                case "ViewElementPack":
                case "DynamicViewElement":
                case "QueryService":
                    specificNamepsace = ModelSpecificQualifiedName;
                    break;
                case "DataTransfer":
                    specificNamepsace = DataTransferSpecificQualifiedName;
                    break;
                case "Process":
                    specificNamepsace = ProcessSpecificQualifiedName;
                    break;
            }

            return specificNamepsace;
        }

        /// <summary>
        /// Here DataTransfer shares the service-model form with Entity and QueryService, and
        /// Process is not mapped.
        /// </summary>
        public string GetTypeSpecificServiceQualifiedName(string modelType)
        {
            var specificNamepsace = string.Empty;

            switch (modelType)
            {
                case "DataTransfer":
                case "Entity":
                case "QueryService":
                    specificNamepsace = ServiceModelSpecificQualifiedName;
                    break;
                case "View":
                case "ViewElement":
                case "ViewElementPack":
                case "DynamicViewElement":
                    specificNamepsace = ModelSpecificQualifiedName;
                    break;
            }

            return specificNamepsace;
        }

        /// <summary>
        /// Differs from GetTypeSpecificServiceQualifiedName only in sending DataTransfer to the
        /// data-transfer form.
        /// </summary>
        public string GetTypeSpecificServiceReferenceQualifiedName(string modelType)
        {
            var specificNamepsace = string.Empty;

            switch (modelType)
            {
                case "DataTransfer":
                    specificNamepsace = DataTransferSpecificQualifiedName;
                    break;
                case "Entity":
                case "QueryService":
                    specificNamepsace = ServiceModelSpecificQualifiedName;
                    break;
                case "View":
                case "ViewElement":
                case "ViewElementPack":
                case "DynamicViewElement":
                    specificNamepsace = ModelSpecificQualifiedName;
                    break;
            }

            return specificNamepsace;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check makes an instance of a subclass unequal to a base instance with
            // the same name and flag.
            if (obj.GetType() != GetType()) return false;
            return Equals((QualifiedName)obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiplication by 397 wrap instead of throwing in checked builds;
            // the optional flag is mixed in with XOR so the hash agrees with Equals.
            unchecked
            {
                return ((FullyQualifiedName.IsNotEmpty() ? FullyQualifiedName.GetHashCode() : 0) * 397) ^ MarkedAsOptional.GetHashCode();
            }
        }

        public override string ToString()
        {
            return $"FullyQualifiedName: {FullyQualifiedName}";
        }

        /// <summary>
        /// The copy is rebuilt from the name without "?" and takes the optional mark from the
        /// source.
        /// </summary>
        private static QualifiedName Clone(QualifiedName qualifiedName)
        {
            return new QualifiedName(qualifiedName.FullyQualifiedName) { MarkedAsOptional = qualifiedName.MarkedAsOptional };
        }

        /// <summary>
        /// Joins the first two namespace segments with no separator; e.g. the namespace
        /// "Sales.Order" gives "SalesOrder", and a single-segment or empty namespace is returned as
        /// is.
        /// </summary>
        private string GetSchemaName()
        {
            var splitNamespace = Namespace.Split('.');
            if (splitNamespace.Count() > 1)
                return $"{splitNamespace[0]}{splitNamespace[1]}";
            return splitNamespace[0];
        }

        private string GetDbSetName()
        {
            // Name, an underscore, then GetNumericHash of the full name, so the result depends on
            // the whole dotted name and not only on Name.
            return $"{Name}_{FullyQualifiedName.GetNumericHash()}";
        }

        private string GetName(string qualifiedName)
        {
            if (!qualifiedName.Contains(".")) return qualifiedName;

            var index = qualifiedName.LastIndexOf('.') + 1;
            return qualifiedName.Substring(index);
        }

        private string GetNamespace(string qualifiedName)
        {
            if (!qualifiedName.Contains(".")) return string.Empty;

            // index points just past the last dot, so index - 1 cuts the namespace right before
            // that dot.
            var index = qualifiedName.LastIndexOf('.') + 1;
            return qualifiedName.Substring(0, index - 1);
        }

        private string GetSpecificName(string injectedString)
        {
            return $"{Name}{injectedString}";
        }

        private string GetSpecificQualifiedName(string injectedSegment)
        {
            return GetSpecificQualifiedName(Namespace, injectedSegment);
        }

        /// <summary>
        /// An empty namespace drops the inserted segment and returns only Name; otherwise, e.g.,
        /// "Sales", "Model" and "Order" give "Sales.Model.Order".
        /// </summary>
        private string GetSpecificQualifiedName(string ns, string injectedSegment)
        {
            return !ns.IsEmpty() ? $"{GetSpecificNamespace(ns, injectedSegment)}.{Name}" : Name;
        }

        private string GetSpecificNamespace(string injectedSegment)
        {
            return GetSpecificNamespace(Namespace, injectedSegment);
        }

        private string GetSpecificNamespace(string ns, string injectedSegment)
        {
            // An empty namespace stays empty instead of becoming the bare segment; "Sales" with
            // "Model" gives "Sales.Model".
            return !ns.IsEmpty() ? $"{ns}.{injectedSegment}" : ns;
        }
    }
}

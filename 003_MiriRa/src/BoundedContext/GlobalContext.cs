/*
 * Defines one shared context that admits every kind of definition. Each CanInclude overload
 * answers true without reading its argument, so anything asked about, null included, counts as
 * part of it. Its single instance is created on first read of Current and reused after that.
 */
using MiriRa.Change;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.ExternalService;
using MiriRa.Localization;
using MiriRa.Process;
using MiriRa.QueryService;
using MiriRa.TypeDefinition;
using MiriRa.View;
using MiriRa.WebService;

namespace MiriRa.BoundedContext
{
    public sealed class GlobalContext : Context
    {
        #region Fields

        /// <summary>
        /// Holds the one instance, null until Current is first read and never replaced once set.
        /// </summary>
        private static GlobalContext singleton;

        public static GlobalContext Current
        {
            // The null-coalescing assignment creates the instance on the first read and returns
            // the stored one on every later read.
            get { return singleton ?? (singleton = new GlobalContext ()); }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Private so that Current is the only way to obtain an instance.
        /// </summary>
        private GlobalContext ()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// The argument is never read, so a null entity definition also gets true.
        /// </summary>
        public override bool CanInclude (IEntityDefinition entityDefinition)
        {
            return true;
        }

        public override bool CanInclude (ITypeDefinition typeDefinition)
        {
            return true;
        }

        public override bool CanInclude (IProcessDefinition processDefinition)
        {
            return true;
        }

        public override bool CanInclude (IServiceAddress serviceAddress)
        {
            return true;
        }

        public override bool CanInclude (ISoapServiceProcessDefinition serviceProcessDefinition)
        {
            return true;
        }

        public override bool CanInclude (IRestServiceProcessDefinition restServiceProcessDefinition)
        {
            return true;
        }

        public override bool CanInclude (IGrpcServiceProcessDefinition grpcServiceProcessDefinition)
        {
            return true;
        }

        /// <summary>
        /// View elements, views, compatibilities and element packs are all admitted here, with no
        /// filtering by classification.
        /// </summary>
        public override bool CanInclude (IViewElementDefinition viewElementDefinition)
        {
            return true;
        }

        public override bool CanInclude (IViewElementCompatibility viewElementCompatibility)
        {
            return true;
        }

        public override bool CanInclude (IViewDefinition viewDefinition)
        {
            return true;
        }

        public override bool CanInclude (IViewElementPackDefinition viewElementPackDefinition)
        {
            return true;
        }

        public override bool CanInclude (IChangeLog changeLog)
        {
            return true;
        }

        public override bool CanInclude (IQueryServiceDefinition queryService)
        {
            return true;
        }

        public override bool CanInclude (IDataTransferDefinition dataTransfer)
        {
            return true;
        }

        public override bool CanInclude (ILocaleDefinition localeDefinition)
        {
            return true;
        }

        /// <summary>
        /// Theme resources are admitted unconditionally, like every other kind in this class.
        /// </summary>
        public override bool CanInclude (ThemeResource themeResource)
        {
            return true;
        }

        public override bool CanInclude (IServiceReferenceDefinition serviceReferenceDefinition)
        {
            return true;
        }

        public override bool CanInclude (IExternalProcessDefinition externalProcessDefinition)
        {
            return true;
        }

        public override bool CanInclude (IExternalReferenceDefinition externalReferenceDefinition)
        {
            return true;
        }

        public override bool CanInclude (IExternalReferenceResource externalReferenceResource)
        {
            // External reference resources are admitted as well, so no overload in this class ever
            // answers false.
            return true;
        }

        #endregion
    }
}

using MiriRa.BoundedContext;
using System.Runtime.CompilerServices;
using Renravel.Common.Identifiers;
using MiriRa.Common;

namespace MiriRa.View {
    /// <summary>
    /// Represents a view element pack type definition adapter which has the capability of referencing a view element pack
    /// definition which can be modified by the user and will later be used to provide an accurate type definition based on
    /// the state of the view element pack definition.
    /// </summary>
    public class TransientViewElementPackTypeDefinitionAdapter : ViewElementPackTypeDefinitionAdapter {
        /// <summary>
        /// The view element pack definition to use which has the capability of being changed by the user.
        /// </summary>
        readonly IViewElementPackDefinition viewElementPackDefinition;

        /// <summary>
        /// The type of an element pack that is being edited and not yet saved.
        /// </summary>
        public TransientViewElementPackTypeDefinitionAdapter(IViewElementPackDefinition viewElementPackDefinition, IOperatingContext operatingContext)
            : base(viewElementPackDefinition.Id, operatingContext)
        {
            this.viewElementPackDefinition = viewElementPackDefinition;
        }

        /// <summary>
        /// Gets the model definition the type definition represents.
        /// </summary>
        public override IModelDefinition ModelDefinition {
            // Both properties return the same user-editable definition, so the type it describes
            // follows the user's later edits.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return viewElementPackDefinition; }
        }

        protected override IViewElementPackDefinition ViewElementPackDefinition {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return viewElementPackDefinition; }
        }
    }
}

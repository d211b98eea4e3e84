using Renravel.Common.Identifiers;
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Dal.Interface.DataCarrier.Project;
using System.Runtime.CompilerServices;

namespace MiriRa.Entity
{
    public class ModelLoadContext
    {
        public HashSet<Identifier> KnownModelIds { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public HashSet<LibraryDco> AllLibraries { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public ModelLoadContext(HashSet<Identifier> knownModelIds,
            HashSet<LibraryDco> allLibraries)
        {
            KnownModelIds = knownModelIds;
            AllLibraries = allLibraries;
        }


        /// <summary>
        /// Workaround to deal with pre-7.0 compound identifier workspaces; accessing IDs directly should be avoided,
        /// but at least this allows the known list of IDs to have *either* the proper (pre-7.0) or modernized (7.0+)
        /// format (with the overall compound identifier now indicating MEID + VEID).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsKnownModel
            (
            Identifier modelId
            )
        {
            try
            {
                // A plain identifier is checked as given.
                Identifier identifier = modelId;
                var compoundId = modelId as CompoundIdentifier;
                // For a compound identifier only its first GuidIdentifier is looked up; First
                // throws if it has none, and that exception is logged and rethrown.
                if (compoundId != null) identifier = compoundId.Identifiers.OfType<GuidIdentifier>().First();
                // An empty known-ID set always answers false, even before Contains runs.
                return KnownModelIds.IsNotEmpty() && KnownModelIds.Contains(identifier);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "determine if the model with ID [{0}] is known", modelId);

                throw;
            }
        }
    }
}

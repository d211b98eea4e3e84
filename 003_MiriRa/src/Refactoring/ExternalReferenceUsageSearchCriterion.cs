/*
 * Decides whether definitions refer to one target external reference definition, matching by Id.
 * IsMatch checks an external reference definition directly and grades the match as its definition
 * or as a reference, depending on where it was found. The two IsDataTransferMatch overloads take a
 * data transfer definition, given directly or reached through a type definition, and treat it as a
 * reference when its originator has the target's Id. Every method sets its out values to their
 * no-match state first, logs failures with this criterion's text, and rethrows.
 */
using System;
using System.Diagnostics;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.DataTransfer;
using MiriRa.ExternalService;
using MiriRa.TypeDefinition;

namespace MiriRa.Refactoring
{
    public class ExternalReferenceUsageSearchCriterion : SearchCriterion
    {
        public IExternalReferenceDefinition ExternalReferenceToFind { get; private set; }

        [DebuggerNonUserCode]
        public ExternalReferenceUsageSearchCriterion([NotNull] IExternalReferenceDefinition externalReferenceToFind)
        {
            Guard.NullArgument(externalReferenceToFind, "externalReferenceToFind");
            ExternalReferenceToFind = externalReferenceToFind;
        }

        [DebuggerNonUserCode]
        public bool IsMatch([NotNull] IExternalReferenceDefinition externalReferenceDefinition, UsageLocationType locationType, out UsageType usageType)
        {
            try
            {
                Guard.NullArgument(externalReferenceDefinition, "externalReferenceDefinition");

                usageType = UsageType.None;
                // Ids are compared rather than instances, so a different instance carrying the
                // target's Id still matches.
                if (externalReferenceDefinition.Id == ExternalReferenceToFind.Id)
                {
                    // For example, the target found at a location of type
                    // ExternalReferenceDefinition reports Definition, while found at any other
                    // location type it reports Reference.
                    usageType = locationType == UsageLocationType.ExternalReferenceDefinition ? UsageType.Definition : UsageType.Reference;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if criterion [{0}] is matched", this);
                throw;
            }
        }

        [DebuggerNonUserCode]
        public bool IsDataTransferMatch(IDataTransferDefinition dataTransferDefinition, out UsageType usageType)
        {
            try
            {
                Guard.NullArgument(dataTransferDefinition, "dataTransferDefinition");

                usageType = UsageType.None;
                // The static object.Equals compares the Ids without calling a method on either, so
                // a null Id does not throw here.
                if (object.Equals(dataTransferDefinition.Originator.Id, ExternalReferenceToFind.Id))
                {
                    usageType = UsageType.Reference;
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if criterion [{0}] is matched as a data transfer", this);
                throw;
            }
        }

        [DebuggerNonUserCode]
        public bool IsDataTransferMatch(ITypeDefinition typeDefinition, out UsageType usageType, out IDataTransferDefinition matchingDataTransferDefinition)
        {
            try
            {
                Guard.NullArgument(typeDefinition, "typeDefinition");

                matchingDataTransferDefinition = null;
                usageType = UsageType.None;
                // Only a type definition with an inner type definition can lead to a data
                // transfer. Otherwise the method returns false, with the outs left at null and
                // None.
                var compositeTypeDefinition = typeDefinition.InnerTypeDefinition;
                if (compositeTypeDefinition != null)
                {
                    // The inner type's model definition may be some other kind of model, in which
                    // case the cast gives null and no match is reported.
                    var dataTransferDefinition = compositeTypeDefinition.ModelDefinition as IDataTransferDefinition;
                    if (dataTransferDefinition != null && object.Equals(dataTransferDefinition.Originator.Id, ExternalReferenceToFind.Id))
                    {
                        usageType = UsageType.Reference;
                        matchingDataTransferDefinition = dataTransferDefinition;
                        return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if criterion [{0}] is matched as a data transfer", this);
                throw;
            }
        }

        [DebuggerNonUserCode]
        public override string ToString()
        {
            return "ExternalReferenceToFind: " + ExternalReferenceToFind;
        }
    }
}

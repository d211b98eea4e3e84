/*
 * Builds one SourceCodeContext from the parser settings and passes that same object to a long,
 * fixed sequence of static OutputClass calls on writer classes. A few more writers run at the end
 * only when the context's build settings or service context call for them. Because every writer
 * gets the same instance, any change a writer makes to the context is seen by the writers called
 * after it, so reordering the calls can change what later writers receive.
 */
using VelroLor.Grammar.Common.CodeContext;

using VelroLor.Grammar.Common.Interface;

using System.Linq;

 

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass

{

    public class BaseClassWriter

    {

        /// <summary>
        /// Returns nothing; its whole effect comes from the writers it calls. The calls run in
        /// source order, with no branching until the two checks at the end.
        /// </summary>
        public static void WriteBaseClasses(IParserSettings parserSettings)

        {

 

            // Created once and shared; no writer gets its own context, so this single instance
            // carries the settings through every call below.
            SourceCodeContext s = new SourceCodeContext(parserSettings);

 

            EntityDbContextGeneratedWriter.OutputClass(s);

 

            BaseEntityWriter.OutputClass(s);

 

            CloneManagerWriter.OutputClass(s);

 

            EntityHistoryRepositoryWriter.OutputClass(s);

 

            EnumerationEntityWriter.OutputClass(s);

 

            CurrencyDecimalWriter.OutputClass(s);

 

            CurrencyWriter.OutputClass(s);

 

            CurrencyMapWriter.OutputClass(s);

 

            NullableCurrencyWriter.OutputClass(s);

 

            NullableCurrencyMapWriter.OutputClass(s);

 

            EntityHistoryWriter.OutputClass(s);

 

            EventProcessWriter.OutputClass(s);

 

            EventProcessHistoryWriter.OutputClass(s);

 

            SequenceWriter.OutputClass(s);

 

            SequenceDataWriter.OutputClass(s);

 

            EventRegistrationWriter.OutputClass(s);

 

            EventRegistrationMapWriter.OutputClass(s);

 

            EventProcessMapWriter.OutputClass(s);

 

            EventProcessHistoryMapWriter.OutputClass(s);

 

            DbContextManagerWriter.OutputClass(s);

 

            EntityDbContextWriter.OutputClass(s);

 

            EntityDbConfigurationWriter.OutputClass(s);

 

            EntityRepositoryWriter.OutputClass(s);

 

            EventProcessRepositoryWriter.OutputClass(s);

 

            EventProcessHistoryRepositoryWriter.OutputClass(s);

 

            IntersectionTableEntryRepositoryWriter.OutputClass(s);

 

            EventRegistrationRepositoryWriter.OutputClass(s);

 

            MigrationsConfigurationWriter.OutputClass(s);

 

            BaseIntersectionHistoryTableEntryWriter.OutputClass(s);

 

            EntityFactoryWriter.OutputClass(s);

 

            ValidationResultWriter.OutputClass(s);

 

            ValidationResultMapWriter.OutputClass(s);

 

            ValidationResultRepositoryWriter.OutputClass(s);

 

            SequenceDataRepositoryWriter.OutputClass(s);

 

            SequenceDataMapWriter.OutputClass(s);

 

            DelayedPropertyAssignmentWriter.OutputClass(s);

 

            EventDetailWriter.OutputClass(s);

 

            HistoryCloneManagerWriter.OutputClass(s);

 

            ALDENORFileWriter.OutputClass(s);

 

            ALDENORFileRepositoryWriter.OutputClass(s);

 

            DeletedChildrenManagerWriter.OutputClass(s);

 

            DynamicDelegateWriter.OutputClass(s);

            ServiceModelFactoryWriter.OutputClass(s);

            DataMaintenanceUtilityWriter.OutputClass(s);
            // Last of the unconditional calls; anything added after this point runs only under one
            // of the checks below.
            EnumerationCacheManagerWriter.OutputClass(s);

 

            // Reads the build flag through the context, not from parserSettings directly. The
            // async writer runs only when batch processing is enabled; otherwise it is skipped and
            // nothing else changes.
            if (s.Build.IsBatchProcessingEnabled)

            {

                AsyncBaseEntityWriter.OutputClass(s);

            }

 

            // Any() is true when the service context holds at least one service model. With none,
            // all eight service-model writers below are skipped together, so either all of them
            // run or none do.
            if (s.ServiceContext.ServiceModels.Any())

            {

                SequenceServiceModelWriter.OutputClass(s);

 

                NullableCurrencyServiceModelWriter.OutputClass(s);

 

                CurrencyServiceModelWriter.OutputClass(s);

 

                ValidationResultServiceModelWriter.OutputClass(s);

 

                TestServiceModelWriter.OutputClass(s);

 

                TestAssertionServiceModelWriter.OutputClass(s);

 

                ALDENORFileServiceModelWriter.OutputClass(s);

 

                SecuredTextServiceWriter.OutputClass(s);
            }
 

        }

    }

}

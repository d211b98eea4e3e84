/*
 * View model that presents the exceptions held by ExceptionLogger. InitializeModel copies them
 * into a bindable collection, takes the first one's message as the headline, and builds one
 * copyable stack-trace text. It then archives the collection together with the chosen logger data.
 * The details toggle only flips a flag that DetailsButtonText reads.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;


using Prism.Commands;
using Prism.Regions;


namespace Renravel.UI.View.ExceptionPresenter
{
   using Renravel.Common;
   using Renravel.Infrastructure.UserInterface;

   /// <summary>
   /// View model for presenting exceptions.
   /// </summary>
   public class ExceptionViewModel : DataEditorViewModel, IExceptionViewModel
   {
      #region Persisted

      public DelegateCommand ToggleDetailVisibilityCommand { get; private set; }
      public ObservableCollection<ExceptionDetail> ExceptionDetails { get; private set; }
      public string StackTrace { get; private set; }
      public string TopExceptionMessage { get; private set; }
      /// <summary>
      /// Derived from AreDetailsShown: true gives "Hide Details", false gives "Show Details".
      /// </summary>
      public string DetailsButtonText { get { return (AreDetailsShown ? "Hide" : "Show") + " Details"; } }
      public bool AreDetailsShown { get; set; }

      #endregion


      #region Constructor
      public ExceptionViewModel(IExceptionView view)
         : base(view)
      {}

      #endregion

      #region Initialization
      public override void InitializeModel(NavigationContext navigationContext)
      {
         // If the logger holds no details, the block below is skipped and TopExceptionMessage and
         // StackTrace stay null.
         ExceptionDetails = ExceptionLogger.ExceptionDetails.ToObservable();
         var firstExceptionWithLoggerDataWithMetaData = ExceptionLogger.ExceptionDetails.FirstOrDefault(detail => detail.LoggerDataProvider != null);
         var firstExceptionDetail = ExceptionDetails.FirstOrDefault();
         if (firstExceptionDetail != null)
         {
            TopExceptionMessage = firstExceptionDetail.FormattedMessage;            

            // The first detail may lack metadata while a later one has it; that later provider is
            // moved onto the first detail so the stack text and the archive both use it.
            if (firstExceptionWithLoggerDataWithMetaData != null &&
                firstExceptionWithLoggerDataWithMetaData.LoggerDataProvider != null)
            {
               // Replace the first exception with metadata.
               firstExceptionDetail.LoggerDataProvider = firstExceptionWithLoggerDataWithMetaData.LoggerDataProvider;
            }

            var loggerDataProviderString = string.Empty;
            var footerStackPadding = Environment.NewLine + Environment.NewLine;
            if (firstExceptionDetail.LoggerDataProvider != null)
               loggerDataProviderString = firstExceptionDetail.LoggerDataProvider.Data?.ToString() + footerStackPadding;

            // For exceptions A and B and provider data D, the result is D, a blank line, A, a
            // blank line, B. A null CaughtException becomes an empty string.
            StackTrace = loggerDataProviderString + ExceptionLogger.ExceptionDetails.Select(exception => Convert.ToString(exception.CaughtException)).JoinString(footerStackPadding);

            ExceptionLogger.ArchiveException(ExceptionDetails, firstExceptionDetail.LoggerDataProvider);
         }
      }

      protected override void ConfigureCommands()
      {
         base.ConfigureCommands();

         ToggleDetailVisibilityCommand = new DelegateCommand(ToggleDetailVisibility);
      }

      protected override void PerformCommitChanges()
      {
      }

      #endregion

      #region Events

      private void ToggleDetailVisibility()
      {
         // Changing this flag is what makes DetailsButtonText switch between "Show Details" and
         // "Hide Details".
         AreDetailsShown = !AreDetailsShown;        
      }

      #endregion
   }
}

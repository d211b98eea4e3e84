/*
 * Shows the REST security parameters of a REST service process definition as a list sorted by
 * security definition name, and lets the user add, edit or delete them or open the parent REST
 * service reference editor. ConfigureCommands builds the four commands, and SynchronizeData
 * refills the bound list from ModelDefinition and registers the model's parameter collection with
 * ChangeMonitor. Adding and editing open the same security editor in a view-bound modal window and
 * hand it this ModelDefinition; editing also hands it the chosen parameter. Deleting changes only
 * the model's collection, and SecurityParameters is rebuilt only by PopulateSecurityCollection.
 */
using System;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.WebService;
using Renravel.UI.Common.UserControls;
using Renravel.UI.View.ServiceReferenceEditor;
using Prism.Commands;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;

namespace Renravel.UI.View.ServiceProcess
{
  public class RestProcessSecurityListEditorViewModel : ModelEditorComponentViewModel<IRestServiceProcessDefinition>, IRestProcessSecurityListEditorViewModel
  {
    private ObservableCollection<IRestSecurityParameter> _securityParameters;
    public ObservableCollection<IRestSecurityParameter> SecurityParameters
    {
      get => _securityParameters;
      set
      {
        OnPropertyChanging(nameof(SecurityParameters));
        if (Equals(SecurityParameters, value))
        {
          return;
        }

        _securityParameters = value;
        OnPropertyChanged(nameof(SecurityParameters));
      }
    }

    private DelegateCommand _addSecurityCommand;
    public DelegateCommand AddSecurityCommand
    {
      get => _addSecurityCommand;
      set
      {
        if (Equals(AddSecurityCommand, value))
        {
          return;
        }

        OnPropertyChanging(nameof(AddSecurityCommand));
        _addSecurityCommand = value;
        OnPropertyChanged(nameof(AddSecurityCommand));
      }
    }

    private DelegateCommand<IRestSecurityParameter> _editSecurityCommand;
    public DelegateCommand<IRestSecurityParameter> EditSecurityCommand
    {
      get => _editSecurityCommand;
      set
      {
        OnPropertyChanging(nameof(EditSecurityCommand));
        if (Equals(EditSecurityCommand, value))
        {
          return;
        }

        _editSecurityCommand = value;
        OnPropertyChanged(nameof(EditSecurityCommand));
      }
    }

    private DelegateCommand<IRestSecurityParameter> _deleteSecurityCommand;
    public DelegateCommand<IRestSecurityParameter> DeleteSecurityCommand
    {
      get => _deleteSecurityCommand;
      set
      {
        OnPropertyChanging(nameof(DeleteSecurityCommand));
        if (Equals(DeleteSecurityCommand, value))
        {
          return;
        }

        _deleteSecurityCommand = value;
        OnPropertyChanged(nameof(DeleteSecurityCommand));
      }
    }

    private DelegateCommand _navigateToModelCommand;
    public DelegateCommand NavigateToModelCommand 
    { get => _navigateToModelCommand;
      set
      {
        if (Equals(NavigateToModelCommand, value))
        {
          return;
        }

       OnPropertyChanging(nameof(NavigateToModelCommand));
        _navigateToModelCommand = value;
        OnPropertyChanged(nameof(NavigateToModelCommand));
      }
    }

    /// <summary>
    /// MEF creates this part with its view injected, and the view is passed straight to the base
    /// editor class.
    /// </summary>
    [ImportingConstructor]
    public RestProcessSecurityListEditorViewModel(IRestProcessSecurityListEditorView view)
      : base(view)
    {
    }

    protected override void ConfigureCommands()
    {
      base.ConfigureCommands();

      // Each command is assigned through its property setter, so bound controls are notified of
      // the new instance.
      AddSecurityCommand = new DelegateCommand(AddSecurity);
      EditSecurityCommand = new DelegateCommand<IRestSecurityParameter>(EditSecurity);
      // Only Delete has a can-execute check, so Add, Edit and Navigate are always enabled.
      DeleteSecurityCommand = new DelegateCommand<IRestSecurityParameter>(DeleteSecurity, CanDeleteSecurity);
      NavigateToModelCommand = new DelegateCommand(NavigateToRestServiceReferenceCategory);
    }

    protected override void SynchronizeData()
    {
      IsInitializing = true;
      PopulateSecurityCollection();

      ChangeMonitor.MonitorCollection<RestSecurityParameterCollection, IRestSecurityParameter>(ModelDefinition.RestSecurityParameters);
      IsInitializing = false;
    }

    private void PopulateSecurityCollection()
    {
      // An existing collection is cleared in place, so views bound to that same instance see the
      // reset. Only the first call creates a collection, and it does so through the setter, which
      // raises property-changed.
      if (SecurityParameters != null)
      {
        SecurityParameters.Clear();
      }
      else
      {
        SecurityParameters = new ObservableCollection<IRestSecurityParameter>();
      }

      // Items are sorted by their security definition's name, so parameters named Token and ApiKey
      // show as ApiKey then Token. An item whose RestSecurityDefinition is null would throw here.
      SecurityParameters.AddRange(ModelDefinition.RestSecurityParameters.OrderBy(restSecurityParameter => restSecurityParameter.RestSecurityDefinition.Name));
    }

    private void AddSecurity()
    {
      // The wait cursor lasts for the navigation call and is released when the using block exits,
      // even on an exception.
      using (WaitCursor.StartWait())
      {
        // No RestSecurityParameter is assigned, which is the only difference from EditSecurity.
        NavigationService.Current.NavigateTo<IRestProcessSecurityEditorViewModel>(RegionNames.ViewBoundModalWindow, viewModel =>
        {
          // Pass some model state (we can grow this as needed)
          viewModel.ModelDefinition = ModelDefinition;
        });
      }
    }

    private void EditSecurity(IRestSecurityParameter o)
    {
      using (WaitCursor.StartWait())
      {
        // Show the "rest process security editor"...
        NavigationService.Current.NavigateTo<IRestProcessSecurityEditorViewModel>(RegionNames.ViewBoundModalWindow, viewModel =>
        {
          viewModel.ModelDefinition = ModelDefinition;
          viewModel.RestSecurityParameter = o;
        });
      }
    }

    private bool CanDeleteSecurity(IRestSecurityParameter o)
    {
      // The item argument is ignored: deletion is allowed for any item exactly when the source
      // editor is not locked.
      return !SourceEditor.IsLocked;
    }

    private void DeleteSecurity(IRestSecurityParameter o)
    {
      // This removes the item from the model's collection only; the bound SecurityParameters list
      // is not touched here.
      ModelDefinition.RestSecurityParameters.Remove(o);
    }

    /// <summary>
    /// The target editor is found by the library id and service reference id taken from the
    /// process's ServiceReference.
    /// </summary>
    private void NavigateToRestServiceReferenceCategory()
    {
      // Navigate to the "parent rest service reference editor"...
      NavigationService.Current.NavigateTo<ServiceReferenceEditorNavigationParameters, IRestServiceReferenceEditorViewModel>(RegionNames.PrimaryWorkSpace,
        new ServiceReferenceEditorNavigationParameters(ModelDefinition.ServiceReference.LibraryDefinition.Id, ModelDefinition.ServiceReference.Id), viewModel =>
        {
          // The Security tab is chosen through an initialization action stored on the target view
          // model rather than set at once. View must implement IServiceReferenceEditorView, or the
          // cast throws.
          viewModel.AdditionalInitializationAction = () =>
          {
            viewModel.DefaultTabItem = ModelEditorTabItemType.Security;
            ((IServiceReferenceEditorView)viewModel.View).SelectTabItem();
          };
        });
    }
  }
}

/*
 * Backs a dialog that adds a security parameter to a REST service process model or edits one
 * there. Assigning ModelDefinition gives access to the service reference, whose security
 * definitions supply the choices. Picking a security type rebuilds the list of definition names
 * not yet used by the model. Assigning an existing RestSecurityParameter switches the dialog to
 * edit mode and preselects its type and name. On commit, a new parameter is added, or the edited
 * one is replaced by a new parameter when its name was changed.
 */
using Renravel.Common.Utility.ExternalBehavior.RestService;
using Renravel.Infrastructure.Composition;
using Renravel.UI.View.ServiceProcess;
using Renravel.Infrastructure.UserInterface;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Renravel.UI.View.ServiceProcess
{
  public class RestProcessSecurityEditorViewModel : DataEditorViewModel, IRestProcessSecurityEditorViewModel
  {
    #region Fields

    /// <summary>
    /// Filled on first read of ServiceReferenceDefinition and kept from then on.
    /// </summary>
    private MiriRa.WebService.IRestServiceReferenceDefinition _ServiceReferenceDefinition;
    private string _SelectedRestSecurityParameterName;
    private RestSecurityType _SelectedRestSecurityType;
    private MiriRa.WebService.IRestSecurityParameter _RestSecurityParameter;
    private MiriRa.WebService.IRestServiceProcessDefinition _ModelDefinition;
    private ObservableCollection<RestSecurityType> _AvailableSecurityTypes;
    private ObservableCollection<string> _AvailableSecurityParameterNames;

    #endregion Fields

    //Properties
    #region Title
    public override string Title
    {
      get
      {
        // A null parameter means the dialog creates a new entry rather than editing one.
        return RestSecurityParameter == null ? "Add Security Parameter" : "Edit Security Parameter";
      }
    }
    #endregion

    #region ModelDefinition

    public MiriRa.WebService.IRestServiceProcessDefinition ModelDefinition
    {
      get { return _ModelDefinition; }
      set
      {
        if (object.Equals(_ModelDefinition, value))
          return;

        // ServiceReferenceDefinition is read from the model, so listeners are told it changes
        // together with ModelDefinition.
        OnPropertyChanging(() => ServiceReferenceDefinition);
        OnPropertyChanging(() => ModelDefinition);

        _ModelDefinition = value;

        this.OnPropertyChanged(() => ServiceReferenceDefinition);
        this.OnPropertyChanged(() => ModelDefinition);

      }
    }

    #endregion ModelDefinition

    #region ServiceReferenceDefinition

    public MiriRa.WebService.IRestServiceReferenceDefinition ServiceReferenceDefinition
    {
      get
      {
        // Returns null while no model is set, or when the model's service reference is not a REST
        // reference.
        if (_ServiceReferenceDefinition == null
            && ModelDefinition != null)
          _ServiceReferenceDefinition = ModelDefinition.ServiceReference as MiriRa.WebService.IRestServiceReferenceDefinition;

        return _ServiceReferenceDefinition;
      }
    }

    #endregion ServiceReferenceDefinition

    #region RestSecurityParameter
    public MiriRa.WebService.IRestSecurityParameter RestSecurityParameter
    {
      get { return _RestSecurityParameter; }
      set
      {
        if (object.Equals(_RestSecurityParameter, value))
          return;

        // Title depends on whether a parameter is set, so it is notified along with the parameter
        // itself.
        OnPropertyChanging(() => Title);
        OnPropertyChanging(() => RestSecurityParameter);

        _RestSecurityParameter = value;

        this.OnPropertyChanged(() => Title);
        this.OnPropertyChanged(() => RestSecurityParameter);

        // Setting the type may rebuild AvailableSecurityParameterNames, so the name is selected
        // only after that.
        SelectedRestSecurityType = _RestSecurityParameter.RestSecurityDefinition.RestSecurityType;
        SelectedRestSecurityParameterName = _RestSecurityParameter.RestSecurityDefinition.Name;

        // The rebuilt list leaves out definitions already used by the model, including this
        // parameter's own, so its name is added back to keep it selectable.
        AvailableSecurityParameterNames.Add(SelectedRestSecurityParameterName);
      }
    }
    #endregion

    #region AvailableSecurityTypes

    public ObservableCollection<RestSecurityType> AvailableSecurityTypes
    {
      get { return _AvailableSecurityTypes; }
      set
      {
        OnPropertyChanging(() => AvailableSecurityTypes);

        // Only a different collection instance is stored and announced.
        if (object.Equals(AvailableSecurityTypes, value))
          return;

        _AvailableSecurityTypes = value;

        this.OnPropertyChanged(() => AvailableSecurityTypes);
      }
    }

    #endregion AvailableSecurityTypes

    #region AvailableSecurityParameterNames

    public ObservableCollection<string> AvailableSecurityParameterNames
    {
      get { return _AvailableSecurityParameterNames; }
      set
      {
        OnPropertyChanging(() => AvailableSecurityParameterNames);

        if (object.Equals(AvailableSecurityParameterNames, value))
          return;

        _AvailableSecurityParameterNames = value;

        this.OnPropertyChanged(() => AvailableSecurityParameterNames);
      }
    }

    #endregion AvailableSecurityParameterNames

    #region SelectedRestSecurityType

    public RestSecurityType SelectedRestSecurityType
    {
      get { return _SelectedRestSecurityType; }
      set
      {
        if (_SelectedRestSecurityType == value)
          return;

        OnPropertyChanging(() => SelectedRestSecurityType);

        _SelectedRestSecurityType = value;

        this.OnPropertyChanged(() => SelectedRestSecurityType);

        // Each type change refills the name choices to match the new type.
        this.UpdateAvailableSecurityParameterNames();
      }
    }

    #endregion SelectedRestSecurityType

    #region SelectedRestSecurityParameterName

    public string SelectedRestSecurityParameterName
    {
      get { return _SelectedRestSecurityParameterName; }
      set
      {
        if (string.Equals(_SelectedRestSecurityParameterName, value, StringComparison.Ordinal))
          return;

        OnPropertyChanging(() => SelectedRestSecurityParameterName);

        _SelectedRestSecurityParameterName = value;

        this.OnPropertyChanged(() => SelectedRestSecurityParameterName);
        // The OK button is enabled only while a name is chosen, so it is re-queried after each
        // name change.
        this.OkButtonCommand.RaiseCanExecuteChanged();
      }
    }

    #endregion SelectedRestSecurityParameterName

    //Constructors
    #region RestProcessSecurityEditorViewModel(IRestProcessSecurityEditorView view)
    public RestProcessSecurityEditorViewModel(IRestProcessSecurityEditorView view) :
      base(view)
    {

    }
    #endregion

    //Methods
    #region PerformCommitChanges()
    protected override void PerformCommitChanges()
    {
      // New entry: build a parameter from the chosen definition name.
      if (RestSecurityParameter == null)
      {
        this.CreateNewSecurityParameter();
        return;
      }

      // Edit with a changed name: for example, switching from "key1" to "key2" removes the "key1"
      // parameter and adds one built from the "key2" definition's Id. With the same name, nothing
      // changes.
      if (RestSecurityParameter != null && RestSecurityParameter.RestSecurityDefinition.Name != SelectedRestSecurityParameterName)
      {
        ModelDefinition.RestSecurityParameters.Remove(RestSecurityParameter);
        this.CreateNewSecurityParameter();
      }
    }
    #endregion

    #region protected override void Initialize()
    protected override void Initialize()
    {
      base.Initialize();
      // The offered types are set up while the IsInitializing flag is raised.
      IsInitializing = true;

      AvailableSecurityTypes = new ObservableCollection<RestSecurityType>()
      {
        RestSecurityType.ApiKey,
        RestSecurityType.Basic,
      };

      IsInitializing = false;
    }
    #endregion

    #region CanExecuteOkCommand()
    protected override bool CanExecuteOkCommand()
    {
      // An empty or missing name leaves the OK command disabled.
      if(SelectedRestSecurityParameterName.IsNullOrEmpty())
        return false;

      return true;
    }
    #endregion

    #region void UpdateAvailableSecurityParameterNames()
    void UpdateAvailableSecurityParameterNames()
    {
      // The existing collection is cleared and reused rather than replaced, so bindings keep the
      // same instance.
      if (AvailableSecurityParameterNames == null)
        AvailableSecurityParameterNames = new ObservableCollection<string>();
      else
        AvailableSecurityParameterNames.Clear();

      // Any type other than Basic or ApiKey leaves the list empty.
      switch (SelectedRestSecurityType)
      {
        case RestSecurityType.Basic:
          // Keeps only definitions whose Id is not yet used by any parameter of the model, sorted
          // by name.
          var basicSecurityDefinitions = ServiceReferenceDefinition.BasicSecurityDefinitions
            .Where(restSecurityDefinition => !ModelDefinition.RestSecurityParameters.Exists(restSecurityDefinition.Id))
            .OrderBy(restSecurityDefinition => restSecurityDefinition.Name);

          this.AddRestSecurityDefinitionNames(basicSecurityDefinitions);

          break;

        case RestSecurityType.ApiKey:
          var apiKeySecurityDefinitions = ServiceReferenceDefinition.ApiKeySecurityDefinitions
            .Where(restSecurityDefinition => !ModelDefinition.RestSecurityParameters.Exists(restSecurityDefinition.Id))
            .OrderBy(restSecurityDefinition => restSecurityDefinition.Name);

          this.AddRestSecurityDefinitionNames(apiKeySecurityDefinitions);

          break;

      }
    }
    #endregion

    #region void AddRestSecurityDefinitionNames<TRestSecurityDefinition>(IEnumerable<TRestSecurityDefinition> restSecurityDefinitions) where TRestSecurityDefinition : MiriRa.WebService.IRestSecurityDefinition
    /// <summary>
    /// Generic so that both the Basic and the ApiKey definition sequences share one loop. The
    /// queries passed in run here, so the filter sees the model's current parameters.
    /// </summary>
    void AddRestSecurityDefinitionNames<TRestSecurityDefinition>(IEnumerable<TRestSecurityDefinition> restSecurityDefinitions) where TRestSecurityDefinition : MiriRa.WebService.IRestSecurityDefinition
    {
      foreach (var restSecurityDefinition in restSecurityDefinitions)
        AvailableSecurityParameterNames.Add(restSecurityDefinition.Name);
    }
    #endregion

    #region void CreateNewSecurityParameter()
    void CreateNewSecurityParameter()
    {
      // The lookup goes through all master definitions by name. SingleOrDefault throws when two
      // definitions share the selected name.
      var selectedRestSecurityDefinition = ServiceReferenceDefinition.MasterRestSecurityDefinitions.SingleOrDefault(restSecurityDefinition => restSecurityDefinition.Name == SelectedRestSecurityParameterName);

      // The new parameter stores only the definition's Id and a link to the owning model.
      ModelDefinition.RestSecurityParameters.Add(new MiriRa.WebService.RestSecurityParameter(selectedRestSecurityDefinition.Id, ModelDefinition));
    }
    #endregion
  } //class
}

using System;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa.VariableDefinition;
using MiriRa.WebService;
using Renravel.UI.Common;
using Prism.Events;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Renravel.UI.View.ServiceProcess.RestParameterEditor
{
    /// <summary>
    /// Editor for REST step parameters; adds to the generic editor the choice of where each input
    /// is read from.
    /// </summary>
    public class RestParameterEditorViewModel : ParameterEditor.ParameterEditorViewModel<
                                                                                IRestServiceProcessDefinition,
                                                                                RestServiceProcessParameterCollection,
                                                                                RestServiceProcessParameter>,
                                                IRestParameterEditorViewModel
    {
        // Constructor.
        public RestParameterEditorViewModel(
                                        ParameterEditor.IParameterEditorView view
                                        ) : base(view) {
            // Fills the source choices once at construction, so the list is ready before any
            // parameter is edited.
            InitializeHttpInputTypes();
        }

        // Overrides.
        public override bool SupportsInputType => IsServiceInput;

        protected override void UpdateParameter() {
            base.UpdateParameter();

            // Only inputs have a source, so output parameters skip syncing the source selection.
            if (IsServiceInput) {
                UpdateSelectedInput();
            }
        }

        protected override void AddNewParameter() {
            if(VariableType == VariableType.ServiceInput) {
                // The selected source name is parsed back to the enum and OR-ed with ServiceInput,
                // so an input parameter always carries both the direction flag and its source.
                var type = SelectedInputType.ToEnum<RestProcessParameterType>();

                ModelDefinition.InputParameters.Add(
                    new RestServiceProcessParameter(ModelDefinition, RestProcessParameterType.ServiceInput | type) {
                        Name = Name,
                        ContractName = ContractName,
                        ContractType = ParameterTypeItem.DisplayName,
                        DataType = ParameterTypeItem.DetermineSanitizedDataType(IsList, !IsRequired),
                        IsOptional = !IsRequired
                    }
                );
            }

            // Checked separately from the input branch; a variable type that is neither input nor
            // output adds nothing.
            if (VariableType == VariableType.ServiceOutput) {
                ModelDefinition.OutputParameters.Add(
                    new RestServiceProcessParameter(ModelDefinition, RestProcessParameterType.ServiceOutput) {
                        Name = Name,
                        ContractName = ContractName,
                        ContractType = ParameterTypeItem.DisplayName,
                        DataType = ParameterTypeItem.DetermineSanitizedDataType(IsList, !IsRequired),
                        IsOptional = !IsRequired
                    }
                );
            }
        }

        protected override void UpdateExistingParameter() {
            base.UpdateExistingParameter();

            if (IsServiceInput) {
                // Recombines ServiceInput with the currently selected source, replacing whatever
                // source flag the parameter held before.
                ServiceParameterItem.ProcessParameter.ParameterType = RestProcessParameterType.ServiceInput | CollectInputType();
            }
        }

        // Initializers.
        private void InitializeHttpInputTypes() {
            ObservableCollection<RestProcessParameterType> availableHttpInputTypes =
                new ObservableCollection<RestProcessParameterType>
                {
                    RestProcessParameterType.FromRoute,
                    RestProcessParameterType.FromForm,
                    RestProcessParameterType.FromQuery,
                    RestProcessParameterType.FromHeader,
                    RestProcessParameterType.FromBody
                };

            // Sources are listed alphabetically by name, not in declaration order: FromBody,
            // FromForm, FromHeader, FromQuery, FromRoute.
            AvailableInputTypes.AddRange(availableHttpInputTypes.Select(type => type.ToString()).OrderBy(type => type));
        }

        // Helpers.
        private void UpdateSelectedInput() {
            // Matches only the exact ServiceInput plus single-source combinations; any other flag
            // value leaves SelectedInputType unchanged from its previous value.
            switch (ServiceParameterItem.ProcessParameter.ParameterType) {
                case RestProcessParameterType.ServiceInput | RestProcessParameterType.FromRoute:
                    SelectedInputType = RestProcessParameterType.FromRoute.ToString();
                    break;
                case RestProcessParameterType.ServiceInput | RestProcessParameterType.FromForm:
                    SelectedInputType = RestProcessParameterType.FromForm.ToString();
                    break;
                case RestProcessParameterType.ServiceInput | RestProcessParameterType.FromQuery:
                    SelectedInputType = RestProcessParameterType.FromQuery.ToString();
                    break;
                case RestProcessParameterType.ServiceInput | RestProcessParameterType.FromHeader:
                    SelectedInputType = RestProcessParameterType.FromHeader.ToString();
                    break;
                case RestProcessParameterType.ServiceInput | RestProcessParameterType.FromBody:
                    SelectedInputType = RestProcessParameterType.FromBody.ToString();
                    break;
            }
        }

        /// <summary>
        /// Expects SelectedInputType to hold one of the names added to AvailableInputTypes.
        /// </summary>
        private RestProcessParameterType CollectInputType() {
            return SelectedInputType.ToEnum<RestProcessParameterType>();
        }
    }
}

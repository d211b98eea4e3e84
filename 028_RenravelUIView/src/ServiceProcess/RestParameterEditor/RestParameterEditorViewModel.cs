/*
 * A view model for editing the parameters of a REST service process definition, built on the
 * generic parameter editor. Service inputs also carry an HTTP source: Path, Form, Query, Header or
 * Content. The constructor fills the list of source names. When an existing input is loaded, its
 * stored type is mapped back to one of those names. When a parameter is added or updated, the
 * selected name is converted back to a source and combined with the Input flag.
 */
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
            // The list of source names is filled once, at construction, before any parameter is
            // loaded.
            InitializeHttpInputTypes();
        }

        // Overrides.
        public override bool SupportsInputType => IsServiceInput;

        /// <summary>
        /// The base call runs first so the shared fields are set before the source selection is
        /// restored from the stored parameter type.
        /// </summary>
        protected override void UpdateParameter() {
            base.UpdateParameter();

            if (IsServiceInput) {
                UpdateSelectedInput();
            }
        }

        protected override void AddNewParameter() {
            // For inputs, the selected source name is converted with ToEnum and combined with
            // Input; for example, selecting "Query" stores Input | Query.
            if(VariableType == VariableType.ServiceInput) {
                var type = SelectedInputType.ToEnum<RestProcessParameterType>();

                // Both the sanitized data type and IsOptional come from the negation of
                // IsRequired, so they always agree with each other.
                ModelDefinition.InputParameters.Add(
                    new RestServiceProcessParameter(ModelDefinition, RestProcessParameterType.Input | type) {
                        Name = Name,
                        ContractName = ContractName,
                        ContractType = ParameterTypeItem.DisplayName,
                        DataType = ParameterTypeItem.DetermineSanitizedDataType(IsList, !IsRequired),
                        IsOptional = !IsRequired
                    }
                );
            }

            // Outputs get only the Output flag and no HTTP source, even if a source is selected in
            // the editor.
            if (VariableType == VariableType.ServiceOutput) {
                ModelDefinition.OutputParameters.Add(
                    new RestServiceProcessParameter(ModelDefinition, RestProcessParameterType.Output) {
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
                // The whole parameter type is replaced, not merged, so any earlier source is
                // dropped in favour of the current selection.
                ServiceParameterItem.ProcessParameter.ParameterType = RestProcessParameterType.Input | CollectInputType();
            }
        }

        // Initializers.
        private void InitializeHttpInputTypes() {
            // This local collection only supplies the names that are added to AvailableInputTypes.
            ObservableCollection<RestProcessParameterType> availableHttpInputTypes =
                new ObservableCollection<RestProcessParameterType>
                {
                    RestProcessParameterType.Path,
                    RestProcessParameterType.Form,
                    RestProcessParameterType.Query,
                    RestProcessParameterType.Header,
                    RestProcessParameterType.Content
                };

            // Sources are listed alphabetically by name, not in declaration order: Content,
            // Form, Header, Path, Query.
            AvailableInputTypes.AddRange(availableHttpInputTypes.Select(type => type.ToString()).OrderBy(type => type));
        }

        // Helpers.
        private void UpdateSelectedInput() {
            // Only these exact Input-plus-source combinations match; any other value matches no
            // case and leaves SelectedInputType as it was.
            switch (ServiceParameterItem.ProcessParameter.ParameterType) {
                case RestProcessParameterType.Input | RestProcessParameterType.Path:
                    SelectedInputType = RestProcessParameterType.Path.ToString();
                    break;
                case RestProcessParameterType.Input | RestProcessParameterType.Form:
                    SelectedInputType = RestProcessParameterType.Form.ToString();
                    break;
                case RestProcessParameterType.Input | RestProcessParameterType.Query:
                    SelectedInputType = RestProcessParameterType.Query.ToString();
                    break;
                case RestProcessParameterType.Input | RestProcessParameterType.Header:
                    SelectedInputType = RestProcessParameterType.Header.ToString();
                    break;
                case RestProcessParameterType.Input | RestProcessParameterType.Content:
                    SelectedInputType = RestProcessParameterType.Content.ToString();
                    break;
            }
        }

        /// <summary>
        /// This uses the same name-to-source conversion as AddNewParameter, so sources round-trip
        /// through the names produced by ToString.
        /// </summary>
        private RestProcessParameterType CollectInputType() {
            return SelectedInputType.ToEnum<RestProcessParameterType>();
        }
    }
}

namespace MiriRa.Process {
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;

    using Renravel.Common;

    /// <summary>
    /// Represents a validation performed on a process, together with the sets of conditions that cause it to succeed.
    /// </summary>
    /// <typeparam name="TExpressionType">The type of the expression type.</typeparam>
    /// <typeparam name="TConditionType">The type of the condition type.</typeparam>
    public abstract class ProcessValidation<TExpressionType, TConditionType> : INotifyPropertyChanged {

        #region Fields

        private bool isOverridable;

        private string name;
        private TExpressionType errorMessage;
        private TExpressionType errorFix;
        private string validationType;
        private string validationSeverity;
        private bool suppress;
        private bool autoOverride;
        private ObservableCollection<TConditionType> conditions;

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        public string Name {
            get => name;
            set {
                // Ordinal comparison means a name that differs only in case still counts as a
                // change and raises PropertyChanged.
                if (string.Equals(name, value, StringComparison.Ordinal)) {
                    return;
                }

                name = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Name)));
            }
        }

        /// <summary>
        /// Gets or sets the error message to display to the authoring user when the validation fails.
        /// </summary>
        public TExpressionType ErrorMessage {
            get => errorMessage;
            set {
                // Equals is used because TExpressionType may be a value type, a null reference or
                // a type with its own equality. A repeated identical value raises no notification.
                if (Equals(errorMessage, value)) {
                    return;
                }

                errorMessage = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ErrorMessage)));
            }
        }

        /// <summary>
        /// Gets or sets the steps the authoring user should take to resolve the error. This might be a link the user can click on or simple
        /// instructions like "Contact your administrator to fix this permission error.".
        /// </summary>
        public TExpressionType ErrorFix {
            get => errorFix;
            set {
                if (Equals(errorFix, value)) {
                    return;
                }

                errorFix = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ErrorFix)));
            }
        }

        /// <summary>
        /// Gets or sets whether this validation is allowed to be overridden by the current user if they are not authorized.
        /// </summary>
        public bool IsOverridable {
            get => isOverridable;
            set {
                if (isOverridable == value) {
                    return;
                }

                isOverridable = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsOverridable)));

                // Clearing AutoOverride here keeps the rule that a validation that cannot be
                // overridden is never auto-overridden. Because the setter returns early on an
                // unchanged value, this only runs when IsOverridable actually changes, and
                // listeners see IsOverridable change before AutoOverride.
                if (!isOverridable) {
                    AutoOverride = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the type of validation being performed.
        /// </summary>
        public string ValidationType {
            get => validationType;
            set {
                if (string.Equals(validationType, value, StringComparison.Ordinal)) {
                    return;
                }

                validationType = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ValidationType)));
            }
        }

        /// <summary>
        /// Gets or sets the severity of the validation if it fails.
        /// </summary>
        public string ValidationSeverity {
            get => validationSeverity;
            set {
                if (string.Equals(validationSeverity, value, StringComparison.Ordinal)) {
                    return;
                }

                validationSeverity = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ValidationSeverity)));
            }
        }

        /// <summary>
        /// Gets or sets whether the validation should be suppressed after it has been overridden by an administrator or somebody who is
        /// authorized to make this change.
        /// </summary>
        public bool Suppress {
            get => suppress;
            set {
                if (suppress == value) {
                    return;
                }

                suppress = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Suppress)));
            }
        }

        /// <summary>
        /// Gets or sets whether the process change should be automatically overridden.
        /// </summary>
        public bool AutoOverride {
            get => autoOverride;
            set {
                if (autoOverride == value) {
                    return;
                }

                autoOverride = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AutoOverride)));
            }
        }

        /// <summary>
        /// Gets or sets the sets of conditions that, if true, will cause this validation to succeed.
        /// </summary>
        public ObservableCollection<TConditionType> Conditions {
            get => conditions;
            set {
                // Equals on collections compares references here, so assigning a different
                // collection with the same items still counts as a change.
                if (Equals(Conditions, value)) {
                    return;
                }

                conditions = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Conditions)));
            }
        }

        #endregion

        #region Constructors and Destructors

        protected ProcessValidation(string name, TExpressionType errorMessage, TExpressionType errorFix, string validationType,
            string validationSeverity, bool suppress, bool isOverridable, bool autoOverride) {
            Name = name;
            ErrorMessage = errorMessage;
            ErrorFix = errorFix;
            ValidationType = validationType;
            ValidationSeverity = validationSeverity;
            Conditions = new ObservableCollection<TConditionType>();
            Suppress = suppress;
            // IsOverridable is assigned before AutoOverride, so a false isOverridable cannot clear
            // an autoOverride value passed in. The AutoOverride assignment that follows still
            // stores whatever the caller passed, even true with isOverridable false.
            IsOverridable = isOverridable;
            AutoOverride = autoOverride;
        }

        /// <summary>
        /// The parameterless constructor leaves every other field at its default and only
        /// guarantees that Conditions is never null.
        /// </summary>
        protected ProcessValidation() {
            Conditions = new ObservableCollection<TConditionType>();
        }

        /// <summary>
        /// Updates this validation from the provided validation.
        /// </summary>
        /// <param name="other">The other.</param>
        public void UpdateFrom(ProcessValidation<TExpressionType, TConditionType> other) {
            try {
                Name = other.Name;
                ErrorMessage = other.ErrorMessage;
                ErrorFix = other.ErrorFix;
                ValidationType = other.ValidationType;
                ValidationSeverity = other.ValidationSeverity;
                Suppress = other.Suppress;
                AutoOverride = other.AutoOverride;
                // IsOverridable is copied after AutoOverride. When other is not overridable, this
                // setter then clears AutoOverride, so the copied AutoOverride value can end up
                // false.
                IsOverridable = other.IsOverridable;
                // A new collection is built from other's items so that later adds or removes on
                // either validation do not affect the other. The items themselves are shared, not
                // cloned. This also raises a Conditions change every time, because a new instance
                // never equals the old one.
                Conditions = new ObservableCollection<TConditionType>(other.Conditions);
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "updating validation [{0}] from validation [{1}]", this,
                    other);
                throw;
            }
        }

        #endregion


        #region Public Methods and Operators

        /// <summary>
        ///   Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        ///   A new object that is a copy of this instance.
        /// </returns>
        public abstract ProcessValidation<TExpressionType, TConditionType> Clone();

        /// <summary>
        ///   Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        ///   A string that represents the current object.
        /// </returns>
        public override string ToString() => $"Name: {Name}, ValidationType: {ValidationType}";

        #endregion

        #region Methods

        /// <summary>
        /// PropertyChanged is raised synchronously on the thread that set the property.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs) {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        #endregion

    }
}

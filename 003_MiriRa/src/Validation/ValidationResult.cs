/*
 * Represents one validation finding: a severity, a message, the model definition it concerns and
 * an optional source object, held in properties that raise PropertyChanged whenever a value really
 * changes. ModelName and OwnerModelDefinition are computed from AffectedModelDefinition,
 * ErrorSource and IsDeploymentEnvironmentValidation, so the setters of those inputs also announce
 * the derived names. Static factories build errors, missing-item errors, warnings and to-dos; each
 * logs any exception and rethrows it. Equality compares owner, affected model, message and error
 * source, while the hash code and the MD5 digest use only owner, affected model and message.
 */
namespace MiriRa.Validation
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography;
    using System.Text;
    using Common;
    using Renravel.Common;
    using Renravel.Common.Configuration;
    using Process;

    public class ValidationResult : INotifyPropertyChanged
    {
        /// <summary>
        /// Assigned only by the constructor, through the private setter, so that its notifications
        /// for the derived properties run.
        /// </summary>
        private IModelDefinition affectedModelDefinition;

        /// <summary>
        /// Untyped on purpose: when IsDeploymentEnvironmentValidation is true, ModelName casts it
        /// to DeploymentEnvironment, otherwise it is only compared, printed and notified.
        /// </summary>
        private object errorSource;

        /// <summary>
        /// Treated as a flag set: factories combine values with | and IsError tests with HasFlag.
        /// </summary>
        private ValidationSeverity severity;

        private string message;

        private bool isCheckedOutToCurrentUser;

        private bool isIgnored;

        private bool isDeploymentEnvironmentValidation;

        /// <summary>
        /// Values go through the property setters, but no handler can be attached yet, so the
        /// PropertyChanged raises here reach nobody.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ValidationResult(IModelDefinition affectedModelDefinition, ValidationSeverity severity, string message)
        {
            AffectedModelDefinition = affectedModelDefinition;
            Severity = severity;
            Message = message;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ValidationResult(IModelDefinition affectedModelDefinition, ValidationSeverity severity, string message, bool isDeploymentEnvironmentValidation)
            : this(affectedModelDefinition, severity, message)
        {
            // Runs after the chained constructor, so without this overload the flag keeps its
            // default of false.
            IsDeploymentEnvironmentValidation = isDeploymentEnvironmentValidation;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string ModelName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Example: a deployment-environment result whose ErrorSource is an environment
                // named "Test" yields "Environments: Test". If the flag is set but ErrorSource is
                // some other type, the cast throws InvalidCastException.
                if (IsDeploymentEnvironmentValidation && ErrorSource != null)
                {
                    var deploymentEnvironment = (DeploymentEnvironment)ErrorSource;
                    return $@"Environments: {deploymentEnvironment.Name}";
                }

                // Example: a process "Submit" owned by "Orders" gives "Orders.Submit". For a
                // non-process definition the owner is the definition itself, so "Customer" gives
                // "Customer.Customer". With no affected definition the result is an empty string.
                return (OwnerModelDefinition != null ? OwnerModelDefinition.DisplayName + "." : string.Empty) + (AffectedModelDefinition != null ? AffectedModelDefinition.DisplayName : string.Empty);
            }
        }

        public IModelDefinition AffectedModelDefinition
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return affectedModelDefinition;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                // Uses object.Equals, so setting the same reference, or an equal value, returns
                // without raising any notification.
                if (Equals(affectedModelDefinition, value))
                {
                    return;
                }

                affectedModelDefinition = value;
                // ModelName and OwnerModelDefinition are derived from this value, so bound
                // listeners must be told to re-read them too.
                OnPropertyChanged(nameof(ModelName));
                OnPropertyChanged(nameof(OwnerModelDefinition));
                OnPropertyChanged(nameof(AffectedModelDefinition));
            }
        }

        public IModelDefinition OwnerModelDefinition
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Any definition whose ModelType is Process is assumed to implement
                // IProcessDefinition; one that does not makes the cast throw InvalidCastException.
                if (AffectedModelDefinition != null && AffectedModelDefinition.ModelType == ModelType.Process)
                {
                    IProcessDefinition processDefinition = (IProcessDefinition)AffectedModelDefinition;
                    return processDefinition.Owner;
                }

                // For every other model type the owner is the affected definition itself, and a
                // null affected definition gives a null owner.
                return AffectedModelDefinition;
            }
        }

        public object ErrorSource
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return errorSource;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Unlike the other inputs this setter is public; the factories set it through an
                // object initializer after the constructor has run.
                if (Equals(errorSource, value))
                {
                    return;
                }

                errorSource = value;
                // ModelName depends on ErrorSource in the deployment-environment case, so it is
                // announced along with the source.
                OnPropertyChanged(nameof(ModelName));
                OnPropertyChanged(nameof(ErrorSource));
            }
        }

        public ValidationSeverity Severity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return severity;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                if (severity == value)
                {
                    return;
                }

                severity = value;
                // IsError is computed from Severity, so its listeners are told first.
                OnPropertyChanged(nameof(IsError));
                OnPropertyChanged(nameof(Severity));
            }
        }

        /// <summary>
        /// HasFlag checks that every Error bit is set, so a combined value such as Error |
        /// MissingItem still counts as an error.
        /// </summary>
        public bool IsError => Severity.HasFlag(ValidationSeverity.Error);

        public string Message
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return message;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                // Ordinal comparison, so messages that differ only in case or culture still count
                // as a change; two nulls compare equal.
                if (string.Equals(message, value, StringComparison.Ordinal))
                {
                    return;
                }

                message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ValidationResult"/> record is checked out to the current user.
        /// </summary>
        public bool IsCheckedOutToCurrentUser
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return isCheckedOutToCurrentUser;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (isCheckedOutToCurrentUser == value)
                {
                    return;
                }

                isCheckedOutToCurrentUser = value;
                OnPropertyChanged(nameof(IsCheckedOutToCurrentUser));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ValidationResult"/> record is marked as ignored.
        /// </summary>
        public bool IsIgnored
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return isIgnored;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (isIgnored == value)
                {
                    return;
                }

                isIgnored = value;
                OnPropertyChanged(nameof(IsIgnored));
            }
        }

        public bool IsDeploymentEnvironmentValidation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return isDeploymentEnvironmentValidation;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (isDeploymentEnvironmentValidation == value)
                {
                    return;
                }

                isDeploymentEnvironmentValidation = value;
                // Switching this flag moves ModelName between the environment text and the
                // owner.affected text.
                OnPropertyChanged(nameof(ModelName));
                OnPropertyChanged(nameof(IsDeploymentEnvironmentValidation));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ValidationResult CreateError(IModelDefinition affectedModelDefinition, string message)
        {
            try
            {
                // Delegates to the overload that takes a source, passing null as the source.
                return CreateError(affectedModelDefinition, null, message);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating error for model [{0}]", affectedModelDefinition);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ValidationResult CreateMissingItemError(IModelDefinition affectedModelDefinition, string message)
        {
            try
            {
                // MissingItem is combined with Error rather than replacing it, so IsError stays
                // true for these results.
                return new ValidationResult(affectedModelDefinition, ValidationSeverity.Error | ValidationSeverity.MissingItem, message);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating missing item error for model [{0}]", affectedModelDefinition);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ValidationResult CreateMissingItemError(IModelDefinition affectedModelDefinition, string message, object errorSource, bool isDeploymentEnvironmentValidation)
        {
            try
            {
                // The object initializer runs after the constructor, so ErrorSource is assigned
                // once the deployment flag is already in place.
                return new ValidationResult(affectedModelDefinition, ValidationSeverity.Error | ValidationSeverity.MissingItem, message, isDeploymentEnvironmentValidation)
                {
                    ErrorSource = errorSource
                };
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating missing item error for model [{0}]", affectedModelDefinition);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ValidationResult CreateError(IModelDefinition affectedModelDefinition, object errorSource, string message)
        {
            try
            {
                return new ValidationResult(affectedModelDefinition, ValidationSeverity.Error, message)
                {
                    ErrorSource = errorSource
                };
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating error with source object of type [{0}] for model [{1}]", errorSource, affectedModelDefinition);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ValidationResult CreateWarning(IModelDefinition affectedModelDefinition, string message)
        {
            try
            {
                // Delegates to the source-taking overload with a null source and no
                // deployment-environment flag.
                return CreateWarning(affectedModelDefinition, null, message);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating warning for model [{0}]", affectedModelDefinition);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ValidationResult CreateWarning(IModelDefinition affectedModelDefinition, string message, object errorSource, bool isDeploymentEnvironmentValidation)
        {
            try
            {
                return new ValidationResult(affectedModelDefinition, ValidationSeverity.Warning, message, isDeploymentEnvironmentValidation)
                {
                    ErrorSource = errorSource
                };
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating warning for model [{0}]", affectedModelDefinition);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ValidationResult CreateWarning(IModelDefinition affectedModelDefinition, object errorSource, string message)
        {
            try
            {
                return new ValidationResult(affectedModelDefinition, ValidationSeverity.Warning, message)
                {
                    ErrorSource = errorSource
                };
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating warning with source object of type [{0}] for model [{1}]", errorSource, affectedModelDefinition);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ValidationResult CreateToDo(IModelDefinition affectedModelDefinition, object errorSource, string message)
        {
            try
            {
                return new ValidationResult(affectedModelDefinition, ValidationSeverity.ToDo, message)
                {
                    ErrorSource = errorSource
                };
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating to-do with source object of type [{0}] for model [{1}]", errorSource, affectedModelDefinition);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // Also used when this result is passed to ExceptionLogger, as in GetMd5Hash.
            return $"Severity: {Severity}, Message: {Message}, AffectedModelDefinition: {AffectedModelDefinition}, ErrorSource: {ErrorSource}";
        }

        /// <summary>
        /// We need a custom comparing method rather than using just Equal
        /// because of the way AffectedModelDefinition might be a ProcessModelDefinition, but OwnerModelDefinition is the ProcessDefinition.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual bool Equals(ValidationResult other)
        {
            // Severity, IsIgnored and IsCheckedOutToCurrentUser are not compared, so a warning and
            // an error with the same model, message and source are equal. Message uses string
            // equality, which is ordinal.
            return other != null
                && Equals(OwnerModelDefinition, other.OwnerModelDefinition)
                && Equals(AffectedModelDefinition, other.AffectedModelDefinition)
                && Message == other.Message
                && Equals(ErrorSource, other.ErrorSource);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object other)
        {
            if (other == null)
            {
                return false;
            }

            // Reference check shortcut; the field-by-field comparison would give the same answer.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Any other type, including a string or a model definition, never equals a result.
            if (other is ValidationResult otherAsValidationResult)
            {
                return Equals(otherAsValidationResult);
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            // ErrorSource is left out, which stays consistent with Equals because equal results
            // share the three inputs used here. For a non-process model the owner equals the
            // affected definition, so with hash h both terms are h*397 and XOR to 0, leaving only
            // the message hash.
            return ((AffectedModelDefinition != null ? AffectedModelDefinition.GetHashCode() : 0) * 397) ^ ((OwnerModelDefinition != null ? OwnerModelDefinition.GetHashCode() : 0) * 397) ^ (Message != null ? Message.GetHashCode() : 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetMd5Hash()
        {
            try
            {
                // Convert.ToString turns a null Id into an empty string, and a missing definition
                // contributes an empty string as well.
                var affectedId = AffectedModelDefinition != null ? Convert.ToString(AffectedModelDefinition.Id) : string.Empty;
                var ownerId = OwnerModelDefinition != null ? Convert.ToString(OwnerModelDefinition.Id) : string.Empty;
                // The ids and message are joined without separators, and for a non-process model
                // the same id appears twice. ASCII encoding turns each non-ASCII character into
                // '?', so messages that differ only in such characters hash alike.
                byte[] bytes = Encoding.ASCII.GetBytes($"{affectedId}{ownerId}{Message}");
                byte[] hash = MD5.Create().ComputeHash(bytes);
                var resultBuilder = new StringBuilder();
                foreach (var singleByte in hash)
                {
                    // "X2" writes each byte as two uppercase hex digits, so the 16-byte MD5 digest
                    // becomes a 32-character string.
                    resultBuilder.Append(singleByte.ToString("X2"));
                }

                return Convert.ToString(resultBuilder);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "calculating the MD5 hash for validation result [{0}]", this);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call makes raising a no-op while nothing is subscribed, which
            // is the case during construction.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

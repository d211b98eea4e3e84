namespace MiriRa.TypeDefinition {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Renravel.Common;
    using Renravel.Common.Utility;

    /// <summary>
    /// Describes one method of a modelled type: name, owning type, return type and formal
    /// arguments. Setting IsImmutable locks the name and return type and also locks every argument.
    /// </summary>
    public class MethodDefinition : IMethodDefinition {
        private List<IArgumentDefinition> arguments;

        private ITypeDefinition dataType;

        private bool isImmutable;
        private string memberName;
        private ITypeDefinition memberOwner;

        private bool isClone;

        public virtual ITypeDefinition DataType {
            get {
                return this.dataType;
            }
            set {
                // Guard.State rejects the change while the method is immutable, so the return type
                // can only be set while unlocked.
                Guard.State(this.IsImmutable, "Cannot modify an immutable method.");

                this.dataType = value;
            }
        }

        public bool IsImmutable {
            get {
                return this.isImmutable;
            }
            set {
                // The flag is pushed down to the arguments so the whole method locks or unlocks at
                // once. Arguments added after this call do not receive the flag.
                this.isImmutable = value;
                foreach (IArgumentDefinition argumentDefinition in this.Arguments) {
                    argumentDefinition.IsImmutable = value;
                }
            }
        }

        public bool IsClone {
            get {
                return this.isClone;
            }
            set {
                this.isClone = value;
            }
        }

        public IEnumerable<IBasicVariableDefinition> Members {
            get {
                // A method exposes no variable members; the result is always empty.
                return Enumerable.Empty<IVariableDefinition>();
            }
        }

        /// <summary>
        ///     Answers <see cref="List{T}" /> of <see cref="IArgumentDefinition" />, the non-<see langword="null" /> container of
        ///     formal method arguments / parameters.
        /// </summary>
        public List<IArgumentDefinition> Arguments {
            get {
                // Created lazily so that callers never receive null, even before any argument is
                // added.
                return this.arguments ?? (this.arguments = new List<IArgumentDefinition>());
            }
        }

        /// <summary>
        ///     Indicates whether a method can be called within a function.
        ///     In most cases this would be false, however there are certain cases
        ///     where we would only want to have a method available as an option.
        ///     For instance the common case of an OnApplicationStart method.
        ///     The developer would not be required to implement the method,
        ///     and if they ignore it, it will simply not be included in the
        ///     generated code.
        /// </summary>
        public bool IsOptional {
            get {
                return false;
            }
        }

        /// <summary>
        ///     Gets or sets the name of the member.
        /// </summary>
        public string MemberName {
            get {
                return this.memberName;
            }
            set {
                Guard.State(this.IsImmutable, "Cannot modify an immutable method.");

                this.memberName = value;
            }
        }

        public ITypeDefinition MemberOwner {
            get {
                return this.memberOwner;
            }
            private set {
                // The value is stored before the guard runs, so on an immutable instance the owner
                // has already changed when the guard is evaluated.
                this.memberOwner = value;
                Guard.State(this.IsImmutable, "Cannot modify an immutable method.");
            }
        }

        public MemberType MemberType {
            get {
                return MemberType.Method;
            }
        }

        public MethodDefinition(string methodName, ITypeDefinition memberOwner, ITypeDefinition returnType) {
            // The constructors go through the guarded setters, which succeed because a new
            // instance starts unlocked.
            this.MemberName = methodName;
            this.MemberOwner = memberOwner;
            // The field is written directly, which skips the immutability guard on DataType.
            this.dataType = returnType;
        }

        public MethodDefinition(
            string methodName,
            ITypeDefinition memberOwner,
            ITypeDefinition returnType,
            IEnumerable<IArgumentDefinition> arguments) {
            this.MemberName = methodName;
            this.MemberOwner = memberOwner;
            this.dataType = returnType;
            foreach (IArgumentDefinition argument in arguments) {
                this.AddArgument(argument);
            }
        }

        public object Clone() {
            try {
                // Arguments are cloned one by one so the copy does not share them with the source,
                // while the owner and return type are shared references. The copy is marked as a
                // clone and starts unlocked whatever the source's state.
                return new MethodDefinition(
                           this.MemberName,
                           this.MemberOwner,
                           this.dataType,
                           this.Arguments
                               .Select(argument => argument.Clone())
                               .Cast<IArgumentDefinition>()
                               .ToList()) {IsClone = true, IsImmutable = false};
            }
            catch (Exception exception) {
                // The failure is logged with this method's description, then rethrown unchanged.
                ExceptionLogger.LogException(exception, "creating clone of [{0}]", this);
                throw;
            }
        }

        public override string ToString() {
            return string.Format(
                "MemberType: {0}, MemberName: {1}, DataType: {2}, IsOptional: {3}",
                this.MemberType,
                this.MemberName,
                this.DataType,
                this.IsOptional);
        }

        private void AddArgument(IArgumentDefinition argument) {
            this.Arguments.Add(argument);
        }
    }
}

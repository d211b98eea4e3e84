/*
 * Holds the editable definition of a UI action so a bound view can follow its changes: four text
 * properties, nine optional input-definition slots and a library definition built from a
 * LibraryDco. Each setter compares the new value with the stored one and raises PropertyChanged,
 * through OnPropertyChanged, only when they differ, so reassigning an equal value sends no
 * notification. The constructors fill these properties through the same setters, after passing
 * instruction and description to Guard.Empty. Clone, Equals and GetHashCode work over the same
 * thirteen text and input properties, while the library definition is rebuilt by Clone and ignored
 * by both comparisons.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Project;

namespace MiriRa.View
{
    public class ViewElementUiActionDefinition : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only from OnPropertyChanged, once per real change, carrying the name of the
        /// property whose setter ran.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The four text fields start as null, and their setters compare ordinally, so null and an
        /// empty string count as different values and switching between them raises a notification.
        /// </summary>
        private string instruction;
        public string Instruction
        {
            get => instruction;
            set
            {
                if (String.Equals(instruction, value, StringComparison.Ordinal))
                    return;

                instruction = value;
                OnPropertyChanged();
            }
        }

        private string description;
        public string Description
        {
            get => description;
            set
            {
                if (String.Equals(description, value, StringComparison.Ordinal))
                    return;

                description = value;
                OnPropertyChanged();
            }
        }

        private string version;
        public string Version
        {
            get => version;
            set
            {
                if (String.Equals(version, value, StringComparison.Ordinal))
                    return;

                version = value;
                OnPropertyChanged();
            }
        }

        private string prePostProcessorTag;
        public string PrePostProcessorTag
        {
            get => prePostProcessorTag;
            set
            {
                if (String.Equals(prePostProcessorTag, value, StringComparison.Ordinal))
                    return;

                prePostProcessorTag = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each of the nine input slots may be null. Object.Equals treats two nulls as equal and
        /// otherwise defers to the input type's own Equals, so assigning an equal but distinct
        /// input object changes nothing and raises nothing.
        /// </summary>
        private ViewElementUiActionInputDefinition viewElementListInput;
        public ViewElementUiActionInputDefinition ViewElementListInput
        {
            get => viewElementListInput;
            set
            {
                if (Object.Equals(viewElementListInput, value))
                    return;

                viewElementListInput = value;
                OnPropertyChanged();
            }
        }

        private ViewElementUiActionInputDefinition viewElementInput;
        public ViewElementUiActionInputDefinition ViewElementInput
        {
            get => viewElementInput;
            set
            {
                if (Object.Equals(viewElementInput, value))
                    return;

                viewElementInput = value;
                OnPropertyChanged();
            }
        }

        private ViewElementUiActionInputDefinition elementNameListInput;
        public ViewElementUiActionInputDefinition ElementNameListInput
        {
            get => elementNameListInput;
            set
            {
                if (Object.Equals(elementNameListInput, value))
                    return;

                elementNameListInput = value;
                OnPropertyChanged();
            }
        }

        private ViewElementUiActionInputDefinition valueInput;
        public ViewElementUiActionInputDefinition ValueInput
        {
            get => valueInput;
            set
            {
                if (Object.Equals(valueInput, value))
                    return;

                valueInput = value;
                OnPropertyChanged();
            }
        }

        private ViewElementUiActionInputDefinition fileInput;
        public ViewElementUiActionInputDefinition FileInput
        {
            get => fileInput;
            set
            {
                if (Object.Equals(fileInput, value))
                    return;

                fileInput = value;
                OnPropertyChanged();
            }
        }

        private ViewElementUiActionInputDefinition filesInput;
        public ViewElementUiActionInputDefinition FilesInput
        {
            get => filesInput;
            set
            {
                if (Object.Equals(filesInput, value))
                    return;

                filesInput = value;
                OnPropertyChanged();
            }
        }

        private ViewElementUiActionInputDefinition staticUiParameterListInput;
        public ViewElementUiActionInputDefinition StaticUiParameterListInput
        {
            get => staticUiParameterListInput;
            set
            {
                if (Object.Equals(staticUiParameterListInput, value))
                    return;

                staticUiParameterListInput = value;
                OnPropertyChanged();
            }
        }

        private ViewElementUiActionInputDefinition dynamicUiParameterListInput;
        public ViewElementUiActionInputDefinition DynamicUiParameterListInput
        {
            get => dynamicUiParameterListInput;
            set
            {
                if (Object.Equals(dynamicUiParameterListInput, value))
                    return;

                dynamicUiParameterListInput = value;
                OnPropertyChanged();
            }
        }

        private ViewElementUiActionInputDefinition behaviorUiParameterListInput;
        public ViewElementUiActionInputDefinition BehaviorUiParameterListInput
        {
            get => behaviorUiParameterListInput;
            set
            {
                if (Object.Equals(behaviorUiParameterListInput, value))
                    return;

                behaviorUiParameterListInput = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Left out of Equals and GetHashCode. The constructors always set a new
        /// LazyLibraryDefinition, but this public setter also accepts null or any other
        /// implementation.
        /// </summary>
        private ILibraryDefinition libraryDefinition;
        public ILibraryDefinition LibraryDefinition
        {
            get => libraryDefinition;
            set
            {
                if (Object.Equals(libraryDefinition, value))
                    return;

                libraryDefinition = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Leaves every text and input property null and only wraps the given LibraryDco; unlike
        /// the other constructors, it passes nothing to Guard.Empty.
        /// </summary>
        public ViewElementUiActionDefinition([NotNull] LibraryDco libraryDco)
        {
            this.LibraryDefinition = new LazyLibraryDefinition(libraryDco);
        }

        public ViewElementUiActionDefinition([NotNull] String instruction
            , [NotNull] String description
            , [CanBeNull] String version
            , [CanBeNull] String prePostProcessorTag
            , [NotNull] LibraryDco libraryDco)
        {
            // Both checks run before any property is assigned, so if Guard.Empty throws, the
            // caller never receives a partly filled object.
            Guard.Empty(instruction, nameof(instruction));
            Guard.Empty(description, nameof(description));

            // These assignments go through the setters' equality checks against null fields: a
            // null version or tag is skipped. No handler can be attached to PropertyChanged yet,
            // so only a derived override of OnPropertyChanged could observe these calls.
            this.Instruction = instruction;
            this.Description = description;
            this.Version = version;
            this.PrePostProcessorTag = prePostProcessorTag;
            this.LibraryDefinition = new LazyLibraryDefinition(libraryDco);
        }

        public ViewElementUiActionDefinition([NotNull] String instruction
            , [NotNull] String description
            , [CanBeNull] String version
            , [CanBeNull] String prePostProcessorTag
            , [CanBeNull] ViewElementUiActionInputDefinition viewElementListInput
            , [CanBeNull] ViewElementUiActionInputDefinition viewElementInput
            , [CanBeNull] ViewElementUiActionInputDefinition elementNameListInput
            , [CanBeNull] ViewElementUiActionInputDefinition valueInput,
            [CanBeNull] ViewElementUiActionInputDefinition fileInput,
            [CanBeNull] ViewElementUiActionInputDefinition filesInput,
            [CanBeNull] ViewElementUiActionInputDefinition staticUiParameterListInput,
            [CanBeNull] ViewElementUiActionInputDefinition dynamicUiParameterListInput,
            [CanBeNull] ViewElementUiActionInputDefinition behaviorUiParameterListInput,
            [NotNull] LibraryDco libraryDco)
        {
            Guard.Empty(instruction, nameof(instruction));
            Guard.Empty(description, nameof(description));

            this.Instruction = instruction;
            this.Description = description;
            this.Version = version;
            this.PrePostProcessorTag = prePostProcessorTag;

            // Each input is stored as passed. A null input leaves its field untouched, because
            // Object.Equals(null, null) is true.
            this.ViewElementListInput = viewElementListInput;
            this.ViewElementInput = viewElementInput;
            this.ElementNameListInput = elementNameListInput;
            this.ValueInput = valueInput;
            this.FileInput = fileInput;
            this.FilesInput = filesInput;
            this.StaticUiParameterListInput = staticUiParameterListInput;
            this.DynamicUiParameterListInput = dynamicUiParameterListInput;
            this.BehaviorUiParameterListInput = behaviorUiParameterListInput;

            this.LibraryDefinition = new LazyLibraryDefinition(libraryDco);
        }

        public object Clone()
        {
            try
            {
                // Passes the current input properties as they are rather than building new inputs,
                // and rebuilds the library definition from its LibraryDco. If LibraryDefinition
                // has been set to null, reading LibraryDco throws here, and that exception is
                // logged and rethrown like any other.
                return new ViewElementUiActionDefinition(this.Instruction
                    , this.Description
                    , this.Version
                    , this.PrePostProcessorTag
                    , this.ViewElementListInput
                    , this.ViewElementInput
                    , this.ElementNameListInput
                    , this.ValueInput
                    , this.FileInput
                    , this.FilesInput
                    , this.StaticUiParameterListInput
                    , this.DynamicUiParameterListInput
                    , this.BehaviorUiParameterListInput
                    , this.LibraryDefinition.LibraryDco);
            }
            catch (Exception e)
            {
                // The instance is the format argument, which ToString renders as its Description.
                // The bare throw that follows keeps the original exception and its stack trace for
                // the caller.
                ExceptionLogger.LogException(e, "creating a clone of the ViewElementUiActionDefinition [{0}]", this);

                throw;
            }
        }

        public override bool Equals(object otherResource)
        {
            if (otherResource == null)
                return false;

            // A reference match returns at once without comparing the thirteen properties.
            if (ReferenceEquals(this, otherResource))
                return true;

            // Requires the exact same runtime type, so an instance of a derived class never equals
            // a base instance, and the check stays symmetric.
            if (otherResource.GetType() != GetType())
                return false;

            // The cast cannot fail here, because the runtime types were just shown to match.
            return Equals((ViewElementUiActionDefinition)otherResource);
        }

        public override int GetHashCode()
        {
            // Overflow from the repeated multiplication wraps instead of throwing, so large string
            // hashes cannot fault this method.
            unchecked
            {
                // A null string contributes 0; otherwise the IsNullOrEmpty extension decides
                // between its own hash and 0. When every property contributes 0, the result is 0.
                // If only Instruction contributes a hash h, each of the twelve later steps
                // multiplies by 397 and XORs 0, giving h·397¹² wrapped to 32 bits.
                int hashCode = (this.Instruction != null && !this.Instruction.IsNullOrEmpty() ? this.Instruction.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.Description != null && !this.Description.IsNullOrEmpty() ? this.Description.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.Version != null && !this.Version.IsNullOrEmpty() ? this.Version.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.PrePostProcessorTag != null && !this.PrePostProcessorTag.IsNullOrEmpty() ? this.PrePostProcessorTag.GetHashCode() : 0);
                // Inputs contribute their own GetHashCode, matching the Object.Equals comparison
                // in the private Equals. The hash is built from mutable properties, so an instance
                // held as a key in a hash-based collection must not change while it is there.
                hashCode = (hashCode * 397) ^ (this.ViewElementListInput != null ? this.ViewElementListInput.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.ViewElementInput != null ? this.ViewElementInput.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.ElementNameListInput != null ? this.ElementNameListInput.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.ValueInput != null ? this.ValueInput.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.FileInput != null ? this.FileInput.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.FilesInput != null ? this.FilesInput.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.StaticUiParameterListInput != null ? this.StaticUiParameterListInput.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.DynamicUiParameterListInput != null ? this.DynamicUiParameterListInput.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.BehaviorUiParameterListInput != null ? this.BehaviorUiParameterListInput.GetHashCode() : 0);

                return hashCode;
            }
        }

        public override string ToString()
        {
            // Shows only the Description; String.Format renders a null Description as an empty
            // string rather than throwing.
            return String.Format("{0}", this.Description);
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName fills in the calling setter's property name. The null-conditional
            // call makes this a no-op when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Compares the four text fields by ordinal value, where a null and an empty string count
        /// as different, and the inputs by their own equality. Callers reach this only through the public Equals, which has already ruled
        /// out null and a different runtime type.
        /// </summary>
        private bool Equals(ViewElementUiActionDefinition other)
        {
            // LibraryDefinition is not compared, so two definitions built from different
            // LibraryDco values are equal when all thirteen other properties match, consistent
            // with GetHashCode.
            return String.Equals(Instruction, other.Instruction)
                && String.Equals(Description, other.Description)
                && String.Equals(Version, other.Version)
                && String.Equals(PrePostProcessorTag, other.PrePostProcessorTag)
                && Object.Equals(ViewElementListInput, other.ViewElementListInput)
                && Object.Equals(ViewElementInput, other.ViewElementInput)
                && Object.Equals(ElementNameListInput, other.ElementNameListInput)
                && Object.Equals(ValueInput, other.ValueInput)
                && Object.Equals(FileInput, other.FileInput)
                && Object.Equals(FilesInput, other.FilesInput)
                && Object.Equals(StaticUiParameterListInput, other.StaticUiParameterListInput)
                && Object.Equals(DynamicUiParameterListInput, other.DynamicUiParameterListInput)
                && Object.Equals(BehaviorUiParameterListInput, other.BehaviorUiParameterListInput);
        }
    }
}

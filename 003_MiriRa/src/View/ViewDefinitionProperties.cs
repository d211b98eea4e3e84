/*
 * Holds a view definition's settings: title, default, printable and security flags, colour,
 * transparency and modal sizing. It raises PropertyChanged for each change. Most setters return
 * early on an equal value, consult the IsImmutable guard, store the field and then notify. Some
 * setters also notify derived properties or cascade into others, so setting IsModal can reset
 * ModalSize, which can in turn blank ModalHeight and ModalWidth. AddMembersToType and
 * AddValuesToTypeInstance project a subset of these settings onto a type definition and a type
 * instance, and Clone produces a copy with no subscribers.
 */
using Renravel.Common;
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.Configuration;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using AffectsRenderAttribute=MiriRa.View.Attribute.AffectsRenderAttribute;

namespace MiriRa.View
{

	public class ViewDefinitionProperties : IViewElementContainerDefinitionPropertyProvider<IViewDefinition>
	{
		/// <summary>
		/// Changing the title also notifies TranslationKeys before Title, because that list is
		/// derived from Title.
		/// </summary>
		public string Title
		{
			get { return m_Title; }
			set
			{
				// The ordinal comparison means a change in letter case alone counts as a change;
				// an equal value returns before the immutability guard, so reassigning the current
				// value never reaches it.
				if (string.Equals(m_Title, value, StringComparison.Ordinal))
				{
					return;
				}

				Guard.State(IsImmutable, "Cannot modify immutable object");

				m_Title = value;

				RaisePropertyChanged(() => TranslationKeys);
				RaisePropertyChanged(() => Title);
			}
		}

		public bool IsDefaultView
		{
			get { return m_IsDefaultView; }
			set
			{
				if (m_IsDefaultView == value)
				{
					return;
				}

				Guard.State(IsImmutable, "Cannot modify immutable object");

				m_IsDefaultView = value;

				RaisePropertyChanged(() => IsDefaultView);
			}
		}

		public bool IsPrintable
		{
			get { return m_IsPrintable; }
			set
			{
				if (m_IsPrintable == value)
				{
					return;
				}

				Guard.State(IsImmutable, "Cannot modify immutable object");

				m_IsPrintable = value;

				RaisePropertyChanged(() => IsPrintable);
			}
		}

		public bool IsSecurityDisabled
		{
			get
			{
				// When the project does not use authorization this reports true whatever was
				// stored; the setter still compares against and writes the stored field, so
				// setting false while authorization is off stores false but the getter keeps
				// returning true.
				if (!IsSecurityEnabled)
				{
					return true;
				}
				return m_IsSecurityDisabled;
			}
			set
			{
				if (m_IsSecurityDisabled == value)
				{
					return;
				}

				Guard.State(IsImmutable, "Cannot modify immutable object");

				m_IsSecurityDisabled = value;

				RaisePropertyChanged(() => IsSecurityDisabled);
			}
		}

		[AffectsRender]
		public string Color
		{
			get { return m_Color; }
			set
			{
				if (string.Equals(m_Color, value, StringComparison.Ordinal))
				{
					return;
				}

				Guard.State(IsImmutable, "Cannot modify immutable object");

				m_Color = value;

				RaisePropertyChanged(() => Color);
			}
		}

		[AffectsRender]
		public bool IsTransparent
		{
			get { return m_IsTransparent; }
			set
			{
				if (m_IsTransparent == value)
				{
					return;
				}

				Guard.State(IsImmutable, "Cannot modify immutable object");

				m_IsTransparent = value;

				RaisePropertyChanged(() => IsTransparent);
			}
		}

		[AffectsRender]
		public bool IsModal
		{
			get { return m_IsModal; }
			set
			{
				if (m_IsModal == value)
				{
					return;
				}

				Guard.State(IsImmutable, "Cannot modify immutable object");

				m_IsModal = value;

				// IsModalSizeCustom depends on IsModal, so it is notified together with it.
				RaisePropertyChanged(() => IsModalSizeCustom);
				RaisePropertyChanged(() => IsModal);
				// Turning modal on fills an empty ModalSize from Settings.Current.DefaultModalSize
				// and keeps a size already set; turning it off sets ModalSize to null, which
				// through the ModalSize setter clears ModalHeight and ModalWidth to empty strings.
				if (m_IsModal)
				{
					if (string.IsNullOrEmpty(ModalSize)) ModalSize = Settings.Current.DefaultModalSize;
				}
				else
				{
					ModalSize = null;
				}
			}
		}

		[AffectsRender]
		public string ModalSize
		{
			get { return m_ModalSize; }
			set
			{
				if (string.Equals(m_ModalSize, value, StringComparison.Ordinal))
				{
					return;
				}

				Guard.State(IsImmutable, "Cannot modify immutable object");

				m_ModalSize = value;

				RaisePropertyChanged(() => IsModalSizeCustom);
				RaisePropertyChanged(() => ModalSize);
				// Any size other than the exact, case-sensitive text "Custom", null included,
				// blanks the custom dimensions; for example, changing ModalSize from "Custom" to
				// any other value leaves ModalHeight and ModalWidth as string.Empty.
				if (!"Custom".Equals(m_ModalSize))
				{
					ModalHeight = string.Empty;
					ModalWidth = string.Empty;
				}
			}
		}

		[AffectsRender]
		public bool IsModalSizeCustom => IsModal && !string.IsNullOrEmpty(ModalSize) && "Custom".Equals(ModalSize);

		[AffectsRender]
		public string ModalHeight
		{
			get { return m_ModalHeight; }
			set
			{
				if (string.Equals(m_ModalHeight, value, StringComparison.Ordinal))
				{
					return;
				}

				Guard.State(IsImmutable, "Cannot modify immutable object");

				m_ModalHeight = value;

				RaisePropertyChanged(() => ModalHeight);
			}
		}

		[AffectsRender]
		public string ModalWidth
		{
			get { return m_ModalWidth; }
			set
			{
				if (string.Equals(m_ModalWidth, value, StringComparison.Ordinal))
				{
					return;
				}

				Guard.State(IsImmutable, "Cannot modify immutable object");

				m_ModalWidth = value;

				RaisePropertyChanged(() => ModalWidth);
			}
		}

      /// <summary>
      /// Unlike the other settings, IsClone and IsImmutable change without consulting the
      /// immutability guard.
      /// </summary>
      public bool IsClone
      {
         get
         {
             return m_IsClone;
         }
         set
         {
            if (m_IsClone == value)
            {
               return;
            }

            m_IsClone = value;

            RaisePropertyChanged(() => IsClone);
         }
      }

		public bool IsImmutable
		{
			get { return m_IsImmutable; }
			set
			{
				if (m_IsImmutable == value)
				{
					return;
				}

				m_IsImmutable = value;

				RaisePropertyChanged(() => IsImmutable);
			}
		}

		/// <summary>
		/// MemberwiseClone copies every field, including the PropertyChanged delegate, so that
		/// delegate is cleared before IsClone is set; otherwise setting IsClone on the copy would
		/// notify the original's subscribers, and they would keep receiving the copy's later
		/// changes.
		/// </summary>
		public object Clone()
		{
			try
			{
				var result = (ViewDefinitionProperties)MemberwiseClone();
				result.PropertyChanged = null;
				result.IsClone = true;
				return result;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "cloning [{0}]", GetType());
				throw;
			}
		}

		public void AddMembersToType(ComplexTypeDefinition viewType)
		{
			try
			{
				// Every member, booleans included, is typed as text; IsDefaultView,
				// IsSecurityDisabled and the modal size settings get no member here.
				viewType.AddMember(this.GetPropertyName(property => property.Title), new TextTypeDefinition());
				viewType.AddMember(this.GetPropertyName(property => property.IsTransparent), new TextTypeDefinition());
				viewType.AddMember(this.GetPropertyName(property => property.IsPrintable), new TextTypeDefinition());
			    viewType.AddMember(this.GetPropertyName(property => property.Color), new TextTypeDefinition());
				viewType.AddMember(this.GetPropertyName(property => property.IsModal), new TextTypeDefinition());
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "adding members to type [{0}]", viewType);
				throw;
			}
		}

		public void AddValuesToTypeInstance(TypeDefinitionInstance typeInstance)
		{
			try
			{
				var properties = typeInstance.PropertyValues;

				// Keys come from the same property lambdas as in AddMembersToType. IsTransparent
				// is written as "Yes" or "No", Color only when non-empty (otherwise its entry is
				// left untouched), and IsPrintable and IsModal get no value here.
				properties[this.GetPropertyName(property => property.Title)].Value = Title;
				properties[this.GetPropertyName(property => property.IsTransparent)].Value = IsTransparent ? "Yes" : "No";

				if (!string.IsNullOrEmpty(Color))
				{
					properties[this.GetPropertyName(property => property.Color)].Value = Color;
				}
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "adding properties [{0}] to the type instance [{1}]", this, typeInstance);
				throw;
			}
		}

		public override string ToString()
		{
			return string.Format("Title: {0}, IsDefaultView: {1}, Color: {2}, IsTransparent: {3}", Title, IsDefaultView, Color, IsTransparent);
		}

		private bool IsSecurityEnabled
		{
			// Read from the current project on each access, so IsSecurityDisabled follows later
			// changes to the project's authorization setting.
			get { return ProjectDefinition.Current.UsesAuthorization; }
		}

        private string m_Color;
        private bool m_IsClone;
        private bool m_IsDefaultView;
        private bool m_IsImmutable;
        private bool m_IsModal;
        private bool m_IsPrintable;
        private bool m_IsSecurityDisabled;
        private bool m_IsTransparent;
        private string m_ModalHeight;
        private string m_ModalSize;
        private string m_ModalWidth;
        private string m_Title;

		public System.Collections.Generic.IEnumerable<string> TranslationKeys
		{
			get
			{
				// Yields the title as its single key, or nothing when the title is null or empty.
				return (!string.IsNullOrEmpty(Title)) ?  new[] { Title } : Enumerable.Empty<string>();
			}
		}
        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            // The lambda body must be a direct member access such as () => Title; any other
            // expression shape fails this cast with an InvalidCastException.
            var memberExpression = (MemberExpression)propertyExpression.Body;
            OnPropertyChanged(new PropertyChangedEventArgs(memberExpression.Member.Name));
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("PropertyChanged.Fody", "3.2.8.0")]
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copying the handler to a local before the null check avoids invoking null if the
            // last subscriber detaches between the check and the call.
            global::System.ComponentModel.PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, eventArgs);
            }
        }
	}
}

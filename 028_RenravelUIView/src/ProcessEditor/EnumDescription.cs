/*
 * Turns an enum's public static fields into value and description pairs for binding in selection
 * lists. Each pair raises PropertyChanged when its Value or Description changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Renravel.Common.Attribute;

namespace Renravel.UI.View.ProcessEditor {
	public class EnumDescription : INotifyPropertyChanged {
		private int value;
		private string description;

		public event PropertyChangedEventHandler PropertyChanged;

		public int Value {
			get {
				return value;
			}
			set {
				if (this.value == value) return;
				this.value = value;
				onPropertyChanged(new PropertyChangedEventArgs(nameof(Value)));
			}
		}
		
		public string Description {
			get {
				return description;
			}
			set {
				if (string.Equals(description, value, StringComparison.Ordinal)) return;
				description = value;
				onPropertyChanged(new PropertyChangedEventArgs(nameof(Description)));
			}
		}
		
		public static IEnumerable<EnumDescription> RetrieveEnumDescriptions<TEnum>() {
			return RetrieveEnumDescriptions<TEnum>(null);
		}
        
		/// <summary>
		/// Excluded members are compared by integer value. A field's description is its
		/// FriendlyNameAttribute text when present, otherwise the field name, and it is lowercased
		/// unless lowerCaseDescription is false; for example, an unattributed field named Single
		/// becomes single. The unboxing cast to int only succeeds for enums whose underlying type
		/// is int.
		/// </summary>
		public static IEnumerable<EnumDescription> RetrieveEnumDescriptions<TEnum>(IEnumerable<TEnum> exclusions, bool lowerCaseDescription = true) {
			var exclusionValues = new HashSet<int>();
			if (exclusions.IsNotEmpty()) {
				foreach (TEnum exclusion in exclusions) {
					exclusionValues.Add(Convert.ToInt32(exclusion));
				}
			}
			var enumDescriptions = new List<EnumDescription>();
			foreach (FieldInfo fi in typeof(TEnum).GetFields(BindingFlags.Static | BindingFlags.Public)) {
				var enumValue = (int)fi.GetValue(null);
				if (!exclusionValues.Contains(enumValue)) {
					string descriptionValue = fi.Name;
					object[] attrs = fi.GetCustomAttributes(typeof(FriendlyNameAttribute), false);
					if (attrs.Length != 0) {
						descriptionValue = ((FriendlyNameAttribute)attrs[0]).FriendlyName;
					}
					var enumDescription = new EnumDescription {
						Value = enumValue,
						Description = (lowerCaseDescription ? descriptionValue.ToLower() : descriptionValue)
					};
					enumDescriptions.Add(enumDescription);
				}
			}
			return enumDescriptions;
		}
		
		protected virtual void onPropertyChanged(PropertyChangedEventArgs eventArgs) {
			// Copying the delegate first keeps a concurrent unsubscribe from nulling it between
			// the check and the call.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null) { handler(this, eventArgs); }
		}
	}
}

/*
 * Holds one sort entry: a property name, a sort direction, a dynamic order expression and a
 * placeholder flag. Every setter raises PropertyChanged only when the value actually differs, and
 * strings are compared ordinally. Clone and UpdateFrom copy the three sort fields but not
 * IsPlaceHolderEntry.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Renravel.UI.View.ProcessEditor
{
    public class SortData : INotifyPropertyChanged, ICloneable
    {
        private bool isPlaceHolderEntry;
        private string property;
        private string dynamicOrderExpression;
        private MiriRa.Process.SortOrderType sortOrderType;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsPlaceHolderEntry
        {
            get => isPlaceHolderEntry;
            set
            {
                if (this.isPlaceHolderEntry == value)
                {
                    return;
                }

                this.isPlaceHolderEntry = value;
                this.OnPropertyChanged();
            }
        }

        public string Property
        {
            get => property;
            set
            {
                if (string.Equals(this.property, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.property = value;
                this.OnPropertyChanged();
            }
        }

        public string DynamicOrderExpression
        {
            get => dynamicOrderExpression;
            set
            {
                if (string.Equals(this.dynamicOrderExpression, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.dynamicOrderExpression = value;
                this.OnPropertyChanged();
            }
        }

        public MiriRa.Process.SortOrderType SortOrderType
        {
            get => sortOrderType;
            set
            {
                if (this.sortOrderType == value)
                {
                    return;
                }

                this.sortOrderType = value;
                this.OnPropertyChanged();
            }
        }

        public SortData()
        {
        }

        public SortData(MiriRa.Process.SortOrderType sortOrderType, string property)
        {
            // Both values go through their setters. Because no handler can be attached during
            // construction, no events reach anyone.
            Property = property;
            SortOrderType = sortOrderType;
        }

        public object Clone()
        {
            // IsPlaceHolderEntry is not copied, so every clone has it set to false.
            return new SortData
            {
                Property = Property, 
                SortOrderType = SortOrderType, 
                DynamicOrderExpression = DynamicOrderExpression
            };
        }

        /// <summary>
        /// This copies into the existing instance, so subscribers receive one PropertyChanged for
        /// each field that differs. other must not be null.
        /// </summary>
        public void UpdateFrom(SortData other)
        {
            Property = other.Property;
            SortOrderType = other.SortOrderType;
            DynamicOrderExpression = other.DynamicOrderExpression;
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name when the setters pass no argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

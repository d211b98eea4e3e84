/*
 * Presents one enumeration entry as an editable row whose values are keyed by the owner
 * definition's simple property names. The constructor fills DataValues from the source entry, or
 * with empty strings when there is no source data, and then records a snapshot. HasChanges later
 * compares a fresh snapshot against that one, so edits, additions and removals all count as
 * changes.
 */
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.Entity;
using MiriRa.Enumeration;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Renravel.UI.View.EnumerationEntityEditor
{
    public class EnumerationEntryViewItem : IEntityDataItem, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public EnumerationEntry SourceEnumerationEntry { get; private set; }
        public Dictionary<string, string> DataValues { get; private set; }

        public Identifier Id { get; set; }

        /// <summary>
        /// Placeholders keep SourceEnumerationEntry null, so they always report false.
        /// </summary>
        public bool IsMerged => SourceEnumerationEntry?.IsMerged ?? false;

        public bool IsPlaceHolder { get; set; }
        /// <summary>
        /// True when every value is null or empty, including when the owner has no simple
        /// properties.
        /// </summary>
        public bool IsEmpty => string.IsNullOrEmpty(ToString());

        private IEntityDefinition Owner { get; set; }
        /// <summary>
        /// Set only by the constructor in this class, so changes are measured from construction.
        /// </summary>
        private string OriginalDataValues { get; set; }

        public EnumerationEntryViewItem(Identifier dataEntryId, IEntityDefinition owner, EnumerationEntry sourceEnumerationEntry)
        {
            Guard.NullArgument(owner, nameof(owner));

            Owner = owner;
            Id = dataEntryId;

            // A source whose DataValues is null is treated like a missing source.
            if (sourceEnumerationEntry == null || sourceEnumerationEntry.DataValues == null)
            {
                IsPlaceHolder = true;
                CreatePlaceHolderValues();
            }
            else
            {
                SourceEnumerationEntry = sourceEnumerationEntry;
                CreatePlaceHolderValues(sourceEnumerationEntry.DataValues);
            }

            StoreCurrentValuesAsOriginal();
        }

        public void RemoveDataValue(string propertyName)
        {
            DataValues.Remove(propertyName);
        }

        public void AddDataValue(string propertyName, string value = "")
        {
            // Dictionary.Add throws if the name already exists, while RemoveDataValue ignores a
            // name that is not present.
            DataValues.Add(propertyName, value);
        }

        public override string ToString()
        {
            // Values are concatenated with no separator, so {"A":"ab","B":""} and
            // {"A":"a","B":"b"} both give "ab"; IsEmpty compares only this joined text.
            return string.Join(string.Empty, DataValues.Values);
        }

        public bool HasChanges()
        {
            // Compares each property name and value against the stored snapshot.
            return SnapshotValues() != OriginalDataValues;
        }

        /// <summary>
        /// Keys come only from the owner's simple properties: source values under other names are
        /// dropped, and missing names get empty strings.
        /// </summary>
        void CreatePlaceHolderValues(IDictionary<string, string> o = null)
        {
            DataValues = new Dictionary<string, string>();

            foreach (var property in Owner.Properties.SimpleProperties)
            {
                if (o != null && o.ContainsKey(property.Name))
                {
                    DataValues.Add(property.Name, o[property.Name]);
                }
                else
                {
                    DataValues.Add(property.Name, string.Empty);
                }
            }
        }

        void StoreCurrentValuesAsOriginal()
        {
            OriginalDataValues = SnapshotValues();
        }

        private string SnapshotValues()
        {
            // Sorting makes the text independent of insertion order, and the length prefixes keep
            // boundaries unambiguous: {"B":"x","A":""} gives "1:A0:1:B1:x", and a null value is
            // written with length -1.
            return string.Join(string.Empty, DataValues
                .OrderBy(kv => kv.Key, System.StringComparer.Ordinal)
                .Select(kv => kv.Key.Length + ":" + kv.Key + (kv.Value == null ? -1 : kv.Value.Length) + ":" + kv.Value));
        }
    }
}

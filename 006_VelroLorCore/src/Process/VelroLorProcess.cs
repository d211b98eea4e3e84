/*
 * Base for processes. It records a name, start and end times, a duration and a success flag, and
 * declares the steps that subclasses fill in. StartProcessing is public and abstract, and both
 * derived process bases seal it. Forward work is declared through ExecuteForwardProcessing.
 * Reversal takes the reversing registration and the registration being undone, and passes work
 * down to per-entry hooks for intersection table entries and impacted tables. Protected helpers
 * read typed inputs from a name/value collection, or values from an XML node by XPath.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using VelroLor.Core.Event;
using VelroLor.Core.Utility;

namespace VelroLor.Core.Process
{
    using System = global::System;
    /// <summary>
    /// This class is a base class for all ALDENOR processes.
    /// </summary>
    [System.ComponentModel.LicenseProvider(typeof(Licensing))]
    public abstract class VelroLorProcess
    {
        private string name;
        private DateTime start;
        private DateTime end;
        /// <summary>
        /// The setters here are independent: nothing in this class derives Duration from Start and
        /// End, so whoever sets them must keep the three consistent.
        /// </summary>
        private long duration;
        private bool isSuccessful;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public DateTime Start
        {
            get { return start; }
            set { start = value; }
        }

        public DateTime End
        {
            get { return end; }
            set { end = value; }
        }

        public long Duration
        {
            get { return duration; }
            set { duration = value; }
        }

        public bool IsSuccessful
        {
            get { return isSuccessful; }
            set { isSuccessful = value; }
        }

        protected VelroLorProcess()
        {
        }

        /// <summary>
        /// VelroLorServiceProcess and VelroLorViewProcess both seal their overrides, so concrete
        /// processes change behavior only through the protected hooks.
        /// </summary>
        public abstract VelroLorProcess StartProcessing();

        /// <summary>
        /// Abstract, so every concrete process must supply its forward step. Because it is
        /// protected, it can be called only from within the process hierarchy.
        /// </summary>
        protected abstract VelroLorProcess ExecuteForwardProcessing();

        protected virtual VelroLorProcess ExecuteRedoProcess()
        {
            return null;
        }

        protected virtual VelroLorProcess ExecuteProcess(ALDENOREventRegistration executingEventRegistration)
        {
            return null;
        }

        /// <summary>
        /// The first argument is the reversing event and the second is the event being undone.
        /// ReverseImpactedTable and ExecuteReversalProcess take the same pair in the same order, so
        /// overrides must not swap them.
        /// </summary>
        public virtual void ExecuteReversalProcessing(ALDENOREventRegistration reversalEventRegistration, ALDENOREventRegistration eventRegistration)
        {
        }
        /// <summary>
        /// Abstract, so each concrete process must implement how one intersection table entry is
        /// undone, even one that records no entries.
        /// </summary>
        protected abstract void ReverseIntersectionTableEntry(IntersectionTableEntry intersectionTableEntry);
        protected abstract void ReverseImpactedTable(ImpactedTable impactedTable, ALDENOREventRegistration reversalEventRegistration, ALDENOREventRegistration eventRegistration);

        public virtual void StoreReversalOutputs(ALDENOREventRegistration reversingEventRegistration)
        {
            
        }

        protected virtual void ExecuteReversalProcess(ALDENOREventRegistration reversalEventRegistration, ALDENOREventRegistration eventRegistration)
        {

        }

        /// <summary>
        /// The non-nullable helpers return value types such as int, decimal and DateTime, which
        /// cannot express a missing input as null. The Nullable variants return wrapper types that
        /// can be null.
        /// </summary>
        protected string ExtractStringInput(NameValuePairInputCollection nameValuePairInputCollection, string nameOfParameter)
        {
            return null;
        }
        protected SecuredText ExtractSecuredTextInput(NameValuePairInputCollection nameValuePairInputCollection, string nameOfParameter)
        {
            return null;
        }
        protected DateTime ExtractDateInput(NameValuePairInputCollection nameValuePairInputCollection, string nameOfParameter)
        {
            return DateTime.MinValue;
        }
        protected NullableDate ExtractNullableDateInput(NameValuePairInputCollection nameValuePairInputCollection, string nameOfParameter)
        {
            return null;
        }
        protected int ExtractIntegerInput(NameValuePairInputCollection nameValuePairInputCollection, string nameOfParameter)
        {
            return 0;
        }
        protected NullableInteger ExtractNullableIntegerInput(NameValuePairInputCollection nameValuePairInputCollection, string nameOfParameter)
        {
            return null;
        }
        protected decimal ExtractDecimalInput(NameValuePairInputCollection nameValuePairInputCollection, string nameOfParameter)
        {
            return 0.0m;
        }
        protected NullableDecimal ExtractNullableDecimalInput(NameValuePairInputCollection nameValuePairInputCollection, string nameOfParameter)
        {
            return null;
        }

        /// <summary>
        /// The data type is named by a string, so these helpers return object or a List of object,
        /// and callers must cast the results themselves.
        /// </summary>
        protected static object ExtractNullableXmlElementValue(XmlNode xmlDocumentNode, string xpath, string valueDataType)
        {
            return null;
        }
        protected static object ExtractXmlElementValue(XmlNode xmlDocumentNode, string xpath, string valueDataType)
        {
            return null;
        }
        protected static List<object> ExtractListXmlElementValue(XmlNode xmlDocumentNode, string xpath, string valueDataType)
        {
            return null;
        }
        protected static List<object> ExtractListNullableXmlElementValue(XmlNode xmlDocumentNode, string xpath, string valueDataType)
        {
            return null;
        }

        static VelroLorProcess()
        {
            // Same license check as the other bases. A rejected license stops this type from
            // initializing.
            if (!System.ComponentModel.LicenseManager.IsValid(typeof(VelroLorProcess))) { throw new System.ComponentModel.LicenseException( typeof(VelroLorProcess)); }
        }
    }
}

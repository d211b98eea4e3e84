using System;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.DataTransfer;

namespace MiriRa.Refactoring
{
    /// <summary> Represents identified usage of a data transfer. </summary>
    /// <seealso cref="IFoundUsage{IDataTransferUsageVisitor}" />
    public class DataTransferUsage : IFoundUsage<IDataTransferUsageVisitor>
    {

        /// <summary> Gets a value indicating whether this instance is passive. </summary>
        /// <value> <c>true</c> if this instance is passive; otherwise, <c>false</c> . </value>
        public bool IsPassive { get;  set; }

        /// <summary> Gets the display name. </summary>
        /// <value> The display name. </value>
        public string DisplayName => DataTransferDefinition.QualifiedName;

        /// <summary> Gets the usage location. </summary>
        /// <value> The usage location. </value>
        public IUsageLocation UsageLocation { get; }

        /// <summary> Gets the type of the usage. </summary>
        /// <value> The type of the usage. </value>
        public UsageType UsageType { get; }

        /// <summary> Gets the data transfer definition. </summary>
        /// <value> The data transfer definition. </value>
        public IDataTransferDefinition DataTransferDefinition { get; }

        /// <summary> Initializes a new instance of the <see cref="DataTransferUsage" /> class. </summary>
        /// <param name="dataTransferDefinition"> The data transfer definition. </param>
        /// <param name="usageLocation">          The usage location. </param>
        /// <param name="usageType">              Type of the usage. </param>
        public DataTransferUsage(IDataTransferDefinition dataTransferDefinition, IUsageLocation usageLocation, UsageType usageType)
        {
            DataTransferDefinition = dataTransferDefinition;
            UsageType              = usageType;
            UsageLocation          = usageLocation;
        }

        /// <summary> Accepts the specified <see cref="IDataTransferUsageVisitor"/>. </summary>
        /// <param name="visitor"> The visitor. </param>
        /// <exception cref="Exception"> Rethrows. </exception>
        public void Accept(IDataTransferUsageVisitor visitor)
        {
            try
            {
                visitor.Visit(this);
            }
            catch(Exception ex)
            {
                ExceptionLogger.LogException(ex, "[{0}] visiting [{1}]", visitor, this);
                throw;
            }
        }

        /// <summary> Accepts the specified <see cref="IUsageVisitor"/>. </summary>
        /// <param name="usageVisitor"> The usage visitor. </param>
        /// <exception cref="Exception"> Rethrows. </exception>
        public void Accept(IUsageVisitor usageVisitor)
        {
            try
            {
                // The cast throws InvalidCastException when the general visitor is not a data
                // transfer usage visitor; that error is logged here and again by the overload it
                // would have reached.
                Accept((IDataTransferUsageVisitor)usageVisitor);
            }
            catch(Exception ex)
            {
                ExceptionLogger.LogException(ex, "[{0}] visiting [{1}]", usageVisitor, this);
                throw;
            }
        }

        /// <summary> Returns a <see cref="System.String" /> that represents this instance. </summary>
        /// <returns> A <see cref="System.String" /> that represents this instance. </returns>
        public override string ToString()
        {
            return $"DataTransferDefinition: {DataTransferDefinition}, UsageLocation: {UsageLocation}, UsageType: {UsageType}";
        }
    }
}

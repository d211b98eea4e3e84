namespace MiriRa.Events
{
    /// <summary>
    ///     Specifies the target of the destination.
    /// </summary>
    public enum DestinationType
    {
        /// <summary>
        /// The only destination at present, with value 0.
        /// </summary>
        [System.ComponentModel.Description("Synchronization Log")] Synchronization = 0
    }
}

namespace EvneVex.UI.Behaviors
{
    public abstract partial class ViewActionConnectorBase<TExecuteHandler>
    {
        /// <summary>
        /// Runs the request now when the view has set its handler; otherwise a connector that
        /// supports deferred actions keeps it (a newer request replaces an older one) until the
        /// handler is set.
        /// </summary>
        protected void RequestExecute(object requestData)
        {
            if (this.ExecuteHandler != null)
            {
                this.ExecuteCore(requestData);
            }
            else if (this.SupportDeferredActions)
            {
                this.HasPendingRequest = true;
                this.PendingRequestData = requestData;
            }
        }
    }
}

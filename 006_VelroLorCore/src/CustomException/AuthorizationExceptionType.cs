namespace VelroLor.Core.CustomException
{
    /// <summary>
    /// What was being authorized when an <see cref="AuthorizationException"/> was raised.
    /// </summary>
    public enum AuthorizationExceptionType
    {
        ViewLoad,
        ViewBehavior,
        EntityBehavior
    }
}

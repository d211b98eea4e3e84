/*
 * Gives XML serializers a shared event that carries UnprocessedDependencyEventArgs.
 */
#region

using System;

#endregion

namespace MiriRa.Entity
{
    public interface IDependencyXmlSerializer
    {
        event EventHandler<UnprocessedDependencyEventArgs> UnprocessedDependency;
    }
}

namespace Renravel.Dal.Interface
{
	using System;
	using System.Collections.Generic;
	using System.Xml.Linq;
	using Renravel.Common.Configuration;

	/// <summary>
	/// Writes deployment environments into an XML element and reads them back, taking a
	/// caller-supplied action for initializing the environments it deserializes.
	/// </summary>
	public interface IDeploymentEnvironmentDao
	{
		void SerializeEnvironments(IEnumerable<DeploymentEnvironment> environments, XElement environmentProvider);

		IList<DeploymentEnvironment> DeserializeEnvironments(XElement environmentProvider, Action<DeploymentEnvironment> initializationAction);
	}
}

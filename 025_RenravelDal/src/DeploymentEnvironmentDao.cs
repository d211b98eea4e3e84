/*
 * Converts deployment environments to and from XML nested under a "DeploymentEnvironments" child
 * of a caller-supplied element, for use by an environment editor. Reading walks each "Environment"
 * element and builds a concrete subtype from its "Type" attribute. It then fills the shared fields
 * and delegates to per-section helpers for web config, currency, REST information, Azure, custom
 * settings, CORS origins and service endpoints. Writing mirrors this: each helper appends its own
 * child element to the environment element. Most optional sections are written only when they hold
 * data. Collections are sorted by name so repeated saves of the same data give the same document
 * order.
 */
namespace Renravel.Dal
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Globalization;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using System.Xml.Linq;

	using Renravel.Common;
	using Renravel.Common.Configuration;
	using Renravel.Common.Extension;
	using Renravel.Common.Identifiers;
	using Renravel.Dal.Interface;

	/// <summary>
	/// Provides dedicated functionalities for the standard deployment environment editor.
	/// </summary>
	public class DeploymentEnvironmentDao : IDeploymentEnvironmentDao
	{
		/// <summary>
		/// Builds one environment per "Environment" child and runs the optional initialization
		/// callback on each before adding it. A provider with no "DeploymentEnvironments" child
		/// gives an empty list rather than null.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public IList<DeploymentEnvironment> DeserializeEnvironments(XElement environmentProvider, Action<DeploymentEnvironment> initializationAction)
		{
			// Any failure, such as a missing required attribute or an unparsable identifier, is
			// logged and then rethrown with "throw;" so callers still see the original exception
			// and stack.
			try
			{
				var environments = new List<DeploymentEnvironment>();
				var mainElement = environmentProvider.Element("DeploymentEnvironments");
				if (mainElement != null)
				{
					foreach (var element in mainElement.Elements("Environment"))
					{
						var environment = this.DeserializeEnvironment(element);
						// The callback sees each environment fully deserialized, but before it
						// joins the result list.
						if (initializationAction != null)
						{
							initializationAction(environment);
						}

						environments.Add(environment);
					}
				}

				return environments;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "deserializing environments");
				throw;
			}
		}

		/// <summary>
		/// Replaces the stored environments in place inside the provider element. A null sequence
		/// deletes the "DeploymentEnvironments" element entirely. An empty sequence leaves an empty
		/// one, so the two read back the same way: as an empty list.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SerializeEnvironments(IEnumerable<DeploymentEnvironment> environments, XElement environmentProvider)
		{
			var mainElement = environmentProvider.Element("DeploymentEnvironments");
			if (environments != null)
			{
				if (mainElement == null)
				{
					mainElement = new XElement("DeploymentEnvironments");
					environmentProvider.Add(mainElement);
				}

				// Clearing first makes the write a full replacement: environments absent from the
				// sequence disappear from the XML instead of lingering next to the new ones.
				mainElement.RemoveAll();
				// Sorting by Name keeps the output order stable regardless of the order the editor
				// holds them in.
				foreach (var environment in environments.OrderBy(environment => environment.Name))
				{
					var environmentElement = this.SerializeEnvironment(environment);
					mainElement.Add(environmentElement);
				}
			}
			else if (mainElement != null)
			{
				// Reached only when the caller passes null and an old element exists, so stale
				// data is not left behind.
				mainElement.Remove();
			}
		}

		/// <summary>
		/// Turns the stored system date text back into a DateTime, or null when neither parse
		/// succeeds.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static DateTime? ParseSystemDate(string systemDate)
		{
			// The exact "yyyy-MM-dd" pattern is tried first because it matches the invariant short
			// date that SerializeEnvironment writes.
			if (DateTime.TryParseExact(systemDate, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var result))
			{
				return result;
			}

			// Falls back to a general invariant-culture parse so other recognisable date strings
			// still load; anything else becomes null instead of throwing.
			if (DateTime.TryParse(systemDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
			{
				return result;
			}

			return null;
		}

		/// <summary>
		/// Adds a child element only when the value passes IsNotEmpty, so unset optional settings
		/// produce no element at all rather than an empty one.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AddOptionalElement(XElement parent, string name, string value)
		{
			if (value.IsNotEmpty())
			{
				parent.Add(new XElement(name, value));
			}
		}

		/// <summary>
		/// Builds a complete "Environment" element. Id, Name and Type are attributes. The core
		/// database and web fields are always-present child elements, and the remaining sections
		/// are appended by helpers in a fixed order.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private XElement SerializeEnvironment(DeploymentEnvironment environment)
		{
			var environmentElement = new XElement(
				"Environment",
				new XAttribute("Id", environment.Id.Value),
				new XAttribute("Name", environment.Name),
				new XAttribute("Type", environment.DeploymentType));
			// XCData cannot wrap null, so null description and password values are written as
			// empty CDATA sections; on reading, a missing element likewise becomes an empty
			// string.
			environmentElement.Add(new XElement("Description", new XCData(environment.Description ?? string.Empty)));
			environmentElement.Add(new XElement("DatabaseName", environment.DatabaseName));
			environmentElement.Add(new XElement("DatabasePassword", new XCData(environment.EncryptedDatabasePassword ?? string.Empty)));
			environmentElement.Add(new XElement("DatabaseServerName", environment.DatabaseServerName));
			environmentElement.Add(new XElement("DatabaseUserName", environment.DatabaseUserName));
			environmentElement.Add(new XElement("SingleSignOn", environment.UseSingleSignOn));
			environmentElement.Add(new XElement("MaxJsonLength", environment.MaxJsonLength));
			// The system date goes through the invariant short date form, which ParseSystemDate
			// reads back with its first, exact pattern; an empty result skips the element.
			this.AddOptionalElement(environmentElement, "SystemDate", environment.SystemDate.GetInvariantShortDate());
			this.AddOptionalElement(environmentElement, "SessionTimeout", environment.SessionTimeout);
			this.AddOptionalElement(environmentElement, "MaxRequestLength", environment.MaxRequestLength);
			this.AddOptionalElement(environmentElement, "ExecutionTimeout", environment.ExecutionTimeout);

			// Each helper decides on its own whether its section is written. Sections with no data
			// add nothing, which the matching deserializers treat as absent.
			this.SerializeWebConfigSettings(environment, environmentElement);
			this.SerializeCurrencySettings(environment, environmentElement);
			this.SerializeDatabaseAuthentication(environment, environmentElement);
			this.SerializeDeploymentTargetSpecifics(environment, environmentElement);
			this.SerializeRestInformationSettings(environment, environmentElement);
			this.SerializeAzureSettings(environment, environmentElement);
			this.SerializeCustomSettings(environment, environmentElement);
			this.SerializeCorsOrigins(environment, environmentElement);
			this.SerializeServiceEndpointSettings(environment.RestServiceEndpoints, environmentElement, "Rest");
			this.SerializeServiceEndpointSettings(environment.SoapServiceEndpoints, environmentElement, "Soap");
			this.SerializeServiceEndpointSettings(environment.GrpcServiceEndpoints, environmentElement, "Grpc");
			return environmentElement;
		}

		/// <summary>
		/// Writes "ViewElementWebConfig" only when parameters or MIME maps exist. Entries are
		/// grouped under one "ViewElement" node per used-by view element name.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SerializeWebConfigSettings(
			DeploymentEnvironment environment,
			XElement environmentElement)
		{
			// When both lists are empty the whole section is skipped, and
			// DeserializeWebConfigSettings then leaves both environment lists untouched.
			if (!environment.ViewElementWebConfigParameters.IsNotEmpty() && !environment.ViewElementWebConfigMimeMaps.IsNotEmpty())
			{
				return;
			}

			var root = new XElement("ViewElementWebConfig");
			if (environment.ViewElementWebConfigParameters.IsNotEmpty())
			{
				var parametersElement = new XElement("Parameters");
				// Grouping by name means parameters from the same view element share one node;
				// with two parameters named for "Grid", for example, a single ViewElement
				// Name="Grid" holds two Parameter children.
				foreach (var viewElementGroup in environment.ViewElementWebConfigParameters.GroupBy(parameter => parameter.UsedByViewElementName))
				{
					var viewElement = new XElement("ViewElement");
					// Starts at default so a group whose parameters carry no identifier gets no Id
					// attribute.
					Identifier viewElementId = default;
					viewElement.Add(new XAttribute("Name", viewElementGroup.Key));
					foreach (var parameter in viewElementGroup)
					{
						var parameterElement = new XElement("Parameter");
						parameterElement.Add(new XElement("Name", parameter.ParameterName));
						// An empty or null value gets no Value element; on reading, the missing
						// element comes back through OptionalElement.
						if (!parameter.ParameterValue.IsNullOrEmpty())
						{
							parameterElement.Add(new XElement("Value", parameter.ParameterValue));
						}

						parameterElement.Add(new XAttribute("IsValueRequired", parameter.IsValueRequired));
						// Overwritten on every pass, so the Id attribute carries the identifier of
						// the last parameter in the group.
						viewElementId = parameter.UsedByViewElementId;
						viewElement.Add(parameterElement);
					}

					// The Id is added after the children, and only when some parameter supplied a
					// non-default identifier; the reader treats a missing Id as null.
					if (viewElementId != default)
					{
						viewElement.Add(new XAttribute("Id", viewElementId));
					}

					parametersElement.Add(viewElement);
				}

				root.Add(parametersElement);
			}

			if (environment.ViewElementWebConfigMimeMaps.IsNotEmpty())
			{
				var mimeMapsElement = new XElement("MimeMaps");
				// MIME maps follow the same grouping and last-identifier rule as parameters, with
				// file extension and MIME type stored as attributes rather than child elements.
				foreach (var viewElementGroup in environment.ViewElementWebConfigMimeMaps.GroupBy(parameter => parameter.UsedByViewElementName))
				{
					var viewElement = new XElement("ViewElement");
					Identifier viewElementId = default;
					viewElement.Add(new XAttribute("Name", viewElementGroup.Key));
					foreach (var mimeMap in viewElementGroup)
					{
						var mimeMapElement = new XElement("MimeMap");
						mimeMapElement.Add(new XAttribute("FileExtension", mimeMap.FileExtension));
						mimeMapElement.Add(new XAttribute("MimeType", mimeMap.MimeType));
						viewElementId = mimeMap.UsedByViewElementId;
						viewElement.Add(mimeMapElement);
					}

					if (viewElementId != default)
					{
						viewElement.Add(new XAttribute("Id", viewElementId));
					}

					mimeMapsElement.Add(viewElement);
				}

				root.Add(mimeMapsElement);
			}

			environmentElement.Add(root);
		}

		/// <summary>
		/// Writes a "Currency" element only when at least one of symbol, code or decimal count is
		/// set, and within it only the attributes that are set.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SerializeCurrencySettings(
			DeploymentEnvironment environment,
			XElement environmentElement)
		{
			var hasCurrencySymbol = environment.CurrencySymbol.IsNotEmpty();
			var hasCurrencyCode = environment.CurrencyCode.IsNotEmpty();
			var hasCurrencyDecimalCount = environment.CurrencyDecimalCount.IsNotEmpty();
			// With none of the three present, no element is written and the deserializer leaves
			// all three currency properties unassigned.
			if (hasCurrencySymbol || hasCurrencyCode || hasCurrencyDecimalCount)
			{
				var currencyElement = new XElement("Currency");
				if (hasCurrencySymbol)
				{
					currencyElement.Add(new XAttribute("Symbol", environment.CurrencySymbol));
				}

				if (hasCurrencyCode)
				{
					currencyElement.Add(new XAttribute("Code", environment.CurrencyCode));
				}

				if (hasCurrencyDecimalCount)
				{
					currencyElement.Add(new XAttribute("DecimalCount", environment.CurrencyDecimalCount));
				}

				environmentElement.Add(currencyElement);
			}
		}

		/// <summary>
		/// Reads one "Environment" element into an environment object. First the subtype and its
		/// target-specific fields are created, then shared fields and every optional section are
		/// filled.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private DeploymentEnvironment DeserializeEnvironment(XElement element)
		{
			// Creating the subtype first is required because the concrete class, chosen from
			// "Type", determines which deployment-target fields exist.
			var environment = this.DeserializeAsEnvironmentSubType(element);
			environment.Name = element.RequiredAttribute("Name");
			environment.Description = element.Element("Description").IfNotNull(el => el.Value) ?? string.Empty;
			environment.DatabaseName = element.OptionalElement<string>("DatabaseName");
			environment.EncryptedDatabasePassword = element.Element("DatabasePassword").IfNotNull(el => el.Value) ?? string.Empty;
			environment.DatabaseServerName = element.OptionalElement<string>("DatabaseServerName");
			environment.DatabaseUserName = element.OptionalElement<string>("DatabaseUserName");
			// Re-reads Type into DeploymentType on the instance; the subtype step already required
			// the same attribute, so the value matches the chosen class.
			environment.DeploymentType = element.OptionalAttribute("Type").ToEnum<DeploymentType>();
			// Environments stored without a "DatabaseAuthentication" element load as Windows
			// authentication rather than parsing an absent value into the enum.
			if (element.Element("DatabaseAuthentication") != null)
			{
				environment.DatabaseAuthenticationType = element.OptionalElement<string>("DatabaseAuthentication").ToEnum<DatabaseAuthenticationType>();
			}
			else
			{
				environment.DatabaseAuthenticationType = DatabaseAuthenticationType.Windows;
			}

			environment.MaxJsonLength = element.Element("MaxJsonLength").IfNotNull(el => el.Value) ?? string.Empty;
			// ParseSystemDate runs only when the element text is not null; an unparsable date
			// yields null rather than an exception.
			environment.SystemDate = element.OptionalElement<string>("SystemDate").IfNotNull(ParseSystemDate);
			environment.SessionTimeout = element.OptionalElement<string>("SessionTimeout");
			environment.MaxRequestLength = element.OptionalElement<string>("MaxRequestLength");
			environment.ExecutionTimeout = element.OptionalElement<string>("ExecutionTimeout");
			environment.UseSingleSignOn = element.OptionalElement<bool>("SingleSignOn");
			// Web config lists are only replaced when their sections exist, so an environment
			// without them keeps whatever the constructor set.
			this.DeserializeWebConfigSettings(environment, element);
			var currencyElement = element.Element("Currency");
			if (currencyElement != null)
			{
				environment.CurrencyCode = currencyElement.OptionalAttribute<string>("Code");
				environment.CurrencySymbol = currencyElement.OptionalAttribute<string>("Symbol");
				environment.CurrencyDecimalCount = currencyElement.OptionalAttribute<string>("DecimalCount");
			}

			this.DeserializeRestInformationSettings(environment, element);
			// Azure settings are read only for MicrosoftAzure environments, even though
			// SerializeAzureSettings writes the section whenever AzureSettings is set.
			if (environment.DeploymentType == DeploymentType.MicrosoftAzure)
			{
				this.DeserializeAzureSettings(environment, element);
			}

			// CustomSettings becomes null when the section is absent, while CORS origins and all
			// three endpoint lists always come back as collections, possibly empty.
			environment.CustomSettings = this.DeserializeCustomSettings(element);
			environment.CorsOrigins = this.DeserializeCorsOrigins(element);
			environment.RestServiceEndpoints = this.DeserializeEndpointSettings(element, "Rest");
			environment.SoapServiceEndpoints = this.DeserializeEndpointSettings(element, "Soap");
			environment.GrpcServiceEndpoints = this.DeserializeEndpointSettings(element, "Grpc");
			return environment;
		}

		/// <summary>
		/// Rebuilds the web config parameter and MIME map lists from the grouped "ViewElement"
		/// nodes that SerializeWebConfigSettings writes, copying the group name and identifier onto
		/// every entry.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DeserializeWebConfigSettings(
			DeploymentEnvironment environment,
			XElement element)
		{
			var webConfigElement = element.Element("ViewElementWebConfig");
			// No "ViewElementWebConfig" element means neither list is assigned here.
			if (webConfigElement == null)
			{
				return;
			}

			var parametersElement = webConfigElement.Element("Parameters");
			if (parametersElement != null)
			{
				// A fresh list replaces any existing one, so reading never merges with earlier
				// values.
				environment.ViewElementWebConfigParameters = new List<EnvironmentWebConfigParameter>();
				foreach (var viewElement in parametersElement.Elements("ViewElement"))
				{
					var usedByViewElementName = viewElement.OptionalAttribute("Name");
					var usedByViewElementIdAttribute = viewElement.OptionalAttribute("Id");
					// An empty or missing Id attribute leaves the identifier null; otherwise
					// Identifier.Parse is applied, and its failure propagates to the caller of
					// DeserializeEnvironments.
					var usedByViewElementId = usedByViewElementIdAttribute.IsNotEmpty() ? Identifier.Parse(usedByViewElementIdAttribute) : null;
					foreach (var parameterElement in viewElement.Elements("Parameter"))
					{
						var parameterName = parameterElement.OptionalElement<string>("Name");
						var parameterValue = parameterElement.OptionalElement<string>("Value");
						// A missing IsValueRequired attribute reads as false.
						var isValueRequired = parameterElement.OptionalAttribute<bool>("IsValueRequired", false);
						var environmentParameter = new EnvironmentWebConfigParameter(parameterName, parameterValue, usedByViewElementName, usedByViewElementId, isValueRequired);
						environment.ViewElementWebConfigParameters.Add(environmentParameter);
					}
				}
			}

			var mimeMapsElement = webConfigElement.Element("MimeMaps");
			if (mimeMapsElement != null)
			{
				// MIME maps are rebuilt the same way, with each entry taking its file extension
				// and MIME type from attributes.
				environment.ViewElementWebConfigMimeMaps = new List<EnvironmentWebConfigMimeMap>();
				foreach (var viewElement in mimeMapsElement.Elements("ViewElement"))
				{
					var usedByViewElementName = viewElement.OptionalAttribute("Name");
					var usedByViewElementIdAttribute = viewElement.OptionalAttribute("Id");
					var usedByViewElementId = usedByViewElementIdAttribute.IsNotEmpty() ? Identifier.Parse(usedByViewElementIdAttribute) : null;
					foreach (var mimeMapElement in viewElement.Elements("MimeMap"))
					{
						var fileExtension = mimeMapElement.OptionalAttribute<string>("FileExtension");
						var mimeType = mimeMapElement.OptionalAttribute<string>("MimeType");
						var environmentMimeMap = new EnvironmentWebConfigMimeMap(fileExtension, mimeType, usedByViewElementName, usedByViewElementId);
						environment.ViewElementWebConfigMimeMaps.Add(environmentMimeMap);
					}
				}
			}
		}

		/// <summary>
		/// Always writes the authentication type as its enum text, so round-tripped environments
		/// never fall back to the Windows default applied when the element is missing.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SerializeDatabaseAuthentication(
			DeploymentEnvironment environment,
			XElement environmentElement)
		{
			environmentElement.Add(new XElement("DatabaseAuthentication", environment.DatabaseAuthenticationType));
		}

		/// <summary>
		/// Chooses the concrete environment class from the required "Type" attribute and fills the
		/// target-specific fields that live directly under the environment element.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private DeploymentEnvironment DeserializeAsEnvironmentSubType(XElement element)
		{
			// Id and Type are mandatory here, and this is the first read of each environment, so
			// an element missing either fails before anything else is built.
			var id = Identifier.Parse(element.RequiredAttribute("Id"));
			var type = element.RequiredAttribute("Type").ToEnum<DeploymentType>();
			switch (type)
			{
				case DeploymentType.Local:
					return new LocalDeploymentEnvironment(id)
						   {
							   WebSite = element.OptionalElement<string>("WebSite"),
							   WebServer = element.OptionalElement<string>("WebServer")
						   };
				case DeploymentType.MicrosoftAzure:
					return new AzureEnvironment(id)
						   {
							   AzurePublishSettingsFileContent = element.OptionalElement<string>("AzurePublishSettingsFileContent"),
							   AzureWebSite = element.OptionalElement<string>("AzureWebSite"),
							   AzurePublishSettingsFile = element.OptionalElement<string>("AzurePublishSettingsFile"),
							   AzureRemotePassword = element.Element("AzureRemotePassword").IfNotNull(el => el.Value) ?? string.Empty
						   };
				// Every type other than Local and MicrosoftAzure is treated as a remote deployment
				// with port, user name and encrypted password.
				default:
					return new RemoteDeploymentEnvironment(id)
						   {
							   WebSite = element.OptionalElement<string>("WebSite"),
							   WebServer = element.OptionalElement<string>("WebServer"),
							   RemotePortNumber = element.OptionalElement<string>("RemotePortNumber"),
							   RemoteUserName = element.OptionalElement<string>("RemoteUserName"),
							   EncryptedRemotePassword = element.Element("RemotePassword").IfNotNull(el => el.Value) ?? string.Empty
						   };
			}
		}

		/// <summary>
		/// Writes the target-specific fields that DeserializeAsEnvironmentSubType reads back,
		/// choosing the branch by DeploymentType and casting to the matching subtype.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SerializeDeploymentTargetSpecifics(DeploymentEnvironment environment, XElement environmentElement)
		{
			switch (environment.DeploymentType)
			{
				case DeploymentType.Local:
					// The cast requires that the DeploymentType value agree with the runtime
					// class; a mismatch throws InvalidCastException and aborts the whole save.
					var local = (LocalDeploymentEnvironment)environment;
					environmentElement.Add(new XElement("WebSite", local.WebSite));
					environmentElement.Add(new XElement("WebServer", local.WebServer));
					break;
				// The Azure branch writes the publish settings content, web site and remote
				// password, but no AzurePublishSettingsFile element.
				case DeploymentType.MicrosoftAzure:
					var azure = (AzureEnvironment)environment;
					environmentElement.Add(new XElement("AzurePublishSettingsFileContent", azure.AzurePublishSettingsFileContent));
					environmentElement.Add(new XElement("AzureWebSite", azure.AzureWebSite));
					environmentElement.Add(new XElement("AzureRemotePassword", new XCData(azure.AzureRemotePassword ?? string.Empty)));
					break;
				// Same fallback as the reader: any type not named above is written as a remote
				// environment.
				default:
					var remote = (RemoteDeploymentEnvironment)environment;
					environmentElement.Add(new XElement("WebSite", remote.WebSite));
					environmentElement.Add(new XElement("WebServer", remote.WebServer));
					environmentElement.Add(new XElement("RemotePortNumber", remote.RemotePortNumber));
					environmentElement.Add(new XElement("RemoteUserName", remote.RemoteUserName));
					environmentElement.Add(new XElement("RemotePassword", new XCData(remote.EncryptedRemotePassword ?? string.Empty)));
					break;
			}
		}

		/// <summary>
		/// Writes the REST information block only when settings exist. Each field is wrapped in
		/// CDATA, with null written as empty text.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SerializeRestInformationSettings(DeploymentEnvironment environment, XElement environmentElement)
		{
			// The section element is attached to the environment before its children are added;
			// both orders yield the same tree.
			if (environment.RestInformationSettings != null)
			{
				var restInformationSettingsElement = new XElement("RESTInformationSettings");
				environmentElement.Add(restInformationSettingsElement);
				restInformationSettingsElement.Add(new XElement("Description", new XCData(environment.RestInformationSettings.Description ?? string.Empty)));
				restInformationSettingsElement.Add(new XElement("Version", new XCData(environment.RestInformationSettings.Version ?? string.Empty)));
				restInformationSettingsElement.Add(new XElement("TermsOfService", new XCData(environment.RestInformationSettings.TermsOfService ?? string.Empty)));
				restInformationSettingsElement.Add(new XElement("Title", new XCData(environment.RestInformationSettings.Title ?? string.Empty)));
				restInformationSettingsElement.Add(new XElement("ContactName", new XCData(environment.RestInformationSettings.ContactName ?? string.Empty)));
				restInformationSettingsElement.Add(new XElement("ContactUrl", new XCData(environment.RestInformationSettings.ContactUrl ?? string.Empty)));
				restInformationSettingsElement.Add(new XElement("ContactEmail", new XCData(environment.RestInformationSettings.ContactEmail ?? string.Empty)));
				restInformationSettingsElement.Add(new XElement("LicenseUrl", new XCData(environment.RestInformationSettings.LicenseUrl ?? string.Empty)));
				restInformationSettingsElement.Add(new XElement("LicenseName", new XCData(environment.RestInformationSettings.LicenseName ?? string.Empty)));
			}
		}

		/// <summary>
		/// Rebuilds REST information settings only when the section exists. Each missing child
		/// becomes an empty string, so a partially filled block still loads.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DeserializeRestInformationSettings(DeploymentEnvironment environment, XElement element)
		{
			var restInformationSettingsElement = element.Element("RESTInformationSettings");
			if (restInformationSettingsElement != null)
			{
				environment.RestInformationSettings = new RestInformationSettings
													  {
														  Description = restInformationSettingsElement.Element("Description").IfNotNull(el => el.Value) ?? string.Empty,
														  Version = restInformationSettingsElement.Element("Version").IfNotNull(el => el.Value) ?? string.Empty,
														  TermsOfService = restInformationSettingsElement.Element("TermsOfService").IfNotNull(el => el.Value) ?? string.Empty,
														  Title = restInformationSettingsElement.Element("Title").IfNotNull(el => el.Value) ?? string.Empty,
														  ContactName = restInformationSettingsElement.Element("ContactName").IfNotNull(el => el.Value) ?? string.Empty,
														  ContactUrl = restInformationSettingsElement.Element("ContactUrl").IfNotNull(el => el.Value) ?? string.Empty,
														  ContactEmail = restInformationSettingsElement.Element("ContactEmail").IfNotNull(el => el.Value) ?? string.Empty,
														  LicenseUrl = restInformationSettingsElement.Element("LicenseUrl").IfNotNull(el => el.Value) ?? string.Empty,
														  LicenseName = restInformationSettingsElement.Element("LicenseName").IfNotNull(el => el.Value) ?? string.Empty
													  };
			}
		}

		/// <summary>
		/// Reads Azure settings, the optional subscription and its SQL server list, defaulting
		/// missing text fields to empty strings.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DeserializeAzureSettings(DeploymentEnvironment environment, XElement element)
		{
			var azureSettingsElement = element.Element("AzureSettings");
			if (azureSettingsElement != null)
			{
				environment.AzureSettings = new AzureSettings
											{
												AzureDatabaseName = azureSettingsElement.Element("AzureDatabaseName").IfNotNull(el => el.Value) ?? string.Empty,
												AzureDatabaseServer = azureSettingsElement.Element("AzureDatabaseServer").IfNotNull(el => el.Value) ?? string.Empty,
												AzurePublishSettingsFileContent = azureSettingsElement.Element("AzurePublishSettingsFileContent").IfNotNull(el => el.Value) ?? string.Empty,
												AzureWebSite = azureSettingsElement.Element("AzureWebSite").IfNotNull(el => el.Value) ?? string.Empty
											};

				var azureSubscriptionElement = azureSettingsElement.Element("AzureSubscription");
				if (azureSubscriptionElement != null)
				{
					// The subscription object is created before its servers because each server's
					// display name is built from SubscriptionName.
					environment.AzureSettings.AzureSubscription = new AzureSubscription
																  {
																	  SubscriptionId = azureSubscriptionElement.Element("SubscriptionId").IfNotNull(el => el.Value) ?? string.Empty,
																	  SubscriptionName = azureSubscriptionElement.Element("SubscriptionName").IfNotNull(el => el.Value) ?? string.Empty
																  };

					var azureSqlServerElement = azureSubscriptionElement.Element("AzureSqlServer");
					if (azureSqlServerElement != null)
					{
						environment.AzureSettings.AzureSubscription.AzureSqlServers = new ObservableCollection<AzureSqlServer>();
						// Children of every "AzureSqlServer" element are taken, which matches the
						// serialized shape of one AzureSqlServer element per server with a single
						// ServerName child.
						foreach (var azureSqlServerElt in azureSubscriptionElement.Elements("AzureSqlServer").Elements())
						{
							// With subscription name "Prod" and server text "sql1", the display
							// name becomes "Prod - sql1" while the server name stays "sql1".
							var azureSqlServer = new AzureSqlServer
												 {
													 ServerDisplayName = environment.AzureSettings.AzureSubscription.SubscriptionName + " - " + azureSqlServerElt.Value,
													 ServerName = azureSqlServerElt.Value
												 };
							environment.AzureSettings.AzureSubscription.AzureSqlServers.Add(azureSqlServer);
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes the Azure settings block whenever AzureSettings is set, regardless of deployment
		/// type. Text fields go into CDATA and each SQL server gets its own element.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SerializeAzureSettings(DeploymentEnvironment environment, XElement environmentElement)
		{
			if (environment.AzureSettings != null)
			{
				var azureSettingsElement = new XElement("AzureSettings");
				environmentElement.Add(azureSettingsElement);
				azureSettingsElement.Add(new XElement("AzureDatabaseName", new XCData(environment.AzureSettings.AzureDatabaseName ?? string.Empty)));
				azureSettingsElement.Add(new XElement("AzureDatabaseServer", new XCData(environment.AzureSettings.AzureDatabaseServer ?? string.Empty)));
				azureSettingsElement.Add(new XElement("AzurePublishSettingsFileContent", new XCData(environment.AzureSettings.AzurePublishSettingsFileContent ?? string.Empty)));
				azureSettingsElement.Add(new XElement("AzureWebSite", new XCData(environment.AzureSettings.AzureWebSite ?? string.Empty)));

				if (environment.AzureSettings.AzureSubscription != null)
				{
					var subscriptionElement = new XElement("AzureSubscription");
					azureSettingsElement.Add(subscriptionElement);
					subscriptionElement.Add(new XElement("SubscriptionId", new XCData(environment.AzureSettings.AzureSubscription.SubscriptionId ?? string.Empty)));
					subscriptionElement.Add(new XElement("SubscriptionName", new XCData(environment.AzureSettings.AzureSubscription.SubscriptionName ?? string.Empty)));
					// A null server collection writes the subscription without servers; the reader
					// then leaves AzureSqlServers unassigned.
					if (environment.AzureSettings.AzureSubscription.AzureSqlServers != null)
					{
						foreach (var server in environment.AzureSettings.AzureSubscription.AzureSqlServers)
						{
							var azureSqlServerElement = new XElement("AzureSqlServer");
							subscriptionElement.Add(azureSqlServerElement);
							azureSqlServerElement.Add(new XElement("ServerName", new XCData(server.ServerName ?? string.Empty)));
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads named custom settings, preferring a CDATA value and otherwise using the element's
		/// text.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private ObservableCollection<DeploymentEnvironmentSetting> DeserializeCustomSettings(XElement element)
		{
			// Stays null when there is no "CustomSettings" element, so callers must treat null as
			// no custom settings.
			ObservableCollection<DeploymentEnvironmentSetting> customSettings = null;
			var settingsElement = element.Element("CustomSettings");
			if (settingsElement != null)
			{
				customSettings = new ObservableCollection<DeploymentEnvironmentSetting>();
				string key, value = null;
				foreach (var customSettingElement in settingsElement.Elements("Setting"))
				{
					key = customSettingElement.RequiredAttribute("Name");
					// Values are written as CDATA by SerializeCustomSettings; the text fallback
					// also accepts plainly written values.
					if (!customSettingElement.TryGetCDataValue(out value))
					{
						value = customSettingElement.Value;
					}

					customSettings.Add(new DeploymentEnvironmentSetting { Name = key, Value = value });
				}
			}

			return customSettings;
		}

		/// <summary>
		/// Reads one endpoint list from the element named by prefix plus "ServiceEndpoints", such
		/// as "RestServiceEndpoints" for the prefix "Rest".
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private ObservableCollection<ServiceEndpointSetting> DeserializeEndpointSettings(XElement element, string prefix)
		{
			// Created before the lookup, so a missing section yields an empty collection rather
			// than null.
			var endpointSettings = new ObservableCollection<ServiceEndpointSetting>();
			var settingsElement = element.Element($"{prefix}ServiceEndpoints");
			if (settingsElement != null)
			{
				foreach (var endpointSettingElement in settingsElement.Elements("Endpoint"))
				{
					endpointSettings.Add(new ServiceEndpointSetting { Name = endpointSettingElement.RequiredAttribute("Name"), OriginalValue = endpointSettingElement.RequiredAttribute("OriginalValue"), NewValue = endpointSettingElement.RequiredAttribute("NewValue") });
				}
			}

			return endpointSettings;
		}

		/// <summary>
		/// Reads CORS origins, preferring CDATA content and otherwise taking the element text; a
		/// missing "CORS" element gives an empty collection.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private ObservableCollection<string> DeserializeCorsOrigins(XElement element)
		{
			var origins = new ObservableCollection<string>();
			var originsElement = element.Element("CORS");
			string value = default;
			if (originsElement != null)
			{
				foreach (var originElement in originsElement.Elements("Origin"))
				{
					if (!originElement.TryGetCDataValue(out value))
					{
						value = originElement.Value;
					}

					origins.Add(value);
				}
			}

			return origins;
		}

		/// <summary>
		/// Writes custom settings sorted by name, each value in CDATA, and only when the collection
		/// passes IsNotEmpty.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SerializeCustomSettings(DeploymentEnvironment environment, XElement environmentElement)
		{
			if (environment.CustomSettings.IsNotEmpty())
			{
				var customSettingsElement = new XElement("CustomSettings");
				environmentElement.Add(customSettingsElement);
				foreach (var setting in environment.CustomSettings.OrderBy(setting => setting.Name))
				{
					// Settings with an empty name are dropped, because the reader requires a Name
					// attribute on every Setting.
					if (setting.Name.IsNotEmpty())
					{
						var settingElement = new XElement("Setting", new XAttribute("Name", setting.Name));
						// A null value is stored as empty CDATA and so reads back as an empty
						// string, not null.
						settingElement.Add(new XCData(setting.Value ?? string.Empty));
						customSettingsElement.Add(settingElement);
					}
				}
			}
		}

		/// <summary>
		/// Writes one endpoint list under the prefixed element name, sorted by endpoint name, and
		/// skips the element when the list is empty.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SerializeServiceEndpointSettings(ObservableCollection<ServiceEndpointSetting> settings, XElement environmentElement, string prefix)
		{
			if (settings.IsNotEmpty())
			{
				var endpointsElement = new XElement($"{prefix}ServiceEndpoints");
				environmentElement.Add(endpointsElement);
				foreach (var endpoint in settings.OrderBy(endpoint => endpoint.Name))
				{
					// Only endpoints with a name, original value and new value are written, since
					// DeserializeEndpointSettings reads all three through RequiredAttribute; if
					// every entry is incomplete, an empty endpoints element remains.
					if (endpoint.Name.IsNotEmpty() && endpoint.NewValue.IsNotEmpty() && endpoint.OriginalValue.IsNotEmpty())
					{
						var endpointSettingElement = new XElement("Endpoint",
							new XAttribute("Name", endpoint.Name),
							new XAttribute("OriginalValue", endpoint.OriginalValue),
							new XAttribute("NewValue", endpoint.NewValue));
						endpointsElement.Add(endpointSettingElement);
					}
				}
			}
		}

		/// <summary>
		/// Writes each CORS origin as a CDATA "Origin" element under "CORS", sorted by the origin
		/// text.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SerializeCorsOrigins(DeploymentEnvironment environment, XElement environmentElement)
		{
			if (environment.CorsOrigins.IsNotEmpty())
			{
				var originsElement = new XElement("CORS");
				environmentElement.Add(originsElement);
				foreach (var origin in environment.CorsOrigins.OrderBy(origin => origin))
				{
					var originElement = new XElement("Origin");
					// A null origin is written as empty CDATA and comes back as an empty string.
					originElement.Add(new XCData(origin ?? string.Empty));
					originsElement.Add(originElement);
				}
			}
		}
	}
}

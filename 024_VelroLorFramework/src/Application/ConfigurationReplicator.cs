/*
 * Copies chosen appSettings entries and whole configuration sections from one XML config file into
 * another, saves the target, and asks ConfigurationManager to reread the affected sections so the
 * running process sees the new values. Paths and name lists are set on the instance first.
 * Replicate then loads both files afresh, applies every appSetting before any section, and writes
 * the destination back. With no destination path set, the current AppDomain's configuration file
 * is both read and overwritten.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Xml.Linq;
using VelroLor.Framework.XML;

namespace VelroLor.Framework.Application
{
	public class ConfigurationReplicator
	{
		private XDocument _sourceConfigFile;
		private XDocument _destinationConfigFile;

		public string SourceConfigFilePath { get; set; }
		public string DestinationConfigFilePath { get; set; }
		public List<string> AppSettingNames { get; set; }
		public List<string> SectionNames { get; set; }

		public ConfigurationReplicator()
		{
			AppSettingNames = new List<string>();
			SectionNames = new List<string>();
		}

		public ConfigurationReplicator(string sourceConfigFilePath) : this()
		{
			SourceConfigFilePath = sourceConfigFilePath;
		}

		public ConfigurationReplicator(string sourceConfigFilePath, string destinationConfigFilePath) : this()
		{
			SourceConfigFilePath = sourceConfigFilePath;
			DestinationConfigFilePath = destinationConfigFilePath;
		}

		public void Replicate()
		{
			_sourceConfigFile = XDocument.Load(SourceConfigFilePath);
			_destinationConfigFile = XDocument.Load(DestinationConfigFilePath ?? AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
			
			AppSettingNames.ForEach(ReplicateAppSetting);
			SectionNames.ForEach(ReplicateSection);

			_destinationConfigFile.Save(DestinationConfigFilePath ?? AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);

			// ConfigurationManager caches sections it has read; refreshing makes the next access
			// reread them from disk.
			ConfigurationManager.RefreshSection("appSettings");
			SectionNames.ForEach(ConfigurationManager.RefreshSection);
		}

		private void ReplicateSection(string sectionName)
		{
			// The section must exist in the source; an existing destination section keeps its own
			// attributes because only its child nodes are replaced.
			var sourceSection = _sourceConfigFile.Root.RequiredElement(sectionName);
			var destinationSection = _destinationConfigFile.Root.Element(sectionName);

			if(destinationSection == null)
			{
				// Ensure config sections are at the top.
				if(sectionName == "configSections")
				{
					_destinationConfigFile.Root.AddFirst(sourceSection);
				}
				else
				{
					_destinationConfigFile.Root.Add(sourceSection);
				}
			}
			else
			{
				destinationSection.ReplaceNodes(sourceSection.Nodes());
			}
		}

		private void ReplicateAppSetting(string key)
		{
			// SingleOrDefault also throws if the source holds the same key more than once.
			var source = _sourceConfigFile.Root.RequiredElement("appSettings").Elements("add").SingleOrDefault(element => AppSettingExists(element, key));
			if(source == null)
			{
				throw new ApplicationException($"AppSetting with key '{key}' was not found in the source config.");
			}
			
			var destination = _destinationConfigFile.Root.RequiredElement("appSettings");
			var current = destination.Elements("add").SingleOrDefault(element => AppSettingExists(element, key));
			// A missing entry is appended whole; an existing one only has its value attribute
			// overwritten, so its other attributes stay.
			if(current == null)
			{
				destination.Add(source);
			}
			else
			{
				current.Attribute("value").Value = source.Attribute("value").Value;
			}
		}

		private static bool AppSettingExists(XElement element, string key)
		{
			var value = element.Attribute("key");
			return value != null && value.Value == key;
		}
	}
}

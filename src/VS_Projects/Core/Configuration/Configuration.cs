using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.Configuration
{
  /// <summary>
  /// Names a &lt;Section&gt; of TrackIt.config.
  /// </summary>
  public class ConfigurationLocator
  {
    public ConfigurationLocator(string key)
    {
      this.Key = key;
    }

    public string Key { get; private set; }
  }

  public static class ConfigurationLocatorFactory
  {
    public static ConfigurationLocator GetSystemConfigurationLocator(string key)
    {
      return new ConfigurationLocator(key);
    }
  }

  public static class ConfigurationFactory
  {
    public static Configuration GetInstance()
    {
      return new Configuration();
    }
  }

  /// <summary>
  /// The Configuration service: reads the sections of TrackIt.config, beside the program, and
  /// reads and writes the files that its data sections name.
  /// </summary>
  public class Configuration : IDisposable
  {
    private const string ConfigurationFileName = "TrackIt.config";

    private XDocument _document = XDocument.Load(Path.Combine(AppContext.BaseDirectory, ConfigurationFileName));

    /// <summary>
    /// The located section with its parameters and, where it names a File, that file's content.
    /// </summary>
    public ConfigurationSection GetRootSection(ConfigurationLocator locator)
    {
      XElement element = this.FindSection(locator);
      ConfigurationSection section = new ConfigurationSection(locator.Key, "/", null);

      foreach (XElement parameter in element.Elements("Parameter"))
      {
        section.AddParameter(new ConfigurationParameter(parameter));
      }

      string file = (string)element.Attribute("File");
      if (file != null)
      {
        section.ConfigurationData = new ConfigurationData(section);
        section.ConfigurationData.Content = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, file));
      }

      return section;
    }

    /// <summary>
    /// Writes the section's data to the file that the located section names.
    /// </summary>
    public void SetSection(ConfigurationLocator locator, ConfigurationSection section)
    {
      string file = (string)this.FindSection(locator).Attribute("File");
      File.WriteAllBytes(Path.Combine(AppContext.BaseDirectory, file), section.ConfigurationData.Content);
    }

    private XElement FindSection(ConfigurationLocator locator)
    {
      XElement element = this._document.Root.Elements("Section").FirstOrDefault(e => (string)e.Attribute("Name") == locator.Key);
      if (element == null)
      {
        throw new FrameworkException(ErrorCode.ComponentInitializationError, "Configuration section '" + locator.Key + "'");
      }

      return element;
    }

    public void Dispose()
    {
      this._document = null;
    }
  }
}

using System.Collections.Generic;
using System.Xml.Linq;

using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.Configuration
{
  /// <summary>
  /// A section of the configuration: its parameters and, for a data section, its content.
  /// </summary>
  public class ConfigurationSection
  {
    private string _name;
    private Dictionary<string, ConfigurationParameter> _parameters = new Dictionary<string, ConfigurationParameter>();

    /// <param name="name">The section's name.</param>
    /// <param name="path">Where the section stands in the configuration tree; TrackIt.config has one level.</param>
    /// <param name="parent">The enclosing section, none in TrackIt.config.</param>
    public ConfigurationSection(string name, string path, ConfigurationSection parent)
    {
      this._name = name;
    }

    public ConfigurationData ConfigurationData { get; set; }

    public ConfigurationParameter GetParameter(string name)
    {
      ConfigurationParameter parameter;
      if (!this._parameters.TryGetValue(name, out parameter))
      {
        throw new FrameworkException(ErrorCode.ComponentInitializationError, "Configuration parameter '" + this._name + "/" + name + "'");
      }

      return parameter;
    }

    internal void AddParameter(ConfigurationParameter parameter)
    {
      this._parameters[parameter.Name] = parameter;
    }
  }

  /// <summary>
  /// A &lt;Parameter&gt; of a section: its name and attributes.
  /// </summary>
  public class ConfigurationParameter
  {
    private XElement _element;

    internal ConfigurationParameter(XElement element)
    {
      this._element = element;
    }

    public string Name
    {
      get { return (string)this._element.Attribute("Name"); }
    }

    public XAttribute GetAttribute(string name)
    {
      return this._element.Attribute(name);
    }
  }

  /// <summary>
  /// The raw content of a data section.
  /// </summary>
  public class ConfigurationData
  {
    /// <param name="section">The section that the data belongs to.</param>
    public ConfigurationData(ConfigurationSection section)
    {
    }

    public byte[] Content { get; set; }
  }
}

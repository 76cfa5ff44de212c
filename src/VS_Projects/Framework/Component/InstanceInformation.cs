/*
 * Holds a description of one component instance as read-only strings fixed at construction. Also
 * defines Local as the only instance type, and a helper that reads the ComponentFramework section
 * of TrackIt.config.
 */
using TrackIt.Core.Configuration;

namespace TrackIt.Framework.Component
{
  public enum ComponentInstanceType
  {
    Local
  }

  /// <summary>
  /// Describes one logical instance of a component.
  /// </summary>
  public class InstanceInformation
  {
    /// <summary>
    /// Every value is kept as a string, including the port and process ID (for example "8080"),
    /// with no parsing or checks; nulls are stored as given.
    /// </summary>
    public InstanceInformation(string applicationName, string serviceName, string componentType, string instanceName, string hostName,
      string port, string processId, string implementationClass, string instanceType, string implementationVersion)
    {
      this.ApplicationName = applicationName;
      this.ServiceName = serviceName;
      this.ComponentType = componentType;
      this.InstanceName = instanceName;
      this.HostName = hostName;
      this.Port = port;
      this.ProcessId = processId;
      this.ImplementationClass = implementationClass;
      this.InstanceType = instanceType;
      this.ImplementationVersion = implementationVersion;
    }

    public string ApplicationName { get; private set; }
    public string ServiceName { get; private set; }
    public string ComponentType { get; private set; }
    public string InstanceName { get; private set; }
    public string HostName { get; private set; }
    public string Port { get; private set; }
    public string ProcessId { get; private set; }
    public string ImplementationClass { get; private set; }
    public string InstanceType { get; private set; }
    public string ImplementationVersion { get; private set; }
  }

  /// <summary>
  /// The component framework's own settings.
  /// </summary>
  public static class RampComponentConfiguration
  {
    /// <summary>
    /// The returned section stays usable after the Configuration is disposed, since it holds its
    /// own parameter elements and any file content already read. A missing ComponentFramework
    /// section raises FrameworkException.
    /// </summary>
    public static ConfigurationSection GetComponentFrameworkConfigurationSection()
    {
      using (Configuration configuration = ConfigurationFactory.GetInstance())
      {
        return configuration.GetRootSection(ConfigurationLocatorFactory.GetSystemConfigurationLocator("ComponentFramework"));
      }
    }
  }
}

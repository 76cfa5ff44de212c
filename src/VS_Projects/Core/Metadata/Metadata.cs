/*
 * Defines the abstract contract of the Metadata service: queries, persistence, lifecycle callbacks
 * and the observer, host and port settings, which an implementation fills in. Static accessors
 * read how the service is deployed from the DeploymentSpec parameter of the Metadata section of
 * TrackIt.config. Each accessor read builds a new Configuration, which loads TrackIt.config again,
 * and disposes it afterwards.
 */
using System;

using TrackIt.Core.Configuration;
using TrackIt.Core.DataAccess;
using TrackIt.Framework.Component;

namespace TrackIt.Core.Metadata
{
  /// <summary>
  /// The Metadata service: the metadata of every UI field of TrackIt.
  /// </summary>
  public abstract class Metadata : IDisposable
  {
    public static readonly string ServiceLoggingCategory = "Metadata";

    public abstract AbstractMetadataObserver Observer { get; set; }
    public abstract string Host { get; set; }
    public abstract int Port { get; set; }

    public abstract InstanceInformation GetInstanceInformation();
    public abstract TrackIt.Core.BOM.Metadata.Metadata GetMetadata(int metadataId);
    public abstract bool IsValidMetadataId(int metadataId);
    public abstract void Persist(DBSession dbSession);
    public abstract void Persist(DBSession dbSession, TrackIt.Core.BOM.Metadata.Metadata metadata);
    public abstract int GetMetadataVersion();
    public abstract TrackIt.Core.BOM.Metadata.Metadata GetMetadataFromDatabase(DBSession session, object id);

    public abstract void Dispose();
    /// <summary>
    /// Takes an object; the example host passes a SecurityCredentials.
    /// </summary>
    public abstract void OnInit(object initData);
    public abstract void OnReinit(object initData);
    public abstract void OnRegister();
    public abstract void OnDispose();
    public abstract void OnRelease();

    /// <summary>
    /// The Metadata section of TrackIt.config.
    /// </summary>
    public static class ConfigurationManager
    {
      /// <summary>
      /// How the service is deployed: its implementation class, how its instances are created, and its interceptor.
      /// </summary>
      public static class DeploymentSpec
      {
        public static string ImplementationClass
        {
          get { return GetAttribute("ImplementationClass"); }
        }

        public static InstanceCreationStrategyType InstanceCreationStrategy
        {
          // The attribute text must match an enum name such as "Singleton" or "AlwaysCreate"
          // exactly; Enum.Parse is case-sensitive and throws ArgumentException otherwise.
          get { return (InstanceCreationStrategyType)Enum.Parse(typeof(InstanceCreationStrategyType), GetAttribute("InstanceCreationStrategy")); }
        }

        public static string InterceptorClass
        {
          get { return GetAttribute("InterceptorClass"); }
        }

        /// <summary>
        /// A missing Metadata section or DeploymentSpec parameter raises FrameworkException; a
        /// missing attribute makes GetAttribute return null, so reading Value throws
        /// NullReferenceException.
        /// </summary>
        private static string GetAttribute(string name)
        {
          using (Configuration.Configuration configuration = ConfigurationFactory.GetInstance())
          {
            ConfigurationSection section = configuration.GetRootSection(ConfigurationLocatorFactory.GetSystemConfigurationLocator("Metadata"));
            return section.GetParameter("DeploymentSpec").GetAttribute(name).Value;
          }
        }
      }
    }
  }
}

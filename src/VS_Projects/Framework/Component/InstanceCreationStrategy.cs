using System;
using System.Collections.Generic;

namespace TrackIt.Framework.Component
{
  /// <summary>
  /// How a component's implementation instances are created; the name followed by
  /// "InstanceCreationStrategy" names the strategy's class in the ComponentFramework section.
  /// </summary>
  public enum InstanceCreationStrategyType
  {
    Undefined,
    Singleton,
    AlwaysCreate,
    MultipleInstance
  }

  public interface IInstanceCreationStrategy
  {
    /// <summary>
    /// An instance of the class of the given assembly-qualified name.
    /// </summary>
    object GetInstance(string className);
  }

  /// <summary>
  /// Creates one instance a class name and hands it out on every call.
  /// </summary>
  public class SingletonInstanceCreationStrategy : IInstanceCreationStrategy
  {
    private Dictionary<string, object> _instances = new Dictionary<string, object>();

    public object GetInstance(string className)
    {
      lock (this._instances)
      {
        object instance;
        if (!this._instances.TryGetValue(className, out instance))
        {
          instance = Activator.CreateInstance(Type.GetType(className, true));
          this._instances[className] = instance;
        }

        return instance;
      }
    }
  }

  /// <summary>
  /// Creates a new instance on every call.
  /// </summary>
  public class AlwaysCreateInstanceCreationStrategy : IInstanceCreationStrategy
  {
    public object GetInstance(string className)
    {
      return Activator.CreateInstance(Type.GetType(className, true));
    }
  }
}

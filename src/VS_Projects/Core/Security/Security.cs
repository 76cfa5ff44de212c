// A plain stand-in for TrackIt's sign-in service: the role of a client is the one its credentials
// were built with at login, and a component logs in with the password made from its name.
using System;

using TrackIt.Core.Credential;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Encryption;

namespace TrackIt.Core.Security
{
  public static class SecurityFactory
  {
    public static Security GetInstance()
    {
      return new Security();
    }
  }

  /// <summary>
  /// The Security service: logs components in and tells the role of the credentials.
  /// </summary>
  public class Security : IDisposable
  {
    /// <summary>
    /// The credentials of the component, when its password is the one made for its name.
    /// </summary>
    /// <exception cref="SecurityException">The password is wrong.</exception>
    public SecurityCredentials Authenticate(ComponentName componentName)
    {
      if (componentName.Password != ComponentEncryption.CreateComponentPassword(componentName.Name))
      {
        throw new SecurityException("Authentication failed for component " + componentName.Name);
      }

      return new SecurityCredentials(componentName.Name, false);
    }

    public bool IsAdministrator(SecurityCredentials credentials)
    {
      return credentials.IsAdministrator;
    }

    /// <summary>
    /// The service holds no resources.
    /// </summary>
    public void Dispose()
    {
    }
  }

  public class SecurityException : BaseException
  {
    public SecurityException(string message)
      : base(null, message, null)
    {
    }
  }
}

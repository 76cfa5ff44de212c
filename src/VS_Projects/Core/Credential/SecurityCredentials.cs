using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.Credential
{
  /// <summary>
  /// Who calls: the principal's name and whether it was logged in as an administrator.
  /// </summary>
  public class SecurityCredentials
  {
    public SecurityCredentials(string principalName, bool isAdministrator)
    {
      this.PrincipalName = principalName;
      this.IsAdministrator = isAdministrator;
    }

    public string PrincipalName { get; private set; }

    /// <summary>
    /// The role, decided at login.
    /// </summary>
    internal bool IsAdministrator { get; private set; }
  }

  /// <summary>
  /// A component's log-in: its name and password.
  /// </summary>
  public class ComponentName
  {
    public ComponentName(string name, string password)
    {
      this.Name = name;
      this.Password = password;
    }

    public string Name { get; private set; }

    public string Password { get; private set; }
  }

  public enum CredentialsErrorCode
  {
    NoCredentialsInContext
  }

  public class CredentialsNotInContextException : BaseException
  {
    public CredentialsNotInContextException(CredentialsErrorCode code)
      : base(code, null, null)
    {
    }
  }
}

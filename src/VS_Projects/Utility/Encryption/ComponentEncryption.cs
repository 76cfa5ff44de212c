using System;
using System.Security.Cryptography;
using System.Text;

namespace TrackIt.Utility.Encryption
{
  /// <summary>
  /// Passwords with which the components of TrackIt log in.
  /// </summary>
  public static class ComponentEncryption
  {
    /// <summary>
    /// The password of the named component: a hash of its name, the same every time.
    /// </summary>
    public static string CreateComponentPassword(string componentName)
    {
      return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(componentName)));
    }
  }
}

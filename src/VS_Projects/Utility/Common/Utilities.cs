using System;

namespace TrackIt.Utility.Common
{
  /// <summary>
  /// Tests on plain values.
  /// </summary>
  public static class ValueUtility
  {
    public static bool IsNotEmptyOrNullString(string value)
    {
      return !string.IsNullOrEmpty(value);
    }
  }

  /// <summary>
  /// Facts about the running process.
  /// </summary>
  public static class SystemUtility
  {
    public static int CurrentThreadId
    {
      get { return Environment.CurrentManagedThreadId; }
    }

    /// <summary>
    /// The version of the assembly that defines the given object's type.
    /// </summary>
    public static string GetAssemblyVersionAsString(object value)
    {
      return value.GetType().Assembly.GetName().Version.ToString();
    }
  }
}

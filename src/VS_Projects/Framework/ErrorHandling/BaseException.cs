using System;

namespace TrackIt.Framework.ErrorHandling
{
  /// <summary>
  /// Errors of the framework.
  /// </summary>
  public enum ErrorCode
  {
    ComponentInitializationError
  }

  /// <summary>
  /// The base of every TrackIt exception: it carries the error code it was raised with.
  /// </summary>
  public class BaseException : Exception
  {
    private Enum _code;

    public BaseException(Enum code, string detail, Exception innerException)
      : base(code == null ? (detail ?? innerException.Message) : (detail == null ? code.ToString() : code + ": " + detail), innerException)
    {
      this._code = code;
    }

    /// <summary>
    /// The error code, or null when the exception wraps another.
    /// </summary>
    public Enum Code
    {
      get { return this._code; }
    }
  }

  /// <summary>
  /// An error of the framework itself, such as a missing setting.
  /// </summary>
  public class FrameworkException : BaseException
  {
    public FrameworkException(ErrorCode code, string detail)
      : base(code, detail, null)
    {
    }
  }

  public static class ErrorUtility
  {
    /// <summary>
    /// The stack of the method that called the caller of this method, as text.
    /// </summary>
    public static string GetCallerStackTrace()
    {
      return new System.Diagnostics.StackTrace(2, true).ToString();
    }
  }
}

using System;

namespace TrackIt.Utility.Common.Logging
{
  /// <summary>
  /// What the log writes: a message is written when its level is at or below <see cref="Log.Level"/>.
  /// </summary>
  public enum LogLevel
  {
    Error,
    Warn,
    Info,
    Debug
  }

  /// <summary>
  /// A timer started by <see cref="Log.TraceIn"/>.
  /// </summary>
  public class Stopwatch : System.Diagnostics.Stopwatch
  {
  }

  /// <summary>
  /// Writes one line a message on standard error.
  /// </summary>
  public static class Log
  {
    private static LogLevel _level = LogLevel.Warn;

    public static LogLevel Level
    {
      get { return _level; }
      set { _level = value; }
    }

    public static bool IsWarnLoggingEnabled
    {
      get { return _level >= LogLevel.Warn; }
    }

    public static void Error(string format, params object[] args)
    {
      Write(LogLevel.Error, null, string.Format(format, args));
    }

    public static void Error(Exception ex, string message)
    {
      Write(LogLevel.Error, null, message + " " + ex.Message);
    }

    public static void Warn(string format, params object[] args)
    {
      Write(LogLevel.Warn, null, string.Format(format, args));
    }

    public static void Warn(string category, string message)
    {
      Write(LogLevel.Warn, category, message);
    }

    /// <summary>
    /// Writes the message whatever the level.
    /// </summary>
    public static void InfoForce(string category, string message)
    {
      Console.Error.WriteLine("INFO [{0}] {1}", category, message);
    }

    public static void Debug(string category, string message)
    {
      Write(LogLevel.Debug, category, message);
    }

    public static Stopwatch TraceIn(string category)
    {
      Stopwatch timer = new Stopwatch();
      timer.Start();
      return timer;
    }

    public static void TraceOut(string category, Stopwatch timer)
    {
      timer.Stop();
      Write(LogLevel.Debug, category, "Call took " + timer.ElapsedMilliseconds + " ms");
    }

    private static void Write(LogLevel level, string category, string message)
    {
      if (level <= _level)
      {
        Console.Error.WriteLine("{0} [{1}] {2}", level.ToString().ToUpperInvariant(), category ?? "TrackIt", message);
      }
    }
  }
}

/*
 * Defines the Metadata service's error codes, an exception that carries either one of those codes
 * or a framework ErrorCode, each with optional detail and inner exception, and the file paths of
 * the service's cache.
 */
using System;
using System.IO;

using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.Metadata
{
  public enum MetadataErrorCode
  {
    NotAdminTryingToPersist,
    EmptyMetadataCache,
    NoMetadataInfo
  }

  /// <summary>
  /// An error of the Metadata service; <see cref="BaseException.Code"/> tells which.
  /// </summary>
  public class MetadataException : BaseException
  {
    /// <summary>
    /// Passes no code and no detail, only the wrapped exception.
    /// </summary>
    public MetadataException(Exception innerException)
      : base(null, null, innerException)
    {
    }

    public MetadataException(Exception innerException, ErrorCode code, string detail)
      : base(code, detail, innerException)
    {
    }

    public MetadataException(ErrorCode code, string detail)
      : base(code, detail, null)
    {
    }

    public MetadataException(MetadataErrorCode code)
      : base(code, null, null)
    {
    }

    public MetadataException(MetadataErrorCode code, string detail)
      : base(code, detail, null)
    {
    }

    public MetadataException(Exception innerException, MetadataErrorCode code)
      : base(code, null, innerException)
    {
    }
  }

  /// <summary>
  /// Where the service keeps its file cache: beside the program.
  /// </summary>
  public static class MetadataConstants
  {
    /// <summary>
    /// Both paths are combined with AppContext.BaseDirectory once, when the class is first used;
    /// for a base directory of /app/ this one is /app/MetadataCache.xml.
    /// </summary>
    public static readonly string MetadataCacheFilePath = Path.Combine(AppContext.BaseDirectory, "MetadataCache.xml");
    public static readonly string MetadataVersionFilePath = Path.Combine(AppContext.BaseDirectory, "MetadataVersion.xml");
  }
}

/*
 * Declares the hooks that an observer implements around the Metadata service's query and
 * persistence calls: a Pre and Post pair per call, each taking the same arguments as the call it
 * surrounds.
 */
using TrackIt.Core.DataAccess;

namespace TrackIt.Core.Metadata
{
  /// <summary>
  /// Told before and after each call of the Metadata service; a caller hands one in through Observer.
  /// </summary>
  public abstract class AbstractMetadataObserver
  {
    public abstract void PreGetMetadata(int metadataId);
    public abstract void PostGetMetadata(int metadataId);
    public abstract void PreIsValidMetadataId(int metadataId);
    public abstract void PostIsValidMetadataId(int metadataId);
    /// <summary>
    /// The two Persist pairs mirror the service's two Persist overloads, one taking only the
    /// session and one also taking a single metadata.
    /// </summary>
    public abstract void PrePersist(DBSession dbSession);
    public abstract void PostPersist(DBSession dbSession);
    public abstract void PrePersist(DBSession dbSession, TrackIt.Core.BOM.Metadata.Metadata metadata);
    public abstract void PostPersist(DBSession dbSession, TrackIt.Core.BOM.Metadata.Metadata metadata);
    public abstract void PreGetMetadataVersion();
    public abstract void PostGetMetadataVersion();
    public abstract void PreGetMetadataFromDatabase(DBSession session, object id);
    public abstract void PostGetMetadataFromDatabase(DBSession session, object id);
  }
}

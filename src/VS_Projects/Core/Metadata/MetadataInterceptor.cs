/*
 * MetadataInterceptor stores the credentials given to OnInit. It forwards the service calls to
 * SecureDelegator, adding those credentials as the first argument where the delegator's signature
 * takes them, and passes the lifecycle calls on without them. Every member is virtual, so a
 * derived interceptor can wrap any of them. SecureDelegator must be set before any forwarded call,
 * otherwise the call throws NullReferenceException, and before OnInit the calls carry null
 * credentials.
 */
using System;

using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Framework.Component;

namespace TrackIt.Core.Metadata
{
  /// <summary>
  /// The calls that <see cref="MetadataInterceptor"/> hands to the secure delegator, each with the client's credentials.
  /// </summary>
  public interface IMetadataSecureDelegator : IDisposable
  {
    TrackIt.Core.BOM.Metadata.Metadata GetMetadata(SecurityCredentials credentials, int metadataId);
    bool IsValidMetadataId(SecurityCredentials credentials, int metadataId);
    void Persist(SecurityCredentials credentials, DBSession dbSession);
    void Persist(SecurityCredentials credentials, DBSession dbSession, TrackIt.Core.BOM.Metadata.Metadata metadata);
    int GetMetadataVersion(SecurityCredentials credentials);
    TrackIt.Core.BOM.Metadata.Metadata GetMetadataFromDatabase(SecurityCredentials credentials, DBSession session, object id);
    InstanceInformation GetInstanceInformation();
    void OnInit(object initData);
    void OnReinit(object initData);
    void OnRegister();
    void OnDispose();
    void OnRelease();
  }

  /// <summary>
  /// Stands between the client and the secure delegator, and passes each call on with the
  /// client's credentials. A configured InterceptorClass derives from it to add behaviour.
  /// </summary>
  public class MetadataInterceptor
  {
    /// <summary>
    /// Set only by OnInit and read by every forwarded call, so a later OnInit changes the identity
    /// sent with the calls that follow.
    /// </summary>
    private SecurityCredentials _credentials;

    public virtual IMetadataSecureDelegator SecureDelegator { get; set; }

    /// <summary>
    /// Only stores the credentials; it does not call the delegator's OnInit.
    /// </summary>
    public virtual void OnInit(SecurityCredentials credentials)
    {
      this._credentials = credentials;
    }

    public virtual TrackIt.Core.BOM.Metadata.Metadata GetMetadata(int metadataId)
    {
      return this.SecureDelegator.GetMetadata(this._credentials, metadataId);
    }

    public virtual bool IsValidMetadataId(int metadataId)
    {
      return this.SecureDelegator.IsValidMetadataId(this._credentials, metadataId);
    }

    public virtual void Persist(DBSession dbSession)
    {
      this.SecureDelegator.Persist(this._credentials, dbSession);
    }

    public virtual void Persist(DBSession dbSession, TrackIt.Core.BOM.Metadata.Metadata metadata)
    {
      this.SecureDelegator.Persist(this._credentials, dbSession, metadata);
    }

    public virtual int GetMetadataVersion()
    {
      return this.SecureDelegator.GetMetadataVersion(this._credentials);
    }

    public virtual TrackIt.Core.BOM.Metadata.Metadata GetMetadataFromDatabase(DBSession session, object id)
    {
      return this.SecureDelegator.GetMetadataFromDatabase(this._credentials, session, id);
    }

    /// <summary>
    /// Lifecycle calls reach the delegator without credentials.
    /// </summary>
    public virtual void OnRegister()
    {
      this.SecureDelegator.OnRegister();
    }

    public virtual void OnDispose()
    {
      this.SecureDelegator.OnDispose();
    }

    public virtual void OnRelease()
    {
      this.SecureDelegator.OnRelease();
    }
  }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Diagnostics;

using TrackIt.Core.Configuration;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Credential;
using TrackIt.Utility.Encryption;
using TrackIt.Utility.Common;
using TrackIt.Framework.Component;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Common.Logging;
using TrackIt.Core.DAO.Metadata;
using TrackIt.Core.Security;
using TrackIt.Core.BOM.Metadata;

namespace TrackIt.Core.Metadata.MetadataImpl
{
  /// <summary>
  /// Implementation for the Metadata service
  /// </summary>
  internal sealed class MetadataImpl : TrackIt.Core.Metadata.Metadata
  {
    /// <summary>
    /// Guards only cache initialization; reads and the copy-and-swap in Persist do not take this
    /// lock.
    /// </summary>
    private Object _cacheInitializationLock = new Object();
    private const int FirstValidID = 1; // Starting ID must be 1 for backward compatible.
    private const string UndefinedMetadataValue = "Undefined";
    private const string MetadataVersionQuerySQL = "select VersionCount from UIMetadataVersion";
    /// <summary>
    /// Only the row with UIMetadataVersionId 1 is updated; the new version is formatted into the
    /// SQL as an int.
    /// </summary>
    private const string UpdateMetadataVersionQuerySQL = "Update UIMetadataVersion set versionCount = {0} where UIMetadataVersionId = 1";

    /// <summary>
    /// Per-thread credentials keyed by thread id. MetadataSecure sets an entry before each
    /// delegated call and removes it afterwards.
    /// </summary>
    private Dictionary<int, SecurityCredentials> ThreadingContextMap = new Dictionary<int, SecurityCredentials>();
    private Object ContextMapLock = new Object();

    private bool _isInitialized;
    private InstanceCreationStrategyType _creationStrategyType;
    private AbstractMetadataObserver _observer;

    /// <summary>
    /// The empty metadata.
    /// </summary>
    private static TrackIt.Core.BOM.Metadata.Metadata _emptyMetadataValue;

    /// <summary>
    /// Cache holding all the existing metadata values used by TrackIt.  
    /// This cache stores all metadata regardless of scope, but it does not
    /// store deleted metadata.
    /// </summary>
    private IdToMetadataDictionary _metadataCache;

    /// <summary>
    /// The legacy translate DDF adapter.
    /// </summary>
    private LegacyTranslatDDFAdapter _legacyTranslatDDFAdapter;
    /// <summary>
    /// Created on first use; construction authenticates the component and reads the legacy view
    /// from the database.
    /// </summary>
    private LegacyTranslatDDFAdapter LegacyTranslatDDFAdapter
    {
      get
      {
        if (this._legacyTranslatDDFAdapter == null)
        {
          _legacyTranslatDDFAdapter = new LegacyTranslatDDFAdapter(this.GetComponentCredentials());
        }

        return this._legacyTranslatDDFAdapter;
      }
      set
      {
        this._legacyTranslatDDFAdapter = value;
      }
    }

    /// <summary>
    /// The database connection string that will be used when
    /// loading metadata from the database.
    /// </summary>
    private string _databaseDefaultConnectionSpec;
    /// <summary>
    /// Read once from configuration and kept; later configuration changes are not picked up.
    /// </summary>
    public string DatabaseDefaultConnectionSpec
    {
      get
      {
        if (this._databaseDefaultConnectionSpec == null)
        {
            this._databaseDefaultConnectionSpec = DataAccess.DataAccess.ConfigurationManager.ConnectionInformationConfiguration.Default.ConnectionString;
        }

        return this._databaseDefaultConnectionSpec;
      }
    }

    /// <summary>
    /// Gets metadata based on the given metadata ID.
    /// If an invalid metadata ID is given an empty metadata value
    /// is returned.  
    /// Note: Unlike the public interface of IMetadata, this function is not thread safe.
    /// </summary>
    /// <param name="metadataId"></param>
    /// <returns></returns>
    public override TrackIt.Core.BOM.Metadata.Metadata GetMetadata(int metadataId)
    {
      // If we don't have a metadata entry for the given metadata ID return the
      // empty metadata.
      if (!_metadataCache.ContainsKey(metadataId))
      {
        Log.Error("Metadata does not have a value for metadata ID = {0}", metadataId);

        // Only print out the stack trace if WARN logging is on because we don't want the log file
        // to fill up with these.
        if (Log.IsWarnLoggingEnabled)
        {
          string sStackTrace = ErrorUtility.GetCallerStackTrace();
          Log.Warn("Invalid metadata ID = '{0}' requested from:\n\t\t{1}", metadataId, sStackTrace);
        }

        // Every miss returns the same shared empty instance, never null, so changing it affects
        // every later miss.
        return _emptyMetadataValue;
      }
      else
      {
        return _metadataCache[metadataId];
      }
    }

    /// <summary>
    /// Determines whether the metadata cache has a valid entry for the
    /// given ID.
    /// </summary>
    /// <param name="metadataId"></param>
    /// <returns></returns>
    public override bool IsValidMetadataId(int metadataId)
    {
      return _metadataCache.ContainsKey(metadataId);
    }

    public override void Persist(DBSession dbSession)
    {
      this.PersistCore(dbSession);
    }

    public override void Persist(DBSession dbSession, TrackIt.Core.BOM.Metadata.Metadata metadata)
    {
      // Only an administrator's change reaches the cache, as a new copy so that readers never see it half-written.
      if (IsClientAdmin(dbSession.Credentials))
      {
        // The copy carries every current entry, so only this ID is replaced or added before the
        // field is swapped.
        IdToMetadataDictionary metadataCache = new IdToMetadataDictionary(_metadataCache);
        metadataCache[metadata.Id] = metadata;
        _metadataCache = metadataCache;
      }

      // A non-admin caller throws inside PersistCore, so the legacy rewrite below never runs for
      // them.
      this.PersistCore(dbSession);

      // If we actually wrote now, attempt to persist the legacy configuration values.
      this.LegacyTranslatDDFAdapter.PersistLegacyValuesIfNeeded(metadata.Id, this.GetComponentCredentials());
    }

    /// <summary>
    /// Core implementation of this service's persist method.
    /// </summary>
    private void PersistCore(DBSession dbSession)
    {
      // Only allow clients with administrative privileges to persist the metadata.
      if (!IsClientAdmin(dbSession.Credentials))
      {
        throw new MetadataException(MetadataErrorCode.NotAdminTryingToPersist, dbSession.Credentials.PrincipalName);
      }

      // Make sure we have a valid cache.
      if (_metadataCache == null || _metadataCache.Count <= 0)
      {
        // A null or empty cache is refused, since there is nothing loaded to persist.
        throw new MetadataException(MetadataErrorCode.EmptyMetadataCache);
      }

      // Save all in cache to the database.
      using (dbSession = dbSession.Connect())
      {
        // The order is: save, then bump the database version, then rewrite the file cache with
        // that version. This lets a later InitializeMetadataFileCache find matching versions and
        // trust the file.
        dbSession.SaveChanges();
      }

      // Increment the Metadata version ID in the database.
      MetadataVersion databaseMetadataVersion = IncrementDatabaseMetadataVersion();

      // Update the metadata cache.
      UpdateMetadataFileCache(databaseMetadataVersion);
    }


    /// <summary>
    /// Retrieves the metadata version from the database.
    /// </summary>
    /// <returns></returns>
    public override int GetMetadataVersion()
    {
      // Each call queries the database, and the version in the file cache is not consulted.
      MetadataVersion databaseMetadataVersion = GetMetadataVersionFromDatabase();
      return databaseMetadataVersion.Version;
    }

    /// <summary>
    /// Requires: None
    /// Modifies: None
    /// Effects : Get the client credentials from the context map of the current thread,
    ///           then check if that client posses administrative privileges.
    /// </summary>
    /// <returns> True if the client posses administrative privileges,
    ///           false otherwise. </returns>
    private bool IsClientAdmin()
    {
      // Throws CredentialsNotInContextException when no credentials were set for this thread.
      return this.IsClientAdmin(this.GetClientCredentialsFromContext());
    }

    /// <summary>
    /// Requires: None
    /// Modifies: None
    /// Effects: Checks with the security service whether the given credentials
    ///         belong to an administrator.
    /// </summary>
    /// <returns> True if the client is allowed to persist changes to the metadata. </returns>
    private bool IsClientAdmin(SecurityCredentials credentials)
    {
      // Missing credentials are treated as non-admin rather than as an error.
      if (credentials == null)
      {
        return false;
      }

      using (Security.Security securityService = TrackIt.Core.Security.SecurityFactory.GetInstance())
      {
        return securityService.IsAdministrator(credentials);
      }
    }

    public override void OnInit(object initData)
    {
      // Later calls do nothing; OnReinit clears the flag to force a reload.
      if (this._isInitialized)
      {
        return;
      }

      this.InitializeMetadataFileCache();

      // This is static and replaced on every init, so all instances share the latest one.
      _emptyMetadataValue = new TrackIt.Core.BOM.Metadata.Metadata();
      this._isInitialized = true;
    }

    /// <summary>
    /// Loads the Metadata based on the following sequence:
    /// 1) check if MetadataCache.xml and MetadataVersion.xml exist.
    ///    If not, then go to step 6.
    /// 2) Load the version number from the MetadataVersion.xml file.
    /// 3) Load the version number from the database.
    /// 4) check if the two version match.  If not, go to step 6.
    /// 5) Load the version number from database, load the Metadata from MetadataCache.xml, update
    ///    the version number read from the database to MetadataCache.xml file.
    ///    Go to step 7.
    /// 6) connect to the database, get not we need, recreate the cache file.
    /// 7) exit.
    /// </summary>
    private void InitializeMetadataFileCache()
    {
      // Only one thread rebuilds the cache at a time. The _isInitialized check in OnInit sits
      // outside this lock.
      lock (this._cacheInitializationLock)
      {
        MetadataVersion databaseMetadataVersion = null;
        bool bRefreshCacheFromDB = true;

        try
        {
          databaseMetadataVersion = GetMetadataVersionFromDatabase();

          if (File.Exists(MetadataConstants.MetadataCacheFilePath) && File.Exists(MetadataConstants.MetadataVersionFilePath))
          {
            MetadataVersion cacheMetadataVersion = MetadataSerialization.GetMetadataVersionFromCache();

            // For example, file version 7 against database version 7 loads from the file, while 7
            // against 8 reloads from the database.
            if (databaseMetadataVersion.Version == cacheMetadataVersion.Version)
            {
              LoadMetadataFileCache();
              bRefreshCacheFromDB = false;
            }
          }
        }
        catch (FrameworkException)
        {
          // Framework and security errors propagate; any other failure is logged and falls back to
          // the database load.
          throw;
        }
        catch (SecurityException)
        {
          throw;
        }
        catch (Exception ex)
        {
          Log.Error(ex, "Could not load metadata from cache. Loading from database...");
        }

        if (bRefreshCacheFromDB)
        {
          // This replaces the cache, then rewrites the file cache with the database version read
          // above.
          this.LoadMetadataFromDatabase();
          this.UpdateMetadataFileCache(databaseMetadataVersion);
        }
      }
      return;
    }

    public override void OnRegister()
    {
      // No operation.
    }

    public override void OnDispose()
    {
      // No operation.
    }

    public override void OnRelease()
    {
      // No operation.
    }

    /// <summary>
    /// Loads metadata from the database.
    /// This method will empty the current cache of data as it
    /// executes.
    /// </summary>
    private void LoadMetadataFromDatabase()
    {
      DBSession dbSession = null;
      try
      {
      
        dbSession = DBSession.OpenNew(GetComponentCredentials());
        using (dbSession = dbSession.Connect())
        {
          // Get the data from the database.
          MetadataCollection metadataCollection = MetadataDAO.Instance().FindAllMaintainedInCache(dbSession);

          // The new dictionary is assigned before it is filled, so if the loop throws, the field
          // keeps the partly filled one.
          _metadataCache = new IdToMetadataDictionary(metadataCollection.Count);

          // Load the metadata into the cache.
          foreach (TrackIt.Core.BOM.Metadata.Metadata metadata in metadataCollection)
          {
            // For duplicate IDs the first row is kept and the rest are only logged.
            if (!_metadataCache.ContainsKey(metadata.Id))
            {
              _metadataCache.Add(metadata.Id, metadata);
            }
            else
            {
              Log.Warn("Query returned duplicate metadata key = " + metadata.Id);
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Any failure, including a failed connect, is wrapped as NoMetadataInfo.
        throw new MetadataException(ex, MetadataErrorCode.NoMetadataInfo);
      }
      finally
      {
        if (dbSession != null)
        {
          dbSession.Close();
        }
      }
    }

    /// <summary>
    /// Loads metadata from an internal location on disk.
    /// Note: It is assumed that metadata is already initialized
    ///       when this method is invoked.
    /// </summary>
    private void LoadMetadataFileCache()
    {
      // Replaces the whole cache with what is deserialized from the file.
      _metadataCache = MetadataSerialization.Load();
    }

    /// <summary>
    /// This method assumes the _metadataCache variable has been loaded.
    /// It will flush the current cache saved internally in to the file cache.
    /// </summary>
    /// <param name="metadataVersion"> The metadata version number read from the database. </param>
    private void UpdateMetadataFileCache(MetadataVersion metadataVersion)
    {
      // The version saved here is what later init runs compare against the database.
      MetadataSerialization.Save(_metadataCache, metadataVersion);
    }

    /// <summary>
    /// Query and set the centralized Metadata version number from UIMetadataVersion 
    /// table in the database.
    /// </summary>
    /// <returns></returns>
    private MetadataVersion GetMetadataVersionFromDatabase()
    {
      int iMetadataVersion = -1; // Set to negative connotes invalid metadata.

      using (DataAccess.DataAccess dataAccess = DataAccessFactory.GetInstance())
      {
        using (IDbConnection connection = dataAccess.GetConnection(this.DatabaseDefaultConnectionSpec))
        {
          try
          {
            connection.Open();
            using (IDbCommand command = connection.CreateCommand())
            {
              command.CommandText = MetadataVersionQuerySQL;
              command.CommandType = CommandType.Text;

              using (IDataReader reader = command.ExecuteReader())
              {
                // With several rows the last one wins; with none, the version stays -1.
                while (reader.Read())
                {
                  // A wrong column count is only logged, and GetValue(0) still runs.
                  if (reader.FieldCount != 1)
                  {
                    Log.Error("Could not get Metadata version from database");
                  }
                  
                  iMetadataVersion = Convert.ToInt32(reader.GetValue(0));
                }
                reader.Close();
              }
            }
          }
          catch (Exception ex)
          {
            throw ex;
          }
          finally
          {
            if (connection != null)
            {
              connection.Close();
              connection.Dispose();
            }
          }
        }
      }
      return new MetadataVersion(iMetadataVersion);
    }

    /// <summary>
    /// Increment the centralized Metadata version number in the UIMetadataVersion 
    /// table in the database.
    /// </summary>
    /// <returns></returns>
    private MetadataVersion IncrementDatabaseMetadataVersion()
    {
      int iMetadataVersion = -1; // Set to negative connotes invalid metadata.

      // Query the server for the current version.
      MetadataVersion dbMetadataVersion = GetMetadataVersionFromDatabase();
      // For example, database version 7 is written as 8, and 8 is returned for the file cache.
      iMetadataVersion = dbMetadataVersion.Version + 1;

      using (DataAccess.DataAccess dataAccess = DataAccessFactory.GetInstance())
      {
        using (IDbConnection connection = dataAccess.GetConnection(this.DatabaseDefaultConnectionSpec))
        {
          try
          {
            connection.Open();

            // Update the version number by 1.
            string sQuery = string.Format(UpdateMetadataVersionQuerySQL, iMetadataVersion);
            using (IDbCommand command = connection.CreateCommand())
            {
              command.CommandText = sQuery;
              command.CommandType = CommandType.Text;
              command.ExecuteNonQuery();
            }
          }
          catch (Exception ex)
          {
            throw ex;
          }
          finally
          {
            if (connection != null)
            {
              connection.Close();
              connection.Dispose();
            }
          }
        }
      }
      return new MetadataVersion(iMetadataVersion);
    }
    #region IVersionable Members

    /// <summary>
    /// Requires: Nothing.
    /// Modifies: CreationStrategyType field.
    /// Effects: Sets (updates) the strategy type according to the specified value.
    /// </summary>
    public InstanceCreationStrategyType CreationStrategyType
    {
      get
      {
        return this._creationStrategyType;
      }
      internal set
      {
        this._creationStrategyType = value;
      }
    }

    #endregion
    /// <summary>
    /// Reinitializes the Metadata Service.
    /// </summary>
    /// <param name="initData">Initialization data required in initialization.</param>
    public override void OnReinit(object initData)
    {
      Log.InfoForce(Metadata.ServiceLoggingCategory, "Reinitializing Metadata Service...");
      // Cannot mode IsInitialized from before, because we need to
      // force initialization which will re-load the table.
      this._isInitialized = false;
      // OnInit then reloads the cache and recreates the shared empty value.
      this.OnInit(initData);
    }

    #region IComponent Members

    public override AbstractMetadataObserver Observer
    {
      [DebuggerNonUserCode()]
      get
      {
        return this._observer;
      }
      [DebuggerNonUserCode()]
      set
      {
        this._observer = value;
      }
    }

    #endregion

    #region INetworkAware Members

    public override string Host
    {
      [DebuggerNonUserCode()]
      get
      {
        // This service is not network-bound: Host reports N/A, Port reports -1, and both setters
        // discard the value.
        return "N/A";
      }
      [DebuggerNonUserCode()]
      set
      {
      }
    }

    [DebuggerNonUserCode()]
    public override int Port
    {
      [DebuggerNonUserCode()]
      get
      {
        return -1;
      }
      [DebuggerNonUserCode()]
      set
      {
      }
    }

    #endregion

    public override TrackIt.Core.BOM.Metadata.Metadata GetMetadataFromDatabase(DBSession session, object id)
    {
      // BaseException types pass through unchanged; other errors are wrapped in MetadataException.
      try
      {
        return MetadataDAO.Instance().Retrieve(session, id);
      }
      catch (BaseException)
      {
        throw;
      }
      catch (Exception ex)
      {
        throw new MetadataException(ex);
      }
    }

    private SecurityCredentials _generatedComponentCredentials;

    /// <summary>
    /// Authenticates once and reuses the credentials for the lifetime of the instance.
    /// </summary>
    [DebuggerNonUserCode()]
    internal TrackIt.Core.Credential.SecurityCredentials GetComponentCredentials()
    {
      // Return if already generated.
      if (this._generatedComponentCredentials != null)
      {
        return this._generatedComponentCredentials;
      }

      // Construct the Provider's name and key.
      ComponentName component_name = this.CreateComponentName();

      using (Security.Security securityService = TrackIt.Core.Security.SecurityFactory.GetInstance())
      {
        // Invoke authentication.
        this._generatedComponentCredentials = securityService.Authenticate(component_name);
      }

      return this._generatedComponentCredentials;
    }

    [DebuggerNonUserCode()]
    internal SecurityCredentials GetClientCredentialsFromContext()
    {
      // Acquire thread id.
      int iThreadID = SystemUtility.CurrentThreadId;

      SecurityCredentials credentials = null;

      lock (this.ContextMapLock)
      {
        // A thread with no entry throws instead of getting null credentials.
        if (!ThreadingContextMap.ContainsKey(iThreadID))
        {
          throw new TrackIt.Core.Credential.CredentialsNotInContextException(CredentialsErrorCode.NoCredentialsInContext);
        }
        else
        {
          credentials = ThreadingContextMap[iThreadID];
        }
      }

      // All done.
      return credentials;
    }

    [DebuggerNonUserCode()]
    internal void SetClientCredentialsInContext(SecurityCredentials credentials)
    {
      // Acquire thread id.
      int iThreadID = SystemUtility.CurrentThreadId;

      lock (this.ContextMapLock)
      {
        if (ThreadingContextMap.ContainsKey(iThreadID))
        {
          ThreadingContextMap.Remove(iThreadID);
        }

        // There is one entry per thread id. A nested set overwrites the outer caller's
        // credentials, and the inner remove then clears them for both.
        ThreadingContextMap[iThreadID] = credentials;
      }
    }

    [DebuggerNonUserCode()]
    internal void RemoveClientCredentialsFromContext()
    {
      // Acquire thread id.
      int iThreadID = SystemUtility.CurrentThreadId;

      lock (this.ContextMapLock)
      {
        if (ThreadingContextMap.ContainsKey(iThreadID))
        {
          ThreadingContextMap.Remove(iThreadID);
        }
      }
    }

    /// <summary>
    /// Create Provider's credentials.
    /// </summary>
    /// <returns></returns>
    [DebuggerNonUserCode()]
    private ComponentName CreateComponentName()
    {
      string component_name = "Metadata";
      // The password is derived from the fixed component name.
      string componentPassword = ComponentEncryption.CreateComponentPassword(component_name);
      ComponentName result = new ComponentName(component_name, componentPassword);
      return result;
    }


    /// <summary>
    /// This service provides no instance information.
    /// </summary>
    /// <returns> Always null. </returns>
    public override InstanceInformation GetInstanceInformation()
    {
      return null;
    }

    public override void Dispose()
    {
    }
  }

  #region MetadataSecure class.

  /// <summary>
  /// Secure delegator for <see cref="MetadataImpl"/> service component.
  /// By default, the impl-wrapper is non-thread safe. This implement class will ensure thread-safe and prime
  /// for security enforcement by forced the Credential argument to be present.
  ///
  /// Design: This class acts as a safe object for client programs to use.
  /// To use non-safe object, developers MUST explicitly include TrackIt.Core.Metadata.MetadataImpl namespace
  /// to indicate they are knowingly allowing use of a lower level object.
  /// </summary>
  [DebuggerNonUserCode()]
  sealed internal class MetadataSecure : IMetadataSecureDelegator, IDisposable
  {
    /// <summary>
    /// The implementation component that this class is delegating to.
    /// </summary>
    private MetadataImpl impl;

    /// <summary>
    /// Constructs the delegator object.
    /// </summary>
    /// <param name="impl"> The assumed concrete implementation class. </param>
    internal MetadataSecure(MetadataImpl impl)
    {
      this.impl = impl;
    }

    /// <summary>
    /// Gets metadata based on the given metadata ID.
    /// If an invalid metadata ID is given an empty metadata value
    /// is returned.  
    /// </summary>
    /// <param name="metadataId"></param>
    /// <returns></returns>
    [DebuggerNonUserCode()]
    public TrackIt.Core.BOM.Metadata.Metadata GetMetadata(SecurityCredentials credentials, int metadataId)
    {
      // Credentials are bound to this thread only for the call and are removed in finally even
      // when the call throws.
      try
      {
        this.impl.SetClientCredentialsInContext(credentials);
        return this.impl.GetMetadata(metadataId);
      }
      finally
      {
        this.impl.RemoveClientCredentialsFromContext();
      }
    }

    /// <summary>
    /// Determines whether the metadata cache has a valid entry for the
    /// given ID.
    /// </summary>
    /// <param name="metadataId"></param>
    /// <returns></returns>
    [DebuggerNonUserCode()]
    public bool IsValidMetadataId(SecurityCredentials credentials, int metadataId)
    {
      try
      {
        this.impl.SetClientCredentialsInContext(credentials);
        return this.impl.IsValidMetadataId(metadataId);
      }
      finally
      {
        this.impl.RemoveClientCredentialsFromContext();
      }
    }

    /// <summary>
    /// Sends this service's metadata to the server.
    /// </summary>
    [DebuggerNonUserCode()]
    public void Persist(SecurityCredentials credentials, DBSession dbSession)
    {
      try
      {
        this.impl.SetClientCredentialsInContext(credentials);
        this.impl.Persist(dbSession);
      }
      finally
      {
        this.impl.RemoveClientCredentialsFromContext();
      }
    }

    /// <summary>
    /// Sends this service's metadata to the server.
    /// </summary>
    [DebuggerNonUserCode()]
    public void Persist(SecurityCredentials credentials, DBSession dbSession, TrackIt.Core.BOM.Metadata.Metadata metadata)
    {
      try
      {
        this.impl.SetClientCredentialsInContext(credentials);
        this.impl.Persist(dbSession, metadata);
      }
      finally
      {
        this.impl.RemoveClientCredentialsFromContext();
      }
    }

    /// <summary>
    /// </summary>
    /// <returns></returns>
    [DebuggerNonUserCode()]
    public int GetMetadataVersion(SecurityCredentials credentials)
    {
      try
      {
        this.impl.SetClientCredentialsInContext(credentials);
        return this.impl.GetMetadataVersion();
      }
      finally
      {
        this.impl.RemoveClientCredentialsFromContext();
      }
    }

    /// <summary>
    /// </summary>
    /// <returns></returns>
    [DebuggerNonUserCode()]
    public TrackIt.Core.BOM.Metadata.Metadata GetMetadataFromDatabase(SecurityCredentials credentials, TrackIt.Core.DataAccess.DBSession session, object id)
    {
      try
      {
        this.impl.SetClientCredentialsInContext(credentials);
        return this.impl.GetMetadataFromDatabase(session, id);
      }
      finally
      {
        this.impl.RemoveClientCredentialsFromContext();
      }
    }

    /// <summary>
    /// No security enforcement.
    /// </summary>
    public InstanceInformation GetInstanceInformation()
    {
      return this.impl.GetInstanceInformation();
    }

    /// <summary>
    /// No security enforcement.
    /// </summary>
    public void Dispose()
    {
      if (this.impl != null)
      {
        // Only a MultipleInstance impl is told to dispose. The reference is cleared either way, so
        // later OnReinit, OnRegister and OnRelease do nothing.
        if (this.impl.CreationStrategyType == InstanceCreationStrategyType.MultipleInstance)
        {
          this.impl.OnDispose();
        }

        impl = null;
      }
    }

    /// <summary>
    /// No-op.
    /// </summary>
    public void OnInit(object initData) { }

    /// <summary>
    /// Delegates to the implementation.
    /// </summary>
    public void OnReinit(object initData)
    {
      if (this.impl != null)
      {
        this.impl.OnReinit(initData);
      }
    }

    /// <summary>
    /// Delegates to the implementation.
    /// </summary>
    public void OnRegister()
    {
      if (this.impl != null)
      {
        this.impl.OnRegister();
      }
    }

    /// <summary>
    /// Disposes this delegator.
    /// </summary>
    public void OnDispose()
    {
      this.Dispose();
    }

    /// <summary>
    /// Delegates to the implementation.
    /// </summary>
    public void OnRelease()
    {
      if (this.impl != null)
      {
        this.impl.OnRelease();
      }
    }
  }
  #endregion
}

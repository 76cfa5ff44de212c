#region Using Directives

using System;

using TrackIt.Core.BOM.Metadata;
using TrackIt.Core.Configuration;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Framework.Component;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Common;
using TrackIt.Utility.Common.Logging;

#endregion

namespace TrackIt.Core.Metadata.MetadataImpl
{
    #region Metadata
    /// <summary>
    /// The debugger steps over this wrapper.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public sealed class MetadataLocal : Metadata
    {
        #region Private Data Members

        // Helpers to prevent locking just for logging
        private static bool _logOnDisposeError = true;
        /// <summary>
        /// Both flags are static: an error is logged once, and again only after a call has
        /// succeeded and set the flag back to true.
        /// </summary>
        private static bool _logOnReleaseError = true;

        // Common Static Data
        private static object ObjectLock = new Object();

        /// <summary>
        /// Static, so every wrapper shares these.
        /// </summary>
        private static string ImplementationClassName;

        private static InstanceInformation InstanceInfo;

        // CreationStrategy will always be set unless the user implements their 
        // own MetadataImplInstanceCreationStrategy, rebuilds the component, and misconfigures it.
        private static IInstanceCreationStrategy CreationStrategy;

        // Prevents calling the InstanceCreationStrategy twice if the first call results in a different exception than the second call.
        private static bool IsCreationStrategyInitialized = false;

        // Common Private Data
        private bool _disposed = false;

        // Private security credentials used to authenticate the calling user.
        private SecurityCredentials _credentials = null;

        // You can have any number of Interceptor classes, but only one is active at a time.
        private MetadataInterceptor _interceptor;

        // We DO provide servers control over Local observers.
        private AbstractMetadataObserver _observer;

        /// <summary>
        /// A string representing the version of the component implementation assembly.
        /// </summary>
        private string _implementationAssemblyVersion;

        #endregion Private Data Members

        #region Metadata Members

        public override AbstractMetadataObserver Observer
        {
            get
            {
                return _observer;
            }
            set
            {
                _observer = value;
            }
        }

        public override string Host
        {
            get { return Environment.MachineName; }
            // The value is ignored: a local component always reports this machine.
            set { }
        }

        public override int Port
        {
            get { return -1; }
            // The value is ignored: a local component always reports port -1.
            set { }
        }

        /// <summary>
        /// Gets information about the current logical implementation instance.
        /// </summary>
        /// <returns>
        /// An <see cref="InstanceInformation"/> that represents information about the current logical implementation instance.
        /// </returns>
        public override InstanceInformation GetInstanceInformation()
        {
            if (InstanceInfo == null)
            {
                // Built once, outside the lock, from the first wrapper to ask; every later wrapper
                // gets that same object.
                InstanceInfo = new InstanceInformation("N/A", "Metadata", "Component", "N/A", "localhost", "N/A", "N/A", ImplementationClassName, ComponentInstanceType.Local.ToString(), ImplementationAssemblyVersion);
            }

            return InstanceInfo;
        }

        /// <summary>
        /// A string representing the version of the component implementation assembly.
        /// </summary>
        private string ImplementationAssemblyVersion
        {
            get
            {
                if (_implementationAssemblyVersion == null)
                {
                    // Computed once per wrapper.
                    _implementationAssemblyVersion = SystemUtility.GetAssemblyVersionAsString(this);
                }

                return _implementationAssemblyVersion;
            }
        }

        #endregion Metadata Members

        #region TrackIt Members

        public MetadataLocal()
        {
        }

        ///<summary>
        ///Finalizer for MetadataLocal.
        ///</summary>
        ~MetadataLocal()
        {
            // Runs only when Dispose was not called, since Dispose suppresses finalization.
            Dispose(false);
        }

        #endregion TrackIt Members

        #region Metadata Service Methods

        public override TrackIt.Core.BOM.Metadata.Metadata GetMetadata(int metadataId)
        {
            TrackIt.Core.BOM.Metadata.Metadata result;

            try
            {
                // Every service method follows this pattern: Pre observer call, the interceptor,
                // then Post and TraceOut. If the interceptor throws, Post and TraceOut are
                // skipped.
                Stopwatch timer = Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreGetMetadata(metadataId);
                }

                // _interceptor is null before OnInit and after OnDispose; the error that follows
                // is wrapped in MetadataException.
                result = _interceptor.GetMetadata(metadataId);

                if (Observer != null)
                {
                    Observer.PostGetMetadata(metadataId);
                }

                Log.TraceOut(ServiceLoggingCategory, timer);
            }
            catch (BaseException)
            {
                // A BaseException passes through as it is; any other exception is wrapped in
                // MetadataException.
                throw;
            }
            catch (Exception ex)
            {
                throw new MetadataException(ex);
            }

            return result;
        }

        public override bool IsValidMetadataId(int metadataId)
        {
            bool result;

            try
            {
                Stopwatch timer = Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreIsValidMetadataId(metadataId);
                }

                result = _interceptor.IsValidMetadataId(metadataId);

                if (Observer != null)
                {
                    Observer.PostIsValidMetadataId(metadataId);
                }

                Log.TraceOut(ServiceLoggingCategory, timer);
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new MetadataException(ex);
            }

            return result;
        }

        public override void Persist(DBSession dbSession)
        {
            try
            {
                Stopwatch timer = Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PrePersist(dbSession);
                }

                _interceptor.Persist(dbSession);

                if (Observer != null)
                {
                    Observer.PostPersist(dbSession);
                }

                Log.TraceOut(ServiceLoggingCategory, timer);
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

        public override void Persist(DBSession dbSession, TrackIt.Core.BOM.Metadata.Metadata metadata)
        {
            try
            {
                Stopwatch timer = Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PrePersist(dbSession, metadata);
                }

                _interceptor.Persist(dbSession, metadata);

                if (Observer != null)
                {
                    Observer.PostPersist(dbSession, metadata);
                }

                Log.TraceOut(ServiceLoggingCategory, timer);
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

        public override int GetMetadataVersion()
        {
            int result;

            try
            {
                Stopwatch timer = Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreGetMetadataVersion();
                }

                result = _interceptor.GetMetadataVersion();

                if (Observer != null)
                {
                    Observer.PostGetMetadataVersion();
                }

                Log.TraceOut(ServiceLoggingCategory, timer);
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new MetadataException(ex);
            }

            return result;
        }

        public override TrackIt.Core.BOM.Metadata.Metadata GetMetadataFromDatabase(DBSession session, object id)
        {
            TrackIt.Core.BOM.Metadata.Metadata result;

            try
            {
                Stopwatch timer = Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreGetMetadataFromDatabase(session, id);
                }

                result = _interceptor.GetMetadataFromDatabase(session, id);

                if (Observer != null)
                {
                    Observer.PostGetMetadataFromDatabase(session, id);
                }

                Log.TraceOut(ServiceLoggingCategory, timer);
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new MetadataException(ex);
            }

            return result;
        }

        #endregion

        #region IAppComponent Members
        /// <summary>
        /// Releases the resources used by the component.
        /// </summary>
        public override void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposeManagedResources)
        {
            // _disposed makes repeated Dispose calls run OnDispose only once.
            if (!_disposed)
            {
                OnDispose();
                _disposed = true;
            }
        }

        public override void OnInit(Object initData)
        {
            // The cast is outside the try, so initData of another type surfaces as
            // InvalidCastException, not MetadataException.
            _credentials = (SecurityCredentials)initData;

            // initialize the interceptor
            try
            {
                InitializeInterceptorInstance();
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Every failure to initialize, other than a BaseException, carries
                // ComponentInitializationError.
                throw new MetadataException(ex, ErrorCode.ComponentInitializationError, typeof(MetadataLocal).Name);
            }
        }

        public override void OnReinit(Object initData)
        {
            // Only a singleton implementation is reinitialized, since all wrappers share it; with
            // any other strategy this does nothing.
            if (IsCreationStrategyInitialized == true && CreationStrategy is SingletonInstanceCreationStrategy)
            {
                lock (ObjectLock)
                {
                    MetadataImpl impl = ((MetadataImpl)CreationStrategy.GetInstance(ImplementationClassName));
                    // Uses the credentials given at OnInit; initData is not used.
                    impl.OnReinit(_credentials);
                }
            }
        }

        private void InitializeInterceptorInstance()
        {
            // get instance of the concrete implementation
            MetadataImpl impl = GetImplementationInstance();

            // The secure proxy restricts access to certain methods based on the role, which was decided
            // at client login time.
            IMetadataSecureDelegator secureDelegator = new MetadataSecure(impl);

            // Interceptor goes between client and secure proxy.
            _interceptor = InterceptorHelper.GetInterceptorInstance();
            _interceptor.OnInit(_credentials);
            _interceptor.SecureDelegator = secureDelegator;
        }

        private MetadataImpl GetImplementationInstance()
        {
            MetadataImpl impl = null;
            InstanceCreationStrategyType strategyType = InstanceCreationStrategyType.Undefined;

            // use lazy loading to create the correct impl object
            if (!IsCreationStrategyInitialized)
            {
                lock (ObjectLock)
                {
                    // Checked again under the lock so only one thread builds the strategy. An
                    // exception before the flag is set leaves it false, so the next call runs all
                    // of this again.
                    if (!IsCreationStrategyInitialized)
                    {
                        // Two-stage instantiation of instance creation strategy:
                        // 1. get strategy type from DeploymentSpec
                        ImplementationClassName = ConfigurationManager.DeploymentSpec.ImplementationClass;
                        strategyType = ConfigurationManager.DeploymentSpec.InstanceCreationStrategy;

                        // 2. use type to pull the class name from the CreationStrategyConfiguration section
                        ConfigurationSection frameworkConfig = RampComponentConfiguration.GetComponentFrameworkConfigurationSection();

                        // The parameter name is the enum member's name followed by
                        // "InstanceCreationStrategy"; its Class attribute holds the type name.
                        string instanceCreationStrategyClassName = frameworkConfig.GetParameter(Enum.GetName(typeof(InstanceCreationStrategyType), strategyType) + "InstanceCreationStrategy").GetAttribute("Class").Value;

                        // 3. create the correct strategy
                        Type type = System.Type.GetType(instanceCreationStrategyClassName);
                        // Type.GetType returns null for a name it cannot resolve, and
                        // CreateInstance then throws; OnInit wraps that with
                        // ComponentInitializationError.
                        CreationStrategy = (IInstanceCreationStrategy)Activator.CreateInstance(type);

                        // Log creationStrategy after we know it gets set properly
                        Log.Debug(ServiceLoggingCategory, "Using " + CreationStrategy + " to obtain instance of MetadataImpl");
                    }

                    if (CreationStrategy == null)
                    {
                        throw new MetadataException(ErrorCode.ComponentInitializationError, "Metadata Strategy");
                    }

                    // if this is a singleton, make sure it gets initialized here on first call only, because we don't know
                    // what sequence OnInit and GetService may be called
                    if (CreationStrategy is SingletonInstanceCreationStrategy)
                    {
                        // The singleton is initialized only here, once, under the lock, with the
                        // credentials of the first wrapper to arrive.
                        impl = ((MetadataImpl)CreationStrategy.GetInstance(ImplementationClassName));

                        // we need to make sure we do initialization within the lock
                        impl.OnInit(_credentials);
                    }

                    IsCreationStrategyInitialized = true;
                }
            }

            // Reached on every call after the first, and on the first call for strategies other
            // than singleton. A singleton comes back already initialized; only an always-create
            // instance gets OnInit each time.
            if (impl == null)
            {
                impl = ((MetadataImpl)CreationStrategy.GetInstance(ImplementationClassName));

                if (CreationStrategy is AlwaysCreateInstanceCreationStrategy)
                {
                    impl.OnInit(_credentials);
                }
            }

            // Read from the deployment spec on every call.
            impl.CreationStrategyType = ConfigurationManager.DeploymentSpec.InstanceCreationStrategy;
            return impl;
        }

        public override void OnRegister()
        {
            try
            {
                // ObjectLock is static, so registration, reinit, dispose, release and singleton
                // creation never overlap across wrappers.
                lock (ObjectLock)
                {
                    _interceptor.OnRegister();
                }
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

        // Monitor.Enter and Monitor.Exit should not be in a try/catch/finally block, or:
        // "Warning 2 CA1065 : Microsoft.Usage : 'MetadataLocal.OnDispose()' contains a call 
        // to 'Monitor.Exit(object)' that is reachable within an exception clause."

        public override void OnDispose()
        {
            try
            {
                lock (ObjectLock)
                {
                    // Some components may not have call OnInit, so _interceptor can be
                    // null here.
                    if (_interceptor != null)
                        _interceptor.OnDispose();

                    _logOnDisposeError = true;
                }
            }
            catch (Exception ex)
            {
                if (_logOnDisposeError)
                {
                    Log.Warn(ServiceLoggingCategory, "Problems disposing Local Wrapper. Details: " + ex.Message);
                    _logOnDisposeError = false;
                }
            }
            finally
            {
                // Cleared even when the interceptor throws, so later calls on this wrapper fail
                // with MetadataException.
                _interceptor = null;
                Observer = null;
            }
        }

        /// <summary>
        /// Unlike OnDispose, this keeps _interceptor and Observer.
        /// </summary>
        public override void OnRelease()
        {
            try
            {
                lock (ObjectLock)
                {
                    // Some components may not have call OnInit, so _interceptor can be
                    // null here.
                    if (_interceptor != null)
                        _interceptor.OnRelease();
                    
                    _logOnReleaseError = true;
                }
            }
            catch (Exception ex)
            {
                if (_logOnReleaseError)
                {
                    Log.Warn(ServiceLoggingCategory, "Problems releasing Local Wrapper. Details: " + ex.Message);
                    _logOnReleaseError = false;
                }
            }
        }

        #endregion IAppComponent Members
    }

    #endregion Metadata
}

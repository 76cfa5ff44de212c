using System;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Common;

namespace TrackIt.Core.Metadata.MetadataImpl
{
	/// <summary>
	/// Utility class for creating Interceptor objects.
	/// </summary>
	[System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal static class InterceptorHelper
	{
		/// <summary>
		/// Returns a new instance of a MetadataInterceptor based on the configured deployment spec.
		/// </summary>
		public static MetadataInterceptor GetInterceptorInstance()
		{
			MetadataInterceptor interceptor = null;

			// Make sure we have the Type descriptor for the interceptor object.
			if ( _interceptorClassInitialized == false )
			{
				lock ( _interceptorCreationLock )
				{
					// Checked again under the lock, since another thread may have finished
					// resolving the type while this one waited for it.
					if ( _interceptorClassInitialized == false )
					{
						try
						{
							string interceptorClassName = Metadata.ConfigurationManager.DeploymentSpec.InterceptorClass;

							if ( ValueUtility.IsNotEmptyOrNullString(interceptorClassName) )
							{
								_interceptorClassReflectedType = System.Type.GetType(interceptorClassName);
								if ( _interceptorClassReflectedType == null )
								{
									throw new MetadataException(ErrorCode.ComponentInitializationError, "Service Interceptor type: " + interceptorClassName);
								}
							}
						}
						catch ( BaseException )
						{
							throw;
						}
						catch (Exception ex)
						{
							throw new MetadataException(ex, ErrorCode.ComponentInitializationError, "Service Interceptor");
						}

						// Set only after the type resolved without error, so a failed attempt
						// leaves it false and the next call retries the lookup.
						_interceptorClassInitialized = true;
					}
				}
			}

			// Instantiate the interceptor object,then register if configured
			if ( _interceptorClassReflectedType != null )
			{
				// A new object is created on every call; only the Type is cached.
				interceptor = (MetadataInterceptor) Activator.CreateInstance(_interceptorClassReflectedType);
			}
			else
			{
				// No interceptor class is configured, so the base interceptor is used.
				interceptor = new MetadataInterceptor();
			}

			return interceptor;
		}

		//
		// Data Members
		//
		private static object _interceptorCreationLock = new Object();
		private static Type _interceptorClassReflectedType = null;
		private static bool _interceptorClassInitialized = false;
	}
}

using System;
using System.Data;
using System.IO;

using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Metadata.MetadataImpl;

using Xunit;

// The tests share one database and the one service instance of the process: they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TrackIt.Tests
{
  internal static class TestSupport
  {
    /// <summary>
    /// The second argument is the only difference between the two, and Client is the one Persist
    /// refuses.
    /// </summary>
    public static readonly SecurityCredentials Client = new SecurityCredentials("client", false);
    public static readonly SecurityCredentials Administrator = new SecurityCredentials("admin", true);

    /// <summary>
    /// The service as a host starts it.
    /// </summary>
    public static MetadataLocal Start(SecurityCredentials credentials)
    {
      MetadataLocal service = new MetadataLocal();
      service.OnInit(credentials);
      return service;
    }

    /// <summary>
    /// The field as GetMetadataFromDatabase reads it on the session, which then remembers it.
    /// </summary>
    public static TrackIt.Core.BOM.Metadata.Metadata Retrieve(MetadataLocal service, DBSession session, int metadataId)
    {
      using (session.Connect())
      {
        // The field is read before the using block disposes the connection.
        return service.GetMetadataFromDatabase(session, metadataId);
      }
    }

    public static string OutputFile(string name)
    {
      // The service writes its file cache next to the test assembly, so the tests read it from
      // here.
      return Path.Combine(AppContext.BaseDirectory, name);
    }

    /// <summary>
    /// Runs SQL on the database of TrackIt.config, outside the service.
    /// </summary>
    public static void Execute(string sql)
    {
      // Disposing the connection closes it, even when the command throws.
      using (IDbConnection connection = DataAccessFactory.GetInstance().GetConnection(DataAccess.ConfigurationManager.ConnectionInformationConfiguration.Default.ConnectionString))
      {
        connection.Open();
        using (IDbCommand command = connection.CreateCommand())
        {
          command.CommandText = sql;
          command.ExecuteNonQuery();
        }
      }
    }
  }
}

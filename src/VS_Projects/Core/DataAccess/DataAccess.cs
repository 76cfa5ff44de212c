using System;
using System.Data;

using Npgsql;

using TrackIt.Core.Configuration;

namespace TrackIt.Core.DataAccess
{
  public static class DataAccessFactory
  {
    public static DataAccess GetInstance()
    {
      return new DataAccess();
    }
  }

  /// <summary>
  /// The DataAccess service: connections to TrackIt's PostgreSQL database, and queries on a session.
  /// </summary>
  public class DataAccess : IDisposable
  {
    /// <summary>
    /// The DataAccess section of TrackIt.config.
    /// </summary>
    public static class ConfigurationManager
    {
      public static class ConnectionInformationConfiguration
      {
        public static class Default
        {
          public static string ConnectionString
          {
            get
            {
              using (Configuration.Configuration configuration = ConfigurationFactory.GetInstance())
              {
                ConfigurationSection section = configuration.GetRootSection(ConfigurationLocatorFactory.GetSystemConfigurationLocator("DataAccess"));
                return section.GetParameter("Default").GetAttribute("ConnectionString").Value;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// A new, unopened connection.
    /// </summary>
    public IDbConnection GetConnection(string connectionSpec)
    {
      return new NpgsqlConnection(connectionSpec);
    }

    /// <summary>
    /// Runs the query on the session's connection into a DataSet holding one table of the given name.
    /// </summary>
    public DataSet ExecuteSQLQueryAsDataSet(DBSession session, string sql, string tableName, bool caseSensitive)
    {
      DataSet dataSet = new DataSet();
      dataSet.CaseSensitive = caseSensitive;

      using (IDbCommand command = session.CreateCommand(sql))
      using (IDataReader reader = command.ExecuteReader())
      {
        dataSet.Tables.Add(tableName).Load(reader);
      }

      return dataSet;
    }

    /// <summary>
    /// The service holds no resources.
    /// </summary>
    public void Dispose()
    {
    }
  }
}

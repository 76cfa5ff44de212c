using System;
using System.Collections.Generic;
using System.Data;

using TrackIt.Core.Credential;

namespace TrackIt.Core.DataAccess
{
  /// <summary>
  /// A unit of work on the database: it remembers each object that a DAO read through it,
  /// and <see cref="SaveChanges"/> writes them back in one transaction.
  /// </summary>
  public class DBSession : IDisposable
  {
    private IDbConnection _connection;
    private IDbTransaction _transaction;
    private List<Action> _changes = new List<Action>();

    private DBSession(SecurityCredentials credentials)
    {
      this.Credentials = credentials;
    }

    public static DBSession OpenNew(SecurityCredentials credentials)
    {
      return new DBSession(credentials);
    }

    public SecurityCredentials Credentials { get; private set; }

    /// <summary>
    /// Opens a connection, unless one is open.
    /// </summary>
    public DBSession Connect()
    {
      // A connection that exists but is not open is replaced, so a connect that failed can be
      // tried again on the same session.
      if (this._connection == null || this._connection.State != ConnectionState.Open)
      {
        // The DataAccess only hands out the connection and is disposed at once; the session keeps
        // the connection.
        using (DataAccess dataAccess = DataAccessFactory.GetInstance())
        {
          this._connection = dataAccess.GetConnection(DataAccess.ConfigurationManager.ConnectionInformationConfiguration.Default.ConnectionString);
        }

        this._connection.Open();
      }

      return this;
    }

    /// <summary>
    /// Remembers how to write back an object read through this session.
    /// </summary>
    internal void Track(Action save)
    {
      this._changes.Add(save);
    }

    /// <summary>
    /// Writes every remembered object back, in one transaction.
    /// </summary>
    public void SaveChanges()
    {
      // Connect must have run first. Commands made by the saves pick up this transaction through
      // CreateCommand.
      this._transaction = this._connection.BeginTransaction();
      try
      {
        foreach (Action save in this._changes)
        {
          // Saves run in the order objects were tracked; if one throws, Commit is skipped.
          save();
        }

        this._transaction.Commit();
      }
      finally
      {
        this._transaction.Dispose();
        // Cleared so that commands made after SaveChanges run outside any transaction.
        this._transaction = null;
      }
    }

    /// <summary>
    /// A command on the session's connection, in its transaction when one is open;
    /// the values fill the parameters $1, $2, ...
    /// </summary>
    internal IDbCommand CreateCommand(string sql, params object[] values)
    {
      IDbCommand command = this._connection.CreateCommand();
      command.CommandText = sql;
      command.Transaction = this._transaction;

      // Parameters are unnamed and added in order, so the first value fills $1, the second $2.
      foreach (object value in values)
      {
        IDbDataParameter parameter = command.CreateParameter();
        // A null value is sent as database NULL.
        parameter.Value = value ?? DBNull.Value;
        command.Parameters.Add(parameter);
      }

      return command;
    }

    /// <summary>
    /// Closes the connection; the session can connect again.
    /// </summary>
    public void Dispose()
    {
      if (this._connection != null)
      {
        this._connection.Dispose();
        this._connection = null;
      }
    }

    /// <summary>
    /// Ends the session: closes the connection and forgets what it remembered.
    /// </summary>
    public void Close()
    {
      this.Dispose();
      // Dispose keeps the tracked saves so a reconnected session can still write them; only Close
      // forgets them.
      this._changes.Clear();
    }
  }
}

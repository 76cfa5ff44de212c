/*
 * Maps UIMetadata rows and their UIMetadataValidation rows onto Metadata objects and writes them
 * back, with commands built by a DBSession using $n positional parameters. Find runs two queries:
 * one for the metadata rows that match a condition, then one for every validation row, attaching
 * each row to the selected metadata of its ID. Retrieve hands the session a callback that runs
 * Save on the returned object. Save updates the row, deletes its validations and inserts the
 * current list again.
 */
using System;
using System.Collections.Generic;
using System.Data;

using TrackIt.Core.BOM.Metadata;
using TrackIt.Core.DataAccess;

namespace TrackIt.Core.DAO.Metadata
{
  /// <summary>
  /// Reads and writes UIMetadata rows with their UIMetadataValidation rows.
  /// </summary>
  public class MetadataDAO
  {
    /// <summary>
    /// The text ends in "where " so that Find appends a condition and an ordering; for example,
    /// "MaintainInCache" gives "... where MaintainInCache order by UIMetadataId".
    /// </summary>
    private const string SelectMetadataSQL = "select UIMetadataId, AccessibleNameKey, AccessibleDefaultActionDescriptionKey, LabelKey, HelpKey, "
      + "TooltipKey, MaskKey, DefaultValue, MaxFieldLength, MaintainInCache, MaxFieldCapacity, ValidationDataType from UIMetadata where ";
    /// <summary>
    /// Has no condition, so it reads every validation row; ordering by ID and then by type fixes
    /// the order of each metadata's Validations list.
    /// </summary>
    private const string SelectValidationSQL = "select UIMetadataId, ValidationType, Value from UIMetadataValidation order by UIMetadataId, ValidationType";
    /// <summary>
    /// $1 is the ID and $2 to $12 follow the order of the values that Save passes after it.
    /// </summary>
    private const string UpdateMetadataSQL = "update UIMetadata set AccessibleNameKey = $2, AccessibleDefaultActionDescriptionKey = $3, LabelKey = $4, "
      + "HelpKey = $5, TooltipKey = $6, MaskKey = $7, DefaultValue = $8, MaxFieldLength = $9, MaintainInCache = $10, MaxFieldCapacity = $11, "
      + "ValidationDataType = $12 where UIMetadataId = $1";
    private const string DeleteValidationSQL = "delete from UIMetadataValidation where UIMetadataId = $1";
    private const string InsertValidationSQL = "insert into UIMetadataValidation (UIMetadataId, ValidationType, Value) values ($1, $2, $3)";

    /// <summary>
    /// Created once, when the type is first used; the class has no instance fields, so every caller
    /// can share this instance.
    /// </summary>
    private static MetadataDAO _instance = new MetadataDAO();

    public static MetadataDAO Instance()
    {
      return _instance;
    }

    /// <summary>
    /// Every metadata maintained in cache, with its validations.
    /// </summary>
    public MetadataCollection FindAllMaintainedInCache(DBSession session)
    {
      // The bare boolean column is the whole condition, so only rows with MaintainInCache true are
      // returned.
      return this.Find(session, "MaintainInCache");
    }

    /// <summary>
    /// The metadata of the given ID, or null; the session remembers it, and its SaveChanges writes it back.
    /// </summary>
    public TrackIt.Core.BOM.Metadata.Metadata Retrieve(DBSession session, object id)
    {
      // Convert.ToInt32 accepts a boxed int or a numeric string such as "42", and throws when the
      // value cannot be converted.
      MetadataCollection found = this.Find(session, "UIMetadataId = $1", Convert.ToInt32(id));
      if (found.Count == 0)
      {
        return null;
      }

      // Rows are ordered by ID, so with more than one match this takes the one that comes first.
      TrackIt.Core.BOM.Metadata.Metadata metadata = found[0];
      // The lambda captures this object, so whatever changes the caller makes to it later are what
      // Save writes.
      session.Track(() => this.Save(session, metadata));
      return metadata;
    }

    private MetadataCollection Find(DBSession session, string condition, params object[] values)
    {
      MetadataCollection result = new MetadataCollection();
      // Lets the validation query find each selected metadata by its ID without searching the
      // result list.
      Dictionary<int, TrackIt.Core.BOM.Metadata.Metadata> byId = new Dictionary<int, TrackIt.Core.BOM.Metadata.Metadata>();

      using (IDbCommand command = session.CreateCommand(SelectMetadataSQL + condition + " order by UIMetadataId", values))
      using (IDataReader reader = command.ExecuteReader())
      {
        while (reader.Read())
        {
          // The indexes follow the column order of SelectMetadataSQL. NULL columns become null
          // through NullIfDBNull. The data type is stored as its enum name, such as "Integer", and
          // Enum.Parse throws on any other text.
          TrackIt.Core.BOM.Metadata.Metadata metadata = new TrackIt.Core.BOM.Metadata.Metadata(
            reader.GetInt32(0), NullIfDBNull(reader, 1) as string, NullIfDBNull(reader, 2) as string, NullIfDBNull(reader, 3) as string,
            NullIfDBNull(reader, 4) as string, NullIfDBNull(reader, 5) as string, NullIfDBNull(reader, 6) as string, NullIfDBNull(reader, 7) as string,
            NullIfDBNull(reader, 8) as int?, reader.GetBoolean(9), NullIfDBNull(reader, 10) as int?,
            (ValidationDataType)Enum.Parse(typeof(ValidationDataType), reader.GetString(11)));
          result.Add(metadata);
          byId[metadata.Id] = metadata;
        }
      }

      using (IDbCommand command = session.CreateCommand(SelectValidationSQL))
      using (IDataReader reader = command.ExecuteReader())
      {
        while (reader.Read())
        {
          TrackIt.Core.BOM.Metadata.Metadata metadata;
          // Skips validation rows whose ID was not selected; for example, under
          // FindAllMaintainedInCache, the rules of fields that are not cached are dropped.
          if (byId.TryGetValue(reader.GetInt32(0), out metadata))
          {
            metadata.Validations.Add(new Validation(metadata, reader.GetString(1), NullIfDBNull(reader, 2) as string));
          }
        }
      }

      return result;
    }

    private void Save(DBSession session, TrackIt.Core.BOM.Metadata.Metadata metadata)
    {
      // The data type is written by its enum name, so that Find can parse it back.
      Execute(session, UpdateMetadataSQL, metadata.Id, metadata.AccessibleNameKey, metadata.AccessibleDefaultActionDescriptionKey,
        metadata.LabelKey, metadata.HelpKey, metadata.TooltipKey, metadata.MaskKey, metadata.DefaultValue, metadata.MaxFieldLength,
        metadata.MaintainInCache, metadata.MaxFieldCapacity, metadata.ValidationDataType.ToString());
      // The delete comes before the inserts so that the stored rules become exactly the current
      // list; rules removed from the object disappear, and re-inserted ones are not deleted again.
      Execute(session, DeleteValidationSQL, metadata.Id);

      foreach (Validation validation in metadata.Validations)
      {
        Execute(session, InsertValidationSQL, metadata.Id, validation.ValidationType, validation.Value);
      }
    }

    private static void Execute(DBSession session, string sql, params object[] values)
    {
      using (IDbCommand command = session.CreateCommand(sql, values))
      {
        command.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// Returns null for a database NULL and the boxed column value otherwise, so that the callers'
    /// "as" casts yield null.
    /// </summary>
    private static object NullIfDBNull(IDataReader reader, int index)
    {
      return reader.IsDBNull(index) ? null : reader.GetValue(index);
    }
  }
}

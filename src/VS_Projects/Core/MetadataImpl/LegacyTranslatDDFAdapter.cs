/*
 * Keeps the TranslatTXT and TrackItDDF configuration sections in step with the rows of the
 * vLegacyTranslatDDFValidation view. The constructor reads the view once and caches the distinct
 * UI field IDs it contains. PersistLegacyValuesIfNeeded checks an ID against that cache and, on a
 * hit, runs a full refresh. The refresh loads both sections into adapter objects, overwrites their
 * entries from the current view rows, and serializes both adapters back into their sections.
 * LoadLegacyValues must run before MergeMetadataValues, which uses the adapter fields it assigns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

using TrackIt.Core.Configuration;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Common;
using TrackIt.Utility.Common.Logging;
using TrackIt.Core.BOM.Metadata;

namespace TrackIt.Core.Metadata.MetadataImpl
{
  public class LegacyTranslatDDFAdapter
  {
    /// <summary>
    /// These keys are handed to ConfigurationLocatorFactory to find the two system configuration
    /// sections that are read and rewritten here.
    /// </summary>
    private const string _translatLocatorKey = "TranslatTXT";
    private const string _ddfLocatorKey = "TrackItDDF";

    private const string COLUMN_UIFIELDID = "UIFieldID";
    private const string COLUMN_COLUMNNAME = "ColumnName";
    private const string COLUMN_DEFAULT_VALUE = "DefaultValue";
    private const string COLUMN_MAX_FIELD_CAPACITY = "MaxFieldCapacity";
    private const string COLUMN_MAX_FIELD_LENGTH = "MaxFieldLength";
    private const string COLUMN_RANGE_MIN = "RangeMin";
    private const string COLUMN_RANGE_MAX = "RangeMax";
    private const string COLUMN_REQUIRED = "Required";
    private const string COLUMN_LANG = "Translation";
    private const string COLUMN_LANG_ID = "LangID";
    private const string COLUMN_LANG_EN = "en";
    private const string COLUMN_LANG_FR = "fr";
    private const string COLUMN_LANG_PT = "pt";
    private const string COLUMN_LANG_DE = "de";
    private const string COLUMN_LANG_ES = "es";
    private const string COLUMN_LANG_CUSTOM = "CustomLanguage1Value";
    /// <summary>
    /// A DDF entry is marked required only when the Required column is exactly 1; 0 or any other
    /// number gives false.
    /// </summary>
    private const int REQUIRED_TRUE = 1;

    private const string LANGTYPE_EN = "en-US";
    private const string LANGTYPE_FR = "fr-FR";
    private const string LANGTYPE_PT = "pt-BR";
    private const string LANGTYPE_DE = "de-DE";
    private const string LANGTYPE_ES = "es-ES";
    /// <summary>
    /// Unlike the culture-name constants, this is an int, so it goes to a separate setTranslation
    /// overload.
    /// </summary>
    private const int LANGTYPE_CUSTOM = 6;

    private const string TABLE_LEGACY_VALIDATION = "vLegacyTranslatDDFValidation";
    /// <summary>
    /// Formatted with the view name, this gives the query that is run; the view name also becomes
    /// the DataSet table name that both readers look up.
    /// </summary>
    private const string SQL_LEGACY_VALIDATION = "select * from {0}";

    private const string DDF_TYPE_STRING = "STRING";

    private const string ERR_NOT_AUTHORIZED = "You must have administrator access to write to the translation and DDF files.";

    private ConfigurationLocator _translatLocator;
    private ConfigurationLocator _ddfLocator;

    private LegacyTrackitDDFAdapter _trackitDDF;
    private LegacyTranslatTXTAdapter _translatTXT;

    /// <summary>
    /// Holds the distinct UI field IDs from the view. It is filled only by the constructor, so IDs
    /// added to the view later are not seen by IsLegacyPersistNeeded.
    /// </summary>
    private List<int> _legacyMetadataIDs;

    public LegacyTranslatDDFAdapter(SecurityCredentials creds)
    {
      // Obtain the locators.
      _translatLocator = ConfigurationLocatorFactory.GetSystemConfigurationLocator(_translatLocatorKey);
      _ddfLocator = ConfigurationLocatorFactory.GetSystemConfigurationLocator(_ddfLocatorKey);

      // The constructor opens its own database session, so creating the adapter needs valid
      // credentials and a reachable database.
      LoadMetadataIDCache(creds);
    }

    private void LoadMetadataIDCache(SecurityCredentials creds)
    {
      DBSession dbSession = DBSession.OpenNew(creds);

      try
      {
        using (dbSession = dbSession.Connect())
        {
          LoadMetadataIDCache(GetLegacyMetadataDataset(dbSession));
        }
      }
      finally
      {
        dbSession.Close();
      }
    }

    private void LoadMetadataIDCache(DataSet dataset)
    {
      _legacyMetadataIDs = new List<int>();
      DataTable dt = dataset.Tables[TABLE_LEGACY_VALIDATION];

      using (DataTableReader reader = dt.CreateDataReader())
      {
        int id = -1;

        while (reader.Read())
        {
          // Convert.ToInt32 throws on DBNull, so every view row must carry a UIFieldID.
          id = Convert.ToInt32(reader[COLUMN_UIFIELDID]);

          // Rows can repeat an ID, and this check keeps the list distinct. Each check scans the
          // whole list.
          if (!_legacyMetadataIDs.Contains(id))
          {
            _legacyMetadataIDs.Add(id);
          }
        }
      }
    }

    public bool IsLegacyPersistNeeded(int iMetadataID)
    {
      // Answers from the cached list alone, with no database or file access.
      return _legacyMetadataIDs.Contains(iMetadataID);
    }

    /// <summary>
    /// The order matters: loading creates the two adapters, merging edits them, and persisting
    /// writes them back.
    /// </summary>
    public void PersistLegacyValues(SecurityCredentials secCreds)
    {
      LoadLegacyValues();
      MergeMetadataValues(secCreds);
      PersistConfigurationData();
    }

    private void PersistConfigurationData()
    {
      using (Configuration.Configuration configSvc = ConfigurationFactory.GetInstance())
      {
        // Each file is written as a new section rooted at "/", whose content is the adapter's full
        // serialized output.
        ConfigurationSection configSection = new ConfigurationSection(string.Empty, "/", null);
        ConfigurationData configData = new ConfigurationData(configSection);
        MemoryStream translatStream = new MemoryStream();

        _translatTXT.SaveStream(translatStream);
        // The stream is rewound after SaveStream so that Read copies from the start. For example,
        // a 2,000-byte save gives a 2,000-byte content array.
        translatStream.Position = 0;
        configData.Content = new byte[translatStream.Length];

        translatStream.Read(configData.Content, 0, configData.Content.Length);

        // Persist the translat.txt updates.
        configSection.ConfigurationData = configData;
        // The translation section is stored before the DDF content is serialized, so a failure
        // while saving the DDF leaves the new translation section in place.
        configSvc.SetSection(_translatLocator, configSection);

        // Now update the configuration section for the .ddf.
        configSection = new ConfigurationSection(string.Empty, "/", null);
        configData = new ConfigurationData(configSection);
        MemoryStream trackItDDFStream = new MemoryStream();

        _trackitDDF.SaveStream(trackItDDFStream);

        trackItDDFStream.Position = 0;
        configData.Content = new byte[trackItDDFStream.Length];
        
        trackItDDFStream.Read(configData.Content, 0, configData.Content.Length);

        configSection.ConfigurationData = configData;
        configSvc.SetSection(_ddfLocator, configSection);
      }
    }

    /// <summary>
    /// Turns both null and DBNull into an empty string, so nullable view columns can be written
    /// into entries without further checks.
    /// </summary>
    private string EmptyIfNull(object oValue)
    {
      if (oValue == null || oValue is DBNull)
      {
        return string.Empty;
      }
      else
      {
        return oValue.ToString();
      }
    }

    private void MergeMetadataValues(SecurityCredentials secCreds)
    {
      DBSession dbSession = DBSession.OpenNew(secCreds);

      try
      {
        using (dbSession = dbSession.Connect())
        {
          // Get all of the defaults.
          DataSet ds = GetLegacyMetadataDataset(dbSession);
          DataTable dt = ds.Tables[TABLE_LEGACY_VALIDATION];
          using (DataTableReader reader = dt.CreateDataReader())
          {
            if (reader.HasRows)
            {
              while (reader.Read())
              {
                int iUIFieldID = Convert.ToInt32(reader[COLUMN_UIFIELDID]);
                // The cast throws if ColumnName is DBNull. The column name is the key for both the
                // DDF entry lookup and the translations.
                string columnName = (string)reader[COLUMN_COLUMNNAME];
                DDFEntry ddfEntry = _trackitDDF.getDDFEntry(columnName);

                if (ddfEntry != null)
                {
                  ddfEntry.Defaultvalue = EmptyIfNull(reader[COLUMN_DEFAULT_VALUE]);

                  // Check type first.
                  string sType = ddfEntry.DDFtype;

                  // STRING fields keep their length limit in MaxVal and clear MinVal. For example,
                  // MaxFieldLength 50 gives MinVal "" and MaxVal "50". Every other type takes
                  // RangeMin and RangeMax instead.
                  if (sType == DDF_TYPE_STRING)
                  {
                    ddfEntry.MaxVal = EmptyIfNull(reader[COLUMN_MAX_FIELD_LENGTH]);
                    ddfEntry.MinVal = string.Empty;
                  }
                  else
                  {
                    ddfEntry.MinVal = EmptyIfNull(reader[COLUMN_RANGE_MIN]);
                    ddfEntry.MaxVal = EmptyIfNull(reader[COLUMN_RANGE_MAX]);
                  }

                  // Convert.ToInt32 throws on DBNull, so every matched row needs a Required value.
                  ddfEntry.Required = (Convert.ToInt32(reader[COLUMN_REQUIRED]) == REQUIRED_TRUE);

                  // Update the default value.
                  _trackitDDF.setDDFEntry(ddfEntry);
                }

                // Do this outside the above check, because we still need to update
                // translations for some fields that are not found in the ddf files.
                _translatTXT.setTranslation(columnName, LANGTYPE_EN, EmptyIfNull(reader[COLUMN_LANG_EN]));
                // All five fixed cultures are written for every row, with an empty string where
                // the view column is null.
                _translatTXT.setTranslation(columnName, LANGTYPE_FR, EmptyIfNull(reader[COLUMN_LANG_FR]));
                _translatTXT.setTranslation(columnName, LANGTYPE_PT, EmptyIfNull(reader[COLUMN_LANG_PT]));
                _translatTXT.setTranslation(columnName, LANGTYPE_DE, EmptyIfNull(reader[COLUMN_LANG_DE]));
                _translatTXT.setTranslation(columnName, LANGTYPE_ES, EmptyIfNull(reader[COLUMN_LANG_ES]));

                // Check for custom, its value could have been changed in the client to something else,
                // if it has not been changed then the value will be Undefined for compatibility sake.
                if (reader[COLUMN_LANG_CUSTOM] != null)
                {
                  _translatTXT.setTranslation(columnName, LANGTYPE_CUSTOM, EmptyIfNull(reader[COLUMN_LANG_CUSTOM]));
                }
              }
            }
          }
        }
      }
      finally
      {
        dbSession.Close();
      }
    }

    private DataSet GetLegacyMetadataDataset(DBSession dbSession)
    {
      using (DataAccess.DataAccess dataAccess = DataAccessFactory.GetInstance())
      {
        // The DataSet is a disconnected in-memory copy, so it stays usable after the data access
        // object is disposed.
        DataSet ds = dataAccess.ExecuteSQLQueryAsDataSet(dbSession, string.Format(SQL_LEGACY_VALIDATION, TABLE_LEGACY_VALIDATION), TABLE_LEGACY_VALIDATION, false);
        return ds;
      }
    }

    private void LoadLegacyValues()
    {
      using (Configuration.Configuration configSvc = ConfigurationFactory.GetInstance())
      {
        // Get the translat.txt configuration section.
        ConfigurationSection translatConfigSect = configSvc.GetRootSection(_translatLocator);
        int iSize = translatConfigSect.ConfigurationData.Content.Length;
        MemoryStream translatStream = new MemoryStream();

        // Copies every byte except the last, so 1,000 stored bytes give a 999-byte stream. Empty
        // content would make the count -1, which MemoryStream.Write rejects.
        translatStream.Write(translatConfigSect.ConfigurationData.Content, 0, iSize - 1);
        // Rewinding lets the adapter parse from the first byte.
        translatStream.Position = 0;
        _translatTXT = new LegacyTranslatTXTAdapter(translatStream);

        // And get the trackit.ddf configuration section.
        ConfigurationSection trackItDDFConfigSect = configSvc.GetRootSection(_ddfLocator);
        iSize = trackItDDFConfigSect.ConfigurationData.Content.Length;
        MemoryStream trackItDDFStream = new MemoryStream();

        // Applies the same last-byte trim as the translation content.
        trackItDDFStream.Write(trackItDDFConfigSect.ConfigurationData.Content, 0, iSize - 1);
        trackItDDFStream.Position = 0;
        _trackitDDF = new LegacyTrackitDDFAdapter(trackItDDFStream);
      }
    }

    /// <summary>
    /// Returns whether the refresh ran. IDs missing from the cached list leave both sections
    /// untouched.
    /// </summary>
    public bool PersistLegacyValuesIfNeeded(int iMetadataId, SecurityCredentials secCreds)
    {
      if (this.IsLegacyPersistNeeded(iMetadataId))
      {
        // This rewrites every row of the view, not only the row for iMetadataId.
        PersistLegacyValues(secCreds);
        return true;
      }
      else
      {
        return false;
      }
    }
  }
}

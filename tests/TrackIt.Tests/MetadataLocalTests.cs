/*
 * Tests MetadataLocal against the sample fields of the database. Start gives a service for client
 * or administrator credentials, Retrieve reads a field through a session, and Execute changes the
 * database directly. The tests cover cached reads, the cache and version files, reinitialisation
 * by version, observer notifications and the lifecycle.
 */
using System;
using System.Collections.Generic;
using System.IO;

using TrackIt.Core.BOM.Metadata;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Metadata;
using TrackIt.Core.Metadata.MetadataImpl;

using Metadata = TrackIt.Core.BOM.Metadata.Metadata;

using Xunit;

using static TrackIt.Tests.TestSupport;

namespace TrackIt.Tests
{
  /// <summary>
  /// The read calls and the lifecycle of the service, on the sample fields of schema.sql.
  /// </summary>
  public class MetadataLocalTests
  {
    [Fact]
    public void StartLoadsTheCachedFieldsAndWritesTheFileCache()
    {
      MetadataLocal service = Start(Client);

      Assert.True(service.IsValidMetadataId(3));
      // The cache file holds the label key bounded by '|', and the version file holds the version
      // that the database reports.
      Assert.Contains("|DueDate.Label|", File.ReadAllText(OutputFile("MetadataCache.xml")));
      Assert.Contains("<Version>" + service.GetMetadataVersion() + "</Version>", File.ReadAllText(OutputFile("MetadataVersion.xml")));
    }

    [Fact]
    public void GetMetadataGivesTheCachedFieldOrTheEmptyMetadata()
    {
      MetadataLocal service = Start(Client);

      Metadata metadata = service.GetMetadata(3);
      Assert.Equal("DueDate.Label", metadata.LabelKey);
      Assert.Equal("yyyy-MM-dd", metadata.MaskKey);
      Assert.Equal(ValidationDataType.Date, metadata.ValidationDataType);

      // An unknown id gives an empty Metadata, with Id 0 and a null LabelKey, rather than null or
      // an exception.
      Metadata unknown = service.GetMetadata(99);
      Assert.Equal(0, unknown.Id);
      Assert.Null(unknown.LabelKey);
    }

    [Fact]
    public void IsValidMetadataIdOnlyForFieldsMaintainedInCache()
    {
      MetadataLocal service = Start(Client);

      Assert.True(service.IsValidMetadataId(1));
      // Field 4 exists but is not maintained in cache, so it counts as invalid, just like the
      // absent id 99.
      Assert.False(service.IsValidMetadataId(4));
      Assert.False(service.IsValidMetadataId(99));
    }

    [Fact]
    public void GetMetadataVersionReadsTheDatabase()
    {
      MetadataLocal service = Start(Client);
      int before = service.GetMetadataVersion();

      // Raising VersionCount by 5 between calls shows the version is read anew each time: before
      // plus 5.
      Execute("update UIMetadataVersion set VersionCount = VersionCount + 5");

      Assert.Equal(before + 5, service.GetMetadataVersion());
    }

    [Fact]
    public void GetMetadataFromDatabaseReadsTheRowWithItsValidations()
    {
      MetadataLocal service = Start(Client);
      DBSession session = DBSession.OpenNew(Client);

      // Field 4 is read from the database although the cache leaves it out.
      Metadata archive = Retrieve(service, session, 4);
      Assert.Equal("Archive.Label", archive.LabelKey);
      Assert.False(archive.MaintainInCache);

      Metadata priority = Retrieve(service, session, 1);
      Assert.Contains(priority.Validations, v => v.ValidationType == "Required" && v.Value == "true");

      // A connect that failed while the database was unreachable can be tried again.
      string config = OutputFile("TrackIt.config");
      string settings = File.ReadAllText(config);
      // Connect reads the connection string from the configuration file each time it opens a
      // connection, so port 1 makes the next connect fail.
      File.WriteAllText(config, settings.Replace("Host=localhost", "Host=localhost;Port=1"));
      try
      {
        Assert.ThrowsAny<Exception>(() => session.Connect());
      }
      finally
      {
        // Restored in finally so later tests get a working connection even when the assertion
        // fails.
        File.WriteAllText(config, settings);
      }
      // The failed Open left a closed connection, and Connect replaces any connection that is not
      // open, so the same session reads again.
      Assert.Equal("Archive.Label", Retrieve(service, session, 4).LabelKey);
    }

    [Fact]
    public void OnReinitLoadsTheFileCacheOnlyWhileItsVersionMatchesTheDatabase()
    {
      MetadataLocal service = Start(Client);
      string cacheFile = OutputFile("MetadataCache.xml");

      // Same version: the file is what is loaded.
      service.OnReinit(Client);
      // With the version unchanged, the edited help key can only come from the file.
      File.WriteAllText(cacheFile, File.ReadAllText(cacheFile).Replace("|DueDate.Help|", "|FromFile.Help|"));
      service.OnReinit(Client);
      Assert.Equal("FromFile.Help", service.GetMetadata(3).HelpKey);

      // Another version: the database is.
      Execute("update UIMetadata set HelpKey = 'FromDatabase.Help' where UIMetadataId = 3; update UIMetadataVersion set VersionCount = VersionCount + 1");
      // Another version makes OnReinit read the database and rewrite the version file.
      service.OnReinit(Client);
      Assert.Equal("FromDatabase.Help", service.GetMetadata(3).HelpKey);
      Assert.Contains("<Version>" + service.GetMetadataVersion() + "</Version>", File.ReadAllText(OutputFile("MetadataVersion.xml")));

      // A broken file: the database again.
      File.WriteAllText(cacheFile, "broken");
      // The version stays the same here, so the database's value shows that the broken file was
      // passed over.
      Execute("update UIMetadata set HelpKey = 'DueDate.Help' where UIMetadataId = 3");
      service.OnReinit(Client);
      Assert.Equal("DueDate.Help", service.GetMetadata(3).HelpKey);

      // An empty file, as an empty cache is saved: an empty cache; another version brings the fields back.
      File.WriteAllText(cacheFile, "");
      service.OnReinit(Client);
      Assert.False(service.IsValidMetadataId(3));
      // Raising the version brings the fields back from the database for later tests.
      Execute("update UIMetadataVersion set VersionCount = VersionCount + 1");
      service.OnReinit(Client);
    }

    [Fact]
    public void TheObserverIsToldBeforeAndAfterEachCall()
    {
      MetadataLocal service = Start(Administrator);
      RecordingObserver observer = new RecordingObserver();
      service.Observer = observer;
      DBSession session = DBSession.OpenNew(Administrator);

      service.GetMetadata(3);
      service.IsValidMetadataId(3);
      service.GetMetadataVersion();
      Metadata metadata = Retrieve(service, session, 3);
      service.Persist(session);
      service.Persist(session, metadata);

      // Order is compared, so each call must notify Pre then Post with nothing in between;
      // Retrieve shows up as the GetMetadataFromDatabase pair.
      Assert.Equal(new[] { "PreGetMetadata 3", "PostGetMetadata 3", "PreIsValidMetadataId 3", "PostIsValidMetadataId 3",
        "PreGetMetadataVersion", "PostGetMetadataVersion", "PreGetMetadataFromDatabase 3", "PostGetMetadataFromDatabase 3",
        "PrePersist", "PostPersist", "PrePersist 3", "PostPersist 3" }, observer.Calls);
    }

    [Fact]
    public void TheLifecycleDescribesTheInstanceAndEndsWithDispose()
    {
      MetadataLocal service = Start(Client);
      service.OnRegister();

      Assert.Equal("TrackIt.Core.Metadata.MetadataImpl.MetadataImpl, TrackIt", service.GetInstanceInformation().ImplementationClass);
      Assert.Equal(Environment.MachineName, service.Host);
      // Port -1 is what this in-process service reports.
      Assert.Equal(-1, service.Port);

      service.OnRelease();
      service.Dispose();
      // After Dispose the wrapper refuses calls with MetadataException.
      Assert.Throws<MetadataException>(() => service.GetMetadata(3));

      // The disposed wrapper leaves the shared implementation serving others.
      Assert.True(Start(Client).IsValidMetadataId(3));
    }

    /// <summary>
    /// Records each hook's name and, where given, the field id, in call order.
    /// </summary>
    private sealed class RecordingObserver : AbstractMetadataObserver
    {
      public List<string> Calls = new List<string>();

      public override void PreGetMetadata(int metadataId) { this.Calls.Add("PreGetMetadata " + metadataId); }
      public override void PostGetMetadata(int metadataId) { this.Calls.Add("PostGetMetadata " + metadataId); }
      public override void PreIsValidMetadataId(int metadataId) { this.Calls.Add("PreIsValidMetadataId " + metadataId); }
      public override void PostIsValidMetadataId(int metadataId) { this.Calls.Add("PostIsValidMetadataId " + metadataId); }
      public override void PrePersist(DBSession dbSession) { this.Calls.Add("PrePersist"); }
      public override void PostPersist(DBSession dbSession) { this.Calls.Add("PostPersist"); }
      public override void PrePersist(DBSession dbSession, Metadata metadata) { this.Calls.Add("PrePersist " + metadata.Id); }
      public override void PostPersist(DBSession dbSession, Metadata metadata) { this.Calls.Add("PostPersist " + metadata.Id); }
      public override void PreGetMetadataVersion() { this.Calls.Add("PreGetMetadataVersion"); }
      public override void PostGetMetadataVersion() { this.Calls.Add("PostGetMetadataVersion"); }
      /// <summary>
      /// The id arrives as an object; concatenation writes its text.
      /// </summary>
      public override void PreGetMetadataFromDatabase(DBSession session, object id) { this.Calls.Add("PreGetMetadataFromDatabase " + id); }
      public override void PostGetMetadataFromDatabase(DBSession session, object id) { this.Calls.Add("PostGetMetadataFromDatabase " + id); }
    }
  }
}

/*
 * Checks that persisting metadata raises the service's version by one for administrators and is
 * refused for other clients. Each test starts its own service, reads the version first and
 * compares against it afterwards, so the tests pass whatever version the shared database already
 * holds. Fields are read through Retrieve on a session, changed, then passed to Persist on that
 * same session. Results are checked in the served copy, a fresh database read and files in the
 * output directory.
 */
using System.IO;

using TrackIt.Core.BOM.Metadata;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Metadata;
using TrackIt.Core.Metadata.MetadataImpl;

using Xunit;

using static TrackIt.Tests.TestSupport;

using Metadata = TrackIt.Core.BOM.Metadata.Metadata;

namespace TrackIt.Tests
{
  /// <summary>
  /// Administrators persist metadata; the version goes up and the file cache follows.
  /// </summary>
  public class PersistTests
  {
    [Fact]
    public void PersistByAnAdministratorRaisesTheVersionAndRewritesTheFileCache()
    {
      MetadataLocal service = Start(Administrator);
      int before = service.GetMetadataVersion();

      service.Persist(DBSession.OpenNew(Administrator));

      Assert.Equal(before + 1, service.GetMetadataVersion());
      // With a starting version of 7, the file must contain <Version>8</Version>; this is a
      // substring match, so the rest of the file does not matter.
      Assert.Contains("<Version>" + (before + 1) + "</Version>", File.ReadAllText(OutputFile("MetadataVersion.xml")));
    }

    [Fact]
    public void PersistOfAChangedFieldSavesItServesItAndLeavesTheLegacyFilesAlone()
    {
      MetadataLocal service = Start(Administrator);
      int before = service.GetMetadataVersion();
      // Read before any persist so the last assertion can show that persisting left this file's
      // text unchanged.
      string translat = File.ReadAllText(OutputFile("translat.txt"));
      DBSession session = DBSession.OpenNew(Administrator);
      Metadata metadata = Retrieve(service, session, 3);

      metadata.DefaultValue = "2026-12-11";
      metadata.MaxFieldLength = 12;
      metadata.Validations.Add(new Validation(metadata, "RangeMax", "2030-12-31"));
      service.Persist(session, metadata);

      Assert.Equal(before + 1, service.GetMetadataVersion());
      Assert.Equal("2026-12-11", service.GetMetadata(3).DefaultValue);
      // A new session, so the values come from the database rather than from the first session,
      // which remembered field 3 when it read it.
      Metadata saved = Retrieve(service, DBSession.OpenNew(Administrator), 3);
      Assert.Equal("2026-12-11", saved.DefaultValue);
      Assert.Equal(12, saved.MaxFieldLength);
      Assert.Contains(saved.Validations, v => v.ValidationType == "RangeMax" && v.Value == "2030-12-31");

      // A new start on the same version loads the file cache, which holds the change too.
      service.OnReinit(Administrator);
      Assert.Equal(12, service.GetMetadata(3).MaxFieldLength);
      Assert.Equal(translat, File.ReadAllText(OutputFile("translat.txt")));
    }

    [Fact]
    public void PersistByAClientWhoIsNotAnAdministratorIsRefused()
    {
      MetadataLocal service = Start(Client);
      int before = service.GetMetadataVersion();
      DBSession session = DBSession.OpenNew(Client);
      Metadata metadata = Retrieve(service, session, 3);

      metadata.TooltipKey = "Refused.Tooltip";
      MetadataException refusal = Assert.Throws<MetadataException>(() => service.Persist(session, metadata));

      Assert.Equal(MetadataErrorCode.NotAdminTryingToPersist, refusal.Code);
      Assert.Equal(before, service.GetMetadataVersion());
      // Both the session's read and the served copy must still show the original key, so a refused
      // persist changes neither.
      Assert.Equal("DueDate.Tooltip", Retrieve(service, session, 3).TooltipKey);
      Assert.Equal("DueDate.Tooltip", service.GetMetadata(3).TooltipKey);
    }
  }
}

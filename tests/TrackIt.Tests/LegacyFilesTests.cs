/*
 * Checks that persisting a legacy field's metadata rewrites trackit.ddf and translat.txt in the
 * output directory. Each file test snapshots lines through Lines, then PersistChanged retrieves a
 * field, applies the given change and persists it. The last test drives LegacyTranslatTXTAdapter
 * on an in-memory stream.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

using TrackIt.Core.DataAccess;
using TrackIt.Core.Metadata.MetadataImpl;

using Xunit;

using static TrackIt.Tests.TestSupport;

using Metadata = TrackIt.Core.BOM.Metadata.Metadata;

namespace TrackIt.Tests
{
  /// <summary>
  /// Persisting a legacy field rewrites translat.txt and trackit.ddf.
  /// </summary>
  public class LegacyFilesTests
  {
    [Fact]
    public void ADefaultAndRangePersistedOnALegacyFieldReachBothFiles()
    {
      // Snapshots taken before any persist, so the later comparisons can prove that only the
      // PRIORITY lines moved.
      string[] translatBefore = Lines("translat.txt");
      string[] ddfBefore = Lines("trackit.ddf");

      // The expected ddf line follows name|type|default|min|max|required: default 4, minimum 2,
      // maximum 9, required 1. Single throws unless field 1 has exactly one RangeMin and one
      // RangeMax validation.
      PersistChanged(1, metadata =>
      {
        metadata.DefaultValue = "4";
        metadata.Validations.Single(v => v.ValidationType == "RangeMin").Value = "2";
        metadata.Validations.Single(v => v.ValidationType == "RangeMax").Value = "9";
      });

      Assert.Contains("PRIORITY|INTEGER|4|2|9|1", Lines("trackit.ddf"));
      // The name followed by six tab-separated translations; the sixth slot is language 6, the
      // custom one.
      Assert.Contains("PRIORITY\tPriority\tPriorité\tPrioridade\tPriorität\tPrioridad\tUndefined", Lines("translat.txt"));

      // The other columns come back unchanged, and a second persist keeps both files whole.
      PersistChanged(1, metadata => { });
      // Sequence equality keeps order, so any other line that is dropped, duplicated or moved
      // fails the test.
      Assert.Equal(ddfBefore.Where(line => !line.StartsWith("PRIORITY")), Lines("trackit.ddf").Where(line => !line.StartsWith("PRIORITY")));
      Assert.Equal(translatBefore.Where(line => !line.StartsWith("PRIORITY")), Lines("translat.txt").Where(line => !line.StartsWith("PRIORITY")));
      // ReadAllLines drops a final newline, so the raw text is read to see that SaveStream's
      // trailing "\n" survives two persists.
      Assert.EndsWith("\n", File.ReadAllText(OutputFile("trackit.ddf")));
      Assert.EndsWith("\n", File.ReadAllText(OutputFile("translat.txt")));
    }

    [Fact]
    public void AStringEntryTakesItsMaximumFromTheMaximumLength()
    {
      // Field 2 is a string field; the expected line has an empty default and minimum and takes
      // its maximum, 120, from MaxFieldLength.
      PersistChanged(2, metadata => { metadata.MaxFieldLength = 120; });

      Assert.Contains("SUMMARY|STRING|||120|1", Lines("trackit.ddf"));
    }

    [Fact]
    public void AColumnThatOnlyTranslatHoldsGetsItsTranslations()
    {
      // The row for STATUS is deleted in finally, so other tests see the table unchanged even when
      // the persist throws.
      Execute("insert into LegacyTranslatDDF values (4, 'STATUS', 'State', 'État', 'Situação', 'Zustand', 'Situación', 'Custom')");
      try
      {
        PersistChanged(1, metadata => { });
      }
      finally
      {
        Execute("delete from LegacyTranslatDDF where UIFieldID = 4");
      }

      // setTranslation appends a line for a column that translat.txt lacks, while trackit.ddf gets
      // no STATUS entry.
      Assert.Contains("STATUS\tState\tÉtat\tSituação\tZustand\tSituación\tCustom", Lines("translat.txt"));
      Assert.DoesNotContain(Lines("trackit.ddf"), line => line.StartsWith("STATUS"));
    }

    [Fact]
    public void ALanguageOutsideTheSixIsRefusedAndLeavesTheLineWhole()
    {
      LegacyTranslatTXTAdapter translat = new LegacyTranslatTXTAdapter(new MemoryStream(Encoding.UTF8.GetBytes("PRIORITY\tPriority\n")));

      // "xx-XX" is not in Languages, so IndexOf gives -1 and the number becomes 0, below 1, and
      // the adapter throws before it looks up or resizes the line.
      Assert.Throws<ArgumentOutOfRangeException>(() => translat.setTranslation("PRIORITY", "xx-XX", "Custom"));

      MemoryStream saved = new MemoryStream();
      translat.SaveStream(saved);
      // The saved text equals the input, so the refused call neither padded the line to seven
      // fields nor added one.
      Assert.Equal("PRIORITY\tPriority\n", Encoding.UTF8.GetString(saved.ToArray()));
    }

    /// <summary>
    /// The session is opened with administrator credentials and is left open after the persist.
    /// </summary>
    private static void PersistChanged(int metadataId, Action<Metadata> change)
    {
      MetadataLocal service = Start(Administrator);
      DBSession session = DBSession.OpenNew(Administrator);
      Metadata metadata = Retrieve(service, session, metadataId);

      change(metadata);
      service.Persist(session, metadata);
    }

    private static string[] Lines(string file)
    {
      return File.ReadAllLines(OutputFile(file));
    }
  }
}

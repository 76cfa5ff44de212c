using System;
using System.Collections.Generic;
using System.IO;

namespace TrackIt.Core.Metadata.MetadataImpl
{
  /// <summary>
  /// The legacy translat.txt: a line a column, tab-separated: the column's name, then its
  /// en-US, fr-FR, pt-BR, de-DE, es-ES and custom translations (languages 1 to 6).
  /// </summary>
  public class LegacyTranslatTXTAdapter
  {
    /// <summary>
    /// Only five names: the custom language, number 6, is reached only by number. Index plus one
    /// gives the number, so "en-US" is 1.
    /// </summary>
    private static readonly string[] Languages = { "en-US", "fr-FR", "pt-BR", "de-DE", "es-ES" };
    private const int LanguageCount = 6;

    private List<string[]> _lines = new List<string[]>();

    public LegacyTranslatTXTAdapter(Stream stream)
    {
      // Disposing the reader also closes the stream that was passed in.
      using (StreamReader reader = new StreamReader(stream))
      {
        string line;
        while ((line = reader.ReadLine()) != null)
        {
          this._lines.Add(line.Split('\t'));
        }
      }
    }

    public void setTranslation(string column, string language, string value)
    {
      // An unknown name gives -1 + 1 = 0, which the range check refuses before any line is
      // touched.
      this.setTranslation(column, Array.IndexOf(Languages, language) + 1, value);
    }

    /// <summary>
    /// Sets the column's translation in the language numbered 1 to 6; a column not in the file gets a new line.
    /// </summary>
    public void setTranslation(string column, int language, string value)
    {
      if (language < 1 || language > LanguageCount)
      {
        throw new ArgumentOutOfRangeException("language", language, "Languages are numbered 1 to " + LanguageCount + ".");
      }

      // The name must match the first field exactly; with duplicate names only the first line is
      // changed.
      int index = this._lines.FindIndex(fields => fields[0] == column);
      if (index < 0)
      {
        this._lines.Add(new string[] { column });
        index = this._lines.Count - 1;
      }

      string[] fields = this._lines[index];
      // A line is widened to 7 fields, the name plus six languages, so any number can be set. New
      // fields are null, and string.Join writes them as empty text.
      if (fields.Length <= LanguageCount)
      {
        Array.Resize(ref fields, LanguageCount + 1);
        this._lines[index] = fields;
      }

      fields[language] = value;
    }

    /// <summary>
    /// Writes the lines to the stream, each ended by a newline.
    /// </summary>
    public void SaveStream(Stream stream)
    {
      // leaveOpen leaves the stream with the caller; disposing the writer still flushes it.
      using (StreamWriter writer = new StreamWriter(stream, leaveOpen: true))
      {
        foreach (string[] fields in this._lines)
        {
          // "\n" is written, not the platform newline, and it follows every line, the last one
          // included.
          writer.Write(string.Join("\t", fields) + "\n");
        }
      }
    }
  }
}

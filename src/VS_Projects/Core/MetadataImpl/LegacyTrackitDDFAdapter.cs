using System.Collections.Generic;
using System.IO;

namespace TrackIt.Core.Metadata.MetadataImpl
{
  /// <summary>
  /// An entry of trackit.ddf: name|type|default|min|max|required (0 or 1).
  /// </summary>
  public class DDFEntry
  {
    internal DDFEntry(string line)
    {
      string[] fields = line.Split('|');
      this.Name = fields[0];
      this.DDFtype = fields[1];
      this.Defaultvalue = fields[2];
      this.MinVal = fields[3];
      this.MaxVal = fields[4];
      this.Required = fields[5] == "1";
    }

    public string Name { get; private set; }
    public string DDFtype { get; set; }
    public string Defaultvalue { get; set; }
    public string MinVal { get; set; }
    public string MaxVal { get; set; }
    public bool Required { get; set; }

    public override string ToString()
    {
      return string.Join("|", this.Name, this.DDFtype, this.Defaultvalue, this.MinVal, this.MaxVal, this.Required ? "1" : "0");
    }
  }

  /// <summary>
  /// The legacy trackit.ddf: a line a column, as <see cref="DDFEntry"/> describes.
  /// </summary>
  public class LegacyTrackitDDFAdapter
  {
    private List<string> _lines = new List<string>();

    public LegacyTrackitDDFAdapter(Stream stream)
    {
      using (StreamReader reader = new StreamReader(stream))
      {
        string line;
        while ((line = reader.ReadLine()) != null)
        {
          this._lines.Add(line);
        }
      }
    }

    /// <summary>
    /// The column's entry, or null when the file has none.
    /// </summary>
    public DDFEntry getDDFEntry(string column)
    {
      int index = this.IndexOf(column);
      return index < 0 ? null : new DDFEntry(this._lines[index]);
    }

    /// <summary>
    /// Replaces the line of the entry's column.
    /// </summary>
    public void setDDFEntry(DDFEntry entry)
    {
      this._lines[this.IndexOf(entry.Name)] = entry.ToString();
    }

    /// <summary>
    /// Writes the lines to the stream, each ended by a newline.
    /// </summary>
    public void SaveStream(Stream stream)
    {
      using (StreamWriter writer = new StreamWriter(stream, leaveOpen: true))
      {
        foreach (string line in this._lines)
        {
          writer.Write(line + "\n");
        }
      }
    }

    private int IndexOf(string column)
    {
      return this._lines.FindIndex(line => line.Split('|')[0] == column);
    }
  }
}

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TrackIt.Core.BOM.Metadata
{
  /// <summary>
  /// The type of the value that a UI field holds.
  /// </summary>
  public enum ValidationDataType
  {
    String,
    Integer,
    Decimal,
    Date,
    Boolean
  }

  /// <summary>
  /// The metadata of one UI field: its resource keys, default value, sizes, data type and validations.
  /// </summary>
  [Serializable]
  public class Metadata
  {
    private List<Validation> _validations = new List<Validation>();

    public Metadata()
    {
    }

    public Metadata(int id, string accessibleNameKey, string accessibleDefaultActionDescriptionKey, string labelKey, string helpKey,
      string tooltipKey, string maskKey, string defaultValue, int? maxFieldLength, bool maintainInCache, int? maxFieldCapacity,
      ValidationDataType validationDataType)
    {
      this.Id = id;
      this.AccessibleNameKey = accessibleNameKey;
      this.AccessibleDefaultActionDescriptionKey = accessibleDefaultActionDescriptionKey;
      this.LabelKey = labelKey;
      this.HelpKey = helpKey;
      this.TooltipKey = tooltipKey;
      this.MaskKey = maskKey;
      this.DefaultValue = defaultValue;
      this.MaxFieldLength = maxFieldLength;
      this.MaintainInCache = maintainInCache;
      this.MaxFieldCapacity = maxFieldCapacity;
      this.ValidationDataType = validationDataType;
    }

    public int Id { get; set; }
    public string AccessibleNameKey { get; set; }
    public string AccessibleDefaultActionDescriptionKey { get; set; }
    public string LabelKey { get; set; }
    public string HelpKey { get; set; }
    public string TooltipKey { get; set; }
    public string MaskKey { get; set; }
    public string DefaultValue { get; set; }
    public int? MaxFieldLength { get; set; }
    public bool MaintainInCache { get; set; }
    public int? MaxFieldCapacity { get; set; }
    public ValidationDataType ValidationDataType { get; set; }

    public List<Validation> Validations
    {
      get { return this._validations; }
    }
  }

  /// <summary>
  /// A rule on the value of a UI field, such as RangeMin, RangeMax or Required, owned by its metadata.
  /// </summary>
  [Serializable]
  public class Validation
  {
    public Validation(Metadata metadata, string validationType, string value)
    {
      this.Metadata = metadata;
      this.ValidationType = validationType;
      this.Value = value;
    }

    public Metadata Metadata { get; private set; }
    public string ValidationType { get; set; }
    public string Value { get; set; }

    /// <summary>
    /// The validation of the given metadata from the parts of its record: type and value.
    /// </summary>
    public static Validation Load(Metadata metadata, string[] parts)
    {
      return new Validation(metadata, parts[0], parts[1]);
    }

    /// <summary>
    /// The record of this validation: type and value, separated by '|'.
    /// </summary>
    public string Save()
    {
      return this.ValidationType + "|" + this.Value;
    }
  }

  public class MetadataCollection : List<Metadata>
  {
  }

  /// <summary>
  /// The version of the metadata in the database.
  /// </summary>
  [DataContract]
  public class MetadataVersion
  {
    public MetadataVersion(int version)
    {
      this.Version = version;
    }

    [DataMember]
    public int Version { get; private set; }
  }
}

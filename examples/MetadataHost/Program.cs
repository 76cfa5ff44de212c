/*
 * Runs the Metadata service in-process for the current OS user. It initialises and registers the
 * service, then prints the metadata version. For each command-line argument it prints whether the
 * ID is valid, then the field's resource keys, default value, sizes, data type and validation
 * rules. Finally it releases and disposes the service.
 */
using System;

using TrackIt.Core.BOM.Metadata;
using TrackIt.Core.Credential;
using TrackIt.Core.Metadata.MetadataImpl;

namespace MetadataHost
{
  /// <summary>
  /// The shortest host of the Metadata service: prints the metadata version, then the metadata
  /// of each ID on the command line.
  /// </summary>
  public static class Program
  {
    public static void Main(string[] args)
    {
      MetadataLocal service = new MetadataLocal();
      // The credentials carry the OS user name and false for the administrator role.
      service.OnInit(new SecurityCredentials(Environment.UserName, false));
      // OnInit hands the credentials over before OnRegister, and every query below comes after
      // both.
      service.OnRegister();

      Console.WriteLine("Metadata version: {0}", service.GetMetadataVersion());

      foreach (string arg in args)
      {
        // Throws FormatException for a non-numeric argument such as "abc", and OverflowException
        // for one above int.MaxValue.
        int id = int.Parse(arg);
        Console.WriteLine("Metadata {0}: valid = {1}", id, service.IsValidMetadataId(id));

        Metadata metadata = service.GetMetadata(id);
        // Composite formatting prints a null key or an empty nullable size as empty text.
        Console.WriteLine("  keys: {0}, {1}, {2}, {3}, {4}, {5}", metadata.AccessibleNameKey, metadata.AccessibleDefaultActionDescriptionKey,
          metadata.LabelKey, metadata.HelpKey, metadata.TooltipKey, metadata.MaskKey);
        Console.WriteLine("  default value: {0}, max length: {1}, max capacity: {2}, data type: {3}", metadata.DefaultValue,
          metadata.MaxFieldLength, metadata.MaxFieldCapacity, metadata.ValidationDataType);

        // Validations is created with its Metadata, so the loop runs zero times when the field has
        // no rules.
        foreach (Validation validation in metadata.Validations)
        {
          Console.WriteLine("  validation: {0} = {1}", validation.ValidationType, validation.Value);
        }
      }

      service.OnRelease();
      service.Dispose();
    }
  }
}

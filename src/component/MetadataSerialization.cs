/*
 * Stores the metadata cache as pipe-delimited text records and stores a separate version object in
 * its own file. Save writes one 13-field line per metadata record. The last field is the number of
 * validation lines that follow that record, and each of those lines comes from Validation.Save.
 * Save then writes the version with DataContractSerializer. Load reverses the text format: it
 * reads a record line, reads exactly that many validator lines, and keys each record by its Id.
 * GetMetadataVersionFromCache reads the version file back, and the field order in Load must match
 * the format string in Save.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

using TrackIt.Core.BOM.Metadata;

namespace TrackIt.Core.Metadata.MetadataImpl
{
    internal static class MetadataSerialization
    {
        private static char[]   DataSeperatorChar = { '|' };
        private static Type     TypeOfValidationDataType = typeof(ValidationDataType);
        /// <summary>
        /// The record line holds 12 field values plus the validator count. Passing this as Split's
        /// limit means any text after the twelfth separator stays in the last part.
        /// </summary>
        private const int       MetadataRecordPartsCount = 13;
        private const int       ValidatorRecordPartsCount = 2;

        //  Initialize IdToMetadataDictionary from cache file.
        public static IdToMetadataDictionary Load()
        {
            IdToMetadataDictionary theData = new IdToMetadataDictionary();

            // FileMode.Open makes a missing cache file throw instead of yielding an empty
            // dictionary.
            using (BufferedStream bs = new BufferedStream(new FileStream(MetadataConstants.MetadataCacheFilePath, FileMode.Open), 256))
            {
                //  Use a stream reader because we are handling lines of data.
                using (StreamReader sr = new StreamReader(bs) )
                {
                    string line = sr.ReadLine();

                    // An empty file never enters the loop, so Load returns an empty dictionary.
                    while ( line != null )
                    {
                        //  We are parsing the data record by record.
                        string[] dataParts = line.Split(DataSeperatorChar, MetadataRecordPartsCount);

                        //  Add the Values to the record.
                        int         Id                              = int.Parse(dataParts[0]);
                        string      AccessibleNameKey               = dataParts[1];
                        string      AccessibleDefaultActionDescriptionKey
                                                                    = dataParts[2];
                        string      LabelKey                        = dataParts[3];
                        string      HelpKey                         = dataParts[4];  
                        string      TooltipKey                      = dataParts[5];   
                        string      MaskKey                         = dataParts[6];                                 
                        string      DefaultValue                    = dataParts[7];
                        // The literal "null" is the token Save writes when MaxFieldLength has no
                        // value. Any other text must parse as an int or int.Parse throws.
                        int?        MaxFieldLength                  = (dataParts[8] == "null") 
                                                                        ? 
                                                                            (int?)null 
                                                                        : 
                                                                            int.Parse(dataParts[8]);
                        // bool.Parse accepts the "True"/"False" text that String.Format produces
                        // for MaintainInCache in Save.
                        bool        MaintainInCache                 = bool.Parse(dataParts[9]);
                        // This field uses the same "null" convention as MaxFieldLength.
                        int?        MaxFieldCapacity                = (dataParts[10] == "null") 
                                                                        ? 
                                                                            (int?)null 
                                                                        : 
                                                                            int.Parse(dataParts[10]);                             
                        
                        //  This is explicit casting is tricky because it is an enumeration.
                        ValidationDataType  ValidationDataType      = (ValidationDataType)Enum.Parse(TypeOfValidationDataType, dataParts[11]);

                        // The record is built before its validators because Validation.Load
                        // receives the record as its owner.
                        TrackIt.Core.BOM.Metadata.Metadata record   = new TrackIt.Core.BOM.Metadata.Metadata
                                                                            (
                                                                            Id, 
                                                                            AccessibleNameKey, 
                                                                            AccessibleDefaultActionDescriptionKey, 
                                                                            LabelKey, 
                                                                            HelpKey,
                                                                            TooltipKey,
                                                                            MaskKey,
                                                                            DefaultValue,                                            
                                                                            MaxFieldLength,
                                                                            MaintainInCache,
                                                                            MaxFieldCapacity,
                                                                            ValidationDataType
                                                                            );
                        //  Now add the validators to the object.
                        int validatorCount = int.Parse(dataParts[12]);
                        int validatorNumber;

                        // Runs once per validator, so a count of 0 reads no extra lines. Consuming
                        // the validator lines here is what makes the next ReadLine below land on
                        // the following record header.
                        for ( validatorNumber = 1; validatorNumber <= validatorCount; validatorNumber++ )
                        {
                            // Unlike the record line, a validator line is split on every pipe with
                            // no limit. A count larger than the remaining lines makes ReadLine
                            // return null, and Split then throws.
                            string[] validatorData = sr.ReadLine().Split(DataSeperatorChar);

                            record.Validations.Add(Validation.Load(record, validatorData));
                        }

                        //  Add this record to the dictionary.
                        theData.Add(record.Id, record);

                        // Every validator line for the current record has been consumed by this
                        // point, so this line is the next record header or null at end of file.
                        line = sr.ReadLine();

                    }

                    //  Discard scrap, if any.
                    sr.DiscardBufferedData();
                }
            }

            return (theData);
        }

        //	Data contract deserialization is used.
        public static MetadataVersion GetMetadataVersionFromCache()
        {
            MetadataVersion result = null;

            // FileShare.Read lets other readers open the version file at the same time, while
            // FileMode.Open throws if the file is absent.
            using (FileStream fs = new FileStream(MetadataConstants.MetadataVersionFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                DataContractSerializer  f   = new DataContractSerializer(typeof(MetadataVersion));
                // The cast expects the file to have been written by the matching serializer in
                // Save.
                result                      = (MetadataVersion)f.ReadObject(fs);
            }

            return result;
        }

        //	Serialization of our data is done with human readable pipe (|) delimited records.
        public static void Save(IdToMetadataDictionary data, MetadataVersion metadataVersion)
        {
            //  Handle the MetadataCacheFilePath
            using (StreamWriter sr = new StreamWriter(new FileStream(MetadataConstants.MetadataCacheFilePath, FileMode.Create)))
            {
                // Each record is written as one line, for example "5|...|null|True|null|...|2" for
                // Id 5 with MaxFieldLength and MaxFieldCapacity unset, MaintainInCache true and
                // two validations. Two validator lines follow it. The write order does not matter
                // to Load, because Load keys records by Id.
                foreach (TrackIt.Core.BOM.Metadata.Metadata m in data.Values)
                {
                    // Form the string to be written.
                    string          theData                         = String.Format(
                        "{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}|{9}|{10}|{11}|{12}",
                        m.Id,
                        m.AccessibleNameKey,
                        m.AccessibleDefaultActionDescriptionKey,
                        m.LabelKey,
                        m.HelpKey,
                        m.TooltipKey,
                        m.MaskKey,
                        m.DefaultValue,
                        m.MaxFieldLength.HasValue ? m.MaxFieldLength.ToString() : "null",
                        m.MaintainInCache,
                        m.MaxFieldCapacity.HasValue ? m.MaxFieldCapacity.ToString() : "null",
                        m.ValidationDataType,
                        m.Validations.Count);

                    //  Record the string.
                    sr.WriteLine(theData);

                    //  Record the Validations.
                    foreach (Validation v in m.Validations)
                    {
                        // One line per validation, written right after its record, so the count
                        // written in the last field matches the number of lines Load will read.
                        sr.WriteLine(v.Save());
                    }
                }
            }

            //  Handle the Metadata Version
            using (FileStream fs = new FileStream(MetadataConstants.MetadataVersionFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                // FileMode.Create truncates any existing version file. FileShare.None blocks other
                // access while it is being written, and this write happens only after the cache
                // file has been completed.
                DataContractSerializer  theFormatter    = new DataContractSerializer(typeof(MetadataVersion));
                theFormatter.WriteObject(fs, metadataVersion);
            }
        }
    }
}

/*
 * A dictionary keyed by integer ID that holds Metadata objects, marked serializable, and offers
 * the base Dictionary's constructors for empty, sized, copied and deserialized instances.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using TrackIt.Core.BOM.Metadata;

namespace TrackIt.Core.Metadata.MetadataImpl
{
    [Serializable()]
    class IdToMetadataDictionary : Dictionary<int, TrackIt.Core.BOM.Metadata.Metadata>
    {
        public IdToMetadataDictionary() : base() { }
        public IdToMetadataDictionary(int capacity) : base(capacity) { }
        public IdToMetadataDictionary(IDictionary<int, TrackIt.Core.BOM.Metadata.Metadata> dictionary) : base(dictionary) { }
        /// <summary>
        /// Deserialization needs this constructor because Dictionary restores its entries through
        /// ISerializable.
        /// </summary>
        public IdToMetadataDictionary(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}

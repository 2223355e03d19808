/*
 * Exception for metadata serialization failures, with an optional inner exception that keeps the
 * underlying cause.
 */
using System;

namespace Cydetra.IdentityModel.Metadata
{
    public class MetadataSerializationException : Exception
    {
        public MetadataSerializationException(string message) : base(message) { }
        
        public MetadataSerializationException(string message, Exception innerException) : base(message, innerException) { }
    }
}

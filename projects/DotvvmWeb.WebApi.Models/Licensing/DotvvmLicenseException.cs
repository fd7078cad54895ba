/*
 * Exception type with the standard constructor set, so a message, an inner cause, or serialized
 * state can be passed to the base class.
 */
using System;
using System.Runtime.Serialization;

namespace DotvvmWeb.WebApi.Models.Licensing
{
    [Serializable]
    public class DotvvmLicenseException : Exception
    {
        public DotvvmLicenseException() 
        {}

        public DotvvmLicenseException(string message) : base(message) 
        {}

        public DotvvmLicenseException(string message, Exception innerException) : base(message, innerException) 
        {}

        /// <summary>
        /// Used with the Serializable attribute so serialization can rebuild the exception from
        /// stored data.
        /// </summary>
        protected DotvvmLicenseException(SerializationInfo info, StreamingContext context) : base(info, context) 
        {}
    }
}

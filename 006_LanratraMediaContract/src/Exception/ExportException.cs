/*
 * Base exception for export failures, with the usual constructor set plus one that wraps only an
 * inner exception under a fixed message pointing to it.
 */
using System;
using System.Runtime.Serialization;

namespace Lanratra.Media.Contract.Exception
{
    [Serializable]
    public class ExportException : System.Exception
    {
        public ExportException() { }
        public ExportException(string message) : base(message) { }

        public ExportException(System.Exception inner) : base("ExportException please check inner exception", inner) { }
        public ExportException(string message, System.Exception inner) : base(message, inner) { }
        /// <summary>
        /// Serialization constructor that lets this [Serializable] exception be rebuilt from
        /// SerializationInfo.
        /// </summary>
        protected ExportException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
}

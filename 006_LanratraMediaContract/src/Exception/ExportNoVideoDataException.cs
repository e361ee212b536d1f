/*
 * Specialized ExportException that takes only a message; handlers catching ExportException also
 * catch it, and the protected constructor supports serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Lanratra.Media.Contract.Exception
{
    [Serializable]
    public class ExportNoVideoDataException : ExportException
    {
        public ExportNoVideoDataException(string message) : base(message) { }
        protected ExportNoVideoDataException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
}

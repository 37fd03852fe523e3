using System;

namespace PDFConverter
{
    /// <summary>
    /// A failure the converter reports to its caller; ErrorCode is the program's exit code for it.
    /// </summary>
    public class OCRException : Exception
    {
        public int ErrorCode { get; }

        public OCRException(string message, int errorCode, Exception inner) : base(message, inner)
        {
            ErrorCode = errorCode;
        }
    }
}

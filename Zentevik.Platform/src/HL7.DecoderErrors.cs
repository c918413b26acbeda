using System;


namespace Zentevik.Platform
{
    /// <summary>
    /// Problems found while decoding one HL7 message; Success (no flag) means none.
    /// </summary>
    [Flags]
    public enum HL7DecoderErrors
    {
        Success = 0,
        MissingHeader = 1,
        MissingStartChar = 2,
        MissingEndChars = 4,
        UnknownError = 8
    }
}

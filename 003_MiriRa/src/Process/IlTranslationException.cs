/*
 * Exception raised for IL translation failures, with an optional settable error description
 * alongside the standard constructors of ApplicationException.
 */
using System;
using System.Runtime.Serialization;

namespace MiriRa.Process;

[Serializable]
public class IlTranslationException : ApplicationException
{
    public string TranslationErrorDescription { get; set; }

    public IlTranslationException(string message)
        : base(message)
    {
    }

    public IlTranslationException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    public IlTranslationException()
    {
    }

    public IlTranslationException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}

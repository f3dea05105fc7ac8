/*
 * Exception type for conversion settings that fail validation.
 */
namespace Zenranix.MelroDex.Convert;

using System;

public class ConversionException : Exception
{
    public ConversionException(string message) : base(message)
    {
    }
}

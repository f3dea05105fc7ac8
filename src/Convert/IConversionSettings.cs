/*
 * Contract for conversion settings that can validate themselves, throwing when invalid.
 */
namespace Zenranix.MelroDex.Convert
{
    public interface IConversionSettings
    {
        void ThrowIfInvalid();
    }
}

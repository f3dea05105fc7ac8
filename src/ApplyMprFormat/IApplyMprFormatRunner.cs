/*
 * Declares one int-returning Run overload per options type, V1 and V2.
 */
namespace Zenranix.MelroDex.ApplyMprFormat
{
    public interface IApplyMprFormatRunner
    {
        int Run(ApplyMprFormatV1Options options);

        int Run(ApplyMprFormatV2Options options);
    }
}

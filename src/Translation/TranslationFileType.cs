/*
 * Translation file formats; None is 0, so an unset field defaults to it.
 */
namespace Zenranix.MelroDex.Translation
{
    public enum TranslationFileType
    {
        None = 0,
        Po = 1,
        Xlsx = 2
    }
}

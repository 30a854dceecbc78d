/*
 * Bit flags: Normal is 1 and Touch is 2. AutoTranslated_All (0xFF) sets all eight low bits.
 */
namespace I2.Loc
{
    public enum TranslationFlag
    {
        AutoTranslated_Normal = 0x0001,
        AutoTranslated_Touch = 0x0002,

        AutoTranslated_All = 0xFF
    };
}

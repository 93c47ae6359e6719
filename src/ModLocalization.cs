/*
 * Registers the display names and descriptions of raw and dried tyrispik with Jotunn's
 * localization, in English and in Norwegian. The public $-prefixed constants are the tokens that
 * item definitions use.
 */
using Jotunn.Entities;
using Jotunn.Managers;
using System.Collections.Generic;

namespace TarDistillation;

// English and Norwegian texts for the two items.
internal static class ModLocalization
{
    /// <summary>
    /// Each constant is a dictionary key below with a leading $, so renaming one means renaming the
    /// matching key in both language tables.
    /// </summary>
    public const string SpikName = "$td_tyrispik";
    public const string SpikDescription = "$td_tyrispik_desc";
    public const string DriedName = "$td_tyrispik_dried";
    public const string DriedDescription = "$td_tyrispik_dried_desc";

    public static void Register()
    {
        CustomLocalization localization = LocalizationManager.Instance.GetLocalization();

        string language = "English";
        localization.AddTranslation(ref language, new Dictionary<string, string>
        {
            { "td_tyrispik", "Tyrispik" },
            { "td_tyrispik_desc", "Pitch-soaked heartwood from a pine stump that has stood rotting for ten winters or more, cleaned and split fine into spik. Still raw with sap and water - it must be dried before it will give up its tar." },
            { "td_tyrispik_dried", "Dried Tyrispik" },
            { "td_tyrispik_dried_desc", "Split tyri, dried hard. Stack it in a covered mile and choke the air, and the tar sweats out of the wood - leaving good charcoal behind." },
        });

        // The same variable is reused as the ref argument for the second table, so it is
        // reassigned before the call.
        language = "Norwegian";
        localization.AddTranslation(ref language, new Dictionary<string, string>
        {
            { "td_tyrispik", "Tyrispik" },
            { "td_tyrispik_desc", "Kvaerik kjerneved fra en furustubbe som har stått og rotnet i ti vintre eller mer, renset og finkløyvd til spik. Ennå rå av sevje og vann - den må tørkes før den gir fra seg tjære." },
            { "td_tyrispik_dried", "Tørket tyrispik" },
            { "td_tyrispik_dried_desc", "Finkløyvd tyri, tørket hard. Stables i en tildekket mile med lite luft, så siver tjæra ut av veden - og etterlater god trekull." },
        });
    }
}

/*
 * Exposes one shared instance whose indexer looks a key up in the Strings resources under App's
 * namespace, for the current UI culture; a key that is not found gives null.
 */
using System.Resources;

namespace QuameLix.Infrastructure.Wpf
{
    /// <summary>
    /// The program's localized strings (Localization/Strings.resx), by key.
    /// </summary>
    public class TranslationSource
    {
        public static TranslationSource Instance { get; } = new TranslationSource();

        public ResourceManager ResourceManager { get; set; } =
            new ResourceManager(typeof(App).Namespace + ".Localization.Strings", typeof(App).Assembly);

        public string this[string key] => ResourceManager.GetString(key);
    }
}

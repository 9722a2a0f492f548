/*
 * Holds the choices the install wizard gathers, plus the static catalogues the pages draw from:
 * the supported languages and the apps a user may leave out. Questions that depend on the edition,
 * such as MSI install and ISO URL, are passed through to the chosen OfficeEdition. While no
 * edition is set, they answer false or null instead of throwing.
 */
using System.Collections.Generic;

namespace LanraVio.Models
{
    public class InstallConfig
    {
        public OfficeVersion Version { get; set; }
        public OfficeEdition Edition { get; set; }
        /// <summary>
        /// OfficeEdition compares this against "32". Any other value, including this default,
        /// selects the 64-bit image.
        /// </summary>
        public string Architecture { get; set; } = "64";
        public string Language { get; set; } = "hu-hu";
        public List<string> ExcludedApps { get; set; } = new List<string>();
        /// <summary>
        /// True once the config page has saved its app checkboxes (MSI installs show none); that
        /// choice may exclude nothing.
        /// </summary>
        public bool AppsChosen { get; set; }
        public string ProductKey { get; set; }

        /// <summary>
        /// False, not an exception, while Edition is null.
        /// </summary>
        public bool IsMsiInstall => Edition?.IsMsiInstall == true;

        public string GetIsoUrl()
        {
            // Null when no edition is chosen or the edition has no image for this architecture.
            return Edition?.GetIsoUrl(Architecture);
        }

        public string GetVersionDisplayName()
        {
            switch (Version)
            {
                case OfficeVersion.Office2024: return "Office 2024";
                case OfficeVersion.Office2021: return "Office 2021";
                case OfficeVersion.Office2019: return "Office 2019";
                case OfficeVersion.Office2016: return "Office 2016";
                // Reached only for a Version value outside the four enum members, such as a cast
                // integer.
                default: return "";
            }
        }

        public string GetLanguageDisplayName()
        {
            return LanguageList.GetDisplayName(Language);
        }
    }

    public static class LanguageList
    {
        public static readonly (string Code, string Name)[] Languages = new[]
        {
            ("hu-hu", "Magyar"),
            ("en-us", "English (US)"),
            ("de-de", "Deutsch"),
            ("fr-fr", "Français"),
            ("it-it", "Italiano"),
            ("es-es", "Español"),
            ("pt-pt", "Português"),
            ("nl-nl", "Nederlands"),
            ("pl-pl", "Polski"),
            ("cs-cz", "Čeština"),
            ("sk-sk", "Slovenčina"),
            ("ro-ro", "Română"),
            ("hr-hr", "Hrvatski"),
            ("sl-si", "Slovenščina"),
            ("sr-latn-rs", "Srpski"),
            ("bg-bg", "Български"),
            ("uk-ua", "Українська"),
            ("ru-ru", "Русский"),
            ("tr-tr", "Türkçe"),
            ("ja-jp", "日本語"),
            ("zh-cn", "中文 (简体)"),
            ("ko-kr", "한국어"),
        };

        /// <summary>
        /// Linear, case-sensitive match on Code. An unknown code comes back unchanged, so "en-US"
        /// returns "en-US" rather than "English (US)", and a null code returns null.
        /// </summary>
        public static string GetDisplayName(string code)
        {
            foreach (var lang in Languages)
            {
                if (lang.Code == code) return lang.Name;
            }
            return code;
        }
    }

    public static class ExcludableApps
    {
        /// <summary>
        /// Each tuple gives an id, a display name, whether its box starts ticked, and an
        /// availability tag. Only Teams and Lync start unticked.
        /// </summary>
        public static readonly (string Id, string Name, bool DefaultChecked, string Availability)[] Apps = new[]
        {
            ("Word", "Word", true, "all"),
            ("Excel", "Excel", true, "all"),
            ("PowerPoint", "PowerPoint", true, "all"),
            ("Outlook", "Outlook", true, "all"),
            ("OneNote", "OneNote", true, "all"),
            ("Access", "Access", true, "proplus"),
            ("Publisher", "Publisher", true, "standard+"),
            ("Teams", "Teams", false, "all"),
            ("Lync", "Skype for Business", false, "all"),
        };
    }
}

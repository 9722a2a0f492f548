/*
 * Describes one Office edition and builds the fixed list of editions for each OfficeVersion.
 * GetEditions creates new arrays and objects on every call, so changing one result never affects
 * another. An edition that carries any ISO URL counts as an MSI install. In this catalogue only
 * the Office2016 entries have URLs, so every 2024, 2021 and 2019 edition reports IsMsiInstall as
 * false. GetIsoUrl and HasArchitecture let a caller pick the image for an architecture and check
 * that it exists before offering it.
 */
namespace LanraVio.Models
{
    public class OfficeEdition
    {
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string ProductId { get; set; }
        public string Channel { get; set; }
        /// <summary>
        /// False only for the HomeBusiness retail entries. Every Standard and Professional Plus
        /// entry sets it true.
        /// </summary>
        public bool IsVolume { get; set; }

        /// <summary>
        /// Null means no image for that architecture. Both URLs stay null for every edition outside
        /// the Office2016 case.
        /// </summary>
        public string IsoUrl32 { get; set; }
        public string IsoUrl64 { get; set; }

        /// <summary>
        /// One non-null URL is enough. Office2016 Professional Plus has only a 64-bit URL and still
        /// counts as an MSI install.
        /// </summary>
        public bool IsMsiInstall => IsoUrl64 != null || IsoUrl32 != null;
        /// <summary>
        /// Only the exact string "32" selects the 32-bit URL. "64", "x64", null and any other value
        /// fall through to the 64-bit one. The result can be null, for example "32" on Office2016
        /// Professional Plus.
        /// </summary>
        public string GetIsoUrl(string architecture)
        {
            return architecture == "32" ? IsoUrl32 : IsoUrl64;
        }

        /// <summary>
        /// Uses the same field choice as GetIsoUrl, so it is true exactly when GetIsoUrl would
        /// return a URL for the same argument. Example: Office2016 Standard gives true for "32" and
        /// "64", while Professional Plus gives true only for "64".
        /// </summary>
        public bool HasArchitecture(string architecture)
        {
            return architecture == "32" ? IsoUrl32 != null : IsoUrl64 != null;
        }

        /// <summary>
        /// The 2024, 2021 and 2019 cases each return three editions: Standard, Professional Plus
        /// and the HomeBusiness retail entry. Office2016 returns only the two volume editions.
        /// </summary>
        public static OfficeEdition[] GetEditions(OfficeVersion version)
        {
            switch (version)
            {
                case OfficeVersion.Office2024:
                    return new[]
                    {
                        new OfficeEdition
                        {
                            // The volume entries pair with their PerpetualVL channel, while the
                            // retail entry in each case uses Current.
                            DisplayName = "Standard",
                            Description = "Alapvető irodai alkalmazások: Word, Excel, PowerPoint, Outlook, OneNote",
                            ProductId = "Standard2024Volume",
                            Channel = "PerpetualVL2024",
                            IsVolume = true
                        },
                        new OfficeEdition
                        {
                            DisplayName = "Professional Plus",
                            Description = "Teljes csomag: Word, Excel, PowerPoint, Outlook, Access, Publisher, OneNote",
                            ProductId = "ProPlus2024Volume",
                            Channel = "PerpetualVL2024",
                            IsVolume = true
                        },
                        new OfficeEdition
                        {
                            DisplayName = "Otthoni és kisvállalati verzió",
                            Description = "Word, Excel, PowerPoint, Outlook, OneNote — vállalkozásokban is használható",
                            ProductId = "HomeBusiness2024Retail",
                            Channel = "Current",
                            IsVolume = false
                        }
                    };

                case OfficeVersion.Office2021:
                    return new[]
                    {
                        new OfficeEdition
                        {
                            DisplayName = "Standard",
                            Description = "Alapvető irodai alkalmazások: Word, Excel, PowerPoint, Outlook, OneNote",
                            ProductId = "Standard2021Volume",
                            Channel = "PerpetualVL2021",
                            IsVolume = true
                        },
                        new OfficeEdition
                        {
                            DisplayName = "Professional Plus",
                            Description = "Teljes csomag: Word, Excel, PowerPoint, Outlook, Access, Publisher, OneNote",
                            ProductId = "ProPlus2021Volume",
                            Channel = "PerpetualVL2021",
                            IsVolume = true
                        },
                        new OfficeEdition
                        {
                            DisplayName = "Otthoni és kisvállalati verzió",
                            Description = "Word, Excel, PowerPoint, Outlook, OneNote — vállalkozásokban is használható",
                            ProductId = "HomeBusiness2021Retail",
                            Channel = "Current",
                            IsVolume = false
                        }
                    };

                case OfficeVersion.Office2019:
                    return new[]
                    {
                        new OfficeEdition
                        {
                            DisplayName = "Standard",
                            Description = "Alapvető irodai alkalmazások: Word, Excel, PowerPoint, Outlook, OneNote",
                            ProductId = "Standard2019Volume",
                            Channel = "PerpetualVL2019",
                            IsVolume = true
                        },
                        new OfficeEdition
                        {
                            DisplayName = "Professional Plus",
                            Description = "Teljes csomag: Word, Excel, PowerPoint, Outlook, Access, Publisher, OneNote, Skype for Business",
                            ProductId = "ProPlus2019Volume",
                            Channel = "PerpetualVL2019",
                            IsVolume = true
                        },
                        new OfficeEdition
                        {
                            DisplayName = "Otthoni és kisvállalati verzió",
                            Description = "Word, Excel, PowerPoint, Outlook, OneNote — vállalkozásokban is használható",
                            ProductId = "HomeBusiness2019Retail",
                            Channel = "Current",
                            IsVolume = false
                        }
                    };

                // The only case that sets ISO URLs, which makes both of its editions MSI installs.
                case OfficeVersion.Office2016:
                    return new[]
                    {
                        new OfficeEdition
                        {
                            DisplayName = "Standard",
                            Description = "Alapvető irodai alkalmazások: Word, Excel, PowerPoint, Outlook, OneNote",
                            ProductId = "Standard2016Volume",
                            Channel = "PerpetualVL2019",
                            IsVolume = true,
                            IsoUrl32 = "https://downloads.example/Install/SW_DVD5_Office_2016_W32_Hungarian_MLF_X20-41370.iso",
                            IsoUrl64 = "https://downloads.example/Install/SW_DVD5_Office_2016_W64_Hungarian_MLF_X20-41370.iso"
                        },
                        new OfficeEdition
                        {
                            DisplayName = "Professional Plus",
                            Description = "Teljes csomag: Word, Excel, PowerPoint, Outlook, Access, Publisher, OneNote, Skype for Business",
                            ProductId = "ProPlus2016Volume",
                            Channel = "PerpetualVL2019",
                            IsVolume = true,
                            IsoUrl64 = "https://downloads.example/Install/SW_DVD5_Office_Professional_Plus_2016_64Bit_Hungarian_MLF_X20-42439.ISO"
                        }
                    };

                // Reached only for a value outside the four named members. The empty array lets
                // callers loop over the result without a null check.
                default:
                    return new OfficeEdition[0];
            }
        }
    }
}

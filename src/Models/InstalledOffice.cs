/*
 * Plain data holder for one installed Office product, with a selection flag.
 */
namespace LanraVio.Models
{
    public class InstalledOffice
    {
        public string DisplayName { get; set; }
        public string Version { get; set; }
        public string ProductCode { get; set; }
        public bool IsClickToRun { get; set; }
        public bool IsSelected { get; set; }
    }
}

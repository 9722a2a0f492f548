/*
 * Offered Office releases. Office2024 is first, so it is the default.
 */
namespace LanraVio.Models
{
    public enum OfficeVersion
    {
        Office2024,
        Office2021,
        Office2019,
        Office2016
    }
}

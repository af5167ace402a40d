/*
 * Three flags the view model reads to choose dongle states.
 */
namespace Pritelio.ProgenesisDongleLicenser
{
    public interface IProductDongleStatus
    {
        bool CanLicense { get; }

        bool IsLicensed { get; }

        bool IsFull { get; }
    }
}

/*
 * Displays one error message text raised while programming a dongle.
 */
namespace Pritelio.ProgenesisDongleLicenser
{
    public interface IShowDongleProgramErrors
    {
        void ShowErrorMessage(string errorToShow);
    }
}

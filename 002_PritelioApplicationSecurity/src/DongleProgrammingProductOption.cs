/*
 * Choice of programming a dongle with or without the Dige option.
 */
namespace Pritelio.Application.Security
{
    public enum DongleProgrammingProductOption
    {
        WithoutDige,
        WithDige
    }
}

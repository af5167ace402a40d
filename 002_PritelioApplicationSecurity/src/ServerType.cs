/*
 * Server-type bit masks, where unchecked casts let the top-bit and all-bits values fit in an int.
 */
namespace Pritelio.Application.Security
{
    public enum ServerType
    {
        None = 0x00,
        Domain = unchecked((int)0x80000000),
        All = unchecked((int)0xFFFFFFFF),
    }
}

/*
 * Kinds of HASP dongle hardware, with None as the zero default.
 */
namespace Pritelio.Application.Security
{
    public enum HaspType
    {
        None = 0,
        TimeHasp,
        MemoHasp1,
        MemoHasp2,
        MemoHasp3,
        MemoHasp4,
        MemoHasp5,
        NetHasp
    }
}

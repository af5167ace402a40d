/*
 * Defines the MemoHasp1 dongle as a StandardHasp built with fixed constructor values.
 */
namespace Pritelio.Application.Security
{
    public sealed class MemoHasp1 : StandardHasp
    {
        public MemoHasp1()
            : base(
                0x00000000,
                926377760,
                926380910,
                HaspType.MemoHasp1)
        {
        }
    }
}

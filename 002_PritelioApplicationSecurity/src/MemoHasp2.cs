/*
 * Defines the MemoHasp2 dongle as a StandardHasp with fixed values.
 */
namespace Pritelio.Application.Security
{
    public sealed class MemoHasp2 : StandardHasp
    {
        public MemoHasp2()
            : base(0x00000000, 926383000, 926364615, HaspType.MemoHasp2)
        {
        }
    }
}

/*
 * Defines the MemoHasp4 dongle as a StandardHasp with fixed values.
 */
namespace Pritelio.Application.Security
{
    public sealed class MemoHasp4 : StandardHasp
    {
        public MemoHasp4()
            : base(0x00000010, 1632, 25804, HaspType.MemoHasp4)
        {
        }
    }
}

/*
 * Defines the MemoHasp3 dongle as a StandardHasp with fixed values.
 */
namespace Pritelio.Application.Security
{
    public sealed class MemoHasp3 : StandardHasp
    {
        public MemoHasp3()
            : base(0x00000000, 926382678, 926373667, HaspType.MemoHasp3)
        {
        }
    }
}

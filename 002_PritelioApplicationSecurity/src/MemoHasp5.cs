/*
 * Defines the MemoHasp5 dongle as an unsealed StandardHasp with fixed values.
 */
namespace Pritelio.Application.Security
{
    public class MemoHasp5 : StandardHasp
    {
        public MemoHasp5()
            : base(0x00000010, 25960, 19836, HaspType.MemoHasp5)
        {
        }
    }
}

/*
 * Lists every situation the view model derives from attached dongles, from none through single,
 * paired and three or more.
 */
namespace Pritelio.ProgenesisDongleLicenser
{
    public enum DongleState
    {
        NoDongle,

        UnsupportedDongle,

        UnprogrammedSingleSeat,

        ProgrammedSingleSeat,

        UnprogrammedNetwork,

        ProgrammedNetwork,

        FullNetwork,

        CanUpgrade,

        PostUpgrade,

        SingleAndNetworkUpgradeNotPossible,

        TwoDonglesNotOfUpgradeType,

        ThreeOrMoreDongles
    }
}

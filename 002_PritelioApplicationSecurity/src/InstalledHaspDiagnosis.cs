/*
 * Diagnoses a dongle from the local side and the network side for one product and a set of
 * required options, then turns the results into a single troubleshooting action. Diagnose fills
 * the public properties and hands the detailed checks to NetHaspDiagnosis and LocalHaspDiagnosis.
 * AdviseNetworkAction maps the network and local net-dongle problems onto an action.
 */
namespace Pritelio.Application.Security
{
    public class InstalledHaspDiagnosis
    {
        private readonly IHasp hasp;
        private readonly LeveledProduct product;
        private readonly ProductOptions requiredOptions;

        public HaspProblem LocalProblem { get; private set; }
        public bool NetworkProgrammable { get; private set; }
        public HaspProblem NetworkProblem { get; private set; }
        public HaspProblem LocalNetHaspProblem { get; private set; }
        public NetHaspTroubleshootingAction NetHaspTroubleshootingAction { get; private set; }
        public string ServerName { get; private set; }

        public InstalledHaspDiagnosis(IHasp hasp, LeveledProduct product, ProductOptions requiredOptions)
        {
            this.hasp = hasp;
            this.product = product;
            this.requiredOptions = requiredOptions;
        }

        /// <summary>
        /// With no drivers, all three problems are NoDrivers. With an INetHasp, the local problem
        /// is NoDongle and the network diagnosis decides the rest. With any other dongle, the local
        /// diagnosis runs and the network problem is NetHaspPreventedByLocalHasp.
        /// NetworkProgrammable is set only in the INetHasp branch, so otherwise it keeps its value
        /// from an earlier call.
        /// </summary>
        public void Diagnose()
        {
            this.ServerName = null;
            if (!this.hasp.HaveHaspDrivers())
            {
                this.LocalProblem = HaspProblem.NoDrivers;
                this.NetworkProblem = HaspProblem.NoDrivers;
                this.LocalNetHaspProblem = HaspProblem.NoDrivers;
            }
            else if (this.hasp is INetHasp)
            {
                this.LocalProblem = HaspProblem.NoDongle;
                var netHasp = (INetHasp)this.hasp;
                var networkDiagnosis = new NetHaspDiagnosis(netHasp, this.product, this.requiredOptions);
                this.NetworkProblem = networkDiagnosis.Diagnose();
                this.ServerName = networkDiagnosis.ServerName;
                this.NetworkProgrammable = networkDiagnosis.CanProgram;
                // A net dongle plugged into this machine is also diagnosed as a local one, and
                // that result lets the advice offer programming here.
                if (netHasp.PresentLocally())
                {
                    var localNetHaspDiagnosis = new LocalHaspDiagnosis(this.hasp, this.product, this.requiredOptions);
                    this.LocalNetHaspProblem = localNetHaspDiagnosis.Diagnose();
                }
                else
                {
                    this.LocalNetHaspProblem = HaspProblem.NoDongle;
                }
            }
            else
            {
                var localHaspDiagnosis = new LocalHaspDiagnosis(this.hasp, this.product, this.requiredOptions);
                this.LocalProblem = localHaspDiagnosis.Diagnose();
                this.NetworkProblem = HaspProblem.NetHaspPreventedByLocalHasp;
                this.LocalNetHaspProblem = HaspProblem.NoDongle;
            }

            NetHaspTroubleshootingAction = AdviseNetworkAction(this.NetworkProblem, this.LocalNetHaspProblem, this.NetworkProgrammable);
        }

        /// <summary>
        /// A stateless mapping. For example, network MachineOff with local Embargo gives
        /// OfferProgramming, and network Embargo when not network-programmable gives
        /// AskUserToPlugNetHaspInLocally. None, NoDrivers and NetHaspPreventedByLocalHasp all fall
        /// through to Unknown.
        /// </summary>
        public static NetHaspTroubleshootingAction AdviseNetworkAction(
            HaspProblem networkProblem,
            HaspProblem localNetHaspProblem,
            bool networkProgrammable)
        {
            switch (networkProblem)
            {
                case HaspProblem.NoConfig:
                case HaspProblem.BadConfig:
                    return NetHaspTroubleshootingAction.AskUserToSelectServer;

                case HaspProblem.UnknownHost:
                case HaspProblem.MachineOff:
                case HaspProblem.ManagerNotRunning:
                case HaspProblem.NoDongle:
                    {
                        // When the server side fails, programming is offered only if a local net
                        // dongle exists but lacks the product; every other local result, NoDongle
                        // included, asks the user to pick a server.
                        switch (localNetHaspProblem)
                        {
                            case HaspProblem.NoDongle:
                                return NetHaspTroubleshootingAction.AskUserToSelectServer;

                            case HaspProblem.NotProgrammed:
                            case HaspProblem.Embargo:
                                return NetHaspTroubleshootingAction.OfferProgramming;

                            default:
                                return NetHaspTroubleshootingAction.AskUserToSelectServer;
                        }
                    }
                case HaspProblem.NotProgrammed:
                case HaspProblem.Embargo:
                case HaspProblem.ProductOptions:
                    if (networkProgrammable)
                    {
                        return NetHaspTroubleshootingAction.OfferProgramming;
                    }

                    return NetHaspTroubleshootingAction.AskUserToPlugNetHaspInLocally;

                default:
                    return NetHaspTroubleshootingAction.Unknown;
            }
        }
    }
}

/*
 * Next step to offer the user when a network dongle check fails.
 */
namespace Pritelio.Application.Security
{
    public enum NetHaspTroubleshootingAction
    {
        Unknown,
        OfferProgramming,
        AskUserToPlugNetHaspInLocally,
        AskUserToSelectServer
    }
}

/*
 * Five application types as enum values, numbered from zero by default.
 */
namespace Sellano.Common
{
    public enum SellanoApplicationType
    {
        VideoCallCenter,
        VOI,
        vControlPRO,
        vControlAgent,
        vControlServer
    }
}

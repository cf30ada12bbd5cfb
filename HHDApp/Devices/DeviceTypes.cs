/*
 * Lists device kinds: the hand-held dynamometer, plus an Unknown value.
 */
using HHDApp.SelectionHelpers;
using LorsaLio.AppStructure;

namespace HHDApp.Devices
{
    public enum DeviceTypes
    {
        HandHeldDynamometer,
        Unknown
    }
}

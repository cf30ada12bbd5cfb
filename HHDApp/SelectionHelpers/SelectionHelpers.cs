/*
 * Enumerations for test option choices: start trigger, displayed measure, force unit, button side
 * and arrow behaviour. Explicit values pin each member's integer regardless of member order.
 */
using ElneLin.Common;

namespace HHDApp.SelectionHelpers
{
    public enum StartTypeEnum
    {
        /// <summary>
        /// NotSelected is 2 here but 4 in ForceUnitsEnum, so its integer differs per enum.
        /// </summary>
        ForceThreshold = 0,
        TimeDelay = 1,
        NotSelected = 2
    }

    public enum DisplayOptionsEnum
    {
        RealTime = 0,
        TotalTime = 1,
        TimePeak = 2,
        AverageForce = 3,
        EndForce = 4,
        AveragePeakToEnd = 5,
        PercentDecreasePeakToEnd = 6
    }

    public enum ForceUnitsEnum
    {
        Pounds = 0,
        KilogramsForce = 1,
        Newtons = 2,
        Kilopascals = 3,
        NotSelected = 4
    }

    public enum ButtonOrientationEnum
    {
        Right,
        Left
    }
    public enum ArrowFunctionEnum
    {
        Scroll,
        Graph
    }
}

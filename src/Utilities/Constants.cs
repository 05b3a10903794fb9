/*
 * Shared constants, including the 15-minute step between forecast time slices.
 */
namespace traffic4all.Utilities
{
    public class Constants
    {
        public static readonly string Now = "Now";
        public static readonly int ForecastTimeSliceInterval = 15;
    }
}

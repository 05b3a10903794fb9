/*
 * Buffers GPS positions from the location service and uploads them to the server on a timer. Each
 * upload is one comma-separated string, and each position in it is a set of pipe-separated fields.
 * StartSendingPhsData hooks three events. The position event appends to the shared static list
 * phs. The traffic-is-wrong start and end events rebuild the single DispatcherTimer with a 15- or
 * 60-second interval. Each tick runs SendPHS, which drains phs into a string under a lock on the
 * list. It then hands that string to the static FcdRequest, together with the auth token, a
 * vehicle id and the current mode.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using traffic4all.Dorvadex.Requests;

namespace traffic4all.Dorvadex.Common
{
    public static class PointHeadingSpeedManager
    {
        public static readonly int DbVehicleIdKey = 0;

        /// <summary>
        /// Turns a speed in metres per second into miles per hour; for example, 10 m/s is written
        /// as about 22.37 in the upload.
        /// </summary>
        public static readonly double MetersPerSecondToMilesPerHourConversionConstant = 2.2369362920544025;
        /// <summary>
        /// Timer periods in seconds: RapidReportInterval while traffic-is-wrong mode is on,
        /// SendGpsToServerInterval otherwise.
        /// </summary>
        public static readonly int RapidReportInterval = 15;
        public static readonly int SendGpsToServerInterval = 60;

        public static readonly int IntervalBetweenPhsPoints = 15;

        /// <summary>
        /// How long either side waits for the lock on phs. If the lock cannot be taken in time,
        /// that piece of work is skipped rather than waiting longer.
        /// </summary>
        public static readonly int LockTimeoutInMilliSeconds = 1000;

        /// <summary>
        /// Positions waiting for upload. The PositionChanged handler adds to it and SendPHS drains
        /// it, both under Monitor on this list.
        /// </summary>
        private static List<GeoPosition<GeoCoordinate>> phs = new List<GeoPosition<GeoCoordinate>>();

        /// <summary>
        /// Time of the last accepted position, used to drop positions that arrive within one second
        /// of it.
        /// </summary>
        private static DateTime lastPointRecv = DateTime.Now;

        private static FcdRequest fcdRequest = new FcdRequest();

        private static DispatcherTimer timer = null;

        /// <summary>
        /// Mode flag sent with each upload; only CreateTimer sets it.
        /// </summary>
        private static bool isWrongColorMode = false;

        /// <summary>
        /// true if this timer is used for sending phones rapid report
        /// if it is false this timer is used to send normal phs data
        /// </summary>
        private static void CreateTimer(bool bIsWrongColorMode)
        {
            // The timer and its single Tick handler are created on the first call only. Later
            // calls just stop it, change the interval and restart it, so switching modes never
            // stacks handlers.
            if (timer == null)
            {
                timer = new DispatcherTimer();
                timer.Tick += (oo, ee) =>
                {
                    SendPHS();
                };
            }

            timer.Stop();

            if (bIsWrongColorMode)
            {
                timer.Interval = TimeSpan.FromSeconds(RapidReportInterval);
            }
            else
            {
                timer.Interval = TimeSpan.FromSeconds(SendGpsToServerInterval);
            }

            isWrongColorMode = bIsWrongColorMode;

            timer.Start();
        }

        private static void SendPHS()
        {
            // When not logged in, a login is attempted and the buffered points are kept for a
            // later tick.
            if (TrafficClient.Instance.IsLoggedIn())
            {
                if (App.AppStates != null)
                {


                    if (phs.Count() > 0)
                    {

                        String points = null;

                        // The list is turned into text and cleared inside one lock, so a position
                        // added from another thread is neither lost between the two steps nor sent
                        // twice. If the lock is not obtained, points stays null, nothing is sent
                        // and the buffer waits for the next tick.
                        if (Monitor.TryEnter(phs, LockTimeoutInMilliSeconds))
                        {
                            try
                            {
                                points = string.Join(",", phs.Select(a => ToString(a)).ToArray());
                                phs.Clear();
                            }
                            finally { Monitor.Exit(phs); }
                        }

                        // A missing or expired vehicle id is replaced with a new random one before
                        // sending.
                        if (App.AppStates.VehicleId == null || App.AppStates.VehicleId.IsExpired)
                        {
                            App.AppStates.VehicleId = new StoredVehicleId();
                        }

                        var vehicleId = App.AppStates.VehicleId.ToString();

                        if (points != null)
                        {
                            fcdRequest.SetParam(DorvadexRequest.AuthTokenID, points, vehicleId, isWrongColorMode);
                            fcdRequest.PerformRequest();
                        }
                    }
                }
            }
            else
            {
                TrafficClient.Instance.TryLogin();
            }
        }


        public static void StartSendingPhsData()
        {
            // Attaches the position handler and the traffic-is-wrong start and end handlers; each
            // call adds another copy of all three.
            App.LocationServices.PositionChanged += (o, e) =>
                {
                    // Add the current position to the list
                    if (((DateTime.Now - lastPointRecv).TotalSeconds > 1))
                    {
                        if (Monitor.TryEnter(phs, LockTimeoutInMilliSeconds))
                        {
                            try { phs.Add(e.Position); }
                            finally { Monitor.Exit(phs); }
                        }
                        // lastPointRecv moves on even when the lock timed out, so a position
                        // dropped that way is not retried.
                        lastPointRecv = DateTime.Now;
                    }
                };

            // Starts in normal mode with the 60-second interval.
            CreateTimer(false);

            App.TrafficIsWrongStart += (o, e) =>
                {
                    // create timer for rapid reporting
                    CreateTimer(true);
                };

            App.TrafficIsWrongEnded += (o, e) =>
                {
                    // create timer for sending normal analytic data
                    CreateTimer(false);
                };
        }

        /// <summary>
        /// Only the timer is stopped. Positions keep collecting in phs, and a later
        /// traffic-is-wrong start or end event restarts the timer through CreateTimer.
        /// </summary>
        public static void StopSendingPhsData()
        {
            if (timer == null)
                return;

            timer.Stop();
        }


        /// <summary>
        /// Formats one position as latitude|longitude|course|speed|UTC time|horizontal accuracy,
        /// using invariant culture so decimals use a point. A NaN course or speed becomes 0; Equals
        /// is used because NaN == NaN is false. A course of 271.8 is cut to 271, and 10 m/s is
        /// written as about 22.37.
        /// </summary>
        private static String ToString(GeoPosition<GeoCoordinate> position)
        {
            GeoCoordinate coord = position.Location;

            return string.Join(
                "|",
                new[]
                    { 
                        coord.Latitude.ToString(CultureInfo.InvariantCulture),
                        coord.Longitude.ToString(CultureInfo.InvariantCulture), 

                        coord.Course.Equals(Double.NaN) 
                            ? "0"
                            : ((int)(coord.Course)).ToString(CultureInfo.InvariantCulture),

                        coord.Speed.Equals(Double.NaN)
                            ? "0"
                            : (MetersPerSecondToMilesPerHourConversionConstant * coord.Speed).ToString(CultureInfo.InvariantCulture),

                        string.Format("{0}Z", position.Timestamp.ToUniversalTime().ToString("s", CultureInfo.InvariantCulture).Replace(' ', 'T')),

                        coord.HorizontalAccuracy.ToString(CultureInfo.InvariantCulture)
                    });
        }

    }

    /// <summary>
    /// A random vehicle id that expires one hour after it is created, in local time; ToString gives
    /// the GUID's default text.
    /// </summary>
    public class StoredVehicleId
    {
        public Guid VehicleId { get; set; }
        public DateTime Expires { get; set; }
        public Boolean IsExpired
        {
            get { return DateTime.Now.CompareTo(this.Expires) > 0; }
        }

        public override string ToString()
        {
            return this.VehicleId.ToString();
        }

        public StoredVehicleId()
        {
            this.VehicleId = Guid.NewGuid();
            this.Expires = DateTime.Now.Add(TimeSpan.FromHours(1));
        }
    }

}

using System;
// use System.Windows.Media.Geometry or Microsoft.Phone.Controls.Maps.Geometry
// neither provides required functionality
using System.Device.Location;

namespace traffic4all.Dorvadex.Requests
{
    public class Point
    {
        internal Point(Int32 x, Int32 y)
        {
            X = x;
            Y = y;
        }

        internal int X { get; set; }
        internal int Y { get; set; }
    }

    /// <summary>
    /// Great-circle distance on a sphere.
    /// </summary>
    public static class Haversine
    {
        /// <summary>
        /// Name: Haversine formula
        /// Provides great-circle distance between two coordinates, 
        /// which takes into account that the Earth is not flat. 
        /// It's accurate within 0.3%.
        /// </summary>
        /// <param name="here"></param>
        /// <param name="there"></param>
        /// <returns>distance in miles</returns>
        public static double Distance(Coordinate here, Coordinate there)
        {
            // A radius of 3960 gives the result in miles. For example, 1 degree of latitude is
            // about 3960 × π/180 ≈ 69.1 miles.
            int R = 3960;  // earth's mean radius in miles

            double dLat = (there.Latitude - here.Latitude).ToRadian();
            double dLon = (there.Longitude - here.Longitude).ToRadian();

            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                        Math.Cos((here.Latitude).ToRadian()) * Math.Cos((there.Latitude).ToRadian()) *
                        Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            // Clamping to 1 keeps rounding error from passing a value above 1 to Asin, which would
            // return NaN for nearly antipodal points.
            double c = 2d * Math.Asin(Math.Min(1.0, Math.Sqrt(a)));

            double d = R * c;
            return d;
        }

        private static double ToRadian(this double val)
        {
            return (Math.PI / 180d) * val;
        }
    }

    public class Coordinate
    {
        public Coordinate(Double lat, Double longi)
        {
            Latitude = lat;
            Longitude = longi;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>
        /// Invariant culture keeps '.' as the decimal separator in the "lat|lon" form; for example
        /// "47.6|-122.3".
        /// </summary>
        public override String ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}|{1}", Latitude, Longitude);
        }
    }
}

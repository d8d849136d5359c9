// Stand-in for the platform's mathematics library (Solribex.Mathematics.Model): lengths, angles,
// percentages, speeds, positions and the rhumb-line formula, with real arithmetic.
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;

namespace Solribex.Mathematics.Model.Dimensions.Length
{
    public readonly record struct Metre(double Value)
    {
        public static Metre operator /(Metre metre, double divisor) => new(metre.Value / divisor);
    }
}

namespace Solribex.Mathematics.Model.Dimensions.PlaneAngle
{
    public readonly record struct ArcDegree(double Value)
    {
        public static ArcDegree Degree180 => new(180);

        public static ArcDegree operator +(ArcDegree a, ArcDegree b) => new(a.Value + b.Value);

        /// <summary>The same direction within [0, 360).</summary>
        public ArcDegree AbsAngle()
        {
            var resto = Value % 360;
            return new(resto < 0 ? resto + 360 : resto);
        }
    }
}

namespace Solribex.Mathematics.Model.Dimensions
{
    public readonly record struct Percent(float Value);
}

namespace Solribex.Mathematics.Model.Dimensions.Speed
{
    public readonly record struct KilometrePerHour(float Value);
}

namespace Solribex.Mathematics.Model.Geographic
{
    /// <summary>East (X) and north (Y) offsets on a UTM plane.</summary>
    public readonly record struct PositionUtm2D(Metre X, Metre Y);

    /// <summary>A latitude and longitude in degrees.</summary>
    public readonly record struct PositionGeographic(double Latitude, double Longitude)
    {
        public const double EarthRadius = 6371e3;

        /// <summary>The point reached by following a constant bearing for the distance given.</summary>
        public PositionGeographic RhumbDestinationPoint(Metre distance, ArcDegree bearing)
        {
            var delta = distance.Value / EarthRadius;
            var phi1 = Latitude * Math.PI / 180;
            var lambda1 = Longitude * Math.PI / 180;
            var theta = bearing.Value * Math.PI / 180;

            var deltaPhi = delta * Math.Cos(theta);
            var phi2 = phi1 + deltaPhi;
            if (Math.Abs(phi2) > Math.PI / 2) phi2 = phi2 > 0 ? Math.PI - phi2 : -Math.PI - phi2;

            var deltaPsi = Math.Log(Math.Tan(phi2 / 2 + Math.PI / 4) / Math.Tan(phi1 / 2 + Math.PI / 4));
            var q = Math.Abs(deltaPsi) > 10e-12 ? deltaPhi / deltaPsi : Math.Cos(phi1);
            var lambda2 = lambda1 + delta * Math.Sin(theta) / q;

            var longitude = (lambda2 * 180 / Math.PI + 540) % 360 - 180;
            return new(phi2 * 180 / Math.PI, longitude);
        }
    }
}

// Stand-in for the platform's drawing, legend, date and map types (Solribex.Mathematics.Model):
// colours and paints, fixed and colour-scale legends, epoch dates and the drawn shape map.
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Mathematics.Model.Drawing
{
    public readonly record struct Color(byte A, byte R, byte G, byte B)
    {
        public Color(byte r, byte g, byte b) : this(255, r, g, b) { }
    }

    public static class Colors
    {
        public static Color Red => new(255, 0, 0);
        public static Color Blue => new(0, 0, 255);
        public static Color Yellow => new(255, 255, 0);
        public static Color Transparent => new(0, 0, 0, 0);
    }

    public sealed class Paint(float largura, Color cor, bool paintDoLambo = false)
    {
        public float Largura { get; } = largura;
        public Color Cor { get; } = cor;
        public bool PaintDoLambo { get; } = paintDoLambo;
    }

    /// <summary>A map legend drawn with a paint.</summary>
    public abstract class LegendWithPaint(Paint paint)
    {
        public Paint Paint { get; } = paint;
    }
}

namespace Solribex.Mathematics.Model.Legends
{
    /// <summary>One colour for everything it draws.</summary>
    public sealed class LegendaFixa(Color cor, Paint paint) : LegendWithPaint(paint)
    {
        public Color Cor { get; } = cor;
    }

    /// <summary>Spreads its colours evenly from the minimum to the maximum value.</summary>
    public sealed class LegendaCustomColorStrategy(Color[] cores, double minimo, double maximo, float opacidade, Paint paint)
        : LegendWithPaint(paint)
    {
        public Color Cor(double valor)
        {
            var posicao = maximo > minimo ? (valor - minimo) / (maximo - minimo) : 0;
            var indice = (int)Math.Round(Math.Clamp(posicao, 0, 1) * (cores.Length - 1));
            return cores[indice] with { A = (byte)(cores[indice].A * opacidade) };
        }
    }
}

namespace Solribex.Mathematics.Model.TimeDate
{
    /// <summary>Milliseconds since the platform's epoch, 1 January 2000 UTC.</summary>
    public readonly record struct SolribexEpochDateTime(long Milliseconds)
    {
        public static readonly DateTime Epoch = new(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static SolribexEpochDateTime Now => new((long)(DateTime.UtcNow - Epoch).TotalMilliseconds);
    }

    public readonly record struct Year(int Value);

    /// <summary>Whole seconds since the platform's epoch.</summary>
    public readonly record struct CoarseSolribexEpochDateTime(uint Seconds)
    {
        private DateTime Date => SolribexEpochDateTime.Epoch.AddSeconds(Seconds);

        public int Day => Date.Day;
        public int Month => Date.Month;
        public Year Year => new(Date.Year);
        public int Hour => Date.Hour;
        public int Minute => Date.Minute;
    }
}

namespace Solribex.Mathematics.Model.GeoMapping
{
    public enum ShapeType { Body }

    public sealed record ShapePoint(PositionGeographic Position, double Value);

    /// <summary>A map drawn on the screen: its points, each with the value drawn there.</summary>
    public sealed class ShapeMap(ShapeType type)
    {
        public ShapeType Type { get; } = type;

        public List<ShapePoint> Points { get; } = new();
    }
}

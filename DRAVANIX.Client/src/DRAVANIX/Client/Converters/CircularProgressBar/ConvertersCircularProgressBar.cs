using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace DRAVANIX.Client.Converters.CircularProgressBar
{
    /// <summary>
    /// Gives the end point of the progress arc inside a square of side ActualWidth, measured
    /// clockwise from twelve o'clock.
    /// </summary>
    public class ArcEndPointConverter : IMultiValueConverter
    {
        // Converting from a percentage
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // these values, in order, consist of:
            //  ActualWidth, Value, Minimum, Maximum
            double aw = values[0].ExtractDouble();
            double value = values[1].ExtractDouble();
            double min = values[2].ExtractDouble();
            double max = values[3].ExtractDouble();
            // A missing, non-double or infinite input becomes NaN, and Binding.DoNothing keeps the
            // target's current value.
            if (new[] { aw, value, min, max }.AnyNan()) return Binding.DoNothing;
            // overwrite value if there is a percentage value
            if (values.Length == 5)
            {
                double percent = values[4].ExtractDouble();
                // An optional fifth value is a fraction, used only when above zero. For example,
                // min 0, max 200 and percent 0.25 give value 50.
                if (!double.IsNaN(percent) && percent > 0)
                {
                    value = (max - min) * percent;
                }
            }
            // find the percentage done
            double perc = max <= min ? 1 : (value - min) / (max - min);
            // extract the angle in degrees
            double deg = 360.0 * perc;
            // get the angle in radians
            double rad = deg * (Math.PI / 180);
            // start at the center
            var start = new Point(aw / 2, aw / 2);
            // find the angle
            double hyp = aw / 2;
            // For example, width 100 at 25% is 90 degrees: cos 0 and sin 1 give (100, 50), the
            // middle of the right edge. Y is subtracted because screen Y grows downward.
            double dy = Math.Cos(rad) * hyp;
            double dx = Math.Sin(rad) * hyp;
            return new Point(start.X + dx, start.Y - dy);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// True tells the arc to take the long way round. Exactly 50% is still a small arc.
    /// </summary>
    public class LargeArcConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // these values, in order, consist of:
            //  Value, Minimum, Maximum
            double value = values[0].ExtractDouble();
            double min = values[1].ExtractDouble();
            double max = values[2].ExtractDouble();
            if (new[] { value, min, max }.AnyNan()) return Binding.DoNothing;
            // overwrite value if there is a percentage value
            if (values.Length == 4)
            {
                double percent = values[3].ExtractDouble();
                if (!double.IsNaN(percent) && percent > 0)
                {
                    value = (max - min) * percent;
                }
            }
            // find the percentage done
            double perc = max <= min ? 1 : (value - min) / (max - min);
            // IF we reached 50% then it has to be a large arc
            return perc > .5;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    internal static class LocalEx
    {
        public static double ExtractDouble(this object val)
        {
            // Only a boxed double gets through; int, string, null and infinities all become NaN.
            double rv = val as double? ?? double.NaN;
            return double.IsInfinity(rv) ? double.NaN : rv;
        }

        // Find out if any of our values are NaN
        public static bool AnyNan(this System.Collections.Generic.IEnumerable<double> vals)
        {
            return vals.Any(double.IsNaN);
        }
    }

    /// <summary>
    /// A positive double width gives the top centre, e.g. 80 gives (40, 0). Anything else gives (0,
    /// 0).
    /// </summary>
    public class StartPointConverter : IValueConverter
    {
        [Obsolete()]
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is double && (double)value > 0)
            {
                return new Point((double)value / 2, 0);
            }
            return new Point();
        }

        [Obsolete()]
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}

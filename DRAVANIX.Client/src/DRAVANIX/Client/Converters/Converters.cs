/*
 * Provides WPF value converters for bindings in the client's views. Most share one guard: a
 * DependencyProperty.UnsetValue input, meaning no value resolved yet, gets a fallback result
 * instead of being cast. They turn booleans into their inverse, a latency in milliseconds into a
 * brush and a label, first and last names into initials, the first NAS entry of a collection into
 * a page's visibility, and VPN enum values into names, numbers and field visibility. Only
 * InvertBooleanValueConverter and EnumKeyToIntegerConverter convert back; the others throw
 * NotImplementedException from ConvertBack.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace DRAVANIX.Client.Converters
{
    /// <summary>
    /// This converter inverts a boolean value in both directions
    /// </summary>
    public class InvertBooleanValueConverter : IValueConverter
    {
        /// <summary>
        /// UnsetValue returns false; any other value is unboxed to bool, so true gives false, and a
        /// null or non-bool value throws on the cast.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool booleanValue = false;
            if (value != DependencyProperty.UnsetValue)
            {
                booleanValue = (bool)value;
                return !booleanValue;
            }

            return booleanValue;
        }

        /// <summary>
        /// Mirrors Convert, so a two-way binding is inverted in both directions and UnsetValue
        /// again yields false.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool booleanValue = false;
            if (value != DependencyProperty.UnsetValue)
            {
                booleanValue = (bool)value;
                return !booleanValue;
            }

            return booleanValue;
        }
    }

    /// <summary>
    /// This converter converts Latency to color
    /// Latency <= 100(ms) - GREEN
    /// 100 < Latency <= 200(MS) - Blue
    /// 200 < Latency <= 300(MS) - Orange
    /// 300 < Latency - Red
    /// </summary>
    public class LatencyToColorConverter : IValueConverter
    {
        /// <summary>
        /// Example: 150 fails the 100 limit and passes the 100 to 200 test, giving the (76,196,213)
        /// brush; exactly 100 is still the first colour, and exactly 300 still gets the (204,102,0)
        /// brush.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int latencyGreenLimit = 100;
            int latencyBlueLimit = 200;
            int latencyOrangeLimit = 300;

            if (value != DependencyProperty.UnsetValue)
            {
                //Convert from Database Connectivity to object
                decimal? latency = (decimal?)value;

                // Null and the two decimal extremes act as a no-data marker and get the
                // (160,176,180) brush; the value must box as a decimal, so an int or double throws
                // on the cast above.
                if (latency == null || latency == decimal.MinValue || latency == decimal.MaxValue)
                {
                    return new SolidColorBrush(Color.FromRgb(160, 176, 180));
                }
                else if (latency <= latencyGreenLimit)
                {
                    return new SolidColorBrush(Color.FromRgb(78, 186, 111));
                }
                else if (latency > latencyGreenLimit && latency <= latencyBlueLimit)
                {
                    return new SolidColorBrush(Color.FromRgb(76, 196, 213));
                }
                else if (latency > latencyBlueLimit && latency <= latencyOrangeLimit)
                {
                    return new SolidColorBrush(Color.FromRgb(204, 102, 0));
                }
                else if (latency > latencyOrangeLimit)
                {
                    return new SolidColorBrush(Color.FromRgb(252, 0, 0));
                }
            }

            // Reached only for UnsetValue, because the branches above cover every non-null
            // decimal; that case shows the same (252,0,0) brush as a latency above 300.
            return new SolidColorBrush(Color.FromRgb(252, 0, 0));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// This converter converts the Latency value to a formatted string to be displayed
    /// Latency <= 1(ms) - Show 1 ms
    /// Latency > 999(ms) - Show 999+ ms
    /// </summary>
    public class LatencyToStringConverter : IValueConverter
    {
        /// <summary>
        /// Example: 0.4 shows 1 ms, 12.5 shows 12 ms because Math.Round rounds halves to even, and
        /// 1000 shows 999+ ms; null, the decimal extremes and UnsetValue give an empty string with
        /// no ms suffix.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int latencyMinimumLimit = 1;
            int latencyMaximumLimit = 999;

            string latencyToDisplay = string.Empty;

            if (value != DependencyProperty.UnsetValue)
            {
                //Convert from Database Connectivity to object
                decimal? latency = (decimal?)value;
                if (latency != null && latency != decimal.MinValue && latency != decimal.MaxValue)
                {
                    if (latency <= latencyMinimumLimit)
                    {
                        latencyToDisplay = "1";
                    }
                    else if (latency > latencyMaximumLimit)
                    {
                        latencyToDisplay = "999+";
                    }
                    else
                    {
                        latencyToDisplay = Math.Round(latency.Value).ToString();
                    }

                    latencyToDisplay += " ms";
                }
            }

            return latencyToDisplay;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// This converter converts the First name and last name of the User to the initials
    /// </summary>
    public class StringAbbreviateConverter : IMultiValueConverter
    {
        /// <summary>
        /// Takes the upper-cased first character of each non-blank name, uses a space for a blank
        /// or null one, then trims the pair; for example ann and lee give AL, and a blank first
        /// name with lee gives L. At least two values are needed, and each must be a string or
        /// null.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
            {
                string initials = ((string.IsNullOrWhiteSpace((string)values[0]) ? " " : ((string)values[0]).ElementAt(0).ToString().ToUpper())
                    + (string.IsNullOrWhiteSpace((string)values[1]) ? " " : ((string)values[1]).ElementAt(0).ToString().ToUpper()));
                return initials.Trim();
            }
            else
            {
                return string.Empty;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// This converter converts the Access Token's validity to decide whether to show the Import NAS page
    /// or Account In progress page in the Cloud Tab
    /// </summary>
    public class AccessTokenValidityToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Expects a ReadOnlyObservableCollection&lt;object&gt; whose first item is a
        /// NASEntryModel, and checks only that first entry. Parameter Account shows the element
        /// when the token is invalid and NASEntryProperties is set, and parameter NAS shows it when
        /// NASEntryProperties is null. Every other case, including a null value, collapses it, and
        /// an empty collection makes First throw.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string convertToDecidePage = parameter as string;
            if (value != DependencyProperty.UnsetValue && value != null)
            {
                System.Collections.ObjectModel.ReadOnlyObservableCollection<object> listNASEntry = (System.Collections.ObjectModel.ReadOnlyObservableCollection<object>)value;
                if ((convertToDecidePage == "Account") && (((Client.Model.NASEntryModel)(listNASEntry.First())).IsAccessTokenInvalid) && ((Client.Model.NASEntryModel)(listNASEntry.First())).NASEntryProperties != null)
                {
                    return Visibility.Visible;
                }
                else if((convertToDecidePage == "NAS") && ((Client.Model.NASEntryModel)(listNASEntry.First())).NASEntryProperties == null)
                {
                    return Visibility.Visible;
                }
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// This converter converts the Enum to a number and vice-versa
    /// </summary>
    public class EnumKeyToIntegerConverter : IValueConverter
    {
        /// <summary>
        /// The converter parameter names the enum type: Convert turns a stored Int64 into the
        /// member's name, and ConvertBack parses that name back into an Int64.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return GetEnumString((string)parameter, value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return GetEnumNumber((string)parameter, value);
        }

        private string GetEnumString(string enumTypeParameter, object value)
        {
            bool valueNotNull = value != null && !(value == DependencyProperty.UnsetValue);
            if (!valueNotNull) { return null; } else
            switch (enumTypeParameter)
            {
                case "VPNProtocolType":
                    // The value must box as Int64, so an int throws on the unboxing cast; a number
                    // with no matching member comes back as its digits.
                    Protocol.Core.Constants.VPNProtocol VPNProtocol = (Protocol.Core.Constants.VPNProtocol)((Int64?)value);
                    return VPNProtocol.ToString();
                case "VPNAuthenticationType":
                    Protocol.Core.Constants.AuthenticationType authentication = (Protocol.Core.Constants.AuthenticationType)((Int64?)value);
                    return authentication.ToString();
                case "VPNEncryptionType":
                    Protocol.Core.Constants.EncryptionLevel encryption = (Protocol.Core.Constants.EncryptionLevel)((Int64?)value);
                    return encryption.ToString();
            }

            // An enum type name other than the three cases gives null.
            return null;
        }

        private Int64? GetEnumNumber(string enumTypeParameter, object value)
        {
            bool valueNotNull = value != null && !(value == DependencyProperty.UnsetValue);
            if (!valueNotNull) { return null; } else
            switch (enumTypeParameter)
            {
                case "VPNProtocolType":
                    Protocol.Core.Constants.VPNProtocol vpnProtocol;
                    // The TryParse result is not checked, so an unknown name leaves the enum's
                    // zero value and 0 is returned.
                    Enum.TryParse((string)value, out vpnProtocol);
                    return (Int64)vpnProtocol;
                case "VPNAuthenticationType":
                    Protocol.Core.Constants.AuthenticationType authType;
                    Enum.TryParse((string)value, out authType);
                    return (Int64)authType;
                case "VPNEncryptionType":
                    Protocol.Core.Constants.EncryptionLevel encType;
                    Enum.TryParse((string)value, out encType);
                    return (Int64)encType;
            }

            return null;
        }

    }

    /// <summary>
    /// This converter converts the Protocol type to decide whether the Authentication type should be visible or
    /// the WireGuard key should be visible
    /// </summary>
    public class VPNTypeComboboxVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Parses the protocol name, then decides per parameter: the authentication type shows for
        /// OpenVPN and Wireguard, encryption only for OpenVPN, and the pre-shared key only for
        /// Wireguard. An unparsable name leaves the enum's zero value in vpnProtocol.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && !(value == DependencyProperty.UnsetValue))
            {
                string parameterName = (string)parameter;
                Protocol.Core.Constants.VPNProtocol vpnProtocol;
                Enum.TryParse((string)value, out vpnProtocol);
                switch (parameterName)
                {
                    case "VPNAuthenticationType":
                        return ((vpnProtocol == Protocol.Core.Constants.VPNProtocol.OpenVPN || vpnProtocol == Protocol.Core.Constants.VPNProtocol.Wireguard) ? Visibility.Visible : Visibility.Collapsed);
                    case "VPNEncryptionType":
                        return ((vpnProtocol == Protocol.Core.Constants.VPNProtocol.OpenVPN) ? Visibility.Visible : Visibility.Collapsed);
                    case "PreSharedkey":
                        return ((vpnProtocol == Protocol.Core.Constants.VPNProtocol.Wireguard) ? Visibility.Visible : Visibility.Collapsed);
                }

                // Any other parameter name collapses the field.
                return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Builds lookup dictionaries from the Description attributes on enum members and translates
 * integer codes between an external numbering and the VPNType, VPNEncType and VPNAuthType enums.
 * The two dictionary builders reflect over each enum field and keep only non-blank descriptions,
 * one keyed by member name and one by integer value. The conversion methods are plain switches
 * with fallback results, so unlisted inputs still return a value. DataPipe is a WPF Freezable that
 * copies whatever is set on Source into Target whenever Source changes, and DataPipeCollection
 * groups such pipes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using DRAVANIX.Client.Constants;

namespace DRAVANIX.Client.Helpers
{
    public static class EnumsHelper
    {
        /// <summary>
        /// Keys are member names. Members with no Description, or a blank one, are left out, so the
        /// result can have fewer entries than the enum. type must be an enum type, or Enum.GetNames
        /// throws.
        /// </summary>
        public static Dictionary<string, string> GetEnumAndDescriptionValues(Type type)
        {
            var enumAndDescriptionSet = new Dictionary<string, string>();
            string[] names = Enum.GetNames(type);
            foreach (var m in names)
            {
                FieldInfo fi = type.GetField(m);

                var attrs = fi.GetCustomAttributes(typeof(DescriptionAttribute), true);
                foreach (DescriptionAttribute attr in attrs)
                {
                    if (!string.IsNullOrWhiteSpace(attr.Description))
                    {
                        enumAndDescriptionSet.Add(m, attr.Description);
                    }
                }
            }

            return enumAndDescriptionSet;
        }

        /// <summary>
        /// For example, 4 maps to VPNType.SSTP. Code 3 and any other unlisted code fall back to
        /// SOFTETHER_L2TP_IPSEC.
        /// </summary>
        public static int GetVPNConfigTypeFromNASVPNType(int protocol)
        {
            switch (protocol)
            {
                case 0: return (int) VPNType.OPENVPN;
                case 1: return (int) VPNType.SOFTETHER_L2TP_IPSEC;
                case 2: return (int) VPNType.SOFTETHER_OPENVPN;
                case 4: return (int) VPNType.SSTP;
                default: return (int) VPNType.SOFTETHER_L2TP_IPSEC;
            }
        }

        /// <summary>
        /// Reverses the mapping above for the four listed types. Its default is 0, which the
        /// forward method turns into OPENVPN rather than into its own fallback.
        /// </summary>
        public static int GetVPNTypeFromNASConfigVPNType(int protocol)
        {
            switch (protocol)
            {
                case (int) VPNType.OPENVPN: return 0;
                            case (int) VPNType.SOFTETHER_L2TP_IPSEC:return 1;
                            case (int) VPNType.SOFTETHER_OPENVPN:return 2;
                            case (int) VPNType.SSTP:return 4;
                            default: return 0;
                        }
                    }


        /// <summary>
        /// 0, 1 and 2 select AES128, AES192 and AES256. Any other code, negatives included, also
        /// gives AES256.
        /// </summary>
        public static int GetEncTypeFromNASConfigEncType(int protocol)
        {
            switch (protocol)
            {
                case 0: return (int) VPNEncType.AES128;
                case 1: return (int) VPNEncType.AES192;
                case 2: return (int) VPNEncType.AES256;
                default: return (int) VPNEncType.AES256;
            }
        }

        /// <summary>
        /// Only 1 selects USERNAME. Both 2 and every unlisted code end up at USERNAMECERTIFICATE.
        /// </summary>
        public static int GetAuthTypeFromNASConfigAuthType(int protocol)
        {
            switch (protocol)
            {
                case 1:  return (int) VPNAuthType.USERNAME;
                case 2: return  (int) VPNAuthType.USERNAMECERTIFICATE;
            }

            return (int)VPNAuthType.USERNAMECERTIFICATE;
        }

        /// <summary>
        /// Keyed by numeric value. The (int) unboxing below requires an int-backed enum, since a
        /// boxed enum with another underlying type can't be unboxed to int.
        /// </summary>
        public static Dictionary<int, string> GetEnumValueAndDescriptionValues(Type type)
        {
            var enumAndDescriptionSet = new Dictionary<int, string>();
            var values = Enum.GetValues(type);
            foreach (var m in values)
            {
                // ToString on the boxed enum value gives the member name used to look up its
                // field.
                FieldInfo fi = type.GetField(m.ToString());

                var attrs = fi.GetCustomAttributes(typeof(DescriptionAttribute), true);
                foreach (DescriptionAttribute attr in attrs)
                {
                    if (!string.IsNullOrWhiteSpace(attr.Description))
                    {
                        enumAndDescriptionSet.Add((int) m, attr.Description);
                    }
                }
            }

            return enumAndDescriptionSet;
        }
    }

    public class DataPipeCollection : FreezableCollection<DataPipe>
    {
    }

    /// <summary>
    /// Data flows one way. Setting Source pushes the new value into Target, but setting Target
    /// directly never changes Source.
    /// </summary>
    public class DataPipe : Freezable
    {
        public object Source
        {
            get { return GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(object), typeof(DataPipe),
              new FrameworkPropertyMetadata(null, OnSourceChanged));

        /// <summary>
        /// Dependency property callbacks must be static, so this forwards to the virtual instance
        /// method, which subclasses can override.
        /// </summary>
        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DataPipe)d).OnSourceChanged(e);
        }

        protected virtual void OnSourceChanged(DependencyPropertyChangedEventArgs e)
        {
            // Runs only when Source actually changes. Assigning Source its current value raises no
            // callback, so Target keeps whatever it holds.
            Target = e.NewValue;
        }

        public object Target
        {
            get { return GetValue(TargetProperty); }
            set { SetValue(TargetProperty, value); }
        }

        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.Register("Target", typeof(object), typeof(DataPipe),
              new FrameworkPropertyMetadata(null, null));

        /// <summary>
        /// Freezable needs this factory to clone or freeze the object, and returning DataPipe keeps
        /// clones of the right type.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new DataPipe();
        }
    }
}

/*
 * Wraps a float whose setter lets FloatPropertyChanging subscribers veto a new value through an
 * out flag. The stored value is printed with two decimals. A static helper returns a string's
 * length for QTH.
 */
using System;
using System.ComponentModel;

namespace DRAVANIX.Client.EventAggregator
{
    public class QTH_Callbacks
    {
        private float fField;

        public QTH_Callbacks()
        {
        }

        public float FloatProperty
        {
            get
            {
                return this.fField;
            }
            set
            {
                bool boolValue = false;

                if (this.FloatPropertyChanging != null)
                    this.FloatPropertyChanging(value, out boolValue);

                // With no subscribers, the flag stays false and the value is stored; a handler
                // that sets it true keeps the old value.
                if (!boolValue)
                    this.fField = value;
            }
        }

        public override string ToString()
        {
            // "F2" rounds to two decimals, for example 3.14159 becomes "3.14".
            return this.fField.ToString("F2");
        }

        /// <summary>
        /// String length function pointer for QTH to calculate SSID length
        /// </summary>
        public static Int32 GetStringLength(String str)
        {
            return str.Length;
        }
        public event PropertyChangingEventHandler FloatPropertyChanging;
    }
}

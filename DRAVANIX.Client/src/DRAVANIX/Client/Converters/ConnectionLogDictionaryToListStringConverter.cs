/*
 * Inverts a map from long keys to string lists into a map from each string to a key, for one-way
 * WPF bindings. For example, {1: ["a","b"], 2: ["b"]} becomes {"a": 1, "b": 1}, because a string
 * keeps the first key that listed it in enumeration order. A null or unset input gives an empty
 * dictionary instead of failing the binding.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DRAVANIX.Client.Converters
{
    public class ConnectionLogDictionaryToListStringConverter : IValueConverter
    {
        /// <summary>
        /// Converts ConnectionLogs dictionary to a dictionary of strings mapped to their Month
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (null != value && !(value == DependencyProperty.UnsetValue))
            {
                // Any other input type throws InvalidCastException here, since the cast is direct
                // rather than "as".
                System.Collections.Generic.Dictionary<long, System.Collections.Generic.List<String>> dictionaryObj = (System.Collections.Generic.Dictionary<long, System.Collections.Generic.List<String>>)value;
                System.Collections.Generic.Dictionary<String, long> dict = new System.Collections.Generic.Dictionary<string, long>();
                foreach (var kvPair in dictionaryObj)
                {
                    kvPair.Value.ForEach(s => 
                    {
                        // Skipping strings already added stops Add from throwing on a duplicate
                        // and keeps the first key seen.
                        if (!dict.ContainsKey(s))
                        {
                            dict.Add(s, kvPair.Key);
                        }
                    });
                }
                return dict; 
            }
            return new System.Collections.Generic.Dictionary<String, long>();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only source-to-target bindings are supported.
            throw new NotSupportedException();
        }
    }
}

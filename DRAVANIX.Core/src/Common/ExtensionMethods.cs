using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace DRAVANIX.Core.Common
{
    /// <summary>
    /// Extension methods shared by every layer: enum captions and parsing, Base64 for stored
    /// secrets, and collection helpers.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// The DescriptionAttribute text of an enum value, or its name where it has none.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field == null ? null
                : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attribute == null ? value.ToString() : attribute.Description;
        }

        public static T ToEnum<T>(this string value) where T : struct
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }

        public static string Base64Encode(this string plainText)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
        }

        public static string Base64Decode(this string base64EncodedData)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64EncodedData));
        }

        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            return new ObservableCollection<T>(source);
        }

        /// <summary>
        /// The members of an enum type as name and DescriptionAttribute text (or name), in the
        /// order their EnumOrderAttribute gives.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> GetWithOrder(this Type enumType)
        {
            return Enum.GetNames(enumType)
                .Select(name => enumType.GetField(name))
                .OrderBy(field => field.GetCustomAttributes(typeof(EnumOrderAttribute), false).Cast<EnumOrderAttribute>().Select(a => a.Order).FirstOrDefault())
                .Select(field => new KeyValuePair<string, string>(field.Name, ((Enum)field.GetValue(null)).GetDescription()))
                .ToList();
        }

        /// <summary>
        /// Runs body for every item, at most degreeOfParallelism at a time.
        /// </summary>
        public static Task ForEachAsync<T>(this IEnumerable<T> source, int degreeOfParallelism, Func<T, Task> body)
        {
            var partitions = Partitioner.Create(source).GetPartitions(degreeOfParallelism);
            return Task.WhenAll(partitions.Select(partition => Task.Run(async () =>
            {
                using (partition)
                {
                    while (partition.MoveNext())
                    {
                        await body(partition.Current);
                    }
                }
            })));
        }
    }
}

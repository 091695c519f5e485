/*
 * Attribute for enum fields, holding one integer Order value each.
 */
using System;

namespace DRAVANIX.Core.Common
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class EnumOrderAttribute : Attribute
    {
        public int Order
        { get; set; }
    }
}

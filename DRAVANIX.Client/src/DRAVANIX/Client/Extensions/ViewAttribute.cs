using System;

namespace DRAVANIX.Client.Extensions
{
    /// <summary>
    /// Names the view a view model belongs to and the region that view is shown in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ViewAttribute : Attribute
    {
        public string Name { get; set; }

        public string Region { get; set; }
    }
}

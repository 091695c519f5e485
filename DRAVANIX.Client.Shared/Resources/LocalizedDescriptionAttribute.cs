using System;
using System.ComponentModel;
using System.Resources;

namespace DRAVANIX.Client.Shared.Resources
{
    /// <summary>
    /// A Description read from a resource class by key, so enum captions follow the UI language
    /// wherever a DescriptionAttribute is read.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        private readonly string resourceKey;
        private readonly ResourceManager resourceManager;

        public LocalizedDescriptionAttribute(string resourceKey, Type resourceType)
        {
            this.resourceKey = resourceKey;
            resourceManager = new ResourceManager(resourceType);
        }

        public override string Description => resourceManager.GetString(resourceKey) ?? resourceKey;
    }
}

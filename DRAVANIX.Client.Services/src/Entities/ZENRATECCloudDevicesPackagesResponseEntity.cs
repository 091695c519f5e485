/*
 * Wraps a message, a code and a list of Package items; the Package type is declared with the
 * device entities.
 */
using System.Collections.Generic;


namespace DRAVANIX.Client.Services.Entities
{
    public class ZENRATECCloudDevicesPackagesResponseEntity
    {
        public string message { get; set; }
        public int code { get; set; }
        public IList<Package> result { get; set; }
    }
}

/*
 * Reply shape pairing a string data value with an int error.
 */
namespace DRAVANIX.Client.Services.Entities
{
    public class VirtualAccountResponseEntity
    {
        public string data { get; set; }
        public int error { get; set; }
    }
}

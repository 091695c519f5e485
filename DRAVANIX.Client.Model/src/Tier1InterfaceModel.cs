/*
 * Interface entry built on Tier2Model, adding an integer index, type and port plus a name and
 * metadata text.
 */
namespace DRAVANIX.Client.Model
{
    public class Tier1InterfaceModel : Tier2Model
    {
        // index      
        public int Index { get; set; }
        public int Type { get; set; }
        public string Metadata { get; set; }

        public string Name { get; set; }
        public int QTS_Port { get; set; }

    }
}

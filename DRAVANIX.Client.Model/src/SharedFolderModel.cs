/*
 * Plain record of one shared folder, its drive label, and whether to map it.
 */
namespace DRAVANIX.Client.Model
{
    public class SharedFolderModel
    {
        public bool DoMap { get; set; }
        public string FolderName { get; set; }
        public string DriveLabel { get; set; }
    }
}

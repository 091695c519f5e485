/*
 * Holds one shared folder's label, id, volume name and size figures, wrapped in a response that
 * carries a single FoldersInfo object.
 */
namespace DRAVANIX.Client.Services.Entities
{
    public class SharedFolderData
    {
        public string text { get; set; }
        public string id { get; set; }
        public string volume_unit { get; set; }
        /// <summary>
        /// Sizes are int, so values above 2,147,483,647 do not fit.
        /// </summary>
        public int used_size { get; set; }
        public int capacity { get; set; }
        public int free_size { get; set; }
        public string volume_name { get; set; }
    }

    public class SharedFolderListResponseEntity
    {
        public SharedFolderData FoldersInfo { get; set; }
    }
}

/*
 * Plain speed sample for graphing. It raises no notifications and uses non-nullable double speeds
 * and a DateTime.
 */
using DRAVANIX.Client.Model.Base;
using System;

namespace DRAVANIX.Client.Model
{
    public class SpeedGraphModel
    {
        public long ID { get; set; }
        public string NasName { get; set; }
        public string SessionId { get; set; }
        public double UploadSpeed { get; set; }
        public double DownloadSpeed { get; set; }
        public DateTime LastConnectedDateTime { get; set; }
    }
}

namespace DRAVANIX.Client.Model.Settings
{
    /// <summary>
    /// The log retention entered on the settings screen, as typed (days).
    /// </summary>
    public class LogFileSizeModel : Base.ModelBase
    {
        public string KeepLogsForDays { get; set; }
    }
}

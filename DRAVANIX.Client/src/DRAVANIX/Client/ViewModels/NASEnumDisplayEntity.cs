using Prism.Mvvm;

namespace DRAVANIX.Client.ViewModels
{
    /// <summary>
    /// An enum member offered in a list: its name as EnumValue and its description as
    /// EnumDescription; IsChecked marks the chosen one where the list shows a tick.
    /// </summary>
    public class NASEnumDisplayEntity : BindableBase
    {
        private bool isChecked;

        public string EnumValue { get; set; }

        public string EnumDescription { get; set; }

        public bool IsChecked
        {
            get { return isChecked; }
            set { SetProperty(ref isChecked, value); }
        }
    }
}

using System.Collections.Generic;
using System.ComponentModel;
using Prism.Mvvm;

namespace DRAVANIX.Client.Model.Base
{
    /// <summary>
    /// Base for models bound to the views: change notification and per-column validation whose
    /// messages are kept in one list, as ViewModelBase keeps them for the screens.
    /// </summary>
    public abstract class ModelBase : BindableBase, IDataErrorInfo
    {
        private readonly Dictionary<string, string> validationErrors = new Dictionary<string, string>();

        public virtual string Error => string.Empty;

        public virtual string this[string columnName] => string.Empty;

        protected void AddOrUpdateValidationErrors(string propertyName, string errorMessage)
        {
            validationErrors[propertyName] = errorMessage;
        }

        protected void RemoveValidationErrorIfExist(string propertyName)
        {
            validationErrors.Remove(propertyName);
        }

        public bool IsValidationSuccessful()
        {
            return validationErrors.Count == 0;
        }
    }
}

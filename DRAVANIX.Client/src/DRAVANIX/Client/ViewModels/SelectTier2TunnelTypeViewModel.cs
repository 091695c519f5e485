using Prism.Commands;
using DRAVANIX.Client.Helpers;
using System;
using System.Collections.ObjectModel;
using DRAVANIX.Client.Constants;
using DRAVANIX.Core.Logger;
using DRAVANIX.Core.Cache;
using DRAVANIX.Client.Base;

namespace DRAVANIX.Client.ViewModels
{
    public class SelectTier2TunnelTypeViewModel : ViewModelBase, IDialogViewModel
    {
        public event EventHandler Close;

        public bool StopNavigateToSelectNASView { get; set; }

        #region Property Definitions

        NASEnumDisplayEntity selectedTunnel2Type;
        bool isNextEnabled;
        
        public DelegateCommand NavigateToNASSetupCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }

        /// <summary>
        /// Flag to check if NExt Button is Enabled.
        /// </summary>
        public bool IsNextEnabled
        {
            get { return isNextEnabled; }
            set { SetProperty(ref isNextEnabled, value, "IsNextEnabled"); }
        }
        
        /// <summary>
        /// Binding property for Tunnel2 Types
        /// </summary>
        public ObservableCollection<NASEnumDisplayEntity> Tunnel2Types { get; set; }

        /// <summary>
        /// Selected vale from Tunnel2Type and its accosiated description.
        /// </summary>
        public NASEnumDisplayEntity SelectedTunnel2Type
        {
            get { return selectedTunnel2Type; }
            set
            {
                SetProperty(ref selectedTunnel2Type, value, "SelectedTunnel2Type");
                // Next is enabled on every assignment of SelectedTunnel2Type, whatever the value,
                // and nothing in this class sets it back to false.
                IsNextEnabled = true;
            }
        }

        #endregion
        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="cache"></param>
        public SelectTier2TunnelTypeViewModel(ILogger logger, ICache cache)
            : base(logger, cache)
        {
            // InitializeUI runs first so that Tunnel2Types is filled and Next is disabled before
            // the commands exist.
            this.InitializeUI();
            NavigateToNASSetupCommand = new DelegateCommand(NavigateToNASSetupCommandExecute);
            CancelCommand = new DelegateCommand(CancelCommandExecute);
        }

        #region Private Members
        /// <summary>
        /// Assigns default values to various properties 
        /// and UI components.
        /// </summary>
        private void InitializeUI()
        {
            IsNextEnabled = false;
            Tunnel2Types = new ObservableCollection<NASEnumDisplayEntity>();
            foreach (var item in EnumsHelper.GetEnumAndDescriptionValues(typeof(Tier2TunnelType)))
            {
                // Enum keys are compared as names, so the VyprVPNNAS member is never listed, and
                // every other member of Tier2TunnelType is.
                if (item.Key != Tier2TunnelType.VyprVPNNAS.ToString())
                    Tunnel2Types.Add(new NASEnumDisplayEntity { EnumDescription = item.Value, EnumValue = item.Key });
            }
        }
        /// <summary>
        /// Closes the popup.
        /// </summary>
        private void CancelCommandExecute()
        {
            // The selection is cleared before Close is raised, so whoever handles Close reads a
            // null SelectedTunnel2Type and can tell a cancel from a confirmed choice.
            this.SelectedTunnel2Type = null;
            this.Close(this, null);
        }
        /// <summary>
        /// Moves to next view i.e NAS Setup view for 
        /// tunnel2Type value displayed on the popup screen.
        /// </summary>
        private void NavigateToNASSetupCommandExecute()
        {
            // The selection is left as it is, so the Close handler can read the chosen type from
            // SelectedTunnel2Type.
            this.Close(this, null);
        }
        #endregion
    }
}

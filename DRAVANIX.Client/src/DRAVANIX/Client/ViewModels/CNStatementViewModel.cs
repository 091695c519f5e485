/*
 * Backs a region settings dialog with two commands that take the dialog window. SelectedRegion
 * starts from the stored user setting, and every change also goes at once to the static
 * NASEntryModel.SelectedRegion. IsRegionChanged tracks whether Save or Cancel has work to do. Save
 * copies the region into the settings and persists them. Cancel reloads the stored value, which
 * resets NASEntryModel too.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using DRAVANIX.Client.Base;
using DRAVANIX.Client.Model;
using DRAVANIX.Client.Shared.Resources;
using DRAVANIX.Core;
using DRAVANIX.Core.Logger;

namespace DRAVANIX.Client.ViewModels
{
    public class CNStatementViewModel : ViewModelBase
    {
        public List<string> Regions { get; set; }
        private int selectedRegion;
        public bool IsRegionChanged { get; set; }

        public int SelectedRegion
        {
            get { return selectedRegion; }
            set
            {
                // Setting the same value does nothing, so re-selecting the current region does not
                // mark a change.
                if (selectedRegion != value)
                {
                    SetProperty(ref selectedRegion, value);
                    IsRegionChanged = true;
                    // Also pushed to the shared static on NASEntryModel at once, before Save; a
                    // later Cancel puts the stored region back there.
                    NASEntryModel.SelectedRegion = value;
                }
            }
        }

        public RelayCommand<Window> SaveRegionSettingsCommand { get; private set; }
        public RelayCommand<Window> CancelRegionSettingsCommand { get; private set; }

        public CNStatementViewModel(ILogger logger) : base(logger)
        {
            // The field starts at 0, so a stored region other than 0 goes through the setter here.
            // That marks IsRegionChanged true before the user has touched anything.
            SelectedRegion = DRAVANIX.Core.DRAVANIXUserSettings.Default.SelectedRegion;

            CancelRegionSettingsCommand = new RelayCommand<Window>((window) => ExecuteCancelRegionSettingsCommand(window));

            SaveRegionSettingsCommand = new RelayCommand<Window>((window) => ExecuteSaveRegionSettingsCommand(window));

            // Regions are listed with Global first, then China.
            Regions = new List<string> { Strings.Settings_Region_Global, Strings.Settings_Region_China };
        }

        private void ExecuteSaveRegionSettingsCommand(Window window)
        {
            if (IsRegionChanged)
            {
                // The value must be copied into the settings object before Save persists it.
                LogAndSaveRegionSettings();
                DRAVANIX.Core.DRAVANIXUserSettings.Default.Save();
                IsRegionChanged = false;
            }
            if (window != null)
                window.Close();
        }

        /// <summary>
        /// Cancel restores the stored region in this view model and NASEntryModel, then
        /// closes the window.
        /// </summary>
        private async void ExecuteCancelRegionSettingsCommand(Window window)
        {
            if (IsRegionChanged)
            {
                // When the value differs, assigning through the setter pushes the stored region
                // back to NASEntryModel. It also sets IsRegionChanged to true again, which is why
                // the flag is cleared afterwards.
                SelectedRegion = DRAVANIX.Core.DRAVANIXUserSettings.Default.SelectedRegion;
                // This also covers the case where the user switched back to the stored region, so
                // the setter did nothing.
                IsRegionChanged = false;
            }
            if (window != null)
                window.Close();
        }

        private void LogAndSaveRegionSettings()
        {
            // This line only updates the in-memory settings. Nothing is written until Save is
            // called.
            DRAVANIXUserSettings.Default.SelectedRegion = SelectedRegion;
        }
    }
}

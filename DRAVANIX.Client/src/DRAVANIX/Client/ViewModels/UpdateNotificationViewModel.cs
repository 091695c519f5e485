/*
 * Backs a dialog that reports the update-check result, with VersionNumber as the only input: null
 * or empty means the app is current, and any other text names the new version. Title, UpToDate,
 * CancelButtonText and ContentMessage are all computed from it on read. OK and Cancel set
 * UserResponse to true or false and raise Close, and the host reads UserResponse after the dialog
 * closes.
 */
using Prism.Commands;
using Prism.Events;
using DRAVANIX.Client.Base;
using DRAVANIX.Client.Shared.Resources;
using log4net;
using DRAVANIX.Client.Helpers;
using DRAVANIX.Client.Manager.Contracts;
using DRAVANIX.Client.Model;
using DRAVANIX.Core;
using DRAVANIX.Data;
using System;
using System.Windows;
using DRAVANIX.Core.Constants;

namespace DRAVANIX.Client.ViewModels
{
	internal class UpdateNotificationViewModel : ViewModelBase, IDialogViewModel
	{
		public bool StopNavigateToSelectNASView
		{
			get
			{
				return stopNavigateToSelectNASView;
			}
			set
			{
				SetProperty(ref stopNavigateToSelectNASView, value);
			}
		}

		public string VersionNumber
		{
			get { return versionNumber;  }
			// This setter raises a change notice only for VersionNumber itself, so the derived
			// properties show a new value only when they are read again.
			set { SetProperty(ref versionNumber, value);  }
		}

		public string CancelButtonText
		{
			get {
				// With a version present this button reads Cancel, next to OK; with no version it
				// reads Ok.
				if (string.IsNullOrEmpty(versionNumber))
					return Strings.Ok;
				return Strings.Cancel;
			}
		}
		public string Title
		{
			get
			{
				if (string.IsNullOrEmpty(VersionNumber))
					return Strings.DRAVANIX_AppIsUptoDate;
				return Strings.DRAVANIX_NewVersionAvailable_Title;
			}
		}
		public bool UpToDate
		{
			get
			{
				if (string.IsNullOrEmpty(VersionNumber))
					return true;
				return false;
			}
		}

		public string ContentMessage
		{
			get
			{
				if (string.IsNullOrEmpty(VersionNumber))
				{
					System.Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
					// Builds the running assembly's version in four parts with the revision padded
					// to four digits. For example, 2.1.5 with revision 42 becomes 2.1.5.0042.
					string simpleVersion = string.Format("{0}.{1}.{2}.{3:0000}", version.Major, version.Minor, version.Build, version.Revision);
					return string.Format(Strings.DRAVANIX_AppIsUptoDate_Content, simpleVersion);
				}
				else
				{
					return string.Format(Strings.DRAVANIX_NewVersionAvailable, VersionNumber);
				}
			}
		}

		public bool NotifyByAutoChecking
		{
			get
			{
				return notifyByAutoChecking;
			}
			set
			{
				SetProperty(ref notifyByAutoChecking, value);
			}
		}

		public bool UserResponse
		{
			get;
			set;
		}

		#region Events

		public event EventHandler Close;

		#endregion

		#region Properties

		public DelegateCommand OkCommand
		{
			get;
			set;
		}
		public DelegateCommand CancelCommand
		{
			get;
			set;
		}

		bool stopNavigateToSelectNASView;
		string versionNumber;
		bool notifyByAutoChecking;



		#endregion

		#region Constructor

		public UpdateNotificationViewModel(ISavedNASEntryManager savedNASManager, IDashboardManager dashboardManager)
		{

			//Initialize Command
			OkCommand = new DelegateCommand(OnOkCommandExecute);
			CancelCommand = new DelegateCommand(OnCancelCommandExecute);

		}

		#endregion

        
        #region Command Execute Methods
        private void OnCancelCommandExecute()
		{
			UserResponse = false;
			Close(this, null);	
		}

		private void OnOkCommandExecute()
		{
			UserResponse = true;
			Close(this, null);
		}

		#endregion
	}
}

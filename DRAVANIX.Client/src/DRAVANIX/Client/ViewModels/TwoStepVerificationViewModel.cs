/*
 * Backs the two-step verification dialog, where the user types a code into VerificationString or
 * switches to another way chosen by AnotherwayType. ShowBackButton is the mode flag: when true,
 * the dialog is in security-answer mode, which UseSecurityAnswer mirrors and ShowAnotherway hides
 * the alternate link for. SetEmergencyEmailInfo must be called before the email path runs, because
 * the send uses the address, user name and encrypted password it stores. Save and Cancel both
 * raise Close and record the outcome in IsConnectClicked for the host.
 */
using Prism.Commands;
using DRAVANIX.Client.Base;
using DRAVANIX.Client.Helpers;
using DRAVANIX.Client.Manager.Contracts;
using DRAVANIX.Client.Model;
using DRAVANIX.Client.Shared.Resources;
using DRAVANIX.Core;
using DRAVANIX.Core.Common;
using DRAVANIX.Core.Constants;
using System;
using System.Windows;
using System.Windows.Automation;


namespace DRAVANIX.Client.ViewModels
{
	internal class TwoStepVerificationViewModel : ViewModelBase, IDialogViewModel
	{
		/// <summary>
		/// These are the values for AnotherwayType. EMAIL sends an emergency mail, QUESTION toggles
		/// security-answer mode, and NOWAY hides the alternate-way link. Any other value makes
		/// AnotherwayCommandExecute do nothing.
		/// </summary>
		public const int ANOTHERWAY_TYPE_EMAIL = 1;
		public const int ANOTHERWAY_TYPE_QUESTION = 2;
		public const int ANOTHERWAY_TYPE_NOWAY = 3;
		
		public bool StopNavigateToSelectNASView
		{
			get
			{
				return stopNavigateToSelectNASView;
			}
			set
			{
				SetProperty(ref stopNavigateToSelectNASView, value);
				// Setting true also shows the invalid-credentials message; setting false clears
				// it.
				UserMessage = value ? Strings.InvalidCredentials_Message : string.Empty;
			}
		}
		public string UserMessage
		{
			get { return userMessage; }
			set
			{
				SetProperty(ref userMessage, value);
			}
		}
		public string MainPrompt
		{
			get { return mainPrompt; }
			set
			{
				SetProperty(ref mainPrompt, value);
			}
		}
		
		public string SecurityQuestion
		{
			get { return securityQuestion; }
			set
			{
				SetProperty(ref securityQuestion, value);
			}
		}
		public string ChangeVerifyString
		{
			get
			{
				return changeVerifyString;
			}
			set
			{
				SetProperty(ref changeVerifyString, value);
			}
		}
		public bool ShowSecurityQuestion
		{
			get
			{
				return showSecurityQuestion;
			}
			set
			{
				SetProperty(ref showSecurityQuestion, value);
			}
		}

		public Boolean ShowErrorMessage
		{
			// This is derived from errorMessage, so the ErrorMessage setter raises its change
			// notice by hand.
			get { return !string.IsNullOrEmpty(errorMessage); }
		}
		public string ErrorMessage
		{
			get
			{
				return errorMessage;
			}
			set
			{
				SetProperty(ref errorMessage,  value);
				RaisePropertyChanged("ShowErrorMessage");
			}
		}
		public string VerificationString
		{
			get
			{
				return verificationString;
			}
			set
			{
				SetProperty(ref verificationString, value);
			}
		}
		public bool ShowBackButton
		{
			get { return showBackButton; }
			set
			{
				SetProperty(ref showBackButton, value);
				// ShowAnotherway depends on this flag, so its binding is refreshed on each change.
				RaisePropertyChanged("ShowAnotherway");
				RaisePropertyChanged("WatermarkPromptString");

			}
        }
		public bool SendingEmail
		{
			get { return sendingEmail; }
			set
			{
				SetProperty(ref sendingEmail, value);
			}
		}
		public string WatermarkPromptString
		{
			get
			{
				return "";
			}
		}
		public bool SaveQtoken
		{
			get { return saveQtoken; }
			set
			{
				SetProperty(ref saveQtoken, value);
			}
		}
		public int AnotherwayType
		{
			get { return anotherwayType; }
			set
			{
				SetProperty(ref anotherwayType, value);
				RaisePropertyChanged("ShowAnotherway");
			}
		}

		public bool UseSecurityAnswer
		{
			get { return ShowBackButton; }
		}
		public bool ShowAnotherway
		{
			get
			{
				// For example, with anotherwayType 3 the link is hidden in both modes, while with
				// 1 or 2 it shows only while ShowBackButton is false.
				if (anotherwayType == ANOTHERWAY_TYPE_NOWAY)
					return false;
				return !ShowBackButton;
			}
		}

		public bool MaxRetryCountReached
		{
			get;
			set;
		}
		public event EventHandler Close;
		public bool IsRememberEnabled
		{
			get;
			set;
		}
		public bool IsConnectClicked
		{
			get;
			set;
		}

		public DelegateCommand CancelCommand
		{
			get;
			set;
		}

		public DelegateCommand SaveCredentialsCommand
		{
			get;
			set;
		}
		public DelegateCommand BackCommand
		{
			get;
			set;
		}
		public DelegateCommand AnotherwayCommand
		{
			get;
			set;
		}

		public string Qtoken
		{
			get;
			set;
		}

		public NASEntryModel SelectedNASEntry
		{
			get
			{
				return selectedNASEntry;
			}
			set
			{
				SetProperty(ref selectedNASEntry, value);
			}
		}

		ISavedNASEntryManager savedNASManager;
		IDashboardManager dashboardManager;

		NASEntryModel selectedNASEntry;
		string securityQuestion;
		string changeVerifyString;
		string mainPrompt;
		string errorMessage;
		string userMessage;
		string verificationString;
		string remoteIP;
		string username;
		string encPassword;

		int anotherwayType;
		bool stopNavigateToSelectNASView;
		bool showSecurityQuestion;
		bool showBackButton;
		bool sendingEmail;
		bool saveQtoken;

		/// <summary>
		/// Sets the code-entry starting state, the same one BackCommandExecute restores, so the
		/// dialog opens in code mode with no error shown.
		/// </summary>
		public TwoStepVerificationViewModel(ISavedNASEntryManager savedNASManager, IDashboardManager dashboardManager)
		{
			this.savedNASManager = savedNASManager;
			this.dashboardManager = dashboardManager;

			ChangeVerifyString = Strings.NAS_Verify_Another_Way;
			ShowSecurityQuestion = false;
			MainPrompt = Strings.TwoStep_Code_Prompt;
			ShowBackButton = false;
			ErrorMessage = string.Empty;
			SendingEmail = false;

			CancelCommand = new DelegateCommand(CancelCommandExecute);
			SaveCredentialsCommand = new DelegateCommand(SaveCredentialsCommandExecute);
			BackCommand = new DelegateCommand(BackCommandExecute);
			AnotherwayCommand = new DelegateCommand(AnotherwayCommandExecute);
		}

		public void SetEmergencyEmailInfo(string remoteIP, string username, string encPassword)
		{
			this.remoteIP = remoteIP;
			this.username = username;
			this.encPassword = encPassword;
		}

		private void SaveCredentialsCommandExecute()
		{
			IsConnectClicked = true;
			Close(this, null);
		}
		/// <summary>
		/// Returns from answer mode to code entry. Clearing VerificationString keeps text typed in
		/// one mode from carrying into the other.
		/// </summary>
		private void BackCommandExecute()
		{
			ShowBackButton = false;
			MainPrompt = Strings.TwoStep_Code_Prompt;
			VerificationString = "";
            ShowSecurityQuestion = false;
		}
		/// <summary>
		/// Runs as async void from the command. For EMAIL, a confirm box must return OK before
		/// sending; SendingEmail is true only while the send is awaited, and the done message
		/// appears only when the send reports success. For QUESTION, it toggles between code and
		/// answer mode unless MaxRetryCountReached is set, in which case it only shows the
		/// retry-failed message.
		/// </summary>
		private async void AnotherwayCommandExecute()
		{
			if (anotherwayType == ANOTHERWAY_TYPE_EMAIL)
			{
				if (MessageBox.Show(Strings.TwoStep_Send_Email_Confirm, Strings.TwoStep_Title, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
				{
					SendingEmail = true;
					bool res = await dashboardManager.Send2StepEmergencyMail(remoteIP, username, encPassword);
					SendingEmail = false;
					if (res)
						MessageBox.Show(Strings.TwoStep_Send_Email_Done, Strings.TwoStep_Title, MessageBoxButton.OKCancel);
                }
			}
			else if (anotherwayType == ANOTHERWAY_TYPE_QUESTION)
			{
				if (MaxRetryCountReached == false)
				{
					if (ShowBackButton == false)
					{
						ShowBackButton = true;
						MainPrompt = Strings.TwoStep_Answer_Prompt;
						ChangeVerifyString = Strings.NAS_Verify_Security_Code;
						ShowSecurityQuestion = true;
						VerificationString = "";

					}
					else
					{
						// A second click while in answer mode returns to code mode, so the link
						// works as a toggle.
						BackCommandExecute();
					}
				}
				else
				{
					MessageBox.Show(Strings.TwoStep_Max_Retry_Failed, Strings.TwoStep_Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
			}
		}

		private void CancelCommandExecute()
		{
			IsConnectClicked = false;
			Close(this, null);
		}
	}
}

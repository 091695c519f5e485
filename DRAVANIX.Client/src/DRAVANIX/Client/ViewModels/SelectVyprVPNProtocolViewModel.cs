/*
 * Drives a dialog where the user picks a VyprVPN protocol from a list built from the
 * VyprVPNProtocol enum's names and descriptions, with OpenVPN selected by default. Setting
 * Protocol maps the enum back onto the matching list entry, and IsEditMode switches the confirm
 * button text between Save and Connect. Next closes with the selection kept. Cancel clears
 * SelectedProtocol to null before closing, so the host reads a null selection as cancellation.
 */
using Prism.Commands;
using DRAVANIX.Client.Base;
using DRAVANIX.Client.Constants;
using DRAVANIX.Client.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace DRAVANIX.Client.ViewModels
{
    public class SelectVyprVPNProtocolViewModel : ViewModelBase, IDialogViewModel
    {
        #region Fields

        private ObservableCollection<NASEnumDisplayEntity> vyprVPNProtocols;
        private NASEnumDisplayEntity selectedProtocol;
        private bool automaticallyReconnect;
        private bool isEditMode;
        private VyprVPNProtocol protocol;
        private string nextButtonDisplayString;
        #endregion Fields

        #region Events

        public event EventHandler Close;

        #endregion Events

        #region Properties
        public VyprVPNProtocol Protocol
        {
            get { return protocol; }
            set
            {
                SetProperty(ref protocol, value);
                // Finds the entry whose EnumValue equals the enum's name text. When nothing
                // matches, for example while the list is empty, FirstOrDefault leaves
                // SelectedProtocol null.
                SelectedProtocol = VyprVPNProtocols.Where(protocol => protocol.EnumValue.Equals(value.ToString())).FirstOrDefault();
            }
        }

        public ObservableCollection<NASEnumDisplayEntity> VyprVPNProtocols
        {
            get
            {
                if (vyprVPNProtocols == null)
                {
                    vyprVPNProtocols = new ObservableCollection<NASEnumDisplayEntity>();
                }
                return vyprVPNProtocols;
            }
            set
            {
                SetProperty(ref vyprVPNProtocols, value);
            }
        }

        public NASEnumDisplayEntity SelectedProtocol
        {
            get
            {
                return selectedProtocol;
            }
            set
            {
                SetProperty(ref selectedProtocol, value);
            }
        }

        public bool AutomaticallyReconnect
        {
            get
            {
                return automaticallyReconnect;
            }
            set
            {
                SetProperty(ref automaticallyReconnect, value);
            }
        }

        public bool IsEditMode
        {
            get
            {
                return isEditMode;
            }
            set
            {
                SetProperty(ref isEditMode, value);
                // Within this class only this setter writes NextButtonDisplayString, so the button
                // text stays null until IsEditMode has been set once.
                NextButtonDisplayString = value ? Client.Shared.Resources.Strings.Button_Save : Client.Shared.Resources.Strings.Button_Connect;
            }
        }

        public string NextButtonDisplayString
        {
            get { return nextButtonDisplayString; }
            set { SetProperty(ref nextButtonDisplayString, value); }
        }


        public ICommand NextCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        #endregion Properties

        #region Constructors

        public SelectVyprVPNProtocolViewModel()
            : base()
        {
            //Initialize Command
            NextCommand = new DelegateCommand(NextCommandExecute);
            CancelCommand = new DelegateCommand(CancelCommandExecute);

            // Each key/value pair from EnumsHelper becomes one entry, with Key stored as EnumValue
            // and Value as EnumDescription. The Protocol setter and the default below rely on Key
            // being comparable with the enum's ToString text.
            foreach (KeyValuePair<string, string> keyValue in EnumsHelper.GetEnumAndDescriptionValues(typeof(VyprVPNProtocol)))
            {
                VyprVPNProtocols.Add(new NASEnumDisplayEntity
                {
                    EnumDescription = keyValue.Value,
                    EnumValue = keyValue.Key
                });
            }

			// Sets the default selection to OpenVPN without going through Protocol, so the
			// protocol field keeps its default value until a caller sets Protocol.
			SelectedProtocol = VyprVPNProtocols.Where(protocol => protocol.EnumValue.Equals(VyprVPNProtocol.OpenVPN.ToString())).FirstOrDefault() ;
		}
       
        #endregion Constructors

        #region Command Execute Methods
        private void NextCommandExecute()
        {
            Close(this, null);
        }

        private void CancelCommandExecute() //SelectedProtocol = null when cancel or close
        {
            // Clearing the selection is how a caller sees cancellation, since this class has no
            // separate cancelled flag.
            SelectedProtocol = null;
            Close(this, null);
        }

        public bool StopNavigateToSelectNASView
        {
            get;
            set;
        }
        #endregion Command Execute Methods
    }
}

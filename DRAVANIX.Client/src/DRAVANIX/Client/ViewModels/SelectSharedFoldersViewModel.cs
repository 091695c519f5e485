/*
 * Backs a folder-selection dialog. It holds a lazily created observable list of shared-folder
 * models for the view to bind, plus Next and Cancel commands that both raise Close so the host can
 * dismiss the dialog. Only Cancel sets isCancelled, so after Close the host tells the two outcomes
 * apart by reading that flag.
 */
using Prism.Commands;
using DRAVANIX.Client.Base;
using DRAVANIX.Client.Model;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace DRAVANIX.Client.ViewModels
{
    internal class SelectSharedFoldersViewModel : ViewModelBase, IDialogViewModel
    {
        #region Properties
        public ICommand NextCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        private ObservableCollection<SharedFolderModel> sharedFolderCollectionView;
        public ObservableCollection<SharedFolderModel> SharedFolderCollectionView
        {
            get
            {
                // The list is created on first read, so the getter never returns null and bindings
                // can add items before any setter call.
                if (sharedFolderCollectionView == null)
                {
                    sharedFolderCollectionView = new ObservableCollection<SharedFolderModel>();
                }
                return sharedFolderCollectionView;
            }
            set
            {
                SetProperty(ref sharedFolderCollectionView, value);
            }
        }
        #endregion
        #region Events

        public event EventHandler Close;

        #endregion

        #region Constructor

        /// <summary>
        /// The constructor resets this to false. It becomes true only through CancelCommandExecute,
        /// and nothing in this class clears it afterwards.
        /// </summary>
        public bool isCancelled = false;
        public SelectSharedFoldersViewModel()
        {           
            //Initialize Command
            NextCommand = new DelegateCommand(NextCommandExecute);
            CancelCommand = new DelegateCommand(CancelCommandExecute);
            isCancelled = false;
        }
        #endregion

        #region Command Execute Methods

        private void NextCommandExecute()
        {
            Close(this, null);
        }

        private void CancelCommandExecute()
        {
            isCancelled = true;
            Close(this, null);
        }

        public bool StopNavigateToSelectNASView
        {
            get;
            set;
        }

        #endregion
    }
}

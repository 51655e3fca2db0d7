/*
 * Upgrade-options page where the user chooses how to bring in data: upgrade an existing file,
 * restore a backup, or add to an existing file. The three option commands only record the choice
 * in _enumRegFlow. UpgradeOptionSelected then opens the matching native file dialog through
 * CQWAppManager, bracketed by the FeatureInProgress and FTU flags. After a successful open it
 * moves to step one, hands an upgrade or restore back to handleRegistrationIntro, or closes the
 * dialog. A separate command launches a location taken from RegistrationSettings.
 */
using System;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.App;
using Intuit.Dalvevik.Quicken.Interface.Commanding;
using UseCases.Registration.Resources.Strings;
using QuickenInteropNS;

using System.Diagnostics;
using System.ComponentModel;

namespace UseCases.Registration.ViewModels.RegistrationPages
{
    internal class RegistrationUpgradeOptionPageViewModel : RegistrationWizardBase
    {
        /// <summary>
        /// Set to RegUpgrade by InitializeCommandsAndRequests and changed only by the three option
        /// commands.
        /// </summary>
        private enumRegFlow _enumRegFlow;

        public RegistrationUpgradeOptionPageViewModel(RegistrationViewModel vm) : base(vm) //passed in Quicken's ViewModel instance of RegistrationViewModel
        {
            InitializeCommandsAndRequests();
        }

        public DelegateCommand UpgradeCommand { get; private set; }
        public DelegateCommand RestoreDataFileCommand { get; private set; }
        public DelegateCommand CreateNewFileCommand { get; private set; }
        public DelegateCommand UpgradeOptionSelected { get; set; }
        public DelegateCommand MoveQuickenDataFileCommand { get; set; }

        #region NotifyPropertyChanged

        private bool openFileVisible = true;

        /// <summary>
        /// This notifies through the base PropertyChanged event on every set.
        /// </summary>
        public bool OpenFileVisible
        {
            get
            {
                return openFileVisible;
            }
            set
            {
                openFileVisible = value;
                RaisePropertyChanged(() => OpenFileVisible);
            }
        }
        #endregion

        /// <summary>
        /// The constructor already ran InitializeCommandsAndRequests; each further call rebuilds
        /// every command and resets the choice to RegUpgrade.
        /// </summary>
        protected override void InitializeWizardViewModel()
        {
            InitializeCommandsAndRequests();
        }

        /// <summary>
        /// These three handlers only record the choice; nothing opens until UpgradeOptionSelected
        /// runs.
        /// </summary>
        public void CreateNewFileCommandExecuted()
        {
            _enumRegFlow = enumRegFlow.RegNew;
        }

        public void UpgradeCommandExecuted()
        {
            _enumRegFlow = enumRegFlow.RegUpgrade;
        }

        public void RestoreDataFileCommandExecuted()
        {
            _enumRegFlow = enumRegFlow.RegRestore;
        }

        protected sealed override void InitializePropertyValidators()
        {
        }

        private void InitializeCommandsAndRequests()
        {
            CreateNewFileCommand = new DelegateCommand(CreateNewFileCommandExecuted);
            UpgradeCommand = new DelegateCommand(UpgradeCommandExecuted);
            RestoreDataFileCommand = new DelegateCommand(RestoreDataFileCommandExecuted);
            UpgradeOptionSelected = new DelegateCommand(UpgradeOptionSelectedExecuted);
            MoveQuickenDataFileCommand = new DelegateCommand(MoveQuickenDataFileCommandExecuted);
            // Upgrade is the preselected option.
            _enumRegFlow = enumRegFlow.RegUpgrade;
        }

        public void UpgradeOptionSelectedExecuted()
        {
            //open Quicken native dialog.
            Boolean isFileOpenSuccessful = false;

            ViewModelMain.FeatureInProgress = true;
            CQWAppManager.Instance().SetFTUInProgress(true); //tells quicken FTU is in progress and to follow FTU path

            if (_enumRegFlow == enumRegFlow.RegUpgrade)
            {
                // Only the upgrade branch sets RegType here.
                ViewModelMain.RegType = RegFlowSelection.RegistrationType.OPEN_FILE_UPGRADE;

                // Open the Native dialog to get the file selection to upgrade for users who already have Quicken installed
                if (CQWAppManager.Instance().HandleFileOpen(CQWAppManager.RegTypeSelected.UPGRADE) && QuickenInteropNS.CQWAppManager.Instance().IsAnyQuickenFileOpen())
                {
                    // Success requires both that the dialog reports success and that a Quicken
                    // file is actually open.
                    isFileOpenSuccessful = true;
                }
                //user pressed cancel or no file is open
                else
                {
                    // On failure, control goes back to the intro handling with the
                    // OPEN_FILE_UPGRADE flow.
                    RegistrationIntroEventArgs args = new RegistrationIntroEventArgs() { RegFlowEnum = RegFlowSelection.RegistrationType.OPEN_FILE_UPGRADE };
                    QuickenInteropNS.CQWAppManager.Instance().handleRegistrationIntro(null, args);
                }            
            }
            else if (_enumRegFlow == enumRegFlow.RegRestore)
            {
                //open file and restore.
                if (CQWAppManager.Instance().HandleFileOpen(CQWAppManager.RegTypeSelected.RESTORE))
                {
                    isFileOpenSuccessful = true;
                }
                else
                { 
                    // A failed restore reports the same OPEN_FILE_UPGRADE flow as a failed
                    // upgrade.
                    RegistrationIntroEventArgs e = new RegistrationIntroEventArgs() { RegFlowEnum = RegFlowSelection.RegistrationType.OPEN_FILE_UPGRADE };
                    QuickenInteropNS.CQWAppManager.Instance().handleRegistrationIntro(null, e);
                }               
                                
            }
            else if (_enumRegFlow == enumRegFlow.RegNew)
            {
                // A failed open in this branch triggers no intro callback.
                if (CQWAppManager.Instance().HandleFileOpen(CQWAppManager.RegTypeSelected.ADDTOEXISTING)) //open file and add accounts.
                {
                    isFileOpenSuccessful = true;
                }
            }
            // Both flags are cleared before any of the navigation below, whatever the branch
            // outcome.
            ViewModelMain.FeatureInProgress = false;
            CQWAppManager.Instance().SetFTUInProgress(false);//reset the FTU to false.

            if (isFileOpenSuccessful)
            {
                // Example: a restore with FTU needed, a non-checkbook SKU and a signed-up user
                // ends in handleRegistrationIntro with OPEN_FILE_UPGRADE_LOGIN. If FTU is not
                // needed or the SKU is checkbook, the dialog closes instead.
                if (CQWAppManager.Instance().IsFTUFlowNeeded() == true && ViewModelMain.IsCheckBookSKU == false)
                {
                    if (_enumRegFlow == enumRegFlow.RegNew)
                    {
                        ViewModelMain.RestrictClosingQuicken(true);
                        ViewModelMain.NavigateForward(new RegistrationStepOnePageViewModel(ViewModelMain), this);
                    }
                    else
                        if (_enumRegFlow == enumRegFlow.RegUpgrade || _enumRegFlow == enumRegFlow.RegRestore)
                        {
                            RegistrationIntroEventArgs e = new RegistrationIntroEventArgs();
                            // The user's signed-up state decides between the login and created
                            // upgrade flows.
                            IAuth authGetter = IoC.Resolve<IAuth>("Intuit.Dalvevik.Quicken.Interface.Auth.IAuth");

                            if (authGetter.IsUserSignedup() == true)
                            {
                                e.RegFlowEnum = RegFlowSelection.RegistrationType.OPEN_FILE_UPGRADE_LOGIN;
                            } else
                            {
                                e.RegFlowEnum = RegFlowSelection.RegistrationType.OPEN_FILE_UPGRADE_CREATED;
                            }
                            QuickenInteropNS.CQWAppManager.Instance().handleRegistrationIntro(null, e);
                        }
                }
                else
                {
                    ViewModelMain.CloseDialog();
                }
            }
        }

        public void MoveQuickenDataFileCommandExecuted()
        {
            try
            {
                // Starts whatever the MoveQuickenDataFile setting holds through the shell. Any
                // exception, from reading the setting or from the launch, is discarded.
                System.Diagnostics.Process.Start(RegistrationSettings.Default["MoveQuickenDataFile"].ToString());
            }
            catch { };
        }

    /// <summary>
    /// Nested in the page class; RegUpgrade is member zero, so it is also the field's value before
    /// initialization.
    /// </summary>
    public enum enumRegFlow    {    RegUpgrade,  RegRestore,  RegNew    }
}
}

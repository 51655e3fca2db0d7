using Intuit.Dalvevik.Map.Validation;
using Intuit.Dalvevik.Quicken.Interface.Commanding;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Intuit.Dalvevik.Quicken.Interface.App;
using UseCases.Registration.Events;

namespace UseCases.Registration.ViewModels
{
    /// <summary>
    /// Base Wizard page view model class
    /// </summary>
    public abstract class RegistrationWizardBase : ViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// Base for registration wizard steps. It provides help and cancel commands and
        /// IDataErrorInfo validation built from PropertyValidators.
        /// </summary>
        private readonly RegistrationViewModel _vm;
        private readonly ObservableCollection<string> _propertiesWithErrorsList; // used to have a list of all properties that have validation errors

        /// <summary>
        /// Event handler for enabling/diable menu
        /// </summary>
        public static event EventHandler<MenuEventArgs> EnableDisableMenuEvent;

        /// <summary>
        ///   Enables/Disables the menu
        /// </summary>
        /// <param name="enableMenu"> Whether valid to enable menu</param>
        public static void EnableMenu(bool enableMenu)
        {
            // Static event raised with a null sender. Nothing happens when no handler is
            // subscribed, and a subscribed handler stays attached until it is removed.
            if (EnableDisableMenuEvent != null)
            {
                EnableDisableMenuEvent(null, new MenuEventArgs(enableMenu));
            }
        }

        /// <summary>
        /// To store handle of a window (which is derived from ManagedWindow base class)
        /// </summary>
        public static IntPtr ManagedWindowHandle { get; set; }

        /// <summary>
        /// Gets a collection of validation objects.
        /// Used for validating model properties (used by the implementation of IDataInfo along with the 'this' property) 
        /// </summary>
        public ObservableCollection<IPropertyValidator> PropertyValidators { get; private set; }

        /// <summary>
        /// Gets a command which will load system help
        /// </summary>
        public DelegateCommand HelpCommand { get; private set; }

        /// <summary>
        ///  Gets a command to cancel the wizard level window
        /// </summary>
        public DelegateCommand CancelWindowCommand { get; private set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="RegistrationWizardBase"/> class.
        /// </summary>
        ///
        /// <remarks> Used for the use-case xml spelunker (thus ignore when searching for references). </remarks>
        protected RegistrationWizardBase()
        {
            // This constructor neither creates _propertiesWithErrorsList nor runs the
            // initializers. Only the constructor that takes a parent does both.
            PropertyValidators = new ObservableCollection<IPropertyValidator>();

            HelpCommand = new DelegateCommand(OnHelpExecuted, CanHelpExecute);
            CancelWindowCommand = new DelegateCommand(this.OnCancelCommmandExecuted, CanCancelExecute);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistrationWizardBase"/> class.
        /// </summary>
        /// <param name="parent">The main view model for the wizard</param>
        protected RegistrationWizardBase(RegistrationViewModel parent)
            : this()
        {
            _propertiesWithErrorsList = new ObservableCollection<string>();

            _vm = parent;

            _propertiesWithErrorsList.CollectionChanged += OnPropertiesWithErrorsChanged;

            // NOTE: IMPORTANT, must not call the following before the '_propertiesWithErrorsList' has been initialized. The call occurs because of the RaisePropertyChanged method below.
            CallInitializeMethods();
        }

        /// <summary>
        /// Gets the parent view model
        /// </summary>
        public RegistrationViewModel ViewModelMain
        {
            get { return _vm; }
        }

        /// <summary>
        /// Gets checking if valid to cancel window
        /// </summary>
        public bool CanCancelWindow
        {
            get { return CanCancelExecute(); }
        }

        #region Methods

        /// <summary>
        /// Used to initialize specific portions of the wizard. This is overrieded by the deriving class (i.e. the specific step view model).
        /// </summary>
        protected abstract void InitializeWizardViewModel();

        /// <summary>
        /// Used to initialize all property validations used for verifying the content. This is overrieded by the deriving class (i.e. the specific step view model).
        /// </summary>
        protected abstract void InitializePropertyValidators();

        /// <summary>
        /// Calls all initializer methods for the wizard page
        /// </summary>
        protected void CallInitializeMethods()
        {
            // These run from the base constructor, before a derived constructor's body. Fields
            // assigned in that body are still unset here.
            InitializePropertyValidators();
            InitializeWizardViewModel();
        }

        /// <summary>
        /// Check Command CanExecute method
        /// </summary>
        protected virtual bool CanHelpExecute()
        {
            return true;
        }

        /// <summary>
        /// Show Help topic
        /// </summary>
        protected virtual void OnHelpExecuted()
        {
            // Request help
            QuickenInteropNS.CQWAppManager.Instance().HandleMenuEvent((int)QuickenInteropNS.EnumQWMenu.QMENU_HELP);
        }

        /// <summary>
        /// Resets current status.
        /// </summary>
        /// <returns>bool if valid to cancel window</returns>
        protected virtual bool CanCancelExecute()
        {
            return true;
        }

        /// <summary>
        /// To Cancel window
        /// </summary>
        protected virtual void OnCancelCommmandExecuted()
        {
            return;
        }

        #endregion

        #region private methods

        private void OnPropertiesWithErrorsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The summary Error text is built from this list, so every add or remove notifies
            // bindings of Error.
            RaisePropertyChanged("Error");
        }

        #endregion

        #region IDataErrorInfo Members

        /// <summary>
        /// Gets the specified column validation error
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                // WPF validation calls this indexer per bound property. Each call also adds or
                // removes columnName in _propertiesWithErrorsList, so reading it has side effects.
                // A name with no validators is never listed as in error.
                List<IPropertyValidator> propertyValidators = PropertyValidators.Where(x => x.PropertyName == columnName).ToList();
                if (propertyValidators.Count == 0)
                {
                    if (_propertiesWithErrorsList.Contains(columnName))
                        _propertiesWithErrorsList.Remove(columnName);
                    return string.Empty; // no validation defined for the column
                }

                // A property is in error when any one of its validators reports invalid.
                bool hasValidationError = propertyValidators.Any(x => x.IsValid == false);

                // updating the _propertiesWithErrorsList
                if (hasValidationError && _propertiesWithErrorsList.Contains(columnName) == false)
                    _propertiesWithErrorsList.Add(columnName);
                else if (hasValidationError == false && _propertiesWithErrorsList.Contains(columnName))
                    _propertiesWithErrorsList.Remove(columnName);

                if (hasValidationError == false)
                    return string.Empty;

                // aggregating all errors into one string
                return propertyValidators.Where(x => x.IsValid == false)
                                         .Select(x => x.GetValidationError())
                                         .Aggregate((current, next) => current + Environment.NewLine + next);
            }
        }

        /// <summary>
        /// All property names with errors, comma separated
        /// </summary>
        public string Error
        {
            get
            {
                // Names are joined with commas, e.g. "Name, Zip".
                if (_propertiesWithErrorsList.Count > 0)
                    return _propertiesWithErrorsList.Aggregate((current, next) => current + ", " + next);

                return string.Empty;
            }
        }

        #endregion
    }
}

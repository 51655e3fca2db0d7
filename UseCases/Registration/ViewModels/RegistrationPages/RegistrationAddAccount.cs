/*
 * A registration wizard page whose setup and validator hooks are both empty, so it creates no
 * commands and registers no validation rules.
 */
using Intuit.Dalvevik.Map.Commanding;
using Intuit.Dalvevik.Map.Validation;
using UseCases.Registration.Model;
using UseCases.Registration.Resources.Strings;
using UseCases.Registration.Helper;


namespace UseCases.Registration.ViewModels.RegistrationPages
{
    public class RegistrationAddAccount : RegistrationWizardBase
    {
        protected override void InitializeWizardViewModel()
        {

        }

        protected sealed override void InitializePropertyValidators()
        {

        }
    }
}

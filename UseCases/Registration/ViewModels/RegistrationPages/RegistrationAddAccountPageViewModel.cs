/*
 * Wizard page that does nothing on its own: its setup and validator registration overrides are
 * both empty.
 */
using Intuit.Dalvevik.Map.Validation;

namespace UseCases.Registration.ViewModels.RegistrationPages
{
    public class RegistrationAddAccountPageViewModel : RegistrationWizardBase
    {
        protected override void InitializeWizardViewModel()
        {
        }
        protected sealed override void InitializePropertyValidators()
        {
        }
    }
}

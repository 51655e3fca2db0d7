/*
 * Tests the registration field validators and then drives the registration wizard page by page.
 * Each validator returns an empty string for a value it accepts and a message for one it refuses,
 * so the tests compare against "" or look for part of the message. EngineCountry rewrites the
 * engine's state file to a different country and puts the text back on Dispose, which changes the
 * postal code rules and the registration route. Each wizard test starts a local server and writes
 * an ini file pointing every endpoint at it. It then registers fresh services in IoC and resets
 * the shared app manager singleton. The test runs the wizard's commands and pumps this thread's
 * dispatcher until the expected page appears, and Dispose puts back the proxy, synchronization
 * context and UI culture.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security;
using System.Threading;
using System.Windows.Threading;
using InsideQuicken;
using Intuit.Dalvevik.Map.ViewModels;
using Intuit.Dalvevik.Quicken.Capabilities.App;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.App;
using Intuit.Dalvevik.Quicken.Interface.Commanding;
using Intuit.Dalvevik.Quicken.Interface.ErrorReport;
using Intuit.Dalvevik.Services.Authentication;
using Intuit.Spc.Authorization;
using LocalServices;
using QuickenInteropNS;
using UseCases.Registration.Events;
using UseCases.Registration.Helper;
using UseCases.Registration.ViewModels;
using UseCases.Registration.ViewModels.RegistrationPages;
using Xunit;

namespace ObviLio.Tests
{
    /// <summary>
    /// The registration field rules, each family with a value it accepts and values it refuses.
    /// </summary>
    public class RegistrationValidationTests
    {
        [Fact]
        public void EmailAddress()
        {
            // Acceptance is always the empty string, so Assert.Equal with "" checks that no rule
            // fired, while Contains checks which rule a refusal names.
            Assert.Equal("", ValidationHelper.EmailAddressValidator("jane.doe+q@mail.example.com"));
            Assert.Contains("correct format", ValidationHelper.EmailAddressValidator("jane,doe@example.com"));
            Assert.Contains("cannot contain spaces", ValidationHelper.EmailAddressValidator("jane doe@example.com"));
        }

        [Fact]
        public void PasswordAndItsMatch()
        {
            // Passwords go in as SecureString, the same type the sign-up page binds, so the
            // validator is tested on what the page actually hands it.
            Assert.Equal("", ValidationHelper.PasswordValidator(SecureStringUtility.ConvertToSecureString("Maple#Tree9")));
            // "123456" rises by one and "97531" falls by two, and both are refused as monotonic,
            // so a fixed step in either direction counts, not only counting up.
            Assert.Contains("monotonic", ValidationHelper.PasswordValidator(SecureStringUtility.ConvertToSecureString("123456")));
            Assert.Contains("monotonic", ValidationHelper.PasswordValidator(SecureStringUtility.ConvertToSecureString("97531")));
            Assert.Contains("cannot contain spaces", ValidationHelper.PasswordValidator(SecureStringUtility.ConvertToSecureString("Maple Tree9")));
            // The comparison is case-sensitive: identical text matches, while a copy differing
            // only in letter case does not.
            Assert.True(ValidationHelper.SecureStringEqual(SecureStringUtility.ConvertToSecureString("Maple#Tree9"), SecureStringUtility.ConvertToSecureString("Maple#Tree9")));
            Assert.False(ValidationHelper.SecureStringEqual(SecureStringUtility.ConvertToSecureString("Maple#Tree9"), SecureStringUtility.ConvertToSecureString("maple#tree9")));
        }

        [Fact]
        public void Names()
        {
            Assert.Equal("", ValidationHelper.FNameValidator("Jane"));
            Assert.Equal("", ValidationHelper.LNameValidator("O'Hara"));
            // A name of only spaces gets the same message as an empty one, so whitespace does not
            // satisfy the required-field rule.
            Assert.Equal("First Name cannot be empty.", ValidationHelper.FNameValidator("  "));
            // 257 characters is one past the 256 maximum named in the message.
            Assert.Contains("maximum 256", ValidationHelper.LNameValidator(new string('x', 257)));
        }

        [Fact]
        public void Address()
        {
            Assert.Equal("", ValidationHelper.AddressValidator("12 Elm St"));
            Assert.Equal("", ValidationHelper.CityValidator("Boise"));
            Assert.Equal("", ValidationHelper.StateValidator("ID"));
            // "12E" has 3 characters, one under the address minimum of 4; "B" is one under the
            // city minimum of 2.
            Assert.Contains("minimum 4", ValidationHelper.AddressValidator("12E"));
            Assert.Contains("minimum 2", ValidationHelper.CityValidator("B"));
            // The second argument is the field label used in the message; the comma in "12 Elm St,
            // Apt 4" is enough to be refused.
            Assert.Contains("cannot contain ()<>,;:[]{}", ValidationHelper.CheckInvalidCharacters("12 Elm St, Apt 4", "Address"));
        }

        [Fact]
        public void ZipAndPostalCode()
        {
            Assert.Equal("", ValidationHelper.ZipValidator("83702"));
            Assert.Equal("", ValidationHelper.ZipValidator("83702-1234"));
            // Under the default US install these are refused: a leading plus, a leading space, a
            // dash after the first digit, a space where the ZIP+4 dash belongs, and a Canadian
            // postal code.
            foreach (var bad in new[] { "+8370", " 8370", "1-23456789", "83702 1234", "K1A 0B1" })
            {
                Assert.NotEqual("", ValidationHelper.ZipValidator(bad));
            }
            // With the install switched to CA, the same validator applies postal code rules: the
            // middle space is optional, a dash is refused and a five-digit ZIP no longer passes;
            // the using block restores the file even when an assert fails.
            using (new EngineCountry("CA"))
            {
                Assert.Equal("", ValidationHelper.ZipValidator("K1A 0B1"));
                Assert.Equal("", ValidationHelper.ZipValidator("K1A0B1"));
                Assert.NotEqual("", ValidationHelper.ZipValidator("K1A-0B1"));
                Assert.NotEqual("", ValidationHelper.ZipValidator("83702"));
            }
        }

        [Fact]
        public void PhoneNumber()
        {
            // The number is passed by ref because the validator rewrites it: "+1 (208) 555-0147"
            // passes and comes back as "2085550147", with the country code and punctuation
            // stripped.
            string phone = "+1 (208) 555-0147";
            Assert.Equal("", ValidationHelper.PhoneNumberValidator(ref phone));
            Assert.Equal("2085550147", phone);
            // An empty phone number is accepted and set to null, so an optional number that was
            // left blank is cleared rather than kept as "".
            string empty = "";
            Assert.Equal("", ValidationHelper.PhoneNumberValidator(ref empty));
            Assert.Null(empty);
            // Seven digits with no area code is refused, and the message starts with the text
            // checked here.
            string bad = "555-0147";
            Assert.StartsWith("enter valid phone number", ValidationHelper.PhoneNumberValidator(ref bad));
        }

        [Fact]
        public void SecurityAnswer()
        {
            Assert.Equal("", ValidationHelper.SecurityAnswerValidator("Rex the dog"));
            // The comma is refused, and 65 characters is one past the 64 maximum.
            Assert.Contains("cannot contain", ValidationHelper.SecurityAnswerValidator("Rex, the dog"));
            Assert.Contains("maximum 64", ValidationHelper.SecurityAnswerValidator(new string('a', 65)));
        }

        [Fact]
        public void IntuitUserId()
        {
            // The user ID refuses an apostrophe, which the last-name rule above accepts in
            // "O'Hara", so the two rules have different character sets.
            Assert.Equal("", ValidationHelper.UserNameValidator("jane.doe"));
            Assert.Contains("minimum 4", ValidationHelper.UserNameValidator("jd"));
            Assert.Contains("cannot contain spaces", ValidationHelper.UserNameValidator("jane doe"));
            Assert.Contains("cannot contain", ValidationHelper.UserNameValidator("jane,doe"));
            Assert.Contains("cannot contain", ValidationHelper.UserNameValidator("o'hara"));
        }
    }

    /// <summary>
    /// Runs the engine stand-in as an install of another country: its state file gets that
    /// country until disposed.
    /// </summary>
    internal sealed class EngineCountry : IDisposable
    {
        /// <summary>
        /// The state file sits beside the assembly that holds QMenu, and QMenu.Reload reads it
        /// back.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetDirectoryName(typeof(QMenu).Assembly.Location), "QMenu.txt");
        private readonly string original;

        public EngineCountry(string country)
        {
            // The whole original text is kept so that Dispose writes back exactly what was there.
            original = File.ReadAllText(file);
            // Only the literal "Country=US" is replaced; a file that already names another country
            // is written back unchanged.
            File.WriteAllText(file, original.Replace("Country=US", "Country=" + country));
            // Reloading makes the new country take effect now, for the validators and the wizard
            // alike.
            QMenu.Reload();
        }

        public void Dispose()
        {
            // Restoring and then reloading returns the install to US for whatever runs next.
            File.WriteAllText(file, original);
            QMenu.Reload();
        }
    }
}

namespace ObviLio.Tests
{
    /// <summary>
    /// The registration wizard as the shell creates it, against the identity, survey and Canadian
    /// registration stand-ins and the engine stand-in. The wizard runs on this thread's dispatcher,
    /// as on the UI thread: its workers report back there, and the tests pump it until a page shows.
    /// </summary>
    public class RegistrationWizardTests : IDisposable
    {
        private const string Email = "pat@mail.example";
        private const string PasswordText = "Maple#Tree9";
        /// <summary>
        /// The culture, context and proxy are captured when the test instance is built, before the
        /// constructor changes them, so that Dispose can put them back.
        /// </summary>
        private readonly CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
        private readonly SynchronizationContext context = SynchronizationContext.Current;
        private readonly IWebProxy proxy = WebRequest.DefaultWebProxy;
        /// <summary>
        /// Each test instance gets its own temporary folder for the ini file, which Dispose
        /// deletes.
        /// </summary>
        private readonly string iniFolder = Path.Combine(Path.GetTempPath(), "reg" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The server hosts the identity, survey and Canadian registration services, and its proxy
        /// becomes the default so the wizard's web requests reach it.
        /// </summary>
        private readonly LocalServer server = new LocalServer();
        private readonly IdentityService identity;
        private readonly SurveyService survey;
        private readonly EngineAuth engine;
        /// <summary>
        /// A process-wide singleton, so the constructor resets the flags that earlier tests may
        /// have left set.
        /// </summary>
        private readonly CQWAppManager app = CQWAppManager.Instance();
        private readonly AuthenticationServices services;
        /// <summary>
        /// Set by the completion callback passed to every wizard; asserting it is the same wizard
        /// proves that the wizard reported its end.
        /// </summary>
        private RegistrationViewModel completed;

        /// <summary>
        /// Posts to this thread's dispatcher, as the UI thread's context does. The sign-up page
        /// queues its next step with BeginInvoke(Delegate), which Mono's dispatcher does not
        /// implement; that step is run by SignUp below.
        /// </summary>
        private class DispatcherContext : SynchronizationContext
        {
            /// <summary>
            /// Captured on the thread that creates the context, which is the test thread because
            /// Wizard creates it there just before the wizard.
            /// </summary>
            private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

            public override void Post(SendOrPostCallback d, object state)
            {
                // Normal priority runs ahead of the Background-priority timer in WaitUntil, so
                // posted work finishes before the condition is checked again.
                dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    try
                    {
                        // Only NotImplementedException is swallowed; any other exception from a
                        // posted callback still escapes the dispatcher frame and fails the test.
                        d(state);
                    }
                    catch (NotImplementedException)
                    {
                    }
                }));
            }
        }

        public RegistrationWizardTests()
        {
            // A fixed en-US culture keeps the messages the wizard produces the same on every
            // machine.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            WebRequest.DefaultWebProxy = server.Proxy;
            Directory.CreateDirectory(iniFolder);
            // The ini file must exist before EngineAuth is built on this folder; every base URL,
            // including the Canadian registration path, points at the local server, and the
            // AppToken is random for each instance.
            File.WriteAllText(Path.Combine(iniFolder, "BullseyeURLs.ini"), "[IAM]\nAuthServerBaseURL=" + server.BaseUrl + "/\nAppToken=app" + Guid.NewGuid().ToString("N")
                + "\nIUS_ServerBaseURL=" + server.BaseUrl + "\nSurveyServerBaseURL=" + server.BaseUrl + "\nCanRegURL=" + server.BaseUrl + "/v1/registrations/ca\n");
            // Keeping the identity and survey services lets the tests seed accounts beforehand and
            // read what the wizard posted afterwards.
            identity = server.Service<IdentityService>();
            survey = server.Service<SurveyService>();
            // The key and survey ID come from the same settings the wizard reads, so the survey is
            // found under the ID the wizard asks for.
            survey.ApiKey = AuthSettings.Default.HeaderValue_Authorization_Survey_US;
            // The method question comes first: answers go by question type, not by position.
            survey.AddSurvey(AuthSettings.Default.Survey_SurveyID_US, "{\"questions\":{\"question\":["
                + "{\"questionId\":\"q-pfm\",\"questionText\":\"What did you use before?\",\"questionTypeId\":4,\"answers\":{\"answer\":[{\"id\":\"102416\",\"answerText\":\"Quicken\"},{\"id\":\"102417\",\"answerText\":\"Online Banking\"}]}},"
                + "{\"questionId\":\"q-buy\",\"questionText\":\"Where did you buy?\",\"questionTypeId\":5,\"answers\":{\"answer\":[{\"id\":\"101498\",\"answerText\":\"Intuit\"},{\"id\":\"101499\",\"answerText\":\"Costco\"}]}}]}}");
            engine = new EngineAuth { IniFolder = iniFolder };
            // Each test registers its own engine, app manager, error report and authentication
            // services under the keys the wizard resolves them by.
            IoC.Register<IAuth>(IoC.IAuth, engine);
            IoC.Register<IQWAppManager>("Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager", app);
            IoC.Register<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport", new NullErrorReport());
            services = new AuthenticationServices();
            IoC.Register<IAuthenticationServices>(IoC.IAuthenticationServices, services);
            services.OAuthVersion = AuthenticationServices.OAuthAPIVersion.OAuthVersion2;
            // The file choice, first-time-use flag and registration lock are cleared so that no
            // earlier test's state steers this one.
            app.ftuFlowComplete = false;
            app.FileDialogChoice = null;
            app.SetRegistrationInProgress(false);
        }

        public void Dispose()
        {
            // The services are deactivated while the server is still running, before the server is
            // disposed and the ini folder removed.
            services.DeactivateQuicken();
            server.Dispose();
            Directory.Delete(iniFolder, true);
            WebRequest.DefaultWebProxy = proxy;
            // Puts back the context that Wizard replaced on this thread.
            SynchronizationContext.SetSynchronizationContext(context);
            Thread.CurrentThread.CurrentUICulture = uiCulture;
        }

        /// <summary>Reads each field's error as WPF validation does, which fills the page's Error.</summary>
        private static void Validate(RegistrationWizardBase page, params string[] fields)
        {
            foreach (string field in fields)
            {
                // Any non-empty message fails here with that field's error text, which shows the
                // rule the filled value broke.
                Assert.Equal("", page[field]);
            }
        }

        private static DelegateCommand Command(RegistrationWizardBase page, string name)
        {
            // The command is read by reflection from the page's runtime type, so this works for
            // commands that the base type does not declare; the cast fails if the property is not
            // a DelegateCommand.
            return (DelegateCommand)page.GetType().GetProperty(name).GetValue(page, null);
        }

        /// <summary>Runs the dispatcher until the condition holds or 30 seconds have passed.</summary>
        private static void WaitUntil(Func<bool> condition)
        {
            // A nested frame keeps the dispatcher running on this thread, so the work the wizard
            // posts back through DispatcherContext runs while the test waits.
            var frame = new DispatcherFrame();
            // After the deadline the frame ends even if the condition never held; callers assert
            // afterwards, so a timeout fails the test instead of hanging it.
            DateTime deadline = DateTime.Now.AddSeconds(30);
            // The condition is polled every 20 ms at Background priority, after pending
            // Normal-priority work.
            var timer = new DispatcherTimer(TimeSpan.FromMilliseconds(20), DispatcherPriority.Background, (s, e) =>
            {
                if (condition() || DateTime.Now > deadline)
                {
                    frame.Continue = false;
                }
            }, Dispatcher.CurrentDispatcher);
            timer.Start();
            // PushFrame blocks until a tick clears Continue.
            Dispatcher.PushFrame(frame);
            // Stopping the timer keeps it from ticking inside a later frame.
            timer.Stop();
        }

        /// <summary>Runs the dispatcher until the wizard shows the named page.</summary>
        private static RegistrationWizardBase WaitFor(RegistrationViewModel wizard, string page)
        {
            WaitUntil(() => wizard.CurrentViewModel.GetType().Name == page);
            // Asserting again after the wait turns a timeout into a failure that names the page
            // that was expected.
            Assert.Equal(page, wizard.CurrentViewModel.GetType().Name);
            return wizard.CurrentViewModel;
        }

        private RegistrationViewModel Wizard(RegFlowSelection.RegistrationType type)
        {
            // The context is installed before the wizard is constructed, so the wizard's workers
            // report back to this thread.
            SynchronizationContext.SetSynchronizationContext(new DispatcherContext());
            return new RegistrationViewModel(false, new SignupEventArgs { RegType = type }, vm => completed = vm);
        }

        /// <summary>Fills the sign-up page and goes on.</summary>
        private void SignUp(RegistrationViewModel wizard)
        {
            var one = (RegistrationStepOnePageViewModel)WaitFor(wizard, "RegistrationStepOnePageViewModel");
            one.EmailAddress = Email;
            one.Password = SecureStringUtility.ConvertToSecureString(PasswordText);
            one.ConfirmedPassword = SecureStringUtility.ConvertToSecureString(PasswordText);
            one.SecurityQuestionAnswer = "Rex";
            Validate(one, "EmailAddress", "Password", "ConfirmedPassword", "SecurityQuestionAnswer");
            one.NavigateForwardCommand.Execute(null);
            // The step the page queues on the dispatcher (see DispatcherContext) runs here.
            WaitUntil(() => !wizard.IsBusy);
            // If sign-up has not failed and the page did not change, the page's queued step was
            // swallowed by DispatcherContext, so the private DoForwardNavigation is run by
            // reflection; when the wizard has already moved on, for example to sign-in, nothing
            // more is run.
            if (wizard.CurrentViewModel == one && !wizard.SignUpFailed)
            {
                typeof(RegistrationStepOnePageViewModel).GetMethod("DoForwardNavigation", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(one, null);
            }
        }

        /// <summary>Fills the address and survey page and goes on.</summary>
        private void Register(RegistrationViewModel wizard, string state, string zip)
        {
            var two = (RegistrationStepTwoPageViewModel)WaitFor(wizard, "RegistrationStepTwoPageViewModel");
            two.FirstName = "Pat";
            two.LastName = "Lee";
            two.Address = "12 Elm St";
            two.City = "Boise";
            two.State = state;
            two.Zip = zip;
            // The first test expects answer ids 101499 and 102416, the second option of the
            // purchase question and the first of the method question, which these two indices
            // select.
            two.SelectedPurchaseLocation = two.PurchaseLocations[1];
            two.PFMList[0].IsChecked = true;
            // PhoneNumber is left unset and still validates, since an empty number is accepted.
            Validate(two, "FirstName", "LastName", "Address", "City", "State", "Zip", "SelectedPurchaseLocation", "PhoneNumber");
            // Checking CanExecute first makes the test fail here if any field kept the forward
            // command disabled.
            Assert.True(two.NavigateForwardCommand.CanExecute(null));
            two.NavigateForwardCommand.Execute(null);
        }

        [Fact]
        public void ANewUserSignsUpRegistersAndAnswersTheSurvey()
        {
            // Null until the event fires, so the final check tells "never raised" apart from
            // "raised with false".
            bool? menuEnabled = null;
            EventHandler<MenuEventArgs> menu = (s, e) => menuEnabled = e.EnableMenuItems;
            // The event is static, so the handler is removed in finally to keep it from seeing
            // other tests' wizards.
            RegistrationWizardBase.EnableDisableMenuEvent += menu;
            RegistrationViewModel wizard = Wizard(RegFlowSelection.RegistrationType.RegistrationFirstTime);
            try
            {
                app.FileDialogChoice = "Home.QDF";
                ((RegistrationIntroPageViewModel)wizard.CurrentViewModel).CreateNewFileCommand.Execute(null);
                // The intro page records a create-new choice on the app manager.
                Assert.Equal(CQWAppManager.RegTypeSelected.CREATE_NEW, app.LastFileOpen);
                SignUp(wizard);
                var two = WaitFor(wizard, "RegistrationStepTwoPageViewModel");
                // While step two shows, the registration lock is held and the menus have been
                // disabled.
                Assert.True(app.RegistrationInProgress);
                Assert.False(menuEnabled);
                Command(two, "PrivacyPolicyLinkCommand").Execute(null);
                // The privacy link is recorded as the last pop-up opened through CAuthInterface.
                Assert.Equal("IAM_PrivacyPolicy.htm", CAuthInterface.LastPopUp);
                Register(wizard, "ID", "83702");
                // The mobile page is passed through its own forward command without choosing
                // anything.
                Command(WaitFor(wizard, "RegistrationMobileOptPageViewModel"), "NavigateForwardCommand").Execute(null);
                ((RegistrationYouAreDonePageViewModel)WaitFor(wizard, "RegistrationYouAreDonePageViewModel")).FinishRegistrationCommand.Execute(null);
            }
            finally
            {
                RegistrationWizardBase.EnableDisableMenuEvent -= menu;
            }

            // On finishing, the callback receives this wizard, the result is OK, the menus are
            // enabled again and the lock is released.
            Assert.Same(wizard, completed);
            Assert.Equal(System.Windows.Forms.DialogResult.OK, wizard.DialogResult);
            Assert.True(menuEnabled);
            Assert.False(app.RegistrationInProgress);
            Assert.True(engine.IsProductRegistered() && engine.IsUserSignedup() && app.NavigatorShown);
            Assert.Equal(Email, engine.GetAuthUserName());
            IdentityService.User user = identity.Users[Email];
            Assert.Equal(engine.GetUserID(), user.Id);
            // The account holds exactly one grant, and it is the one the engine stored.
            Assert.Equal(engine.GrantId, user.Grants.Single()["grantId"]);
            // The profile update was sent with the registration context in its query.
            Assert.Contains("context=registration", user.ProfileUpdateQueries);
            // The ZIP entered on step two ends up as the first address in the stored profile.
            Assert.Equal("83702", ((Dictionary<string, object>)((object[])user.Profile["address"])[0])["postalCode"]);
            // Responses are stored by user id; the expected entries put the purchase answer before
            // the method answer, the reverse of the order in which the survey lists its questions.
            var entries = ((object[])((Dictionary<string, object>)survey.Responses[user.Id]["entries"])["entry"]).Cast<Dictionary<string, object>>();
            Assert.Equal(new[] { "q-buy:101499", "q-pfm:102416" }, entries.Select(e => e["questionId"] + ":" + e["answerId"]));
            // The sync interface ends up with the new account's email as its cloud user.
            Assert.Equal(Email, CSyncInterface.Instance().CloudUser);
        }

        /// <summary>
        /// The product of this data file is not registered yet: the existing account registers it
        /// with the address the user corrects on step two.
        /// </summary>
        [Fact]
        public void AnExistingUserSignsInAndRegistersWithACorrectedAddress()
        {
            // The account already exists with a high security level and a different address, so
            // signing in goes straight to step two rather than to completing the profile.
            IdentityService.User user = identity.AddUser(Email, PasswordText);
            user.Profile["email"] = new Dictionary<string, object> { { "address", Email }, { "primary", true } };
            user.Profile["securityLevel"] = "High";
            user.Profile["address"] = new object[] { new Dictionary<string, object> { { "address1", "400 Pine St" }, { "cityOrLocality", "Portland" }, { "postalCode", "97201" }, { "stateOrProvince", "OR" } } };

            RegistrationViewModel wizard = Wizard(RegFlowSelection.RegistrationType.RegistrationSignIn);
            var signIn = (RegistrationSignInPageViewModel)wizard.CurrentViewModel;
            signIn.UserName = Email;
            signIn.Password = SecureStringUtility.ConvertToSecureString(PasswordText);
            Assert.True(signIn.NavigateForwardCommand.CanExecute(null));
            signIn.NavigateForwardCommand.Execute(null);
            // Step two starts out filled with the account's stored address.
            Assert.Equal("400 Pine St", ((RegistrationStepTwoPageViewModel)WaitFor(wizard, "RegistrationStepTwoPageViewModel")).Address);
            Register(wizard, "ID", "83702");
            Command(WaitFor(wizard, "RegistrationMobileOptPageViewModel"), "NavigateForwardCommand").Execute(null);
            WaitFor(wizard, "RegistrationYouAreDonePageViewModel");

            Assert.True(engine.IsUserSignedup() && engine.IsProductRegistered());
            Assert.Equal(Email, engine.GetAuthUserName());
            Assert.Equal(user.Id, engine.GetUserID());
            Assert.Equal(engine.GrantId, user.Grants.Single()["grantId"]);
            Assert.Contains("context=registration", user.ProfileUpdateQueries);
            var address = (Dictionary<string, object>)((object[])user.Profile["address"])[0];
            // All four address parts in the profile are replaced by the values entered on step
            // two.
            Assert.Equal("12 Elm St, Boise, ID 83702", address["address1"] + ", " + address["cityOrLocality"] + ", " + address["stateOrProvince"] + " " + address["postalCode"]);
            Assert.Equal("83702", wizard.RegistrationInformation.Zip);
        }

        [Fact]
        public void UsingTheProgramWithoutConnectingOrCancellingReleasesTheRegistrationLock()
        {
            app.FileDialogChoice = "Home.QDF";
            // Both exits are tried in turn on a new wizard, and completed is overwritten each
            // time, so the asserts apply to the wizard of the current pass.
            foreach (string command in new[] { "RegisterLaterCommand", "CancelWindowCommand" })
            {
                RegistrationViewModel wizard = Wizard(RegFlowSelection.RegistrationType.RegistrationFirstTime);
                ((RegistrationIntroPageViewModel)wizard.CurrentViewModel).CreateNewFileCommand.Execute(null);
                RegistrationWizardBase one = WaitFor(wizard, "RegistrationStepOnePageViewModel");
                // The lock is taken once the sign-up page shows and must be released when either
                // command closes the wizard with Cancel.
                Assert.True(app.RegistrationInProgress);
                Command(one, command).Execute(null);

                Assert.Same(wizard, completed);
                Assert.Equal(System.Windows.Forms.DialogResult.Cancel, wizard.DialogResult);
                Assert.False(app.RegistrationInProgress);
            }
        }

        [Fact]
        public void AnAccountWithoutASecurityAnswerCompletesItsProfile()
        {
            IdentityService.User user = identity.AddUser(Email, PasswordText);
            user.Profile["email"] = new Dictionary<string, object> { { "address", Email }, { "primary", true } };
            // A low security level with no challenge answer sends the signed-in user to the
            // complete-profile page, and the engine already counts as registered.
            user.Profile["securityLevel"] = "Low";
            user.Profile["address"] = new object[] { new Dictionary<string, object> { { "postalCode", "83702" } } };
            engine.SetUserAsRegistered(true);

            RegistrationViewModel wizard = Wizard(RegFlowSelection.RegistrationType.RegistrationSignIn);
            var signIn = (RegistrationSignInPageViewModel)wizard.CurrentViewModel;
            signIn.UserName = Email;
            signIn.Password = SecureStringUtility.ConvertToSecureString(PasswordText);
            signIn.NavigateForwardCommand.Execute(null);
            var profile = (RegistrationCompleteProfilePageViewModel)WaitFor(wizard, "RegistrationCompleteProfilePageViewModel");
            // Forward stays disabled until a security answer is given.
            Assert.False(profile.NavigateForwardCommand.CanExecute(null));
            profile.SecurityQuestionAnswer = "Rex";
            // Zip is validated as well; the stored "83702" satisfies it.
            Validate(profile, "SecurityQuestionAnswer", "Zip");
            Assert.True(profile.NavigateForwardCommand.CanExecute(null));
            profile.NavigateForwardCommand.Execute(null);
            // With the product already registered, the flow goes from the profile page to the
            // mobile page without showing step two.
            WaitFor(wizard, "RegistrationMobileOptPageViewModel");

            // Parsing the stored string as the enum also fails the test if the level is not a
            // valid name; after completion the level is High.
            Assert.Equal(SignUpRequest.eSecurityLevel.High, Enum.Parse(typeof(SignUpRequest.eSecurityLevel), (string)user.Profile["securityLevel"]));
            // Exactly one challenge entry is stored, holding the question selected in the wizard
            // and the typed answer.
            var challenge = (Dictionary<string, object>)((object[])user.Profile["challengeQuestionAnswer"]).Single();
            Assert.Equal(wizard.RegistrationInformation.SelectedSecurityQuestion, challenge["question"]);
            Assert.Equal("Rex", challenge["answer"]);
        }

        [Fact]
        public void ATakenEmailGoesBackToSignIn()
        {
            // The email already has an account before sign-up starts.
            identity.AddUser(Email, PasswordText);
            SynchronizationContext.SetSynchronizationContext(new DispatcherContext());
            // This constructor takes no sign-up arguments; its first page offers the create-login
            // command.
            var wizard = new RegistrationViewModel(false, vm => completed = vm);
            Command(wizard.CurrentViewModel, "UseCreateLoginCommand").Execute(null);
            SignUp(wizard);
            // A taken email leads to the sign-in page: the wizard is flagged as a pre-existing
            // account with the email filled in, sign-up is not marked failed and no second account
            // is created.
            WaitFor(wizard, "RegistrationSignInPageViewModel");

            Assert.True(wizard.PreExistingAccount);
            Assert.False(wizard.SignUpFailed);
            Assert.Equal(Email, wizard.RegistrationInformation.UserName);
            Assert.Single(identity.Users);
        }

        [Fact]
        public void ARefusedSignUpEndsOnTheFailurePage()
        {
            SynchronizationContext.SetSynchronizationContext(new DispatcherContext());
            var wizard = new RegistrationViewModel(false, vm => completed = vm);
            Command(wizard.CurrentViewModel, "UseCreateLoginCommand").Execute(null);
            SignUp(wizard);
            WaitFor(wizard, "RegistrationStepTwoPageViewModel");
            // The account only appears once sign-up has already reached step two, and with another
            // password, so submitting step two meets a duplicate user.
            identity.AddUser(Email, "Other#Pass1");
            Register(wizard, "ID", "83702");
            WaitFor(wizard, "RegistrationSignInFailedPageViewModel");

            // The failure leaves nothing behind: the product is not registered, no profile update
            // is sent and no survey is answered.
            Assert.Equal(RegistrationViewModel.IUSERROR.IUS_DUPLICATE_USER, wizard.SignUpError);
            Assert.False(engine.IsProductRegistered());
            Assert.Empty(identity.Users[Email].ProfileUpdateQueries);
            Assert.Empty(survey.Responses);
        }

        [Fact]
        public void AnUpgradeWithoutAnOpenedFileAsksForTheUpgradeFlowAgain()
        {
            // The main manager is a singleton, so the handler is removed in finally.
            var requests = new List<RegistrationIntroEventArgs>();
            EventHandler<RegistrationIntroEventArgs> handler = (s, e) => requests.Add(e);
            CQMainManager.Instance().RegistrationProcessIntro += handler;
            try
            {
                RegistrationViewModel wizard = Wizard(RegFlowSelection.RegistrationType.RegistrationEUpgrade);
                // Choosing the upgrade option with no file open asks the main manager for the
                // upgrade flow again, records the upgrade choice and leaves first-time use off.
                Command(wizard.CurrentViewModel, "UpgradeOptionSelected").Execute(null);
            }
            finally
            {
                CQMainManager.Instance().RegistrationProcessIntro -= handler;
            }

            Assert.Equal(CQWAppManager.RegTypeSelected.UPGRADE, app.LastFileOpen);
            Assert.Equal(RegFlowSelection.RegistrationType.RegistrationEUpgrade, requests.Single().RegFlowEnum);
            Assert.False(app.FTUInProgress);
        }

        [Fact]
        public void HelpAndSigningOutOfThePrefilledId()
        {
            // The engine already holds a signed-up user, so the sign-in page opens with that
            // user's ID filled in.
            engine.SetAuthUserNameAndSignedUpState(Email, true);
            var requests = new List<RegistrationIntroEventArgs>();
            EventHandler<RegistrationIntroEventArgs> handler = (s, e) => requests.Add(e);
            CQMainManager.Instance().RegistrationProcessIntro += handler;
            RegistrationViewModel wizard = Wizard(RegFlowSelection.RegistrationType.RegistrationCheckBookUpgrade);
            try
            {
                var signIn = (RegistrationSignInPageViewModel)wizard.CurrentViewModel;
                Assert.Equal(Email, signIn.UserName);
                signIn.HelpCommand.Execute(null);
                // Help is raised as the help menu event through the app manager.
                Assert.Equal((int)EnumQWMenu.QMENU_HELP, app.LastMenuEvent);
                // Signing out clears the engine's signed-up state, closes this wizard with Cancel
                // and requests a fresh sign-in flow.
                signIn.SignOutFromIntuitIdCommand.Execute(null);
            }
            finally
            {
                CQMainManager.Instance().RegistrationProcessIntro -= handler;
            }

            Assert.False(engine.IsUserSignedup());
            Assert.Same(wizard, completed);
            Assert.Equal(System.Windows.Forms.DialogResult.Cancel, wizard.DialogResult);
            Assert.Equal(RegFlowSelection.RegistrationType.RegistrationSignIn, requests.Single().RegFlowEnum);
        }

        [Fact]
        public void TheHostClosesTheWizardThroughTheDialogInterface()
        {
            // The wizard is used only through IDialogViewModel, as the hosting window would use
            // it.
            IDialogViewModel wizard = Wizard(RegFlowSelection.RegistrationType.RegistrationSignIn);
            bool closeRequested = false;
            wizard.RequestDialogClose += (s, e) => closeRequested = true;
            var closing = new CancelEventArgs();
            wizard.OnDialogWindowClosing(this, closing);
            wizard.CloseDialog();

            // Closing the window is not cancelled, and CloseDialog both raises RequestDialogClose
            // and completes the wizard.
            Assert.False(closing.Cancel);
            Assert.True(closeRequested);
            Assert.Same(wizard, completed);
        }

        [Fact]
        public void ACanadianInstallRegistersThroughTheCanadianForm()
        {
            using (new EngineCountry("CA"))
            {
                RegistrationViewModel wizard = Wizard(RegFlowSelection.RegistrationType.RegistrationFirstTime);
                // The file choice is set after the wizard is created but before the create-new
                // command that uses it.
                app.FileDialogChoice = "Home.QDF";
                ((RegistrationIntroPageViewModel)wizard.CurrentViewModel).CreateNewFileCommand.Execute(null);
                SignUp(wizard);
                Register(wizard, "ON", "K1A 0B1");
                WaitFor(wizard, "RegistrationYouAreDonePageViewModel");
            }

            // The Canadian service received exactly one registration, keyed by the engine's
            // registration id; the postal code is stored without its space, so "K1A 0B1" becomes
            // "K1A0B1".
            var registration = server.Service<CanadaRegistrationService>().Registrations.Single();
            Assert.Equal(engine.RegId, registration.Key);
            Assert.Equal(identity.Users[Email].Id, registration.Value["userId"]);
            Assert.Equal("K1A0B1", registration.Value["postalCode"]);
            Assert.Equal("ON", registration.Value["province"]);
            Assert.True(engine.IsProductRegistered());
        }
    }
}

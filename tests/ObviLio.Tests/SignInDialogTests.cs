/*
 * Tests drive the sign-in view model against a local server that holds one registered user. The
 * base fixture writes an INI into a fresh temp folder that points the auth, identity and
 * log-upload URLs at that server. It then registers the engine auth, app manager, a null error
 * report and the authentication services in IoC, adds the user "pat" on the server and marks the
 * engine as signed up. Each test builds a dialog through NewDialog, which records a close request
 * in a shared flag. SignIn types a password, runs the command and waits up to 20 seconds for a
 * per-test condition.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using Intuit.Dalvevik.Quicken.Capabilities.App;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.App;
using Intuit.Dalvevik.Quicken.Interface.ErrorReport;
using Intuit.Dalvevik.Services.Authentication;
using Intuit.Spc.Authorization;
using LocalServices;
using QuickenInteropNS;
using UseCases.Help.ViewModels;
using UseCases.SignIn.ViewModels;
using Xunit;

namespace ObviLio.Tests
{
    /// <summary>
    /// The engine's IAuth, app manager and error log and the authentication services registered as
    /// the program registers them, the engine's INI pointing the services at the local stand-ins.
    /// </summary>
    public abstract class SignedInServicesFixture : IDisposable
    {
        /// <summary>
        /// The password registered for "pat" on the server; tests that should succeed type it and
        /// the others type something else.
        /// </summary>
        protected const string Password = "Secret#1";
        /// <summary>
        /// Captured at construction so that Dispose can restore the thread's UI culture after the
        /// constructor pins it to en-US.
        /// </summary>
        private readonly CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
        /// <summary>
        /// A GUID makes the folder unique to each fixture instance, so no two runs share an INI
        /// file; Dispose deletes it recursively.
        /// </summary>
        protected readonly string folder = Path.Combine(Path.GetTempPath(), "usecases" + Guid.NewGuid().ToString("N"));
        protected readonly LocalServer server = new LocalServer();
        protected readonly EngineAuth engine;
        protected readonly AuthenticationServices services;

        protected SignedInServicesFixture()
        {
            // The tests compare English message text, so the UI culture is pinned before anything
            // is created.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            Directory.CreateDirectory(folder);
            // The INI is written before the engine is given this folder, and a fresh AppToken is
            // used on each run; AuthServerBaseURL ends with a slash while IUS_ServerBaseURL does
            // not.
            File.WriteAllText(Path.Combine(folder, "BullseyeURLs.ini"), "[IAM]\nAuthServerBaseURL=" + server.BaseUrl + "/\nAppToken=app" + Guid.NewGuid().ToString("N")
                + "\nIUS_ServerBaseURL=" + server.BaseUrl + "\n[LogUploadTool]\nMintLogUploadAPIStagingURL=" + server.BaseUrl + "/upload\n");
            engine = new EngineAuth { IniFolder = folder };
            // Each registration is keyed by the full interface name as a string, followed by the
            // instance to hand out.
            IoC.Register<IAuth>("Intuit.Dalvevik.Quicken.Interface.Auth.IAuth", engine);
            IoC.Register<IQWAppManager>("Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager", CQWAppManager.Instance());
            IoC.Register<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport", new NullErrorReport());
            services = new AuthenticationServices();
            IoC.Register<IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices", services);
            // Selects OAuth version 2; the successful sign-in test then expects a Bearer
            // authorization header.
            services.OAuthVersion = AuthenticationServices.OAuthAPIVersion.OAuthVersion2;
            // The user exists only on the local server, so its Id is copied into the engine to
            // make the engine's signed-up user the same one the server knows.
            IdentityService.User user = server.Service<IdentityService>().AddUser("pat", Password);
            engine.AuthUserName = "pat";
            engine.UserSignedUp = true;
            engine.UserId = user.Id;
        }

        public virtual void Dispose()
        {
            // The services are deactivated while the server is still running, and the folder and
            // culture are cleaned up after that.
            services.DeactivateQuicken();
            server.Dispose();
            Directory.Delete(folder, true);
            Thread.CurrentThread.CurrentUICulture = uiCulture;
        }

    }

    /// <summary>The sign-in dialog's view model as the shell creates it, against the identity stand-in.</summary>
    public class SignInDialogTests : SignedInServicesFixture
    {
        /// <summary>
        /// Set by the RequestDialogClose handler; xUnit creates a new class instance for each test,
        /// so every test starts with false.
        /// </summary>
        private bool closed;

        private SignInViewModel NewDialog(string user)
        {
            var vm = new SignInViewModel(false, user, false, null);
            vm.RequestDialogClose += (sender, e) => closed = true;
            return vm;
        }

        private void SignIn(SignInViewModel vm, string password, Func<bool> done)
        {
            vm.Password = SecureStringUtility.ConvertToSecureString(password);
            Assert.True(vm.SignInCommand.CanExecute(null));
            vm.SignInCommand.Execute(null);
            // SpinUntil returns false when the 20000 ms run out, which fails the test instead of
            // hanging it; the done condition decides what finishes each sign-in.
            Assert.True(SpinWait.SpinUntil(done, 20000));
        }

        [Fact]
        public void TheRightPasswordSignsInAndClosesWithOk()
        {
            var vm = NewDialog("pat");

            // A correct password ends in a close request, so the test waits for the flag rather
            // than for an error.
            SignIn(vm, Password, () => closed);

            Assert.Equal(DialogResult.OK, vm.DialogResult);
            Assert.True(vm.SignInSuccessful);
            WebHeaderCollection headers;
            // After sign-in the services can produce request headers, and the Authorization value
            // must carry a Bearer token.
            Assert.True(services.RequestAuthHeadersManaged(out headers));
            Assert.StartsWith("Bearer ", headers[HttpRequestHeader.Authorization]);
        }

        [Fact]
        public void AWrongPasswordTwiceEndsTheDialog()
        {
            var vm = NewDialog("pat");

            // The first wrong password keeps the dialog open with an error, so the wait is for
            // OnError, not for the close.
            SignIn(vm, "wrong", () => vm.OnError);
            Assert.False(closed);
            Assert.Equal("The username or password are incorrect", vm.DialogMessage);

            // A second wrong password closes the dialog without an OK result and without a
            // successful sign-in.
            SignIn(vm, "wrong again", () => closed);
            Assert.NotEqual(DialogResult.OK, vm.DialogResult);
            Assert.False(vm.SignInSuccessful);
        }

        [Fact]
        public void HelpOpensTheSignInHelpPage()
        {
            var vm = NewDialog("pat");
            BaseHelpViewModel help = null;
            // The help view model arrives as the context of the interaction request, not as a
            // return value of the command.
            vm.OpenHelpWindowRequest.Raised += (sender, e) => help = e.Context;

            vm.HelpCommand.Execute(null);

            // HelpSource is a path to a file on disk, and the test checks the title element in
            // that file.
            Assert.Contains("<title>Get Started with Garmevo</title>", File.ReadAllText(help.HelpSource));
        }

        [Fact]
        public void AnEmptyIdCannotSignIn()
        {
            // An empty user name keeps the command disabled even when the right password is typed.
            var vm = NewDialog("");
            vm.Password = SecureStringUtility.ConvertToSecureString(Password);

            Assert.False(vm.SignInCommand.CanExecute(null));
        }

        [Fact]
        public void SavingToANewVaultCreatesItWithTheCheckedPassword()
        {
            var vm = NewDialog("pat");
            // With saving to the vault turned on, a correct sign-in stops at the vault information
            // step instead of closing.
            vm.SaveCredsToVault = true;

            SignIn(vm, Password, () => vm.VaultInformationShow);
            Assert.True(vm.CreatePasswordVault);
            Assert.False(closed);

            vm.VaultPassword = SecureStringUtility.ConvertToSecureString("abc");
            // A short vault password such as "abc" yields a validation message that mentions
            // Password, Error names the failing property, and the command stays disabled.
            Assert.Contains("Password", vm["VaultPassword"]);
            Assert.Equal("VaultPassword", vm.Error);
            Assert.False(vm.SignInOrCreateVaultCommand.CanExecute(null));

            vm.VaultPassword = SecureStringUtility.ConvertToSecureString("vault#123");
            vm.ConfirmVaultPassword = SecureStringUtility.ConvertToSecureString("vault#123");
            // Once both entries match and pass the rules, each indexer returns an empty string, so
            // their concatenation is empty.
            Assert.Equal("", vm["VaultPassword"] + vm["ConfirmVaultPassword"]);
            vm.SignInOrCreateVaultCommand.Execute(null);

            Assert.True(closed);
            Assert.True(engine.IsPasswordVaultOpen());
            // The vault stores the sign-in password under the user name, not the vault password
            // typed to create it.
            Assert.Equal(Password, engine.VaultAuthPasswords["pat"]);
        }
    }
}

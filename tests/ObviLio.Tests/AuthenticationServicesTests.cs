using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Intuit.Dalvevik.Quicken.Capabilities.App;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.App;
using Intuit.Dalvevik.Quicken.Interface.ErrorReport;
using Intuit.Dalvevik.Service.Authentication;
using Intuit.Dalvevik.Services.Authentication;
using Intuit.Spc.Authorization;
using LocalServices;
using QuickenInteropNS;
using Xunit;

namespace ObviLio.Tests
{
    /// <summary>
    /// AuthenticationServices as the program sets it up (engine IAuth, app manager and error log in
    /// IoC, the service under its key, OAuth version set once), with the engine's INI pointing every
    /// service at the local stand-ins. Each test has its own app token, so its stored tokens are its own.
    /// </summary>
    public class AuthenticationServicesTests : IDisposable
    {
        private const string Password = "Secret#1";
        private readonly CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
        private readonly string iniFolder = Path.Combine(Path.GetTempPath(), "auth" + Guid.NewGuid().ToString("N"));
        private LocalServer server = new LocalServer();
        private IdentityService identity;
        private readonly EngineAuth engine;
        private readonly AuthenticationServices services;
        private readonly List<AuthEventArgs> prompts = new List<AuthEventArgs>();

        public AuthenticationServicesTests()
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            Directory.CreateDirectory(iniFolder);
            File.WriteAllText(Path.Combine(iniFolder, "BullseyeURLs.ini"), "[IAM]\nAuthServerBaseURL=" + server.BaseUrl + "/\nAppToken=app" + Guid.NewGuid().ToString("N")
                + "\nIUS_ServerBaseURL=" + server.BaseUrl + "\nSurveyServerBaseURL=" + server.BaseUrl + "\nCanRegURL=" + server.BaseUrl + "/v1/registrations/ca\n");
            identity = server.Service<IdentityService>();
            engine = new EngineAuth { IniFolder = iniFolder };
            IoC.Register<IAuth>("Intuit.Dalvevik.Quicken.Interface.Auth.IAuth", engine);
            IoC.Register<IQWAppManager>("Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager", CQWAppManager.Instance());
            IoC.Register<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport", new NullErrorReport());
            services = new AuthenticationServices();
            IoC.Register<IAuthenticationServices>(IAuthenticationServices_Field.name, services);
            services.OAuthVersion = AuthenticationServices.OAuthAPIVersion.OAuthVersion2;
            services.GetAuthStateDone += (sender, e) => prompts.Add(e);
        }

        public void Dispose()
        {
            services.DeactivateQuicken();
            AuthSettings.Default["ConnectivityProbeHost"] = "www.google.com";
            server.Dispose();
            Directory.Delete(iniFolder, true);
            Thread.CurrentThread.CurrentUICulture = uiCulture;
        }

        private static IOAuthServices OAuth
        {
            get { return IoC.Resolve<IOAuthServices>(IOAuthServices_Field.name); }
        }

        private static string Bearer(WebHeaderCollection headers)
        {
            return headers[HttpRequestHeader.Authorization].Substring("Bearer ".Length);
        }

        /// <summary>A user of the identity service whose sign-up this profile recorded.</summary>
        private IdentityService.User SignedUpUser(string username = "pat")
        {
            IdentityService.User user = identity.AddUser(username, Password);
            engine.AuthUserName = username;
            engine.UserSignedUp = true;
            engine.UserId = user.Id;
            return user;
        }

        private SignUpResponse SignIn(string username = "pat", string password = Password)
        {
            return services.SignInUser(username, services.ConvertStringToSecureString(password));
        }

        private static SignUpRequest NewUser(string username)
        {
            var request = new SignUpRequest { Username = username, Password = Password };
            request.EmailDetails.EmailID = username + "@mail.example";
            request.FullNameDetails = new[] { new SignUpRequest.FullNameStruct { GivenName = "Pat", SurName = "Lee" } };
            request.AddressDetails = new[] { new SignUpRequest.AddressStruct { Address1 = "1 Main St", CityOrLocality = "Ottawa", StateOrProvince = "ON", PostalCode = "K1A0B1", Country = "CA" } };
            return request;
        }

        [Fact]
        public void SignInSendsTheHeadersToTheEngine()
        {
            SignedUpUser();
            Assert.Equal(SignUpReturnCode.Success, SignIn().ResponseCodeEnum);

            services.RequestAuthHeaders(new RequestAuthHeadersEventArgs { CallerStruct = new IntPtr(42) });

            CAuthHeadersResponseObj sent = engine.SentAuthHeaders.Single();
            Assert.True(sent._bSuccess);
            Assert.Equal(new IntPtr(42), sent._userObject);
            Assert.Same(identity.Users["pat"], identity.Tokens[Bearer(sent._webHeaders)].User);
            Assert.Equal(services.GetOfferingID(), sent._webHeaders["intuit_offeringId"]);
            Assert.Equal("US", sent._webHeaders["intuit_country"]);
        }

        [Fact]
        public void ManagedHeaderRequestsKeepTheHeadersFromTheEngine()
        {
            SignedUpUser();
            SignIn();

            WebHeaderCollection headers;
            Assert.True(services.RequestAuthHeadersManaged(out headers));

            Assert.NotNull(identity.Tokens[Bearer(headers)].User);
            Assert.Empty(engine.SentAuthHeaders);
        }

        [Fact]
        public void AWrongPasswordLeavesTheUserSignedOutAndAsksForSignIn()
        {
            SignedUpUser();

            Assert.Equal(SignUpReturnCode.AUTH_FAIL_INVALID_APP, SignIn(password: "wrong").ResponseCodeEnum);

            WebHeaderCollection headers;
            Assert.False(services.RequestAuthHeadersManaged(out headers));
            Assert.Null(headers);
            Assert.Equal(AuthEventArgs.AuthState.GetSignIn, prompts.Single().TargetAuthState);
        }

        [Fact]
        public void ALockedAccountIsReportedAsSuch()
        {
            SignedUpUser();
            for (int i = 0; i < IdentityService.MaxFailedSignIns; i++)
            {
                SignIn(password: "wrong");
            }

            Assert.Equal(SignUpReturnCode.AUTH_FAIL_EMAIL_AUTH_FAILED, SignIn().ResponseCodeEnum);
        }

        [Fact]
        public void TheConnectionLogMasksPasswordsAndAttributeValues()
        {
            int before = CQWAppManager.Instance().ConnLog.Count;
            services.SignUpUser(NewUser("kim"));
            services.UpdateUserInfoExtended("kim", Password, new SignUpRequest { Username = "kim", Password = "Newer#2" });
            engine.AuthUserName = "kim";
            engine.UserSignedUp = true;
            services.UpdateAttribute(new UserAttribute { Attributes = new[] { new UserAttribute.AttributeStruct { Name = "qdata", Value = "enc:0xA1B2" } } });

            List<string> lines = CQWAppManager.Instance().ConnLog.Skip(before).ToList();
            Assert.Contains(lines, line => line.Contains("\"password\":\"*****\""));
            Assert.DoesNotContain(lines, line => line.Contains(Password) || line.Contains("Newer#2") || line.Contains("enc:0xA1B2"));
        }

        [Fact]
        public void AProfileNeverSignedUpIsAskedToSignUp()
        {
            WebHeaderCollection headers;
            Assert.False(services.RequestAuthHeadersManaged(out headers));

            Assert.Equal(AuthEventArgs.AuthState.GetSignUp, prompts.Single().TargetAuthState);
        }

        [Fact]
        public void SignOutRevokesTheTokensAndKeepsTheUserName()
        {
            SignedUpUser();
            SignIn();
            string token = Bearer(OAuth.GetAuthHeaderToken());

            Assert.Equal(SignUpReturnCode.Success, services.SignOutUser());

            Assert.True(identity.Tokens[token].Revoked);
            Assert.Equal(AuthorizationState.SignedOut, OAuth.GetAuthorizationState());
            string username;
            Assert.True(OAuth.GetRecentUserName(out username));
            Assert.Equal("pat", username);
        }

        [Fact]
        public void DeactivateDeletesTheStoredTokens()
        {
            SignedUpUser();
            SignIn();

            Assert.Equal(SignUpReturnCode.Success, services.DeactivateQuicken());

            Assert.Equal(AuthorizationState.QWNotActivated, OAuth.GetAuthorizationState());
            Assert.Null(OAuth.GetAuthHeaderToken()[HttpRequestHeader.Authorization]);
            string username;
            Assert.False(OAuth.GetRecentUserName(out username));
        }

        [Fact]
        public void AnExpiredAccessTokenIsRefreshed()
        {
            SignedUpUser();
            SignIn();
            string expired = Bearer(OAuth.GetAuthHeaderToken());
            identity.Tokens[expired].Expires = DateTime.UtcNow.AddMinutes(-1);

            WebHeaderCollection headers;
            Assert.True(services.RequestAuthHeadersManaged(out headers));

            Assert.NotEqual(expired, Bearer(headers));
            Assert.Same(identity.Users["pat"], identity.Tokens[Bearer(headers)].User);
        }

        [Fact]
        public void ASignInAfterTheServerRestartedActivatesAgain()
        {
            SignedUpUser();
            SignIn();
            int port = server.Port;
            server.Dispose();
            server = new LocalServer(port);
            identity = server.Service<IdentityService>();
            SignedUpUser();

            // The first request finds the app unknown and drops its registration; the next activates.
            Assert.Equal(SignUpReturnCode.AUTH_FAIL_INVALID_APP, SignIn().ResponseCodeEnum);
            Assert.Equal(SignUpReturnCode.Success, SignIn().ResponseCodeEnum);
            Assert.Same(identity.Users["pat"], identity.Tokens[Bearer(OAuth.GetAuthHeaderToken())].User);
        }

        [Fact]
        public void WithoutAConnectionNothingIsSent()
        {
            SignedUpUser();
            AuthSettings.Default["ConnectivityProbeHost"] = "offline.invalid";

            Assert.Equal(SignUpReturnCode.HttpStatusNoInternetConnection, SignIn().ResponseCodeEnum);
            Assert.Equal(SignUpReturnCode.HttpStatusNoInternetConnection, services.SignUpUser(NewUser("kim")).ResponseCodeEnum);
            Assert.Empty(identity.Tokens);
            Assert.False(identity.Users.ContainsKey("kim"));
        }

        [Fact]
        public void SignUpCreatesAUserWhoIsThenSignedIn()
        {
            Assert.Equal(SignUpReturnCode.Success, services.SignUpUser(NewUser("kim")).ResponseCodeEnum);

            Assert.Equal(Password, identity.Users["kim"].Password);
            Assert.Equal(AuthorizationState.SignedIn, OAuth.GetAuthorizationState());
            string username;
            OAuth.GetRecentUserName(out username);
            Assert.Equal("kim", username);
            Assert.Equal(SignUpReturnCode.ErrUSERNAME_UNAVAILABLE, services.SignUpUser(NewUser("kim")).ResponseCodeEnum);
        }

        [Fact]
        public void UsernameCheckTellsTakenFromFree()
        {
            SignedUpUser();

            Assert.Equal(SignUpReturnCode.ErrorConditionUsernameUnavailable, services.CheckUsernameAvailability("pat"));
            Assert.Equal(SignUpReturnCode.ErrorConditionUsernameAvailable, services.CheckUsernameAvailability("nobody"));
        }

        [Fact]
        public void ProfileIsReadAndUpdatedWithTheRegistrationQuery()
        {
            services.SignUpUser(NewUser("kim"));
            SignUpRequest profile;
            Assert.Equal(SignUpReturnCode.Success, services.GetUserInfoExtended("kim", services.ConvertStringToSecureString(Password), out profile).ResponseCodeEnum);
            Assert.Equal("Pat", profile.FullNameDetails[0].GivenName);
            Assert.Equal("kim@mail.example", profile.EmailDetails.EmailID);
            Assert.Null(profile.Password);

            var changes = new SignUpRequest { Username = "kim" };
            changes.AddressDetails = new[] { new SignUpRequest.AddressStruct { Address1 = "2 Elm St", CityOrLocality = "Halifax" } };
            Assert.Equal(SignUpReturnCode.Success, services.UpdateUserInfoExtended("kim", Password, changes, true).ResponseCodeEnum);
            Assert.Equal(SignUpReturnCode.ErrPASSWORD_INVALID, services.UpdateUserInfoExtended("kim", "wrong", changes).ResponseCodeEnum);

            engine.AuthUserName = "kim";
            engine.UserSignedUp = true;
            Assert.Equal(SignUpReturnCode.Success, services.GetUserInfoExternal(out profile).ResponseCodeEnum);
            Assert.Equal("Halifax", profile.AddressDetails[0].CityOrLocality);
            Assert.Equal("Pat", profile.FullNameDetails[0].GivenName);
            Assert.Equal("context=registration", identity.Users["kim"].ProfileUpdateQueries.Single());
        }

        [Fact]
        public void AttributesAreWrittenAndReadBackAsSent()
        {
            SignedUpUser();
            SignIn();
            var attribute = new UserAttribute { Attributes = new[] { new UserAttribute.AttributeStruct { Name = "qdata", Value = "enc:0xA1B2" } } };

            Assert.Equal(SignUpReturnCode.Success, services.UpdateAttribute(attribute).ResponseCodeEnum);
            UserAttribute read;
            Assert.Equal(SignUpReturnCode.Success, services.GetAttribute(out read, true, "qdata").ResponseCodeEnum);
            UserAttribute plain;
            services.GetAttribute(out plain, false, "qdata");

            Assert.Equal("enc:0xA1B2", read.Attributes.Single().Value);
            Assert.Equal(services.GetOfferingID(), read.Attributes.Single().Namespace);
            Assert.Empty(plain.Attributes);
        }

        [Fact]
        public void AGrantIsCreatedOnce()
        {
            IdentityService.User user = SignedUpUser();
            SignIn();
            Assert.True(services.NeedToCreateGrantForQuicken(user.Id));

            string grantId;
            Assert.Equal(SignUpReturnCode.Success, services.CreateGrant(user.Id, out grantId).ResponseCodeEnum);

            Assert.Equal(grantId, user.Grants.Single()["grantId"]);
            Assert.Equal("R4", user.Grants.Single()["releaseNumber"]);
            Assert.False(services.NeedToCreateGrantForQuicken(user.Id));
        }

        [Fact]
        public void TheSurveyIsReadAndAnswered()
        {
            SurveyService survey = server.Service<SurveyService>();
            survey.ApiKey = AuthSettings.Default.HeaderValue_Authorization_Survey_US;
            survey.AddSurvey(AuthSettings.Default.Survey_SurveyID_US, "{\"questions\":{\"question\":[{\"questionId\":\"q1\",\"questionText\":\"Where did you buy?\",\"questionTypeId\":5,"
                + "\"answers\":{\"answer\":[{\"id\":\"a1\",\"answerText\":\"Online\"},{\"id\":\"a2\",\"answerText\":\"Store\"}]}}]}}");

            SurveyGetInfo questions;
            Assert.Equal(SignUpReturnCode.Success, services.GetSurveyInfo(out questions).ResponseCodeEnum);
            SurveyGetInfo.QuestionInfo question = questions.Questions.Question.Single();
            Assert.Equal(5, question.QuestionTypeID);

            var answers = new SurveyUpdateInfo { ParticipantId = "u1", ApplicationID = services.Survey_GetAppID(), IsCompleted = true, Entries = new SurveyUpdateInfo.EntryList() };
            answers.Entries.Entry = new[] { new SurveyUpdateInfo.EntryInfo { QuestionID = question.QuestionID, AnswerID = question.Answers.Answer[1].ID } };
            Assert.Equal(SignUpReturnCode.Success, services.UpdateSurveyInfo(answers).ResponseCodeEnum);
            answers.Entries.Entry[0].AnswerID = "a9";
            Assert.Equal(SignUpReturnCode.InvalidData, services.UpdateSurveyInfo(answers).ResponseCodeEnum);

            var kept = (object[])((Dictionary<string, object>)survey.Responses["u1"]["entries"])["entry"];
            Assert.Equal("a2", ((Dictionary<string, object>)kept.Single())["answerId"]);
        }

        [Fact]
        public void CanadianRegistrationGivesTheRegistrationId()
        {
            var info = new CanadaRegistrationInfo { userId = "u1", email = "a+b@mail.example", givenName = "Pat", surname = "Lee & Co", address1 = "1 Main St", city = "Ottawa", province = "ON", postalCode = "K1A0B1" };

            string regId;
            Assert.Equal(SignUpReturnCode.Success, services.RegisterUserForCanada(info, out regId).ResponseCodeEnum);

            var form = server.Service<CanadaRegistrationService>().Registrations[regId];
            Assert.Equal("a+b@mail.example", form["email"]);
            Assert.Equal("Lee & Co", form["surname"]);
            Assert.Equal("R4", form["prodVersion"]);
            info.postalCode = null;
            Assert.Equal(SignUpReturnCode.NotSet, services.RegisterUserForCanada(info, out regId).ResponseCodeEnum);
            Assert.Equal("-1", regId);
        }

        [Fact]
        public void PartnerSignOnAnswersThePartnerPageUrl()
        {
            string ini = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Intuit\Quicken\Inet\Common\Localweb\TaxOptimizer\TaxOptimizer.ini";
            Directory.CreateDirectory(Path.GetDirectoryName(ini.Replace('\\', '/')));
            File.WriteAllText(ini, "[SingleSignOn]\nproviderId=p7\nconnectionId=c9\n");
            identity.PartnerProviderId = "p7";
            identity.PartnerConnectionId = "c9";
            try
            {
                services.SignUpUser(NewUser("kim"));
                engine.AuthUserName = "kim";
                engine.UserSignedUp = true;

                string url = services.SingleSignOnForTaxOptimizer();

                IdentityService.PartnerLogin login = identity.PartnerLogins["kim@mail.example"];
                Assert.Equal(server.BaseUrl + "/lifeyieldto/" + login.Id, url);
                Assert.Equal("Ottawa", login.Attributes["billingInfo_City"]);
                Assert.Same(identity.Users["kim"], login.User);
            }
            finally
            {
                File.Delete(ini);
            }
        }
    }
}

using System;
using System.IO;
using System.Security;
using InsideQuicken;
using UseCases.Registration.Helper;
using Xunit;

namespace ObviLio.Tests
{
    /// <summary>
    /// The registration field rules, each family with a value it accepts and values it refuses.
    /// </summary>
    public class RegistrationValidationTests
    {
        private static SecureString Secure(string text)
        {
            var secure = new SecureString();
            foreach (char c in text)
            {
                secure.AppendChar(c);
            }
            return secure;
        }

        [Fact]
        public void EmailAddress()
        {
            Assert.Equal("", ValidationHelper.EmailAddressValidator("jane.doe+q@mail.example.com"));
            Assert.Contains("correct format", ValidationHelper.EmailAddressValidator("jane,doe@example.com"));
            Assert.Contains("cannot contain spaces", ValidationHelper.EmailAddressValidator("jane doe@example.com"));
        }

        [Fact]
        public void PasswordAndItsMatch()
        {
            Assert.Equal("", ValidationHelper.PasswordValidator(Secure("Maple#Tree9")));
            Assert.Contains("monotonic", ValidationHelper.PasswordValidator(Secure("123456")));
            Assert.Contains("monotonic", ValidationHelper.PasswordValidator(Secure("97531")));
            Assert.Contains("cannot contain spaces", ValidationHelper.PasswordValidator(Secure("Maple Tree9")));
            Assert.True(ValidationHelper.SecureStringEqual(Secure("Maple#Tree9"), Secure("Maple#Tree9")));
            Assert.False(ValidationHelper.SecureStringEqual(Secure("Maple#Tree9"), Secure("maple#tree9")));
        }

        [Fact]
        public void Names()
        {
            Assert.Equal("", ValidationHelper.FNameValidator("Jane"));
            Assert.Equal("", ValidationHelper.LNameValidator("O'Hara"));
            Assert.Equal("First Name cannot be empty.", ValidationHelper.FNameValidator("  "));
            Assert.Contains("maximum 256", ValidationHelper.LNameValidator(new string('x', 257)));
        }

        [Fact]
        public void Address()
        {
            Assert.Equal("", ValidationHelper.AddressValidator("12 Elm St"));
            Assert.Equal("", ValidationHelper.CityValidator("Boise"));
            Assert.Equal("", ValidationHelper.StateValidator("ID"));
            Assert.Contains("minimum 4", ValidationHelper.AddressValidator("12E"));
            Assert.Contains("minimum 2", ValidationHelper.CityValidator("B"));
            Assert.Contains("cannot contain ()<>,;:[]{}", ValidationHelper.CheckInvalidCharacters("12 Elm St, Apt 4", "Address"));
        }

        [Fact]
        public void ZipAndPostalCode()
        {
            Assert.Equal("", ValidationHelper.ZipValidator("83702"));
            Assert.Equal("", ValidationHelper.ZipValidator("83702-1234"));
            foreach (var bad in new[] { "+8370", " 8370", "1-23456789", "83702 1234", "K1A 0B1" })
            {
                Assert.NotEqual("", ValidationHelper.ZipValidator(bad));
            }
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
            string phone = "+1 (208) 555-0147";
            Assert.Equal("", ValidationHelper.PhoneNumberValidator(ref phone));
            Assert.Equal("2085550147", phone);
            string empty = "";
            Assert.Equal("", ValidationHelper.PhoneNumberValidator(ref empty));
            Assert.Null(empty);
            string bad = "555-0147";
            Assert.StartsWith("enter valid phone number", ValidationHelper.PhoneNumberValidator(ref bad));
        }

        [Fact]
        public void SecurityAnswer()
        {
            Assert.Equal("", ValidationHelper.SecurityAnswerValidator("Rex the dog"));
            Assert.Contains("cannot contain", ValidationHelper.SecurityAnswerValidator("Rex, the dog"));
            Assert.Contains("maximum 64", ValidationHelper.SecurityAnswerValidator(new string('a', 65)));
        }

        [Fact]
        public void IntuitUserId()
        {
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
        private readonly string file = Path.Combine(Path.GetDirectoryName(typeof(QMenu).Assembly.Location), "QMenu.txt");
        private readonly string original;

        public EngineCountry(string country)
        {
            original = File.ReadAllText(file);
            File.WriteAllText(file, original.Replace("Country=US", "Country=" + country));
            QMenu.Reload();
        }

        public void Dispose()
        {
            File.WriteAllText(file, original);
            QMenu.Reload();
        }
    }
}

/*
 * Tests SignatureManager with key files built on the fly: keyFile makes a self-signed P-256
 * certificate and exports it, with its private key, as a password-protected PKCS#12. Each test's
 * constructor calls TestHost.Start. In the signing tests, Sign's task is started but not awaited.
 * The test then waits for the PasswordPopupPage, fills its password entry and calls its OK handler
 * directly, and only then awaits the result. The tests cover saving keys per login and address, a
 * remembered password, a missing key choice, SignOnce leaving the saved settings as they were, and
 * a wrong password.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.EUSign;
using Common.EUSign.Helpers;
using Common.EUSign.Model;
using Common.EUSign.Properties;
using Common.EUSign.View;
using Xamarin.Forms;
using Xunit;

namespace EUSign.Tests
{
    public class SignatureManagerTests
    {
        /// <summary>
        /// Passed with the login to SavePrivateKey, Sign and GetPrivateKeysNames. One test uses
        /// another port to show that keys are kept apart per address.
        /// </summary>
        private const string Url = "http://127.0.0.1:5123/ws/webservice.asmx";

        public SignatureManagerTests()
        {
            TestHost.Start();
        }

        /// <summary>
        /// A key file as the user imports it: a self-signed certificate with its private key in a
        /// password-protected PKCS#12.
        /// </summary>
        private static byte[] keyFile(string password)
        {
            using (var ec = ECDsa.Create(ECCurve.NamedCurves.nistP256))
            {
                // Verify is expected to report the subject's CN and L as the signer name and city.
                var request = new CertificateRequest("CN=Test Signer, O=SmartTask, L=Kyiv", ec, HashAlgorithmName.SHA256);
                // Valid from a day ago to a year ahead, so the certificate is current when the
                // test signs.
                using (var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)))
                    return certificate.Export(X509ContentType.Pkcs12, password);
            }
        }

        [Fact]
        public async Task ImportedKeySignsWithTheTypedPasswordAndTheSignatureVerifies()
        {
            var data = Encoding.UTF8.GetBytes("task attachment");
            Assert.True(SignatureManager.SavePrivateKey("anna.dat", keyFile("secret"), "anna", Url));
            EUSettings.UseHardwareKey = false;
            EUSettings.PrivateKeyName = "anna.dat";

            // Not awaited yet: signing waits at the password popup, which the test must answer
            // first.
            var signing = SignatureManager.Sign(data, UserDialogs.Instance.Loading("Signing"), "anna", Url);
            var popup = await TestHost.WaitForPopup<PasswordPopupPage>();
            popup.FindByName<Entry>("passwordEntry").Text = "secret";
            // The OK handler is called directly in place of a tap.
            popup.onOkTapped(null, EventArgs.Empty);
            var signed = await signing;

            Assert.True(signed.Success, signed.Error);
            var verified = await SignatureManager.Verify(signed.Signature, data);
            Assert.True(verified.Success, verified.Error);
            Assert.Equal("Test Signer", verified.Info.UserSign);
            Assert.Equal("Kyiv", verified.Info.City);

            // Flipping one bit of the data must make the same signature fail with the verification
            // error.
            data[0] ^= 1;
            var changed = await SignatureManager.Verify(signed.Signature, data);
            Assert.False(changed.Success);
            Assert.Equal(Resources.VerificationError, changed.Error);
        }

        [Fact]
        public async Task ARememberedPasswordIsNotAskedAgain()
        {
            Assert.True(SignatureManager.SavePrivateKey("maria.dat", keyFile("secret"), "maria", Url));
            EUSettings.UseHardwareKey = false;
            EUSettings.PrivateKeyName = "maria.dat";

            var first = SignatureManager.Sign(new byte[] { 1 }, UserDialogs.Instance.Loading("Signing"), "maria", Url);
            var popup = await TestHost.WaitForPopup<PasswordPopupPage>();
            popup.FindByName<Entry>("passwordEntry").Text = "secret";
            // The remember switch is on, so the next Sign for this key must not ask for the
            // password again.
            popup.FindByName<Switch>("rememberSwitch").IsToggled = true;
            popup.onOkTapped(null, EventArgs.Empty);
            Assert.True((await first).Success);

            var second = SignatureManager.Sign(new byte[] { 2 }, UserDialogs.Instance.Loading("Signing"), "maria", Url);
            // If the popup were shown again, second would not finish, and the 5-second delay would
            // win WhenAny.
            Assert.Same(second, await Task.WhenAny(second, Task.Delay(5000)));
            Assert.True((await second).Success);
            Assert.Equal(new[] { "maria.dat" }, SignatureManager.GetPrivateKeysNames("maria", Url));
        }

        [Fact]
        public void SavePrivateKeyTakesOnlyNewDatFilesPerLoginAndServer()
        {
            var key = keyFile("pw");

            // An empty name and a non-.dat name are refused. A name that differs only in case from
            // a saved one is refused for the same login and address, but the same name is accepted
            // for another login or another address.
            Assert.False(SignatureManager.SavePrivateKey("", key, "ivan", Url));
            Assert.False(SignatureManager.SavePrivateKey("ivan.pfx", key, "ivan", Url));
            Assert.True(SignatureManager.SavePrivateKey("Ivan.dat", key, "ivan", Url));
            Assert.False(SignatureManager.SavePrivateKey("IVAN.dat", key, "ivan", Url));
            Assert.True(SignatureManager.SavePrivateKey("Ivan.dat", key, "petro", Url));
            Assert.True(SignatureManager.SavePrivateKey("Ivan.dat", key, "ivan", "http://127.0.0.1:5124/ws/webservice.asmx"));

            // Only one key is listed for this login and address, under the case it was first saved
            // with.
            Assert.Equal(new[] { "Ivan.dat" }, SignatureManager.GetPrivateKeysNames("ivan", Url));
        }

        [Fact]
        public async Task SignWithoutAKeyChosenInSettingsAsksToChooseOne()
        {
            Assert.True(SignatureManager.SavePrivateKey("oleh.dat", keyFile("pw"), "oleh", Url));
            EUSettings.UseHardwareKey = false;
            // With no key name set and no hardware key, Sign fails with the message asking the
            // user to choose a key.
            EUSettings.PrivateKeyName = null;

            var result = await SignatureManager.Sign(new byte[] { 1, 2, 3 }, UserDialogs.Instance.Loading("Signing"), "oleh", Url);

            Assert.False(result.Success);
            Assert.Equal(Resources.NeedSpecifyPrivateKeyInSettings, result.Error);
        }

        [Fact]
        public async Task SignOnceRestoresTheSavedModeAndCertificationCenter()
        {
            // The test uses the first two centers, so at least two must be returned.
            var centers = SignatureManager.GetKCCs();
            EUSettings.IsOfflineMode = true;
            EUSettings.CertificationCenter = centers[1];
            var key = new PrivateKey { Name = "once.dat", KeyData = keyFile("pw") };

            // SignOnce takes its own key, password and center and must leave the offline flag and
            // saved center as they were.
            var result = await SignatureManager.SignOnce(new byte[] { 1, 2, 3 }, key, "pw", centers[0]);

            Assert.True(result.Success, result.Error);
            Assert.True(EUSettings.IsOfflineMode);
            // Centers are compared by Names, not by reference.
            Assert.Equal(centers[1].Names, EUSettings.CertificationCenter.Names);
        }

        [Fact]
        public async Task AWrongPasswordIsReportedAsAKeyReadError()
        {
            var key = new PrivateKey { Name = "once.dat", KeyData = keyFile("right") };

            var result = await SignatureManager.SignOnce(new byte[] { 1, 2, 3 }, key, "wrong", SignatureManager.GetKCCs()[0]);

            Assert.False(result.Success);
            // A wrong password surfaces as this exact key-read message.
            Assert.Equal("Error reading the key. Possibly the password is incorrect", result.Error);
        }
    }
}

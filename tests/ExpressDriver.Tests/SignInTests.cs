/*
 * Checks the login flow from the splash onward against the auth and database services: form
 * validation, e-mail verification, refusals, Google and Facebook results, the reset mail and the
 * older login screen. Each test builds its own device through TestDevice, so any account or record
 * it needs must be added with auth and db commands before signing in. FirebaseAuth.Instance is
 * read directly, so its current user is process-wide state, and the assembly runs its tests one at
 * a time.
 */
using Firebase.Database;
using Xunit;

namespace ExpressDriver.Tests
{
    public class SignInTests
    {
        [Fact]
        public void LoginAndRegisterButtonsOpenTheirScreens()
        {
            var device = TestDevice.AtLogin();
            Assert.Contains("[ExpressLoginActivity]", device.Do("screen"));
            Assert.Contains("[ExpressLoginRegisterActivity]", device.Do("tap imgLoginBackBtn"));
            Assert.Contains("[ExpressRegisterActivity]", device.Do("tap btnLoginRegisterRegister"));
        }

        [Fact]
        public void UnverifiedEmailGetsTheVerificationMailThenAVerifiedOneReachesMain()
        {
            var device = TestDevice.AtLogin();
            // The account is added without being verified, so this sign-in takes the
            // unverified-email path.
            device.Do("auth add driver@example.com secret1 drv1");
            device.Do("db set zenvira/drivers/drv1 " + TestDevice.DriverRecord);

            var screen = TestDevice.SignIn(device, "driver@example.com", "secret1");
            Assert.Contains(device.Str("email_verification_title"), screen);
            Assert.Contains("I/Mail: to driver@example.com: verify your e-mail address", screen);
            // Even before verification, signing in writes an fcmToken into the record and caches
            // the full name in the userinfo preferences.
            Assert.Contains("\"fcmToken\"", device.Service<DatabaseServer>().Json("zenvira/drivers/drv1"));
            Assert.Equal("Sam Driver", device.Preferences("userinfo")["fullname"]);

            device.Do("tap " + device.Str("cancel"));
            // Continuing again with the still-unverified account shows a dialog with a proceed
            // button. Proceeding sends a second verification mail, which the log count confirms.
            Assert.Contains("button: " + device.Str("generic_proceed_label"), device.Do("tap btnLoginContinue"));
            device.Do("tap " + device.Str("generic_proceed_label"));
            Assert.Equal(2, device.Count("verify your e-mail address"));
            device.Do("tap " + device.Str("cancel"));

            // Once the address is verified, the same Continue leads to main.
            device.Do("auth verify driver@example.com");
            Assert.Contains("[MainActivity]", device.Do("tap btnLoginContinue"));
        }

        [Fact]
        public void TheFormIsCheckedBeforeSigningIn()
        {
            var device = TestDevice.AtLogin();
            var screen = device.Do("tap btnLoginContinue");
            Assert.Contains("error \"" + device.Str("login_email_blank_error") + "\"", screen);
            Assert.Contains("error \"" + device.Str("login_password_blank_error") + "\"", screen);

            // An address without an at-sign is caught on the form, so no dialog is opened.
            screen = TestDevice.SignIn(device, "driver-at-example", "secret1");
            Assert.Contains("error \"" + device.Str("login_email_invalid_error") + "\"", screen);
            Assert.DoesNotContain("[dialog", screen);
        }

        [Fact]
        public void AWrongPasswordOrAMissingRecordIsRefused()
        {
            var device = TestDevice.AtLogin();
            device.Do("auth add driver@example.com secret1 drv1");
            // With a wrong password, the auth service's error appears in a dialog, which is
            // dismissed with cancel.
            Assert.Contains("The password is invalid", TestDevice.SignIn(device, "driver@example.com", "wrong1"));
            device.Do("tap " + device.Str("cancel"));

            // The right password with no record at drivers/drv1 is refused with a snackbar, and
            // the login screen stays.
            var screen = TestDevice.SignIn(device, "driver@example.com", "secret1");
            Assert.Contains("snackbar: " + device.Str("login_failure_message"), screen);
            Assert.Contains("[ExpressLoginActivity]", screen);
        }

        [Fact]
        public void GoogleSignInTakesTheRecordPathAndOpensMainOnce()
        {
            var device = TestDevice.AtLogin();
            device.Do("auth add driver@example.com secret1 drv1");
            device.Do("db set zenvira/drivers/drv1 " + TestDevice.DriverRecord);

            Assert.Contains("waiting for: a Google account", device.Do("tap btnLoginGoogle"));
            Assert.Contains("[MainActivity]", device.Do("result driver@example.com Sam Driver"));
            // Exactly one MainActivity display is logged, so the Google result must not open main
            // twice.
            Assert.Equal(1, device.Count("Displayed MainActivity"));
            Assert.Contains("\"fcmToken\"", device.Service<DatabaseServer>().Json("zenvira/drivers/drv1"));
        }

        [Fact]
        public void FacebookSignInWithoutARecordGetsTheMessage()
        {
            var device = TestDevice.AtLogin();
            Assert.Contains("waiting for: a Facebook account", device.Do("tap registerMethodFaceBookBtn"));
            var screen = device.Do("result fb.driver@example.com Fab Driver");
            Assert.Contains("snackbar: " + device.Str("login_failure_message"), screen);
            // Without a record the login is refused, yet the Facebook account remains the current
            // auth user.
            Assert.NotNull(Firebase.Auth.FirebaseAuth.Instance.CurrentUser);
        }

        [Fact]
        public void ACancelledFacebookLoginClosesTheProgressAndOneAfterAWrongPasswordIsHandled()
        {
            var device = TestDevice.AtLogin();
            device.Do("tap registerMethodFaceBookBtn");
            // Cancelling the Facebook flow leaves no progress dialog open.
            Assert.DoesNotContain("[dialog", device.Do("result cancel"));

            device.Do("auth add driver@example.com secret1 drv1");
            TestDevice.SignIn(device, "driver@example.com", "wrong1");
            device.Do("tap " + device.Str("cancel"));
            device.Do("tap registerMethodFaceBookBtn");
            device.Do("result fb.driver@example.com Fab Driver");
            // A Facebook login after a refused password still completes and becomes the current
            // auth user.
            Assert.Equal("fb.driver@example.com", Firebase.Auth.FirebaseAuth.Instance.CurrentUser.Email);
        }

        [Fact]
        public void ForgotPasswordSendsTheResetMailToAValidAddressOnly()
        {
            var device = TestDevice.AtLogin();
            device.Do("auth add driver@example.com secret1 drv1");
            device.Do("tap txtLoginForgetPasswordLabel");

            device.Do("type txtForgetPasswordEmail not-an-email");
            Assert.Contains("error \"" + device.Str("invalid_email_address_error") + "\"", device.Do("tap btnForgetPasswordContinue"));

            device.Do("type txtForgetPasswordEmail driver@example.com");
            var screen = device.Do("tap btnForgetPasswordContinue");
            Assert.Contains(string.Format(device.Str("reset_password_success"), "dri********"), screen);
            Assert.Contains("I/Mail: to driver@example.com: reset your password", screen);
        }

        [Fact]
        public void ASignedInDriverGoesStraightToMainAfterRelaunch()
        {
            var device = TestDevice.SignedIn();
            // After relaunch, the splash's start button goes straight to main because the auth
            // user is still signed in.
            device.Do("relaunch");
            Assert.Contains("[MainActivity]", device.Do("tap letsStartButton"));
        }
    
        [Fact]
        public void TheOlderLoginScreenSignsInByEmailOrGoogleAndLinksToSignUp()
        {
            var device = TestDevice.SignedIn();
            // page 1 shows the page that holds the sign-out button, which leads to the older
            // LoginActivity.
            device.Do("page 1");
            Assert.Contains("[LoginActivity]", device.Do("tap signoutBtn"));

            device.Do("type textInputEmail driver@example.com");
            device.Do("type textInputPassword secret1");
            Assert.Contains("[MainActivity]", device.Do("tap loginButton"));

            device.Do("page 1");
            device.Do("tap signoutBtn");
            // The older screen's Google button accepts the same account result and also reaches
            // main.
            device.Do("tap loginWithGoogleButton");
            Assert.Contains("[MainActivity]", device.Do("result driver@example.com Sam Driver"));

            device.Do("page 1");
            device.Do("tap signoutBtn");
            Assert.Contains("[RegistrationActivity]", device.Do("tap clickToSignUp"));
        }
    }
}

/*
 * Checks the app's first launch on a fresh test device. The start button on the splash screen asks
 * for five runtime permissions. Granting them leads to the login-or-register choice. Denying any
 * of them keeps the splash screen and shows an error dialog.
 */
using Xunit;

namespace ExpressDriver.Tests
{
    public class LaunchTests
    {
        [Fact]
        public void LetsStartAsksForPermissionsAndGrantingShowsLoginOrRegister()
        {
            var device = TestDevice.Start();
            Assert.Contains("[SplashScreenActivity]", device.Do("screen"));

            var screen = device.Do("tap letsStartButton");
            Assert.Contains("waiting for: permissions ACCESS_COARSE_LOCATION, ACCESS_FINE_LOCATION, READ_EXTERNAL_STORAGE, WRITE_EXTERNAL_STORAGE, READ_CONTACTS", screen);

            screen = device.Do("grant");
            Assert.Contains("[ExpressLoginRegisterActivity]", screen);
            Assert.Contains("btnLoginRegisterLogin", screen);
            Assert.Contains("btnLoginRegisterRegister", screen);
        }

        [Fact]
        public void DenyingAPermissionShowsTheErrorAndStaysOnTheSplashScreen()
        {
            var device = TestDevice.Start();
            device.Do("tap letsStartButton");

            var screen = device.Do("deny");

            Assert.Contains("[SplashScreenActivity]", screen);
            Assert.Contains("[dialog: Error]", screen);
            // The expected message is looked up by resource name, so the test follows whatever
            // text the app ships for that string.
            Assert.Contains("message: " + device.ResourceTable.StringByName("text_allpermissionnotallow"), screen);
        }
    }
}

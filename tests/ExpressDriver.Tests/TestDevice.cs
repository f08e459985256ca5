using System.Linq;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ExpressDriver.Tests
{
    /// <summary>Starts a fresh device with the app, as the start command does, and walks the common paths.</summary>
    public static class TestDevice
    {
        public const string DriverRecord = "{\"fullname\":\"Sam Driver\",\"email\":\"driver@example.com\",\"phone\":\"+20.1001234567\",\"driverCode\":\"SAM123\",\"status\":\"0\",\"signinMethod\":\"Email\"}";

        public static Device Start()
        {
            var device = new Device(typeof(MainActivity).Assembly);
            device.Start();
            return device;
        }

        public static string Str(this Device device, string name) => device.ResourceTable.StringByName(name);

        public static int Count(this Device device, string logLine) => device.LogLines.Count(l => l.Contains(logLine));

        /// <summary>Past the splash screen's permissions to the login screen.</summary>
        public static Device AtLogin()
        {
            var device = Start();
            device.Do("tap letsStartButton");
            device.Do("grant");
            device.Do("tap btnLoginRegisterLogin");
            return device;
        }

        /// <summary>A verified e-mail driver with a record, signed in on the login screen.</summary>
        public static Device SignedIn(string record = DriverRecord)
        {
            var device = AtLogin();
            device.Do("auth add driver@example.com secret1 drv1");
            device.Do("auth verify driver@example.com");
            device.Do("db set zenvira/drivers/drv1 " + record);
            SignIn(device, "driver@example.com", "secret1");
            return device;
        }

        public static string SignIn(Device device, string email, string password)
        {
            device.Do("type txtLoginEmail " + email);
            device.Do("type txtLoginPassword " + password);
            return device.Do("tap btnLoginContinue");
        }
    }
}

using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ExpressDriver.Tests
{
    /// <summary>Starts a fresh device with the app, as the start command does.</summary>
    public static class TestDevice
    {
        public static Device Start()
        {
            var device = new Device(typeof(MainActivity).Assembly);
            device.Start();
            return device;
        }
    }
}

// The start: hands the app to the stand-in device and reads device commands from standard input,
// one a line, printing the screen after each (see the README for the commands).
using System;

namespace ExpressDriver.Example
{
    public static class Program
    {
        public static void Main()
        {
            StandIn.Device.Run(typeof(ExpressDriver.MainActivity).Assembly, Console.In, Console.Out);
        }
    }
}

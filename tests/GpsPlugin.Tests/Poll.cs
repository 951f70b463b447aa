/*
 * Holds the sample NMEA and AIS sentences the tests feed in, and a wait that polls a condition
 * until it holds or time runs out.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace WELNEVEL.NAVIS.Plugins.GpsPlugin.Tests
{
    static class Poll
    {
        public const string RMC = "$GPRMC,095804.00,A,4213.51155,N,01826.52652,E,5.2,78.1,101226,,,A*6B";
        public const string GGA = "$GPGGA,095804.00,4213.51155,N,01826.52652,E,1,08,0.9,12.5,M,40.1,M,,*54";
        public const string GSA = "$GPGSA,A,3,01,02,03,04,05,06,07,08,,,,,1.8,0.9,1.5*3E";
        public const string VDM = "!AIVDM,1,1,,A,13aEOK?P00PD2wVMdLDRhgvL289?,0*26";

        /// <summary>Waits until the condition holds, ten seconds at most.</summary>
        public static bool Until(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            // The condition is tested before any sleep, so one that already holds returns at once;
            // otherwise it is retried every 20 ms, about 500 tries before false.
            while (!condition())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(10))
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }
    }
}

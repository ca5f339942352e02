/*
 * Exercises the ePerformance.Library helpers directly: registry reads and writes through
 * RegControl's hive-prefixed path strings, byte-size formatting in FormattedString, the
 * GlobalMemoryStatusEx call in MemoryInfo, and CircularBuffer's overwriting of old items. The
 * tests share no state except the HKCU test key, and the "suite" collection keeps them from
 * running alongside the service and view tests.
 */
using System.Collections;
using ePerformance.Library;
using Microsoft.Win32;
using Xunit;

namespace ePerformance.Tests
{
    [Collection("suite")]
    public class LibraryTests
    {
        [Fact]
        public void RegControlPathForms()
        {
            // The trailing backslash makes the path name the key itself; without it, the last
            // segment is a value name.
            string key = @"HKCU\SOFTWARE\ePerformanceTests\Paths\";
            Assert.True(RegControl.RegSetValue(key + "Value", 7));
            Assert.Equal(7, RegControl.RegGetValue(key + "Value"));

            // A path ending in a backslash gives the opened key in slot 0 and an empty value name
            // in slot 1; the caller owns the key and closes it.
            ArrayList own = RegControl.OpenRegValue(key, RegControl.RegOpenType.Write);
            RegistryKey registryKey = (RegistryKey)own[0];
            Assert.Equal("", own[1]);
            Assert.Contains("Value", registryKey.GetValueNames());
            registryKey.Close();

            // A key that does not exist gives null rather than an exception, and so does a missing
            // value under an existing key.
            Assert.Null(RegControl.OpenRegValue(@"HKCU\SOFTWARE\ePerformanceTests\Missing\Value", RegControl.RegOpenType.Read));
            Assert.Null(RegControl.RegGetValue(key + "Missing"));
            // A missing value falls back to the second argument, which is false when omitted; the
            // stored 7 reads as true.
            Assert.True(RegControl.GetBoolRegistryConfig(key + "Missing", true));
            Assert.False(RegControl.GetBoolRegistryConfig(key + "Missing"));
            Assert.True(RegControl.GetBoolRegistryConfig(key + "Value"));
        }

        [Fact]
        public void SizeStringUnitsAndBestFit()
        {
            // Expected strings are built with ToString("F2") so they match in any culture: 1536 /
            // 1024 = 1.5 gives "1.50 KB" with the local decimal mark.
            Assert.Equal(1.5.ToString("F2") + " KB", FormattedString.SizeString(1536, SizeEnum.KB));
            Assert.Equal(0.0.ToString("F2") + " MB", FormattedString.SizeString(0, SizeEnum.MB));
            // Per these cases, BestFit keeps 512 in Bytes, turns 1536 into KB and 3·1024³ into
            // 3.00 GB, and leaves 0 in Bytes.
            Assert.Equal(512.0.ToString("F2") + " Bytes", FormattedString.SizeString(512, SizeEnum.BestFit));
            Assert.Equal(1.5.ToString("F2") + " KB", FormattedString.SizeString(1536, SizeEnum.BestFit));
            Assert.Equal(3.0.ToString("F2") + " GB", FormattedString.SizeString(3.0 * 1024 * 1024 * 1024, SizeEnum.BestFit));
            Assert.Equal(0.0.ToString("F2") + " Bytes", FormattedString.SizeString(0, SizeEnum.BestFit));
        }

        [Fact]
        public void MemoryStatusFromTheSystem()
        {
            MemoryInfo.MEMORYSTATUSEX status = new MemoryInfo.MEMORYSTATUSEX();
            Assert.True(MemoryInfo.GlobalMemoryStatusEx(ref status));
            // The figures come from the live machine, so the checks only bound them.
            Assert.True(status.ullAvailphys > 0);
            Assert.True(status.ullTotalPhys >= status.ullAvailphys);
            Assert.InRange(status.dwMemoryLoad, 0, 100);
        }

        [Fact]
        public void CircularBufferOverwritesTheOldest()
        {
            CircularBuffer<int> buffer = new CircularBuffer<int>(3);
            // With capacity 3 and five adds, 1 and 2 are overwritten and index 0 is the oldest
            // kept item, so the buffer reads 3, 4, 5.
            for (int i = 1; i <= 5; i++)
                buffer.Add(i);
            Assert.Equal(3, buffer.Count);
            Assert.Equal(new[] { 3, 4, 5 }, new[] { buffer[0], buffer[1], buffer[2] });
            buffer.Reset();
            Assert.Equal(0, buffer.Count);
        }
    }
}

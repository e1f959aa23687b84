/*
 * Checks UtilitiesLibrary's capture figures on small in-memory records. Some calls return a value;
 * others write totals into MainModule statics, which the tests then read. Each test sets only the
 * statics it needs, and Dispose puts back the empty values afterwards, so the tests' results do
 * not depend on their order. The unit conversion reads the shipped units file, which is placed
 * beside the tests.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xunit;

namespace RiMAP.Tests
{
    /// <summary>
    /// The capture figures of a project: time, distance, divisor, speed, ratios, names and buffers.
    /// </summary>
    public class CaptureFiguresTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test and calls Dispose after it. These are the
        /// statics that the tests below set or that the calculation writes.
        /// </summary>
        public void Dispose()
        {
            MainModule.TotalCaptureTime = string.Empty;
            MainModule.TotalCaptureDistance = 0;
            MainModule.ReferencedTrajPaths = new Dictionary<int, string>();
            MainModule.TrajNumbersReferencedList = new List<int>();
            MainModule.CurrentUnits = null;
        }

        private static rppScanRecord Scan(string record, double length, string duration) =>
            new rppScanRecord { RecordName = record, ScanLength = length, ScanDuration = duration };

        [Fact]
        public void CalculateCaptureTimeandDistanceAddsPerRecordAverages()
        {
            // Record A (its names trimmed) averages 1100 m and 00:15:00; B is 500 m and 00:05:00.
            var scans = new ObservableCollection<rppScanRecord>
            {
                Scan("A", 1000, "00:10:00"), Scan(" A ", 1200, "00:20:00"), Scan("B", 500, "00:05:00")
            };

            UtilitiesLibrary.CalculateCaptureTimeandDistance(scans);

            // 1100 + 500 m is 1600, and 15 + 5 minutes is 00:20:00, so the totals add the
            // per-record averages, not the three scans.
            Assert.Equal(1600, MainModule.TotalCaptureDistance);
            Assert.Equal("00:20:00", MainModule.TotalCaptureTime);
        }

        [Fact]
        public void TotalScannerOnDurationAddsOnlyReferencedTrajectories()
        {
            // Durations: t0 is 00:30:15, t1 is 01:00:00, and t2 is 00:20:00, running across
            // midnight into the next day.
            var trajectories = new ObservableCollection<rppTrajectory>
            {
                new rppTrajectory { TrajName = "t0", StartTime = "2023-05-04 10:00:00+02:00", StopTime = "2023-05-04 10:30:15+02:00" },
                new rppTrajectory { TrajName = "t1", StartTime = "2023-05-04 11:00:00+02:00", StopTime = "2023-05-04 12:00:00+02:00" },
                new rppTrajectory { TrajName = "t2", StartTime = "2023-05-04 23:50:00+02:00", StopTime = "2023-05-05 00:10:00+02:00" }
            };
            // Only t0 and t2 count, so t1's hour must stay out of the sum.
            MainModule.TrajNumbersReferencedList = new List<int> { 0, 2 };

            // No referenced path: no figure.
            Assert.Equal("", UtilitiesLibrary.TotalScannerOnDuration(trajectories));

            MainModule.ReferencedTrajPaths = new Dictionary<int, string> { { 0, "p0" } };
            // 00:30:15 + 00:20:00 is 00:50:15. t2 counts although only 0 has a path, so the
            // referenced list picks the trajectories.
            Assert.Equal("00:50:15", UtilitiesLibrary.TotalScannerOnDuration(trajectories));

            trajectories[0].StartTime = "";
            // One referenced trajectory with an empty time empties the whole figure instead of
            // being skipped.
            Assert.Equal("", UtilitiesLibrary.TotalScannerOnDuration(trajectories));
        }

        /// <summary>
        /// Each argument is a serial and a scan pattern joined by a colon, all for one scanner
        /// type.
        /// </summary>
        private static ObservableCollection<rppSensorDescription> Sensors(params string[] serialAndPattern) =>
            new ObservableCollection<rppSensorDescription>(serialAndPattern.Select(s => new rppSensorDescription
            {
                ScannerType = "VQ-880-G", ScannerSerialNumber = s.Split(':')[0], ScanPattern = s.Split(':')[1]
            }));

        [Fact]
        public void CalculateDivisorCountsDevicesAndPatterns()
        {
            Assert.Equal(4, UtilitiesLibrary.CalculateDivisor(Sensors("A:circular", "A:circular", "A:circular")));
            Assert.Equal(3, UtilitiesLibrary.CalculateDivisor(Sensors("A:NFB", "A:NFB")));
            Assert.Equal(3, UtilitiesLibrary.CalculateDivisor(Sensors("A:circular", "B:parallel")));
            Assert.Equal(3, UtilitiesLibrary.CalculateDivisor(Sensors("A:NFB")));
            // 'Circular' with a capital C gives 1, unlike the lower-case patterns above; no
            // sensors give a divisor of 0.
            Assert.Equal(1, UtilitiesLibrary.CalculateDivisor(Sensors("A:Circular")));
            Assert.Equal(0, UtilitiesLibrary.CalculateDivisor(Sensors()));
        }

        [Fact]
        public void SpeedRatioAndPrrFigures()
        {
            // 36000 m is 36 km and 00:30:00 is 0.5 h, so 36 / 0.5 = 72 km/h.
            Assert.Equal(72, UtilitiesLibrary.CalcAvgCaptureSpeedkmh(36000, "00:30:00"));
            // 72.5 rounds to even.
            Assert.Equal(72, UtilitiesLibrary.CalcAvgCaptureSpeedkmh(36250, "00:30:00"));
            // 45 of 60 minutes is 75 %; an empty second time gives -1.
            Assert.Equal(75, UtilitiesLibrary.CalcTimeRatio("00:45:00", "01:00:00"));
            Assert.Equal(-1, UtilitiesLibrary.CalcTimeRatio("00:45:00", ""));
            // A PRR of 300000 comes back unchanged, 0.5 gives -1, and NaN stays NaN.
            Assert.Equal(300000, UtilitiesLibrary.Prr(new rppScanRecord { PRR = 300000 }));
            Assert.Equal(-1, UtilitiesLibrary.Prr(new rppScanRecord { PRR = 0.5 }));
            Assert.Equal(double.NaN, UtilitiesLibrary.Prr(new rppScanRecord { PRR = double.NaN }));
        }

        [Fact]
        public void LasNamesGiveTheirVersionNumber()
        {
            // 'survey_a' matches 'Survey_A' despite the case, and the trailing _3 is the version;
            // no number gives 0, and another name gives -2.
            Assert.Equal(3, UtilitiesLibrary.TestLasdName("Survey_A_3.lasd", "", "survey_a"));
            Assert.Equal(0, UtilitiesLibrary.TestLasdName("Survey_A.lasd", "", "Survey_A"));
            Assert.Equal(-2, UtilitiesLibrary.TestLasdName("Other_2.lasd", "", "Survey_A"));
            // The combined name is matched with its case, so lower-case 'survey_a' gives -2 here.
            Assert.Equal(2, UtilitiesLibrary.TestLasNameCombined("Survey_A_combined_2.las", "", "Survey_A", 4));
            Assert.Equal(-2, UtilitiesLibrary.TestLasNameCombined("Survey_A_combined_2.las", "", "survey_a", 4));
            Assert.Equal(12, UtilitiesLibrary.CalcVersionNumber("name_12"));
            Assert.Equal(0, UtilitiesLibrary.CalcVersionNumber("name_12a"));
        }

        [Fact]
        public void CalculateBufferDistFromAngleOrMetres()
        {
            // 60 degrees at 100 gives tan(30 degrees) * 100, also for a negative altitude.
            var angle = new rppSensorDescription { ScannerType = "VQ-580", ScannerBufferValue = 60, ScannerBufferUnit = "degree" };
            // The last argument compares both values rounded to two decimals, so 57.735 passes as
            // 57.74.
            Assert.Equal(57.74, UtilitiesLibrary.CalculateBufferDist(angle, 100), 2);
            Assert.Equal(57.74, UtilitiesLibrary.CalculateBufferDist(angle, -100), 2);

            // 10 m in feet (0.3048 Meters/Unit) is about 32.81; an unknown unit throws.
            ShippedFiles.Place(@"Resources\EsriDefaultUnits.json");
            var metres = new rppSensorDescription { ScannerType = "VMX-450", ScannerBufferValue = 10, ScannerBufferUnit = "m" };
            MainModule.CurrentUnits = "Foot";
            // 10 / 0.3048 is 32.808 feet, which is 32.81 at two decimals.
            Assert.Equal(32.81, UtilitiesLibrary.CalculateBufferDist(metres, 100), 2);
            MainModule.CurrentUnits = "Furlongs";
            // ThrowsAny accepts any exception type, so the test does not fix which one an unknown
            // unit raises.
            Assert.ThrowsAny<Exception>(() => UtilitiesLibrary.CalculateBufferDist(metres, 100));
        }
    }
}

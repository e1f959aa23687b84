using ArcGIS.Desktop.Framework.Threading.Tasks;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace RiMAP.Tests
{
    /// <summary>
    /// Reading POF trajectories: the header offsets, the sampled stride and the lines written out.
    /// </summary>
    public class PofTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "rimap-pof-" + Guid.NewGuid().ToString("N"));

        public PofTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Version 1.2 at byte 27, the data offset at 31, a reserved UInt64 at 41, then 64-byte records
        /// of eight doubles from the offset on. Record k holds longitude k, latitude 48, ellipsoidal
        /// height 7, altitude 100 + 2k + fraction and last 1000 + k; a part record at the end stays zero.
        /// </summary>
        private string WritePof(int length, uint offset, double fraction = 0)
        {
            string path = Path.Combine(_folder, "traj.pof");
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.BaseStream.SetLength(length);
                writer.BaseStream.Position = 27;
                writer.Write((ushort)1);
                writer.Write((ushort)2);
                writer.Write(offset);
                writer.BaseStream.Position = 41;
                writer.Write(0UL);
                for (int k = 0; offset + 64 * k + 64 <= length; k++)
                {
                    writer.BaseStream.Position = offset + 64 * k;
                    foreach (double value in new double[] { k, 48, 7, 100 + 2 * k + fraction, 0, 0, 0, 1000 + k })
                    {
                        writer.Write(value);
                    }
                }
            }
            return path;
        }

        [Fact]
        public void ReadPOFBinaryToFileSamplesEveryTwentyFifthAlsRecord()
        {
            // Offset 1000, length 6000, ALS stride 1600: records 0, 25, 50 and 75 (at 5800) are read.
            var record = new rppScanRecord { RDBName = "scan1", RDBPofxIndiPath = WritePof(6000, 1000) };
            string tempFile = Path.Combine(_folder, "out.txt");

            var result = RppLibrary.ReadPOFBinaryToFile(record, "ALS", tempFile);

            Assert.Equal(Tuple.Create(true, "100", "250", "175", "1075"), Tuple.Create(result.Item1, result.Item2, result.Item3, result.Item4, result.Item5));
            Assert.Equal(new[] { "ID; LONGITUDE; LATITUDE; ALTITUDE", "0; 0; 48; 100", "1; 25; 48; 150", "2; 50; 48; 200", "3; 75; 48; 250" }, File.ReadAllLines(tempFile));
        }

        [Fact]
        public async Task ReadPofRdbAsyncReadsTheAltitudesBackInTheUsersDecimalCommaCulture()
        {
            CultureInfo saved = CultureInfo.CurrentCulture, savedDefault = CultureInfo.DefaultThreadCurrentCulture;
            double savedDistance = MainModule.TotalCaptureDistance;
            // The POF reader runs on the worker thread, which takes the default culture.
            CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                var record = new rppScanRecord { RDBName = "scan1", RDBPofxIndiPath = WritePof(6000, 1000, 0.25) };
                var scanners = new ObservableCollection<rppSensorDescription> { new rppSensorDescription { ScannerCategory = "ALS" } };

                await RppLibrary.ReadPofRdbAsync(record, new ObservableCollection<rppScanRecord> { record }, scanners, new CancelableProgressorSource().Progressor);

                Assert.Equal(Tuple.Create(100.25, 250.25, 175.25), Tuple.Create(record.AltStart, record.AltStop, record.AltAve));
            }
            finally
            {
                CultureInfo.CurrentCulture = saved;
                CultureInfo.DefaultThreadCurrentCulture = savedDefault;
                MainModule.TotalCaptureDistance = savedDistance;
            }
        }

        [Fact]
        public void ReadPOFBinaryDistanceTakesTheLastSampledRecord()
        {
            // FULL reads every 50th record: 0 and 50 of the same file, so the distance is 1050.
            var progressor = new CancelableProgressorSource().Progressor;

            var result = RppLibrary.ReadPOFBinaryDistance(WritePof(6000, 1000), "FULL", progressor);

            Assert.True(result.Item1);
            Assert.Equal(1050, result.Item2);
            Assert.Equal(1u, progressor.Value);
        }

        [Theory]
        [InlineData("BLS", 25u)]
        [InlineData("ULS", 50u)]
        [InlineData("als", 50u)]
        [InlineData(null, 50u)]
        public void CalcPointFactorMatchesCategoriesExactly(string category, uint factor)
        {
            Assert.Equal(factor, RppLibrary.CalcPointFactor(category));
        }

        [Fact]
        public void TruncatedOrEmptyDataFails()
        {
            // The second ALS record starts at 2600, 32 bytes before the end of the file.
            string truncated = WritePof(2632, 1000);
            string tempFile = Path.Combine(_folder, "out.txt");
            File.WriteAllText(tempFile, "before");

            var toFile = RppLibrary.ReadPOFBinaryToFile(new rppScanRecord { RDBPofxIndiPath = truncated }, "ALS", tempFile);
            Assert.Equal(Tuple.Create(false, "0", "0", "0", "0"), Tuple.Create(toFile.Item1, toFile.Item2, toFile.Item3, toFile.Item4, toFile.Item5));
            Assert.EndsWith("Additionally: version 1.2", toFile.Item6);
            Assert.Equal("before", File.ReadAllText(tempFile));

            var distance = RppLibrary.ReadPOFBinaryDistance(truncated, "ALS", new CancelableProgressorSource().Progressor);
            Assert.False(distance.Item1);
            Assert.StartsWith("Error: ", distance.Item3);

            // A data offset at the end of the file: no record, so no altitudes and a distance of 0.
            string empty = WritePof(1000, 1000);
            Assert.False(RppLibrary.ReadPOFBinaryToFile(new rppScanRecord { RDBPofxIndiPath = empty }, "ALS", tempFile).Item1);
            var none = RppLibrary.ReadPOFBinaryDistance(empty, "FULL", new CancelableProgressorSource().Progressor);
            Assert.Equal(Tuple.Create(true, 0d), Tuple.Create(none.Item1, none.Item2));
        }
    }
}

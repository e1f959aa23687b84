using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Exceptions;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Core.Portal;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using log4net;
using log4net.Config;
using Microsoft.VisualBasic.ApplicationServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace RiMAP
{
    /// <summary>
    /// Every member except CheckProLicenses is static, and many results are passed by writing
    /// MainModule statics or Properties.Settings instead of being returned, so callers must read
    /// those shared fields after a call rather than expect everything in the result.
    /// </summary>
    class UtilitiesLibrary
    {
        private const string MOD_NAME = "RiMAP.UtilitiesLibrary";

        /// <summary>
        /// Checks that both processing subfolders exist under currentDirectory and returns a pair:
        /// whether the project is valid, and the name of the INS-GPS folder that was found. Each
        /// missing folder appends a bullet to MainModule._populateProblem and adds a Validate entry
        /// to the batch error list, so a project missing both folders gets two of each. This method
        /// only appends to those lists and never clears them.
        /// </summary>
        internal static Tuple<Boolean, string> TestForFolder(string currentDirectory)
        {
            var log = MainModule.Log;
            log.Debug(".Test For Folder.");

            var insGpsFolder = "05_INS-GPS_PROC";
            var rieglFolder = "06_WELNENEX_PROC";

            // track success of the directory test.
            var testResult = new Tuple<Boolean, String>(true, "05_INS-GPS_PROC");
            // The result starts as success with the standard folder name, and the checks below can
            // only replace it. The second check never sets it back to true, so a failure on the
            // first folder survives even when the second folder is present.
            log.Debug("Testing folder directory: " + currentDirectory);

            // first check 05_INS-GPS_PROC folder. must be present.
            var dirInsGps = currentDirectory + "\\" + insGpsFolder;
            var dirRiegl = currentDirectory + "\\" + rieglFolder;

            // When the standard name is missing, a spelling with an underscore in place of the
            // hyphen is tried. If that folder exists the result still succeeds, but the second
            // tuple item then carries the variant name instead of the standard one.
            if (!Directory.Exists(dirInsGps))
            {
                log.Error("     No 05_INS-GPS_PROC folder found. We'll do a quick check to make sure its not a spelling issue...");
                var dirInsGpsAlt = currentDirectory + "//05_INS_GPS_PROC";
                if (!Directory.Exists(dirInsGpsAlt))
                {
                    MainModule._populateProblem += "\n    • Could not find " + insGpsFolder + " folder.";
                    MainModule.AddToBatchErrorList("Validate", MainModule.MainRppItemPath, "This project is invalid because a required subfolder (05_INS-GPS_PROC) was not found.", "", "detail");
                    // Failure carries an empty name, so callers must check Item1 before they use
                    // Item2 to build a path.
                    testResult = new Tuple<Boolean, String>(false, "");
                }
                else
                {
                    log.Warn("The folder is actually present...");
                    testResult = new Tuple<Boolean, String>(true, "05_INS_GPS_PROC");
                }
            }
            // 06_WELNENEX_PROC folder must be present.
            if (!Directory.Exists(dirRiegl))
            {
                // This check runs whatever the first check found, so both missing folders are
                // reported in a single pass.
                log.Error("     No 06_WELNENEX_PROC folder found.");
                MainModule._populateProblem += "\n    • Could not find " + rieglFolder + " folder.";
                MainModule.AddToBatchErrorList("Validate", MainModule.MainRppItemPath, "This project is invalid because a required subfolder (06_WELNENEX_PROC) was not found.", "", "detail");
                testResult = new Tuple<Boolean, String>(false, "");
            }
            return testResult;
        }

        /// <summary>
        /// Returns the buffer width for one scanner. The unit "degree" is treated as a full opening
        /// angle: half of it is converted to radians, and its tangent times the average altitude
        /// gives the distance, e.g. 60 degrees at 100 gives tan(30°) × 100 ≈ 57.7. Any other unit
        /// is treated as a distance in meters and converted into MainModule.CurrentUnits using a
        /// JSON unit table stored beside the assembly. Failures are logged, added to the Import
        /// batch errors and rethrown.
        /// </summary>
        internal static double CalculateBufferDist(rppSensorDescription scannerDescription, double scanAveAlt)
        {
            var log = MainModule.Log;
            log.Info($".Calculate Buffer Distance. inputs: scanner type: {scannerDescription.ScannerType}, average altitude {scanAveAlt} ");
            try
            {
                if (scannerDescription.ScannerBufferUnit == "degree")
                {
                    var degInput = scannerDescription.ScannerBufferValue;
                    // 0.017453292519943295 is π/180, so this is half the input angle in radians.
                    // Halving gives the angle on one side of the centre line, and the tangent of
                    // that angle times the altitude is the distance to one edge.
                    var radians = 0.017453292519943295d * (degInput / 2);
                    var tanHalfAngle = Math.Tan(radians);
                    log.Info($"Buffer angle for {scannerDescription.ScannerType} is {degInput} degrees or {radians.ToString()} radians. Tan of rad = {tanHalfAngle.ToString()} * {scanAveAlt.ToString()}");
                    var bufferDist = Math.Tan(radians) * scanAveAlt;
                    log.Info($"Buffer distance for {scannerDescription.ScannerType} is {bufferDist} in {scannerDescription.ScannerBufferUnit}");
                    log.Info("_Calculate Buffer Distance Done_");
                    // Math.Abs keeps the result positive when the angle or the altitude is
                    // negative, since the tangent of a negative angle is itself negative.
                    return Math.Abs(bufferDist);
                }
                else
                {
                    var stopWatch = new Stopwatch();
                    stopWatch.Start();

                    // CodeBase is a file URI, so its AbsolutePath carries percent-escapes (a space
                    // becomes %20). UnescapeDataString on the next line turns them back into a
                    // usable folder path.
                    var assemblyFolder = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).AbsolutePath);

                    var resourceFolder = Uri.UnescapeDataString(assemblyFolder);

                    var jFile = Path.Combine(resourceFolder, "Resources\\EsriDefaultUnits.json");

                    using (var fileStream = File.OpenText(jFile))
                    using (var textReader = new JsonTextReader(fileStream))
                    {
                        // The whole unit table is read and parsed on every call that uses a
                        // non-degree unit. The file must exist under Resources beside the add-in
                        // assembly, otherwise File.OpenText throws into the catch below.
                        var json = (JObject)JToken.ReadFrom(textReader);

                        var distInput = scannerDescription.ScannerBufferValue;
                        // The table is keyed by the current unit name, and each entry needs a
                        // numeric Meters/Unit and a Plural label. A missing key makes the JObject
                        // indexer return null, and the access or cast that follows then throws,
                        // which ends in the catch below.
                        var edUnits = (double)json[MainModule.CurrentUnits]["Meters/Unit"];
                        var plural = (string)json[MainModule.CurrentUnits]["Plural"];

                        // Worked example: a buffer value of 10 meters with a current unit whose
                        // Meters/Unit is 0.3048 gives 10 × (1 / 0.3048) ≈ 32.81 of that unit.
                        var bufferDist = distInput * (1 / edUnits);
                        log.Debug($"Buffer distance for {scannerDescription.ScannerType} is {bufferDist.ToString()} in {plural}");

                        log.Info("_Calculate Buffer Distance Done_");
                        stopWatch.Stop();
                        return bufferDist;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error($"Problem during calculation of buffer distance for {scannerDescription.ScannerType} in {MainModule.CurrentUnits}: " + ex);
                MainModule.AddToBatchErrorList("Import", MainModule.MainRppItemPath, "Error with calculating buffer distance for scanner.", $"Problem during calculation of buffer distance for {scannerDescription.ScannerType} in {MainModule.CurrentUnits}: " + ex.Message, "detail");
                // The exception is rethrown after it is recorded, so a buffer failure aborts the
                // caller's work instead of producing a default distance.
                throw;
            }
        }
        /// <summary>
        /// Averages scan length and duration within each record name, then sums those averages into
        /// MainModule.TotalCaptureDistance and MainModule.TotalCaptureTime. Several rdbx entries
        /// under one record therefore count once, as their average, rather than being added
        /// together. Example: record R1 with lengths 100 and 300 averages 200, record R2 with a
        /// single length of 50 adds 50, and the total is 250.
        /// </summary>
        internal static void CalculateCaptureTimeandDistance(ObservableCollection<rppScanRecord> rppScanRecs)
        {
            var log = MainModule.Log;
            log.Info("..Calculate Capture Distance..");
            // Create a dictionary object of distinct sensor record names and average the scan length (distance).
            var myDict = rppScanRecs.GroupBy(x => (x.RecordName ?? string.Empty).Trim(), g => g, (name, z) => new { name, z })
                .ToDictionary(g => g.name, g => g.z.Select(r => r).ToList());

            // Record names are trimmed, and a null name is grouped under the empty string, so "
            // R1" and "R1" fall into the same group. Each group key is unique, which keeps the Add
            // calls below from throwing on duplicate keys.
            Dictionary<string, double> avgScanRecDist = new Dictionary<string, double>();
            Dictionary<string, TimeSpan> avgScanRecDur = new Dictionary<string, TimeSpan>();
            double sumRecDistAvgs = 0.0;
            TimeSpan sumRecDurAvgs = TimeSpan.Zero;

            foreach (var scanRecordKey in myDict)
            {
                var scanRecVals = scanRecordKey.Value;

                // Every group holds at least one record because GroupBy never yields empty groups,
                // so the averages below never divide by zero.
                int scanCount = scanRecVals.Count();
                double scanReclength = 0.0;
                TimeSpan scanRecdur = TimeSpan.Zero;
                foreach (var sr in scanRecVals)
                {
                    log.Info($"...rdbx {sr.RDBName} scan length = {sr.ScanLength}, scan duration = {sr.ScanDuration}");
                    scanReclength = scanReclength + sr.ScanLength;

                    // ScanDuration must be in a format TimeSpan.Parse accepts, such as hh:mm:ss.
                    // An unparsable string throws FormatException, which is not caught in this
                    // method.
                    var rdbxTs = TimeSpan.Parse(sr.ScanDuration);
                    scanRecdur += rdbxTs;
                }
                double avgRdbxScanLength = scanReclength / scanCount;

                avgScanRecDist.Add(scanRecordKey.Key, avgRdbxScanLength);

                log.Info($" Record {scanRecordKey.Key} references {scanCount} rdbx's with a total distance of {scanReclength} and an average distance of {avgRdbxScanLength} for the Record");

                // The average is taken in milliseconds. Durations of 00:10:00 and 00:20:00 total
                // 1,800,000 ms, and dividing by 2 gives 900,000 ms, which is 00:15:00.
                var avgRdbxScanRecDur = TimeSpan.FromMilliseconds(scanRecdur.TotalMilliseconds / scanCount);
                avgScanRecDur.Add(scanRecordKey.Key, avgRdbxScanRecDur);
                log.Info("......total ducration of " + scanRecdur.ToString() + " and an average duration of " + avgRdbxScanRecDur.ToString());
            }

            // The per-record averages are what get summed, not the raw scan values; dictionary
            // order has no effect on the totals.
            foreach (var d in avgScanRecDist)
            {
                sumRecDistAvgs += d.Value;
            }
            foreach (var d in avgScanRecDur)
            {
                sumRecDurAvgs += d.Value;
            }
            // Stored with TimeSpan's default formatting, e.g. 01:05:30, or d.hh:mm:ss once the
            // total passes a day. TimeSpan.Parse, which CalcAvgCaptureSpeedkmh and CalcTimeRatio
            // use on their time arguments, reads this format back.
            MainModule.TotalCaptureTime = sumRecDurAvgs.ToString();
            MainModule.TotalCaptureDistance = sumRecDistAvgs;

            log.Info($"sum of capture distance averages from records = {sumRecDistAvgs}, duration = {sumRecDurAvgs}");
        }

        /// <summary>
        /// Sums the ScanDuration of every record in MainModule.ListOfScanRecords and divides the
        /// total by divisor, returning the quotient as a TimeSpan string. Three records of 00:10:00
        /// with divisor 3 sum to 30 minutes, giving 00:10:00. A zero divisor makes the double
        /// division infinite, which TimeSpan.FromMilliseconds rejects with an exception. An empty
        /// list returns 00:00:00 for any positive divisor.
        /// </summary>
        internal static string TotalCaptureDuration(int divisor)
        {
            // iterate through sensor records and pull duration value. it is the same value for each.
            // this will need to be split by the number of scanners in the project - all but one scanner will
            // have a record for the same exact duration.
            var log = MainModule.Log;
            log.Debug(".Total Capture Duration.");
            ObservableCollection<rppScanRecord> rppScanRecList = MainModule.ListOfScanRecords;

            TimeSpan thisTimeSpan = TimeSpan.Zero;
            int count = 0;
            foreach (rppScanRecord scanRecord in rppScanRecList)
            {
                thisTimeSpan = TimeSpan.Parse(scanRecord.ScanDuration) + thisTimeSpan;
                count += 1;
            }
            log.Debug("***** records counted: " + count.ToString() + " " + rppScanRecList.Count());
            log.Debug($"calculation:: duration / by the scanning system divisor: {thisTimeSpan.TotalMilliseconds} / {divisor}");
            var totalMilliSecs = thisTimeSpan.TotalMilliseconds / divisor;
            var totalCaptureTime = TimeSpan.FromMilliseconds(totalMilliSecs);

            log.Debug("   Total Capture Duration:: " + totalCaptureTime.ToString() + ", total duration: " + totalMilliSecs.ToString());

            return totalCaptureTime.ToString();
        }

        /// <summary>
        /// Converts meters and a TimeSpan string into km/h rounded to a whole number: 45,000 m over
        /// 01:30:00 is 45 km / 1.5 h = 30. A zero time divides by zero in double arithmetic and
        /// gives Infinity, or NaN when the distance is also zero; Math.Round passes either value
        /// through unchanged.
        /// </summary>
        internal static double CalcAvgCaptureSpeedkmh(double captureDistance, string captureTime)
        {
            MainModule.Log.Debug(".Calculate average capture speed in km/h.");

            // distance in meters / 1000 = KM / time in hours.
            TimeSpan tSpan = TimeSpan.Parse(captureTime);
            double averageSpeed = ((captureDistance / 1000) / tSpan.TotalHours);
            MainModule.Log.Debug("   time: " + captureTime + ", distance: " + captureDistance + ", speed: " + Math.Round(averageSpeed, 0).ToString());
            return Math.Round(averageSpeed, 0);
        }

        /// <summary>
        /// Returns capture time as a whole-number percentage of total time, or -1 when no total is
        /// available. For example, 00:45:00 against 01:30:00 gives 2700 / 5400 × 100 = 50. Only
        /// totalTime is checked for emptiness; a null or malformed captureTime throws from
        /// TimeSpan.Parse.
        /// </summary>
        internal static double CalcTimeRatio(string captureTime, string totalTime)
        {
            if (string.IsNullOrEmpty(totalTime))
            {
                MainModule.Log.Warn("WARNING in 'CalcTimeRatio': No total time information was available.");
                // -1 works as a sentinel because the ratio of two valid non-negative durations is
                // never negative.
                return -1;
            }

            TimeSpan capTSpan = TimeSpan.Parse(captureTime);
            TimeSpan totTSpan = TimeSpan.Parse(totalTime);
            // Math.Round uses its default round-half-to-even rule, so 62.5 becomes 62 and 63.5
            // becomes 64.
            return Math.Round(((capTSpan.TotalSeconds / totTSpan.TotalSeconds) * 100), 0);
        }

        /// <summary>
        /// Plain mean of AltAve over MainModule.ListOfScanRecords, rounded to four decimals;
        /// records with 100 and 101.5 give 100.75. With no records the division is 0/0, and the
        /// result is NaN.
        /// </summary>
        internal static double CalcAverageAlt()
        {
            var log = MainModule.Log;
            log.Debug(".Calculate Average Altitude.");
            List<double> listOfAltAves = new List<double>();

            foreach (rppScanRecord scanRecord in MainModule.ListOfScanRecords)
            {
                listOfAltAves.Add(scanRecord.AltAve);
            }

            double sumOfAltAves = 0;
            foreach (double aveAlt in listOfAltAves)
            {
                sumOfAltAves = sumOfAltAves + aveAlt;
            }

            double overallAltAve = sumOfAltAves / listOfAltAves.Count();

            log.Debug("Average altitude calculation: " + overallAltAve.ToString());
            log.Debug("Number of scan records: " + MainModule.ListOfScanRecords.Count().ToString());
            log.Debug("_Calculate Average Altitude Done_");

            return Math.Round(overallAltAve, 4);
        }
        
        /// <summary>
        /// Adds stop minus start for each trajectory whose index is listed in
        /// MainModule.TrajNumbersReferencedList, and returns the sum as a TimeSpan string. It
        /// returns an empty string when the first trajectory has no start time or when no
        /// trajectory paths are referenced. Only the first entry is checked for a start time; every
        /// referenced entry's StartTime and StopTime must parse.
        /// </summary>
        internal static string TotalScannerOnDuration(ObservableCollection<rppTrajectory> rppTrajList)
        {
            // rppTrajList must not be empty, because index 0 is read before any other check.
            if (string.IsNullOrEmpty(rppTrajList[0].StartTime))
            {
                MainModule.Log.Warn("WARNING from 'TotalScannerOnDuration' calculation: No Start time information is available for trajectory " + rppTrajList[0].TrajName);
                return "";
            }

            if (MainModule.ReferencedTrajPaths.Count == 0)
            {
                MainModule.Log.Error("No trajectories are refernced in this project!");
                return "";
            }

            // the deal is that there can be more than one trajectory in a given folder any one of which can be referenced
            // by the RPD Project.   Some scanning/camera systems create more than one trajectory for cetain types of projects
            // and there's no relevant discriminator in the RPD Project/File table (e.g. car on/car off) so I've decided to calc total
            // the On/referenced trajectory durations - which we can get since there's an RPD Row that defines its on/off duration.

            TimeSpan trajTimeSpan = new TimeSpan();
            // The entries of TrajNumbersReferencedList are used as zero-based indexes into
            // rppTrajList, so each must lie within that collection's range.
            foreach (var item in MainModule.TrajNumbersReferencedList)
            {
                TimeSpan tSpan = new TimeSpan();

                // Splitting on space, hyphen, colon and plus turns a year-month-day
                // hour:minute:second stamp into pieces whose first six are year, month, day, hour,
                // minute and second. Anything after the sixth piece, such as an offset, is
                // ignored, so both stamps are read without their offsets. Example: a start of
                // 10:00:00 and a stop of 10:45:30 on the same day add 00:45:30.
                var startArray = rppTrajList[item].StartTime.Split(new[] { ' ', '-', ':', '+' });
                var endArray = rppTrajList[item].StopTime.Split(new[] { ' ', '-', ':', '+' });

                var startDateTime = new DateTime(Int32.Parse(startArray[0]), Int32.Parse(startArray[1]), Int32.Parse(startArray[2]), Int32.Parse(startArray[3]), Int32.Parse(startArray[4]), Int32.Parse(startArray[5]));

                var stopDateTime = new DateTime(Int32.Parse(endArray[0]), Int32.Parse(endArray[1]), Int32.Parse(endArray[2]), Int32.Parse(endArray[3]), Int32.Parse(endArray[4]), Int32.Parse(endArray[5]));

                // A stop earlier than its start gives a negative span, which is subtracted from
                // the total rather than rejected.
                tSpan = stopDateTime.Subtract(startDateTime);
                trajTimeSpan = trajTimeSpan + tSpan;
            }
            return trajTimeSpan.ToString();
        }


        /// <summary>
        /// Joins the distinct ScannerType values with ", ". The distinctness test is a substring
        /// search on the text built so far, so a type whose name appears inside an earlier name is
        /// skipped. The collection must hold at least one description; with none the string stays
        /// empty, Length - 2 is negative, and Substring throws.
        /// </summary>
        internal static string AllScannerTypes(ObservableCollection<rppSensorDescription> ocScannerDescription)
        {
            //  Get a list of scanner types used
            var scannerTypes = string.Empty;
            foreach (var item in ocScannerDescription)
            {
                if (!scannerTypes.Contains(item.ScannerType))
                {
                    scannerTypes = scannerTypes + item.ScannerType + ", ";
                }
            }
            // strip off extra ", " characters at the end and create array of scanner types.
            return scannerTypes.Substring(0, scannerTypes.Length - 2);
        }

        /// <summary>
        /// Joins IMUType values the same way as AllScannerTypes, but skips null or empty types and
        /// returns an empty string when nothing was collected, so an empty collection is accepted
        /// here.
        /// </summary>
        internal static string AllIMUTypes(ObservableCollection<rppIMUDescription> ocIMUDescription)
        {
            //  Get a list of IMUs used
            var imuTypes = string.Empty;

            foreach (var item in ocIMUDescription)
            {
                MainModule.Log.Debug("IMU TYPES:: " + item.IMUType + " name: " + item.IMUName);
                if (!string.IsNullOrEmpty(item.IMUType) && !imuTypes.Contains(item.IMUType))
                {
                    imuTypes = imuTypes + item.IMUType + ", ";
                }
            }
            // strip off extra ", " characters at the end and create array of scanner types.
            if (!string.IsNullOrEmpty(imuTypes))
            {
                return imuTypes.Substring(0, imuTypes.Length - 2);
            }
            else
                return imuTypes;
        }

        /// <summary>
        /// Derives a count from the sensor list. If any serial number repeats, only the scanner
        /// holding the first serial decides: the base is 1, a circular pattern adds 1 plus the
        /// number of repeats, and NFB adds 2. Example: two entries sharing one circular serial give
        /// 1 + 1 + 1 = 3. Without repeats, each sensor adds 1, plus 1 for circular or 2 for NFB, so
        /// one circular scanner and one other give 2 + 1 = 3. An empty list returns 0, and pattern
        /// strings must match exactly.
        /// </summary>
        internal static int CalculateDivisor(ObservableCollection<rppSensorDescription> sensorDescriptions)
        {
            var log = MainModule.Log;
            log.Debug(".Calculate Divisor.");
            var divisor = 0;
            List<string> serialList = new List<string>();
            var scount = 0;

            log.Debug(sensorDescriptions.Count() + " devices found in the project");

            foreach (rppSensorDescription scanner in sensorDescriptions)
            {
                // Serials are compared exactly, and a null serial is an ordinary list entry, so
                // repeats of null count as duplicates too.
                if (!serialList.Contains(scanner.ScannerSerialNumber))
                {
                    log.Debug("   Adding " + scanner.ScannerSerialNumber + " to the serial number list...");
                    serialList.Add(scanner.ScannerSerialNumber);
                }
                else
                {
                    log.Debug("   found " + scanner.ScannerSerialNumber + " already in list so increasing count...");
                    // scount counts repeats, not distinct serials: three entries sharing one
                    // serial give 2.
                    scount += 1;
                }
            }
            if (scount > 0)
            {
                log.Debug(" scount is " + scount.ToString());
                divisor += 1;
                // serialList[0] is the first serial encountered, so First always finds a match
                // here. Only its ScanPattern decides the additions below, whatever patterns the
                // other scanners have.
                var scanner = sensorDescriptions.First(x => x.ScannerSerialNumber == serialList[0]);
                if(scanner.ScanPattern == "circular")
                {
                    log.Debug("         scan pattern is " + scanner.ScanPattern + " so we add 1 to divisor and + number of duplicates " + scount.ToString());
                    divisor += 1;
                    divisor += scount;
                }
                if(scanner.ScanPattern == "NFB")
                {
                    log.Debug("         scan pattern is " + scanner.ScanPattern + " so we add 2 to divisor");
                    divisor += 2;
                }
                log.Debug(" which means divisor is now: " + divisor.ToString());
            }
            else
            {
                log.Debug("scount was 0 so no duplicate scanners...");
                foreach (rppSensorDescription scanner in sensorDescriptions)
                {
                    log.Debug("         1 or more sensor individual serial numbers");
                    log.Debug("         scanner type: " + scanner.ScannerType);
                    divisor += 1;
                    if (scanner.ScanPattern == "circular")
                    {
                        log.Debug("         scan pattern is " + scanner.ScanPattern + " so we add 1 to divisor");
                        divisor += 1;
                    }
                    if (scanner.ScanPattern == "NFB")
                    {
                        log.Debug("         scan pattern is " + scanner.ScanPattern + " so we add 2 to divisor");
                        divisor += 2;
                    }
                }
            }
            log.Debug("divisor is: " + divisor.ToString());
            log.Debug("_Calculate Divisor_done");
            return divisor;
        }

        /// <summary>
        /// Parses ScanDuration and returns fractional hours, so 01:30:00 gives 1.5; DurationMins
        /// returns 90 for the same record. Both helpers throw on an unparsable duration rather than
        /// returning a default.
        /// </summary>
        internal static double DurationHrs(rppScanRecord scanRecord)
        {
            return TimeSpan.Parse(scanRecord.ScanDuration).TotalHours;
        }

        internal static double DurationMins(rppScanRecord scanRecord)
        {
            return TimeSpan.Parse(scanRecord.ScanDuration).TotalMinutes;
        }

        /// <summary>
        /// Converts meters over hours to km/h, rounded to one decimal: 12,500 m in 0.5 h gives
        /// 25.0. A zero time gives Infinity (or NaN with zero distance) instead of throwing.
        /// </summary>
        internal static double AveSpeed(double timeHrs, double distanceM)
        {
            // SPEED = DISTANCE/TIME
            return Math.Round(((distanceM / 1000) / timeHrs), 1);
        }

        /// <summary>
        /// Any PRR value below 1, including 0 and negative values, is reported as -1; other values
        /// pass through unchanged.
        /// </summary>
        internal static double Prr(rppScanRecord record)
        {
            if (record.PRR < 1d)
            {
                return -1;
            }
            else
            {
                return record.PRR;
            }
        }

        /// <summary>
        /// Removes the last five characters of file (an extension of that length, dot included) and
        /// matches the rest against projName, used as a case-insensitive regular expression. It
        /// returns -2 on no match, otherwise the _N suffix from CalcVersionNumber, which is 0 when
        /// there is none. Example: "Site_A_3.lasd" with "Site_A" gives "Site_A_3", which matches,
        /// so the result is 3. Since projName is a pattern, metacharacters such as "." or "("
        /// change what matches, and a match may occur anywhere in the name.
        /// </summary>
        public static int TestLasdName(string file, string path, string projName)
        {
            //Ignore character casing.

            var procFile = projName.Replace("\\", "//");
            // file must be at least five characters long, or Substring throws
            // ArgumentOutOfRangeException. Backslashes in both the name and the pattern become
            // "//", so no backslash reaches the regex as an escape.
            var subname = file.Substring(0, file.Length - 5).Replace("\\", "//");
            var regEx = new Regex(procFile, RegexOptions.Compiled | RegexOptions.IgnoreCase);
            if (!regEx.Match(subname).Success)
            {
                return -2;
            }
            // The version is read from the unaltered base name; the backslash substitution above
            // applies only to the match.
            return CalcVersionNumber(file.Substring(0, file.Length - 5));
        }

        /// <summary>
        /// Removes extenstionLength characters from the end and accepts the name only if it
        /// contains projName followed by "_combined". The test is String.Contains, an ordinal,
        /// case-sensitive match; any other name gives -2. Example: "Site_combined_2.las" with
        /// length 4 leaves "Site_combined_2", which gives version 2. A name with no trailing _N
        /// gives 0.
        /// </summary>
        public static int TestLasNameCombined(string file, string path, string projName, int extenstionLength)
        {
            //Ignore character casing.
            var subname = file.Substring(0, file.Length - extenstionLength);
            if (subname.Contains(projName + "_combined"))
            {
                return CalcVersionNumber(subname);
            }
            return -2;
        }

        /// <summary>
        /// Returns the number after the final underscore when the name ends in "_" followed by
        /// digits, otherwise 0. For "Site_A_30" the regex matches "_30". Splitting that on the
        /// captured group "(_)" keeps the separator, giving ["", "_", "30"], so parts[2] is "30". A
        /// run of digits too long for Int32 throws OverflowException.
        /// </summary>
        public static int CalcVersionNumber(string subname)
        {
            // look for "_" + digits @ end of name ("_1", "_30", "_99")
            var regex = new Regex(@"_(\d+)$");
            var result = regex.Match(subname);

            if (result.Success)
            {
                var numberRegex = "(_)";
                string[] parts = Regex.Split(result.Value, numberRegex);
                return Int32.Parse(parts[2], System.Globalization.CultureInfo.InvariantCulture);
            }
            return 0;
        }

        /// <summary>
        /// Runs action synchronously on the WPF UI thread. It calls the action directly when
        /// already on that thread or in test mode, and otherwise goes through Dispatcher.Invoke,
        /// which blocks the caller until the action finishes. Exceptions from either the action or
        /// the dispatch are shown in a message box rather than propagated.
        /// </summary>
        internal static void RunOnUiThread(Action action)
        {
            // If there's no UI thread, but application is in test mode, just invoke the action directly
            try
            {
                if (IsOnUiThread)
                    action();
                else
                    System.Windows.Application.Current.Dispatcher.Invoke(action);
            }
            catch (Exception e)
            {
                MessageBox.Show("Error in OpenAndActivateMap: " + e.Message);
            }
        }

        /// <summary>
        /// TestMode is checked first and || short-circuits, so in test mode the dispatcher of
        /// System.Windows.Application.Current is never touched.
        /// </summary>
        internal static bool IsOnUiThread => ArcGIS.Desktop.Framework.FrameworkApplication.TestMode ||
                                            System.Windows.Application.Current.Dispatcher.CheckAccess();

        /// <summary>
        /// Loads log4net.config from the add-in assembly's folder and watches the file, so edits to
        /// it change logging while the application runs. It then writes a banner with the add-in's
        /// product name and build version, the host application's file version, and toolName.
        /// </summary>
        public static void ConfigureLogging(string toolName)
        {
            var log = MainModule.Log;
            var info = new FileInfo(Assembly.GetExecutingAssembly().Location);

            XmlConfigurator.ConfigureAndWatch(new FileInfo(new FileInfo(Path.Combine(info.DirectoryName, "log4net.config")).FullName));

            // GET THE CURRENT VERSION OF PRO
            var currProVers = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).FileVersion;
            _ = currProVers.Substring(0, 3);

            // GET THE ADDIN VERSION
            var info2 = new AssemblyInfo(Assembly.GetExecutingAssembly());
            log.Info("-----------------------------------------------------------------");
            log.Info($"Product Name: {info2.ProductName}, Build Version: {info2.Version}");
            log.Info("Built for ArcGIS Pro Version: 3, Currently Running In ArcGIS Pro Version: " + currProVers);
            log.Info(toolName);
            log.Info("-----------------------------------------------------------------");
        }

        /// <summary>
        /// Opens the bundled PDF guide with its default handler by running cmd /c start. The empty
        /// pair of quotes fills start's window-title argument; without it, start would take the
        /// quoted PDF path as a title instead of a file to open. The process is started and not
        /// waited on.
        /// </summary>
        public static void ShowUserGuide()
        {
            var assemblyFolder = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).AbsolutePath);
            var resourceFolder = Uri.UnescapeDataString(assemblyFolder);

            var pdfPath = Path.Combine(resourceFolder, "UserGuide\\RiMAP_1.3_User_Guide.pdf");

            var cmd = $"/c start {"\""}{"\""} \"{pdfPath}\"";
            var startInfo = new ProcessStartInfo("cmd", cmd);
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;

            var process = new Process();
            process.StartInfo = startInfo;
            process.Start();
        }

        /// <summary>
        /// Builds a Local configuration from a file geodatabase path, or returns null at the first
        /// failed step. The order matters: the geodatabase is opened into
        /// MainModule.LocalGeodatabase, SetLocalFeatureClassesAsync opens the named datasets into
        /// MainModule fields, and only then can GetRieglProjectsAsync(Local) read projects from
        /// them. The overview and trajectory field lists come last. An empty project list is
        /// accepted, but a missing or empty field list is not. Exceptions are logged and turned
        /// into null.
        /// </summary>
        internal static async Task<RimapConfiguration> GetLocalConfigurationAsync(string geodatabasePath)
        {
            var log = MainModule.Log;
            log.Debug("..Get Local Configuration Async.." + geodatabasePath);
            // The configuration is created up front but returned only after every step has passed,
            // so the caller receives either a complete object or null, never a partial one.
            var rimapConfiguration = new RimapConfiguration { ConfigurationType = ConfigurationType.Local };

            try
            {
                if (!String.IsNullOrEmpty(geodatabasePath))
                {
                    // Cleared first so that a failed open does not leave a geodatabase from an
                    // earlier call in MainModule.
                    MainModule.LocalGeodatabase = null;

                    var taskGetGeodatabase = GeodataLibrary.GetGeodatabaseAsync(geodatabasePath, log);
                    await taskGetGeodatabase;
                
                    if (taskGetGeodatabase.Result == null)
                    {
                        log.Info("The RiMAP local geodatabase could not be set");
                        return null;
                    }
                    // The handle stays in MainModule even when a later step returns null, so it
                    // outlives a failed load.
                    MainModule.LocalGeodatabase = taskGetGeodatabase.Result;

                    rimapConfiguration.GeodatabasePath = geodatabasePath;
                }
                else
                {
                    log.Warn("! Geodatabase path is null or empty. GetLocalConfigurationAsync returned Null.");
                    return null;
                }

                // LocalGeodatabase is not null at this point, because a null result already
                // returned above.
                log.Debug("local gdb going into task: " + MainModule.LocalGeodatabase.GetPath()?.ToString());
                var taskSetLocalFeatureClasses = SetLocalFeatureClassesAsync(MainModule.LocalGeodatabase);
                await taskSetLocalFeatureClasses;

                if (!taskSetLocalFeatureClasses.Result)
                {
                    log.Info("The RiMAP local feature classes could not be set");
                    return null;
                }

                var taskGetLocalProjects = GetRieglProjectsAsync(ConfigurationType.Local);
                await taskGetLocalProjects;

                var projects = taskGetLocalProjects.Result;

                // projects is not null here, since GetRieglProjectsAsync either returns a
                // collection or throws; a throw lands in the catch below and produces null.
                if (projects.Count == 0)
                {
                    log.Info("No projects exist in the Local RiMAP geodatabase");
                }
                else
                {
                    foreach (var p in projects)
                    {
                        rimapConfiguration.Projects.Add(p);
                    }
                }

                // Field lists are read by the same dataset names from Properties.Settings that
                // SetLocalFeatureClassesAsync opened.
                var taskGetOverviewFields = GetFieldListAsync(ConfigurationType.Local, MainModule.LocalGeodatabase, Properties.Settings.Default.RiMAP_FeatureClass_Name_Overview);
                await taskGetOverviewFields;

                if (taskGetOverviewFields.Result == null || taskGetOverviewFields.Result.Count == 0)
                {
                    log.Info("The overview fields could not be retrieved. Null returned.");
                    return null;
                }

                rimapConfiguration.OverviewFields = taskGetOverviewFields.Result;
                
                var taskGetTrajectoryFields = GetFieldListAsync(ConfigurationType.Local, MainModule.LocalGeodatabase, Properties.Settings.Default.RiMAP_FeatureClass_Name_Trajectory);
                await taskGetTrajectoryFields;

                if (taskGetTrajectoryFields.Result == null || taskGetTrajectoryFields.Result.Count == 0)
                {
                    log.Info("The trajectory fields could not be retrieved. Null returned.");
                    return null;
                }

                rimapConfiguration.TrajectoryFields = taskGetTrajectoryFields.Result;
            }
            catch (Exception ex)
            {
                // The full exception text, including its stack trace, is logged, and the exception
                // is then swallowed.
                log.Error("Error caught on Get Local ConfigurationAsync(): " + ex);
                return null;
            }

            log.Info("__Get Local Configuration Async__done");
            return rimapConfiguration;
        }

        /// <summary>
        /// Counts folder items that have at least one tag containing "RiMAPItem" as a substring, so
        /// longer tags that include that text also count. The caller receives a count, not a flag.
        /// Errors are logged and rethrown.
        /// </summary>
        internal static int CheckForRiMAPItems(IReadOnlyList<PortalItem> FolderContent)
        {
            var log = MainModule.Log;
            log.Debug(".Check potal folder for RiMAP items.");
            int rimapItemsFound = 0;
            try
            {
                foreach (var item in FolderContent)
                {
                    if (item.ItemTags.Any(x => x.Contains("RiMAPItem")))
                    {
                        rimapItemsFound += 1;
                    }
                    log.Debug("rimapItemsFound = " + rimapItemsFound.ToString());
                }
            }
            catch (Exception ex)
            {
                log.Error("Check folder for RiMAP Items caught an error: " + ex);
                throw;
            }
            log.Debug($"_Check for RiMAP items_done return {rimapItemsFound} (false=Publish; true=Sync)");
            return rimapItemsFound;
        }

        /// <summary>
        /// Builds a Portal configuration from the items of one portal folder. Each item whose type
        /// and name match a configured name has its id and URL saved and persisted to
        /// Properties.Settings, then copied into the configuration and MainModule; a matching
        /// dashboard also triggers a lookup of status dashboard ids. It returns null when the
        /// folder id is null, when no feature service is present, or when a field count comes back
        /// 0. Unlike GetLocalConfigurationAsync, other errors are logged and rethrown rather than
        /// turned into null.
        /// </summary>
        internal static async Task<RimapConfiguration> GetPortalConfigurationAsync(ArcGISPortal portal, string currentFolderID, PortalUserContent userContent, IReadOnlyList<PortalItem> FolderContent)
        {
            var log = MainModule.Log;
            log.Debug("..Get Portal Configuration Async..");

            var rimapConfiguration = new RimapConfiguration { ConfigurationType = ConfigurationType.Portal };

            try
            {
                var folderId = currentFolderID;
                log.Debug("Portal folder Id: " + folderId);

                rimapConfiguration.RiMAPFolderID = folderId;

                if (folderId == null)
                {
                    log.Warn("Folder ID is NULL. return null.");
                    return null;
                }

                List<PortalItem> featureServicesInFolder = new List<PortalItem>();
                var userName = portal.GetSignOnUsername();
                log.Debug("Portal User: " + userName);

                var FScount = 0;

                int i = 0, portalitemscount = userContent.PortalItems.Count;

                // Only the Feature Service type matters for this list. Its count decides after the
                // loop whether the folder is usable at all, independent of whether any service
                // name matched the settings.
                featureServicesInFolder = FolderContent.Where(item => item.Type == "Feature Service").ToList();

                foreach (var item in FolderContent)
                {
                    // FolderContent or userContent? userContent appears to return more Items for the 
                    //     active portal than in the active folder. Which is problematic.
                    i += 1;
                    log.Debug($"  {i}  Loop run for this many items {portalitemscount}");

                    log.Debug("      We found a " + item.Type + " named " + item.Name);
                    log.Debug($"      count for dup :: {FScount}");

                    // Names are compared exactly, so an item renamed in the portal is not
                    // recognised. When several items match, the last one seen wins, since each
                    // match overwrites the same settings. Save is called inside each matching
                    // branch, so stored values persist even if a later step of this method returns
                    // null or throws.
                    if (item.Type == "Feature Service" && item.Name == Properties.Settings.Default.RiMAP_FeatureService_Title)
                    {
                        Properties.Settings.Default.RiMAP_FeatureService_Url = item.Url;
                        Properties.Settings.Default.RiMAP_FeatureService_Link = portal.PortalUri + "home/item.html?id=" + item.ID;
                        Properties.Settings.Default.RiMAP_FeatureService_ItemId = item.ID;
                        Properties.Settings.Default.Save();

                        rimapConfiguration.FeatureServiceItemId = item.ID;
                        rimapConfiguration.FeatureServiceUrl = Properties.Settings.Default.RiMAP_FeatureService_Url;

                        log.Info("Feature Service Link: " + Properties.Settings.Default.RiMAP_FeatureService_Link);
                        log.Info("Feature Service Url: " + Properties.Settings.Default.RiMAP_FeatureService_Url);
                        FScount += 1;

                    }
                    else if (item.Type == "Web Map" && item.Name == Properties.Settings.Default.RiMAP_ProjectsWebMap_Name)
                    {
                        // An item whose name matches both web map settings is handled by this
                        // branch only, since the else-if chain stops at the first match. The id is
                        // kept in three places: settings, the configuration object and a
                        // MainModule field.
                        Properties.Settings.Default.RiMAP_ProjectsWebMap_ItemId = item.ID;
                        Properties.Settings.Default.Save();

                        rimapConfiguration.ProjectsWebMapUrl = item.Url;
                        rimapConfiguration.ProjectsWebMapItemId = item.ID;
                        MainModule.rimapProjectsWebMapItemId = item.ID;

                        log.Info("Projects Web Map Url: " + item.Url);
                    }
                    else if (item.Type == "Web Map" && item.Name == Properties.Settings.Default.RiMAP_SearcherWebMap_Name)
                    {
                        Properties.Settings.Default.RiMAP_SearcherWebMap_ItemId = item.ID;
                        Properties.Settings.Default.Save();

                        rimapConfiguration.SearcherWebMapUrl = item.Url;
                        rimapConfiguration.SearcherWebMapItemId = item.ID;
                        MainModule.rimapSearcherWebMapItemId = item.ID;

                        log.Info("Searcher Web Map Url: " + item.Url);
                    }
                    else if (item.Type == "Web Mapping Application" && item.Name == Properties.Settings.Default.RiMAP_SearcherWebApp_Name)
                    {
                        // The stored link is built from PortalUri, the web app viewer path and the
                        // item id, and that link, not item.Url, becomes SearcherWebAppUrl; the
                        // dashboard branch below builds its link the same way.
                        Properties.Settings.Default.RiMAP_SearcherWebApp_Link = portal.PortalUri + "apps/webappviewer/index.html?id=" + item.ID;
                        Properties.Settings.Default.RiMAP_SearcherWebApp_ItemId = item.ID;
                        Properties.Settings.Default.Save();
                        
                        rimapConfiguration.SearcherWebAppUrl = Properties.Settings.Default.RiMAP_SearcherWebApp_Link;
                        rimapConfiguration.SearcherWebAppItemId = item.ID;
                        MainModule.rimapSearcherAppItemID = item.ID;

                        log.Info("Searcher Web App Url: " + rimapConfiguration.SearcherWebAppUrl);
                    }
                    else if (item.Type == "Dashboard" && item.Name == Properties.Settings.Default.RiMAP_ProjectsDashboard_Name)
                    {
                        Properties.Settings.Default.RiMAP_ProjectsDashboard_Link = portal.PortalUri + "apps/dashboards/" + item.ID;
                        Properties.Settings.Default.Save();
                        
                        rimapConfiguration.ProjectsDashboardUrl = Properties.Settings.Default.RiMAP_ProjectsDashboard_Link;
                        rimapConfiguration.ProjectsDashboardItemId = item.ID;

                        log.Info("Dashboard Url: " + rimapConfiguration.ProjectsDashboardUrl);

                        // Awaited inside the loop, so the remaining items are examined only after
                        // this extra portal call completes. The array it returns is stored, and
                        // its Length is logged.
                        var x = await PortalLibrary.CheckStatusDashInProjectDash(portal, item.ID, log);
                        rimapConfiguration.StashDashinProjDashIdList = x;
                        log.Debug($"     number of Status IDs: {rimapConfiguration.StashDashinProjDashIdList.Length}");
                    }
                }

                // in case when zero FS items are present in the folder, this code will return and prevent the other zero FS features from causing a problem.
                if (featureServicesInFolder.Count() == 0)
                {
                    // A folder that has items but no feature service ends here with null, before
                    // any REST call is made.
                    log.Warn("No Items found in Portal folder. Return.");
                    return null;
                }
                // Awaited before the project query and the layer-id lookups below, which read
                // MainModule.FSlayers together with the feature service URL saved in the loop
                // above.
                await PortalLibrary.setupFSlayers();

                // GetRieglProjectsAsync throws rather than returning null, so any failure there
                // ends in the catch blocks below.
                var taskGetPortalProjects = GetRieglProjectsAsync(ConfigurationType.Portal);
                await taskGetPortalProjects;

                var projects = taskGetPortalProjects.Result;

                if (projects.Count == 0)
                {
                    log.Info("No projects exist in the RiMAP geodatabase (feature service).");
                }
                else
                {
                    foreach (var p in projects)
                    {
                        rimapConfiguration.Projects.Add(p);
                    }
                }

                // getFSlayerID returns -1 for a name that is not found. A count of 0 from
                // GetFieldListRESTAsync, whatever error it swallowed, makes this method return
                // null.
                var overLayerID = getFSlayerID(Properties.Settings.Default.RiMAP_FeatureClass_Name_Overview, "match");
                var taskGetOverviewRESTFields = GetFieldListRESTAsync(overLayerID, Properties.Settings.Default.RiMAP_FeatureClass_Name_Overview);
                await taskGetOverviewRESTFields;

                // 0 stands for failure here because GetFieldListRESTAsync reports every error as
                // 0; a layer that truly had no fields would look the same.
                if (taskGetOverviewRESTFields.Result == 0) 
                {
                    log.Info("The number of overview fields could not be retrieved");
                    return null;
                }

                rimapConfiguration.OverviewFieldCount = taskGetOverviewRESTFields.Result;

                var trajLayerID = getFSlayerID(Properties.Settings.Default.RiMAP_FeatureClass_Name_Trajectory, "match");
                var taskGetTrajRESTFields = GetFieldListRESTAsync(trajLayerID, Properties.Settings.Default.RiMAP_FeatureClass_Name_Trajectory);
                await taskGetTrajRESTFields;

                if (taskGetTrajRESTFields.Result == 0)
                {
                    log.Info("The number of trajectory fields could not be retrieved");
                    return null;
                }

                rimapConfiguration.TrajectoryFieldCount = taskGetTrajRESTFields.Result;
            }
            catch (GeodatabaseFieldException)
            {
                // The field exception is replaced by a new instance with a fixed message, and the
                // original message and stack trace are not kept.
                log.Error("Error caught on Get Configuration Async. GeodatabaseFieldException thrown from");
                log.Error("Get Riegl Projects Asycn caught an GeodatabaseFieldException. There's an issue with the Portal items in the RiMAP folder.");
                throw new GeodatabaseFieldException(" From Get Riegl Projects Async - there's an issue with the items in the Portal");
            }
            catch (Exception ex)
            {
                log.Error("Error caught on Get Configuration Async: " + ex);
                // Other exceptions are rethrown unchanged after logging, so callers of the portal
                // path must handle them.
                throw;
            }

            log.Debug("__Get Portal Configuration Async__done");
            return rimapConfiguration;
        }

        /// <summary>
        /// Looks up a layer id in MainModule.FSlayers by name. Mode "match" needs an exact,
        /// case-sensitive name; any other mode takes the first layer whose name contains
        /// FSlayerName. It returns the first hit in list order, or -1 when nothing matches.
        /// </summary>
        internal static int getFSlayerID(string FSlayerName, string mode)
        {
            int result = -1;

            if(mode == "match")
            {
                foreach (var lyr in MainModule.FSlayers)
                {
                    if (lyr.name == FSlayerName)
                    {
                        result = lyr.id;
                        break;
                    }
                }
            }
            else 
            {
                foreach (var lyr in MainModule.FSlayers)
                {
                    if (lyr.name.Contains(FSlayerName))
                    {
                        result = lyr.id;
                        break;
                    }
                }
            }
            
            return result;
        }

  
        /// <summary>
        /// Opens the trajectory, overview and extent feature classes, the project table and three
        /// relationship classes by their configured names into MainModule fields. The work runs on
        /// the QueuedTask thread, as the ArcGIS Pro data API requires. A missing dataset throws,
        /// which is logged and returns false; handles opened before the failure keep their new
        /// values. GetRieglProjectsAsync(Local) reads these fields, so this method must succeed
        /// first.
        /// </summary>
        internal static async Task<bool> SetLocalFeatureClassesAsync(Geodatabase gdb)
        {
            var bSuccess = false;
            var log = MainModule.Log;
            log.Debug(".Set Local Feature Classes Async.");
            try
            {
                await QueuedTask.Run(() =>
                {
                    MainModule.LocalTrajectoryFC = gdb.OpenDataset<FeatureClass>(Properties.Settings.Default.RiMAP_FeatureClass_Name_Trajectory);
                    MainModule.LocalOverviewFC =
                        gdb.OpenDataset<FeatureClass>(Properties.Settings.Default.RiMAP_FeatureClass_Name_Overview);
                    MainModule.LocalExtentFC =
                        gdb.OpenDataset<FeatureClass>(Properties.Settings.Default.RiMAP_FeatureClass_Name_Extent);

                    MainModule.LocalProjectTbl = gdb.OpenDataset<Table>(Properties.Settings.Default.RiMAP_Table_Name_Project);

                    MainModule.LocalExtentProjectRC =
                        gdb.OpenDataset<RelationshipClass>(Properties.Settings.Default.RiMAP_RelationshipClass_Name_ProjectExtent);
                    MainModule.LocalOverviewProjectRC =
                        gdb.OpenDataset<RelationshipClass>(Properties.Settings.Default.RiMAP_RelationshipClass_Name_ProjectOverview);
                    MainModule.LocalTrajectoryProjectRC =
                        gdb.OpenDataset<RelationshipClass>(Properties.Settings.Default.RiMAP_RelationshipClass_Name_ProjectTrajectory);

                    // Set inside the lambda, so it becomes true only after every OpenDataset call
                    // has returned.
                    bSuccess = true;
                });
            }
            catch (Exception ex)
            {
                log.Error(ex);
                bSuccess = false;
            }
            log.Debug("_Set Local Feature Classes Async_done");
            return bSuccess;
        }

        /// <summary>
        /// Enumerates the feature class, table and relationship class definitions of a service
        /// geodatabase and logs those whose alias matches a configured name; it assigns nothing to
        /// MainModule. It returns true when the enumeration completes, and false after any
        /// exception, which is logged.
        /// </summary>
        internal static async Task<bool> SetPortalFeatureClassesAsync(Geodatabase gdb)
        {
            var log = MainModule.Log;
            log.Info(".Set Portal Feature Classes Async.");
            var bSuccess = false;
            try
            {
                await QueuedTask.Run(() =>
                {
                    var featClassDefs = gdb.GetDefinitions<FeatureClassDefinition>();

                    foreach (var fl in featClassDefs)
                    {
                        if (fl.GetAliasName() == Properties.Settings.Default.RiMAP_FeatureClass_Name_Trajectory)
                        {
                            log.Debug(
                                $"fl name matches alias name for {Properties.Settings.Default.RiMAP_FeatureClass_Name_Trajectory}");
                        }
                        if (fl.GetAliasName() == Properties.Settings.Default.RiMAP_FeatureClass_Name_Location)
                        {
                            log.Debug(
                                $"fl name matches alias name for {Properties.Settings.Default.RiMAP_FeatureClass_Name_Location}");
                        }
                        if (fl.GetAliasName() == Properties.Settings.Default.RiMAP_FeatureClass_Name_Overview)
                        {
                            log.Debug(
                                $"fl name matches alias name for {Properties.Settings.Default.RiMAP_FeatureClass_Name_Overview}");
                        }
                        if (fl.GetAliasName() == Properties.Settings.Default.RiMAP_FeatureClass_Name_Extent)
                        {
                            log.Debug(
                                $"fl name matches alias name for {Properties.Settings.Default.RiMAP_FeatureClass_Name_Extent}");
                        }

                    }
                    var tableDefs = gdb.GetDefinitions<TableDefinition>();
                    foreach (var tblDef in tableDefs)
                    {
                        if (tblDef.GetAliasName() == Properties.Settings.Default.RiMAP_Table_Name_Project)
                        {
                            log.Debug(
                                $"fl name matches alias name for {Properties.Settings.Default.RiMAP_Table_Name_Project}");
                            log.Debug("aaand tbDef alias name is: " + tblDef.GetAliasName() + " but also its name is: " + tblDef.GetName());
                        }
                    }

                    var relateClassDefs = gdb.GetDefinitions<RelationshipClassDefinition>();
                    foreach (var relClsDef in relateClassDefs)
                    {
                        if (relClsDef.GetName() == Properties.Settings.Default.RiMAP_RC_Name_ProjectExtent_Portal)
                            continue;
                        if (relClsDef.GetName() == Properties.Settings.Default.RiMAP_RC_Name_ProjectOverview_Portal)
                            continue;
                        if (relClsDef.GetName() == Properties.Settings.Default.RiMAP_RC_Name_ProjectTrajectory_Portal)
                            continue;
                    }

                    bSuccess = true;
                });
            }
            catch (Exception ex)
            {
                log.Error("Error caught on Set Portal Feature Classes Async: " + ex);
                bSuccess = false;
            }
            log.Debug("_Set Portal Feature Classes Async_");
            return bSuccess;
            
        }

        /// <summary>
        /// Opens the geodatabase at gdbPath and returns a pair: the overview row count and the
        /// trajectory row count. Any failure, including a missing geodatabase or dataset, yields
        /// (0, 0) or whatever counts were read before the failure. This method owns the Geodatabase
        /// it opened: the finally block disposes it along with both feature classes.
        /// </summary>
        internal static async Task<Tuple<long, long>> GetWspInfoCounts(string gdbPath)
        {
            //returns number of projects and trajectories in the GDB

            var log = MainModule.Log;
            log.Info(".Get Workspace Info Counts.");

            long projectCount = 0;
            long trajCount = 0;

            FeatureClass Trajectoryfc = null;
            FeatureClass Overviewfc = null;

            Geodatabase gdb = null;

            try
            {
                var taskGetGeodatabase = GeodataLibrary.GetGeodatabaseAsync(gdbPath, log);

                await taskGetGeodatabase;

                if (taskGetGeodatabase.Result == null)
                {
                    log.Info("No database exists in workspace.");
                    // A missing geodatabase gives (0, 0) rather than an exception, so callers
                    // cannot tell it apart from an empty geodatabase.
                    return new Tuple<long, long>(projectCount, trajCount); ;
                }
                gdb = taskGetGeodatabase.Result;

                await QueuedTask.Run(() =>
                {
                    Overviewfc = gdb.OpenDataset<FeatureClass>(Properties.Settings.Default.RiMAP_FeatureClass_Name_Overview);
                    Trajectoryfc = gdb.OpenDataset<FeatureClass>(Properties.Settings.Default.RiMAP_FeatureClass_Name_Trajectory);

                    projectCount = Overviewfc.GetCount();
                    trajCount = Trajectoryfc.GetCount();
                    log.Info($"  Info Number of projects: {projectCount} Number of Trajectories: {trajCount}");
                });
                return new Tuple<long, long>(projectCount, trajCount);
            }
            catch
            {
                return new Tuple<long, long>(projectCount, trajCount);
            }
            finally
            {
                // This finally block also runs after the early return and on the catch path; the
                // ?. guards cover datasets that were never opened.
                Trajectoryfc?.Dispose();
                Overviewfc?.Dispose();

                gdb?.Dispose();
            }
        }

        /// <summary>
        /// Lists projects from either the local project table or the portal feature service,
        /// numbering them 1, 2, 3 and so on in read order in Id. Local mode reads
        /// MainModule.LocalProjectTbl and LocalTrajectoryFC, so SetLocalFeatureClassesAsync must
        /// have succeeded first. Portal mode posts to the stored feature service URL with a token
        /// and layer ids from MainModule.FSlayers. Each project gets its trajectory count from a
        /// separate count query. Errors are logged and rethrown.
        /// </summary>
        internal static async Task<ObservableCollection<WelnenexProject>> GetRieglProjectsAsync(ConfigurationType configurationType)
        {
            var log = MainModule.Log;
            log.Info(".Get Riegl Projects Async. config type: " + configurationType);
            
            var projects = new ObservableCollection<WelnenexProject>();

            long fcTrajectoryCount = 0;
            long fcOverviewCount = 0;
            long fcExtentCount = 0;

            long rpdProjTableCount = 0;

            try
            {
                var id = 1;
                if (configurationType == ConfigurationType.Local)
                {
                    await QueuedTask.Run(() =>
                    {
                    log.Debug("@test LOCAL config ");

                    var theName = MainModule.LocalTrajectoryFC.GetName();
                    fcTrajectoryCount = MainModule.LocalTrajectoryFC.GetCount();

                    theName = MainModule.LocalOverviewFC.GetName();
                    fcOverviewCount = MainModule.LocalOverviewFC.GetCount();

                    theName = MainModule.LocalExtentFC.GetName();
                    fcExtentCount = MainModule.LocalExtentFC.GetCount();

                    theName = MainModule.LocalProjectTbl.GetName();
                    rpdProjTableCount = MainModule.LocalProjectTbl.GetCount();

                    // Search(null, false) reads every row. Recycling is off, so each Current is a
                    // new row object, which the using block disposes after its values are copied
                    // out.
                    using (var projCursor = MainModule.LocalProjectTbl.Search(null, false))
                    {
                        while (projCursor.MoveNext())
                        {
                            // The project is added only after every field has been read, so a
                            // failing row aborts the whole load rather than adding a partial
                            // project.
                            var project = new WelnenexProject();
                            using (var record = projCursor.Current)
                            {
                                var projGlobalId = record.GetGlobalID();
                                var objectId = record.GetObjectID();
                                var projName = record["ProjectName"].ToString();
                                log.Debug("     in row cursor: Project Name = " + projName);
                                var projType = record["ProjectType"].ToString();
                                var rppLastModDateString = record["RppLastModifiedDate"].ToString();
                                // RppLastModifiedDate must hold a date: a direct cast of any other
                                // value throws, and the exception propagates out of the queued
                                // task to the catch below.
                                var rppLastModDate = (DateTime)record["RppLastModifiedDate"];
                                var numProcScanData = Convert.ToInt32(record["NumProcessedScanData"]);

                                //trajectory table count
                                var queryFilter = new QueryFilter
                                {
                                    WhereClause = "ProjectId = '{" + projGlobalId + "}'"
                                };
                                // The where clause wraps the GlobalID's string form in braces,
                                // giving ProjectId = '{…}'.
                                var projTrajCount = (int)MainModule.LocalTrajectoryFC.GetCount(queryFilter);

                                // When no trajectory matched but the project reports processed
                                // scan data, the count is tried again. Guid.ToString yields
                                // lower-case hex, so the retry uses the same id in upper case,
                                // with the field name written in lower case, and its count
                                // replaces the zero.
                                if (projTrajCount == 0 && numProcScanData > 0)
                                {
                                    var id1 = projGlobalId.ToString();
                                    id1 = id1.ToUpper();
                                    Guid.Parse(id1);


                                    queryFilter = new QueryFilter
                                    {
                                        WhereClause = "projectid = '{"+id1+"}'"
                                    };
                                    projTrajCount = (int)MainModule.LocalTrajectoryFC.GetCount(queryFilter);
                                }

                                // id starts at 1 and increases by one per project added, so Id
                                // reflects read order, not ObjectId.
                                project.Id = id;
                                project.ObjectId = objectId;
                                project.ProjectId = projGlobalId;
                                project.ProjectName = projName;
                                project.ProjectType = projType;
                                project.RppLastModifiedDateTime = rppLastModDateString;
                                project.TrajectoryCount = projTrajCount;
                                log.Debug($" LOCAL       !!!!!! Trajectory count has just been set to: {project.TrajectoryCount}");
                                projects.Add(project);
                                id++;
                            }
                        }
                    }
                    });
                }
                else
                {
                    log.Debug("@test PORTAL config with REST ");
                    //portal query
                    var ActivePortal = MainModule.SelectedPortal;

                    var destToken = string.Empty;
                    var user = string.Empty;

                    await QueuedTask.Run(() =>
                    {
                        destToken = ActivePortal.GetToken();
                        user = ActivePortal.GetSignOnUsername();
                    });
                    
                    // Portal date attributes arrive as milliseconds since the Unix epoch, and this
                    // UTC base turns them into DateTime values further down.
                    DateTime Epoch1970 = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);

                    // id in the JSON results is ascending numbers starting with zero.
                    int numRows = 0;
                    // Every portal query goes to the service-level /query endpoint, with layerDefs
                    // choosing which layers and where clauses apply.
                    var requestUrlRest = Properties.Settings.Default.RiMAP_FeatureService_Url + "/query";

                    // All four ids come from MainModule.FSlayers by exact name; a missing layer
                    // gives -1, which is sent unchanged inside the layer definitions.
                    var trajLayerID = getFSlayerID(Properties.Settings.Default.RiMAP_FeatureClass_Name_Trajectory, "match");
                    var overLayerID = getFSlayerID(Properties.Settings.Default.RiMAP_FeatureClass_Name_Overview, "match");
                    var exteLayerID = getFSlayerID(Properties.Settings.Default.RiMAP_FeatureClass_Name_Extent, "match");
                    var projTableID = getFSlayerID(Properties.Settings.Default.RiMAP_Table_Name_Project, "match");

                    // returnCountOnly asks for row counts only, so the response's "layers" array
                    // holds id and count pairs, which are read below.
                    var parameters = new List<KeyValuePair<string, string>>
                                    {
                                        new KeyValuePair<string, string>("f","json"),
                                        new KeyValuePair<string, string>("returnCountOnly","true"),
                                        new KeyValuePair<string, string>("layerDefs", "{\"" +trajLayerID.ToString()+ "\":\"1=1\",\"" + overLayerID.ToString() + "\":\"1=1\",\"" +exteLayerID.ToString()+"\":\"1=1\",\"" + exteLayerID.ToString() + "\":\"1=1\"}"),
                                        new KeyValuePair<string, string>("token",destToken)
                                    };
                    HttpContent requestContent = new FormUrlEncodedContent(parameters);
                    // The body is parsed as JSON whatever the HTTP status; a reply with no
                    // "layers" array leads to the NullReferenceException path below.
                    var httpResponse = await MainModule.HttpClient.PostAsync(requestUrlRest, requestContent);
                    var jsonString = httpResponse.Content.ReadAsStringAsync().Result;
                    var jsonLayersResponse = JObject.Parse(jsonString);
                    var jsonLayers = (JArray)jsonLayersResponse.SelectToken("layers");
                    
                    try
                    {
                        // If the response has no "layers" array, jsonLayers is null and this
                        // foreach throws NullReferenceException, which is turned into an
                        // OperationCanceledException with a no-layers message.
                        foreach (var l in jsonLayers)
                        {
                            numRows += 1;
                            // Entries are matched by id, so their order in the response does not
                            // matter, and counts for ids other than the three compared are
                            // ignored.
                            var numLayerCount = (int)l.SelectToken("count");
                            var layerID = (int)l.SelectToken("id");
                            if(layerID == trajLayerID)
                                fcTrajectoryCount = numLayerCount;
                            if (layerID == overLayerID)
                                fcOverviewCount = numLayerCount;
                            if (layerID == exteLayerID)
                                fcExtentCount = numLayerCount;
                        }
                    }
                    catch (NullReferenceException)
                    {
                            log.Error("No layers found in Feature Service query");
                            throw new OperationCanceledException("No layers found in feature service.");
                    }

                    //request parameter to return count of projects
                    var requestParams_projCount = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
                                    {
                                        new KeyValuePair<string, string>("f","json"),
                                        new KeyValuePair<string, string>("layerDefs", "{\"" +projTableID.ToString()+ "\":\"1=1\"}"),
                                        new KeyValuePair<string, string>("token",destToken)
                                    });
                    // This request has no returnCountOnly, so it returns the full features of the
                    // project table. The first layer in the response is taken as that table, and
                    // its feature count becomes rpdProjTableCount.
                    var projHttpResponse = await MainModule.HttpClient.PostAsync(requestUrlRest, requestParams_projCount);
                    var jProjResponse = JObject.Parse(projHttpResponse.Content.ReadAsStringAsync().Result);
                    var jProjFeatures = (JArray)((JObject)jProjResponse.SelectToken("layers")[0]).SelectToken("features");
                    rpdProjTableCount = jProjFeatures.Count();

                    log.Debug("jTables count: " + rpdProjTableCount.ToString());

                    foreach (var feature in jProjFeatures)
                    {
                        var attributes = (JObject)((JObject)feature).SelectToken("attributes");
                        var project = new WelnenexProject();

                        // Attribute names differ by platform. The Enterprise branch reads
                        // lower-case names and the other branch mixed-case names, and each falls
                        // back to the other spelling for the two visibility flags.
                        if (MainModule.PortalType == "Enterprise")
                        {
                            log.Info("in Get Riegl Projects - Enterprise & Database Platform: " + MainModule.DatabasePlatform);

                            var projName = (string)attributes.SelectToken("projectname");
                            log.Debug(projName ?? "");
                            // globalid must convert to a Guid and objectid to a long; a missing or
                            // malformed value throws and aborts the whole load.
                            var projGlobalId = (Guid)attributes.SelectToken("globalid");
                            var objectId = (long)attributes.SelectToken("objectid");
                            log.Debug($"{objectId}");
                            var projType = (string)attributes.SelectToken("projecttype");
                            log.Debug(projType ?? "");
                            // Milliseconds are divided by 1000 and rounded to whole seconds before
                            // being added to the epoch, so 2,400 ms becomes 2 s. The UTC result is
                            // turned into text with the current culture's DateTime formatting.
                            double rpdLastModTimeStamp = Math.Round((double)attributes.SelectToken("rpplastmodifieddate") / 1000);
                            log.Debug($"{rpdLastModTimeStamp}");
                            var UTCformattedDate = Epoch1970.AddSeconds(rpdLastModTimeStamp);
                            log.Debug($"{UTCformattedDate}");
                            var rppLastModDateString = UTCformattedDate.ToString();
                            log.Debug(rppLastModDateString ?? "");
                            int numProcScanData = (int)attributes.SelectToken("numprocessedscandata");
                            log.Debug($"{numProcScanData}");

                            int visibleInDashboard;
                            try
                            {
                                // Converting a missing JToken to int throws ArgumentNullException,
                                // and that exception triggers the fallback to the other spelling.
                                // If neither name exists, the second conversion throws as well and
                                // the load fails.
                                visibleInDashboard = (int)attributes.SelectToken("visibleindashboard");
                            }
                            catch (ArgumentNullException)
                            {
                                visibleInDashboard = (int)attributes.SelectToken("VisibleInDashboard");
                            }
                            log.Debug($"{visibleInDashboard}");


                            int visibleInSearcher;
                            try
                            {
                                visibleInSearcher = (int)attributes.SelectToken("visibleinsearcher");
                            }
                            catch (ArgumentNullException)
                            {
                                visibleInSearcher = (int)attributes.SelectToken("VisibleInSearcher");
                            }

                            project.Id = id;
                            project.ObjectId = objectId;
                            project.ProjectId = projGlobalId;
                            project.ProjectName = projName;
                            project.ProjectType = projType;
                            project.RppLastModifiedDateTime = rppLastModDateString;
                            project.AvInProjectsDash = visibleInDashboard;
                            project.AvInSearcher = visibleInSearcher;

                            // The Enterprise query compares the lower-case field projectid against
                            // the upper-case GUID in braces. The other branch compares ProjectId
                            // against the plain lower-case GUID, so the two platforms expect
                            // different id formats in the trajectory layer.
                            var pid = "{" + projGlobalId.ToString().ToUpper() + "}";
                            var requestParams = new List<KeyValuePair<string, string>>
                            {
                                new KeyValuePair<string, string>("f","json"),
                                new KeyValuePair<string, string>("returnCountOnly","true"),
                                new KeyValuePair<string, string>("layerDefs", " " +trajLayerID.ToString()+ ":projectid='" +pid +"'"),
                                new KeyValuePair<string, string>("token",destToken)
                            };

                            HttpContent prequestContent = new FormUrlEncodedContent(requestParams);
                            var phttpResponse = await MainModule.HttpClient.PostAsync(requestUrlRest, prequestContent);
                            var presponse = phttpResponse.Content.ReadAsStringAsync().Result;
                            var jResponse = JObject.Parse(presponse);
                            var jLayers = (JArray)jResponse.SelectToken("layers");
                            // layerDefs names a single layer, so only the first entry of the
                            // response's "layers" array is read, and its count is this project's
                            // trajectory count.
                            var ptcntResult = (JObject)jLayers[0];
                            int projectTrajCount = (int)ptcntResult.SelectToken("count");
                            project.TrajectoryCount = projectTrajCount;
                            log.Debug($" PORTAL       !!!!!! Trajectory count has just been set to: {project.TrajectoryCount}");
                            projects.Add(project);
                            id++;
                        }
                        else
                        {
                            log.Info("in Get Riegl Projects - AGOL & Database Platform: " + MainModule.DatabasePlatform);
                            string projName;
                            // JObject lookups are case-sensitive, so a missing mixed-case
                            // ProjectName means the features use the other platform's names. The
                            // OperationCanceledException thrown here is recognised by its message
                            // in the outer catch and rethrown with a clearer one.
                            if(attributes.TryGetValue("ProjectName", out var value))
                            {
                                projName = (string)value;
                            }
                            else
                            {
                                throw new OperationCanceledException("incorrect data platform.");
                            }
                            
                            // The remaining attributes are read under these exact mixed-case
                            // names, and SelectToken matches them case-sensitively.
                            var projGlobalId = (Guid)attributes.SelectToken("GlobalID");
                            var objectId = (long)attributes.SelectToken("OBJECTID");
                            var projType = (string)attributes.SelectToken("ProjectType");
                            double rpdLastModTimeStamp = Math.Round((double)attributes.SelectToken("RppLastModifiedDate") / 1000);
                            var UTCformattedDate = Epoch1970.AddSeconds(rpdLastModTimeStamp);
                            var rppLastModDateString = UTCformattedDate.ToString();
                            int numProcScanData = (int)attributes.SelectToken("NumProcessedScanData");

                            int visibleInDashboard;
                            try
                            {
                                log.Debug("VisibleInDashboard used");
                                visibleInDashboard = (int)attributes.SelectToken("VisibleInDashboard");
                            }
                            catch (ArgumentNullException)
                            {
                                log.Debug("visibleindashboard used");
                                visibleInDashboard = (int)attributes.SelectToken("visibleindashboard");
                            }


                            int visibleInSearcher;
                            try
                            {
                                log.Debug("VisibleInSearcher used");
                                visibleInSearcher = (int)attributes.SelectToken("VisibleInSearcher");
                            }
                            catch (ArgumentNullException)
                            {
                                log.Debug("visibleinsearcher used");
                                visibleInSearcher = (int)attributes.SelectToken("visibleinsearcher");
                            }

                            project.Id = id;
                            project.ObjectId = objectId;
                            project.ProjectId = projGlobalId;
                            project.ProjectName = projName;
                            project.ProjectType = projType;
                            project.RppLastModifiedDateTime = rppLastModDateString;
                            project.AvInProjectsDash = visibleInDashboard;
                            project.AvInSearcher = visibleInSearcher;

                            var requestParams = new List<KeyValuePair<string, string>>
                            {
                                new KeyValuePair<string, string>("f","json"),
                                new KeyValuePair<string, string>("returnCountOnly","true"),
                                new KeyValuePair<string, string>("layerDefs", " " +trajLayerID.ToString()+ ":ProjectId='" +projGlobalId.ToString() +"'"),
                                new KeyValuePair<string, string>("token",destToken)
                            };

                            var prequestContent = new FormUrlEncodedContent(requestParams);
                            var httpResponse2 = await MainModule.HttpClient.PostAsync(requestUrlRest, prequestContent);
                            var response2 = httpResponse2.Content.ReadAsStringAsync().Result;
                            var jLayersResponse2 = JObject.Parse(response2);
                            var jLayers2 = (JArray)jLayersResponse2.SelectToken("layers");
                            var cntResult2 = (JObject)jLayers2[0];
                            int projectTrajCount = (int)cntResult2.SelectToken("count");
                            project.TrajectoryCount = projectTrajCount;
                            log.Debug($" PORTAL       !!!!!! Trajectory count has just been set to: {project.TrajectoryCount}");
                            projects.Add(project);
                            id++;
                        }
                    }
                }
                log.Debug($"Feature count. Trajectories: {fcTrajectoryCount} Overview: {fcOverviewCount} Extent: {fcExtentCount}");
            }
            catch (ArgumentNullException ex)
            {
                // Logged with a message about missing feature classes and rethrown unchanged.
                log.Error("Null ref: there are no feature classes with the correct name in the gdb:: " + ex);
                throw;
            }
            catch (GeodatabaseFieldException)
            {
                log.Error("Get Riegl Projects Async caught an GeodatabaseFieldException. There's an issue with the Portal items in the RiMAP folder.");
                throw new GeodatabaseFieldException(" From Get Riegl Projects Async - there's an issue with the items in the Portal");
            }
            catch (Exception ex)
            {
                log.Warn("Error caught on Get Riegl Projects Async: " + ex);
                // This check compares the exact text thrown in the portal branch, so any change to
                // that message must be mirrored here.
                if (ex.Message == "incorrect data platform.")
                {
                    throw new OperationCanceledException("The portal folder contains data from a different data platform.");
                }
                throw;
            }
            log.Info("_Get Riegl Projects Async_done");
            return projects;
        }

        /// <summary>
        /// Returns the field definitions of one feature class, or null on any failure. In Portal
        /// mode the class is located by alias among the geodatabase's feature class definitions; in
        /// Local mode fcName is used as the dataset name. Errors are logged rather than thrown, so
        /// callers must treat null as failure, as GetLocalConfigurationAsync does.
        /// </summary>
        internal static async Task<IReadOnlyList<Field>> GetFieldListAsync(ConfigurationType configurationType, Geodatabase gdb, string fcName)
        {
            var log = MainModule.Log;
            log.Info($".Get Field List Async. in {configurationType}, {fcName}");

            IReadOnlyList<Field> fieldList = null;

            try
            {
                await QueuedTask.Run(() =>
                {
                    FeatureClass fc = null;
                    try
                    {
                        var fcLayerName = string.Empty;
                        if (configurationType == ConfigurationType.Portal)
                        {
                            // The loop does not stop at a match, so when several definitions share
                            // the alias, the last one wins.
                            foreach (var fl in gdb.GetDefinitions<FeatureClassDefinition>())
                            {
                                if (fl.GetAliasName() == fcName)
                                {
                                    fcLayerName = fl.GetName();
                                }
                            }
                        }
                        else
                        {
                            fcLayerName = fcName;
                        }
                        fc = gdb.OpenDataset<FeatureClass>(fcLayerName);
                        // The field list is kept in the outer variable, and the feature class is
                        // then disposed in the finally block below.
                        fieldList = fc.GetDefinition().GetFields();
                    }
                    catch (Exception ex)
                    {
                        // The inner catch logs the error and leaves fieldList null, so the outer
                        // catch is reached only by failures of QueuedTask.Run itself.
                        log.Error("Error caught on Get Field List Async inner try: " + ex);
                    }
                    finally
                    {
                        if (fc != null)
                        {
                            log.Info("fc is not null so fc is Disposed");
                            fc.Dispose();
                        }
                        
                    }
                });
            }
            catch (Exception ex)
            {
                log.Error("Error caught on Get Field List Async: " + ex);
            }

            return fieldList;
        }

        /// <summary>
        /// Posts f=json with a token to the feature service URL followed by /layerID, e.g. /3 for
        /// layer 3, and returns the number of entries in the response's "fields" array. Failures
        /// caught here, including a response with no "fields" array, are logged and leave the count
        /// at 0.
        /// </summary>
        internal static async Task<int> GetFieldListRESTAsync(int layerID, string fcName)
        {
            var log = MainModule.Log;
            log.Info($".Get Field List REST Async. layerID: {layerID}");
            int thisFieldCnt = 0;
            try
            {
                await QueuedTask.Run(async () =>
                {
                    var ActivePortal = MainModule.SelectedPortal;

                    var destToken = ActivePortal.GetToken();
                    var user = ActivePortal.GetSignOnUsername();

                    var requestUrlRest = Properties.Settings.Default.RiMAP_FeatureService_Url + $"/{layerID}";
                    
                    HttpContent requestContent = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("f","json"),
                        new KeyValuePair<string, string>("token",destToken)
                    });
                
                    var httpResponse = MainModule.HttpClient.PostAsync(requestUrlRest, requestContent);
                    await httpResponse;
                    var jTables = JObject.Parse(httpResponse.Result.Content.ReadAsStringAsync().Result);
                    var jFields = (JArray)jTables.SelectToken("fields");
                    thisFieldCnt = jFields.Count();
                });
            }
            catch (Exception ex)
            {
                log.Error("Error caught on Get Field List REST Async: " + ex);
            }
            return thisFieldCnt;
        }
        /// <summary>
        /// Queries every trajectory row, without geometry, from the feature service and pairs each
        /// distinct SerialNum with a color from ColorPalettes.Palette3, returned as dictionaries
        /// with the keys "key" and "color". Colors cycle through indexes 0 to 11, so the thirteenth
        /// serial reuses the first color. Errors are logged, and the list built so far, possibly
        /// empty, is returned.
        /// </summary>
        internal static async Task<List<Dictionary<string, string>>> CreateSerialNumColorList(CancelableProgressor cp)
        {
            List<Dictionary<string, string>> TheFinalList = new List<Dictionary<string, string>>();
            List<string> serialNumList = new List<string>();

            try
            {
                // Advances the progressor by one step before any work begins, once per call.
                cp.Value += 1;

                var ActivePortal = MainModule.SelectedPortal;

                var destToken = string.Empty;
                var user = string.Empty;

                await QueuedTask.Run(() =>
                {
                    destToken = ActivePortal.GetToken();
                    user = ActivePortal.GetSignOnUsername();
                }, cp);
                var requestUrlRest = Properties.Settings.Default.RiMAP_FeatureService_Url + "/query";
                var trajLayerID = getFSlayerID(Properties.Settings.Default.RiMAP_FeatureClass_Name_Trajectory, "match");

                var requestParams = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("f","json"),
                    new KeyValuePair<string, string>("returnGeometry","false"),
                    new KeyValuePair<string, string>("layerDefs", " " +trajLayerID.ToString()+ ":1=1"),
                    new KeyValuePair<string, string>("token",destToken)
                };

                HttpContent requestContent = new FormUrlEncodedContent(requestParams);
                var httpResponse = await MainModule.HttpClient.PostAsync(requestUrlRest, requestContent);
                var response = await httpResponse.Content.ReadAsStringAsync();
                var jLayersResponse = JObject.Parse(response);
                var jLayers = (JArray)jLayersResponse.SelectToken("layers");
                // layerDefs names only the trajectory layer, so the first element of "layers"
                // holds its feature set.
                var featureSet = (JObject)jLayers[0];
                var jFeatures = (JArray)featureSet.SelectToken("features");
                foreach (var feature in jFeatures)
                {
                    var attributes = (JObject)((JObject)feature).SelectToken("attributes");
                    // The mixed-case attribute is tried first, and the lower-case name is used
                    // when that value is null or empty, which covers both attribute spellings.
                    var sn =(string)attributes.SelectToken("SerialNum");
                    if (string.IsNullOrEmpty(sn))
                    {
                        sn = (string)attributes.SelectToken("serialnum");
                    }
                    // A plain list with Contains keeps first-seen order, so the palette index each
                    // serial receives depends on the order in which the service returns rows.
                    if(!serialNumList.Contains(sn))
                        serialNumList.Add(sn);
                }

                var i = 0;         
                foreach (var item in serialNumList)
                {
                    Dictionary<string, string> TheDict = new Dictionary<string, string>();
                    TheDict.Add("key", item);
                    // Palette3 must hold at least twelve entries, since indexes up to 11 are read;
                    // after index 11 the next key gets index 0.
                    TheDict.Add("color", ColorPalettes.Palette3[i]);
                    TheFinalList.Add(TheDict);

                    if (i < 11)
                        i = i + 1;
                    else
                        i = 0;
                }
            }
            catch (Exception ex)
            {
                var log = MainModule.Log;
                log.Error("There was an error while CreateSerialNumColorList: " + ex);
            }

            return TheFinalList;

        }
        /// <summary>
        /// Builds the same project color list as CreateProjectTrajColorList, but reads ProjectName
        /// from the given feature class through a cursor rather than from the REST endpoint, with
        /// the whole loop running inside the queued task. Braces are removed from each key, so
        /// "{ABC}" becomes "ABC". Colors come from ColorPalettes.Palette2, cycling through indexes
        /// 0 to 11. Errors are logged and the list built so far is returned.
        /// </summary>
        internal static async Task<List<Dictionary<string, string>>> CreateProjectTrajColorListWithAPI(FeatureClass trajDestination, CancelableProgressor cp)
        {
            List<Dictionary<string, string>> TheFinalList = new List<Dictionary<string, string>>();
            List<string> projectNameList = new List<string>();
            try
            {
                cp.Value += 1;
                await QueuedTask.Run(() =>
                {
                    using (RowCursor rowCursor = trajDestination.Search())
                    {
                        while (rowCursor.MoveNext())
                        {
                            using (Row record = rowCursor.Current)
                            {
                                string projectName = record["ProjectName"].ToString();
                                if (!projectNameList.Contains(projectName))
                                    projectNameList.Add(projectName);
                            }
                        }
                    }
                    var i = 0;
                    foreach (var item in projectNameList)
                    {
                        Dictionary<string, string> TheDict = new Dictionary<string, string>();
                        // Braces are removed only from the key, after duplicates have been
                        // filtered, so "{A}" and "A" produce two entries with the same key text.
                        TheDict.Add("key", (item).Replace("{", "").Replace("}", ""));
                        TheDict.Add("color", ColorPalettes.Palette2[i]);
                        TheFinalList.Add(TheDict);

                        if (i < 11)
                            i = i + 1;
                        else
                            i = 0;
                    }
                }, cp);
            }
            catch (Exception ex)
            {
                var log = MainModule.Log;
                log.Error("There was an error CreateProjectTrajColorList: " + ex.ToString());
            }
            return TheFinalList;
        }

        /// <summary>
        /// REST version: fetches every trajectory row without geometry, collects distinct
        /// ProjectName values (falling back to the lower-case attribute), removes braces, and
        /// assigns ColorPalettes.Palette2 colors cycling through indexes 0 to 11, so Palette2 needs
        /// at least twelve entries. Failures are logged and the list built so far is returned.
        /// </summary>
        internal static async Task<List<Dictionary<string, string>>> CreateProjectTrajColorList(CancelableProgressor cp)
        {
            List<Dictionary<string, string>> TheFinalList = new List<Dictionary<string, string>>();
            List<string> projectNameList = new List<string>();
            try
            {
                cp.Value += 1;

                var ActivePortal = MainModule.SelectedPortal;

                var destToken = string.Empty;
                var user = string.Empty;

                await QueuedTask.Run(() =>
                {
                    destToken = ActivePortal.GetToken();
                    user = ActivePortal.GetSignOnUsername();
                });
                var requestUrlRest = Properties.Settings.Default.RiMAP_FeatureService_Url + "/query";
                var trajLayerID = getFSlayerID(Properties.Settings.Default.RiMAP_FeatureClass_Name_Trajectory, "match");

                var requestParams = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("f","json"),
                    new KeyValuePair<string, string>("returnGeometry","false"),
                    new KeyValuePair<string, string>("layerDefs", " " +trajLayerID.ToString()+ ":1=1"),
                    new KeyValuePair<string, string>("token",destToken)
                };

                HttpContent requestContent = new FormUrlEncodedContent(requestParams);
                var httpResponse = await MainModule.HttpClient.PostAsync(requestUrlRest, requestContent);
                var response = await httpResponse.Content.ReadAsStringAsync();
                var jLayersResponse = JObject.Parse(response);
                var jLayers = (JArray)jLayersResponse.SelectToken("layers");
                var featureSet = (JObject)jLayers[0];
                var jFeatures = (JArray)featureSet.SelectToken("features");
                foreach (var feature in jFeatures)
                {
                    var attributes = (JObject)((JObject)feature).SelectToken("attributes");
                    var pName = (string)attributes.SelectToken("ProjectName");
                    if(String.IsNullOrEmpty(pName))
                    {
                        pName = (string)attributes.SelectToken("projectname");
                    }
                    if (!projectNameList.Contains(pName))
                    {
                        projectNameList.Add(pName);
                    }
                }

                var i = 0;
                foreach (var item in projectNameList)
                {
                    Dictionary<string, string> TheDict = new Dictionary<string, string>();
                    TheDict.Add("key", (item).Replace("{", "").Replace("}", ""));
                    TheDict.Add("color", ColorPalettes.Palette2[i]);
                    TheFinalList.Add(TheDict);

                    if (i < 11)
                        i = i + 1;
                    else
                        i = 0;
                }
            }
            catch (Exception ex)
            {
                var log = MainModule.Log;
                log.Error("There was an error CreateProjectTrajColorList: " + ex);
            }

            return TheFinalList;

        }

        /// <summary>
        /// Returns the response body of a GET, or null when HttpWebGetRequest failed. That helper
        /// swallows exceptions, and GetResponse throws for HTTP error statuses, so an error status
        /// also yields null rather than a body.
        /// </summary>
        public static string DoGetRequest(string url)
        {
            var webResponse = HttpWebGetRequest(url, "");
            return webResponse == null ? null : DeserializeResponse(webResponse.GetResponseStream());
        }

        /// <summary>
        /// Posts data form-encoded and decodes the reply as UTF-8 regardless of any charset the
        /// server declares. WebClient exceptions, including those for HTTP error statuses,
        /// propagate to the caller.
        /// </summary>
        public static string DoPostRequest(string url, NameValueCollection data)
        {
            WebClient webClient = new WebClient();
            byte[] response = webClient.UploadValues(url, data);
            return Encoding.UTF8.GetString(response);
        }

        /// <summary>
        /// Reads the whole stream as text. Disposing the reader also closes the stream, so the
        /// stream cannot be read again afterwards.
        /// </summary>
        internal static string DeserializeResponse(Stream stream)
        {
            string responsefromServer = string.Empty;

            using (StreamReader reader = new StreamReader(stream))
            {
                responsefromServer = reader.ReadToEnd();
            }
            return responsefromServer;
        }
        /// <summary>
        /// Sends a GET, setting Referer only when referer is non-empty, and returns the response,
        /// or null on any exception. The caller owns the returned response and its stream.
        /// </summary>
        public static HttpWebResponse HttpWebGetRequest(string url, string referer)
        {
            // url must use http or https, because WebRequest.Create returns a different request
            // type for other schemes and this cast, which sits outside the try, would throw.
            HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create(url);
            webReq.Method = "GET";
            if (referer != string.Empty)
            {
                webReq.Referer = referer;
            }
            try
            {
                return (HttpWebResponse)webReq.GetResponse();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Brings the project map with the given URI into view. It does nothing when the active
        /// view already shows that map, activates an existing pane that shows it, or otherwise
        /// opens a new map pane. A URI that matches no map item in the project does nothing.
        /// Because it is async void it cannot be awaited, so every exception is caught here and
        /// shown in a message box.
        /// </summary>
        internal static async void OpenAndActivateMap(string url)
        {
            try
            {
                // test if the map is already open (FindFrame does not work for MapViews)
                if (MapView.Active?.Map?.URI != url)
                {
                    // test if the map is in the project
                    var map = default(Map);
                    await QueuedTask.Run(() =>
                    {
                        // The project item is matched by Path against the URI, the same value that
                        // is compared with Map.URI above.
                        var item = Project.Current.GetItems<MapProjectItem>()
                                        .FirstOrDefault(i => i.Path == url);
                        if (item != null) map = item.GetMap();
                    });
                    if (map != null)
                    {
                        // see if the map view already exists
                        foreach (var mapPane in FrameworkApplication.Panes.OfType<IMapPane>())
                        {
                            if (mapPane.MapView?.Map?.URI != null && mapPane.MapView.Map.URI == url)
                            {
                                // Only panes that derive from Pane can be activated; a matching
                                // map pane of any other kind ends the method without activating
                                // anything.
                                if (mapPane is Pane pane) pane.Activate();
                                return;
                            }
                        }
                        // create a new MapView / Pane
                        await FrameworkApplication.Panes.CreateMapPaneAsync(map);
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Error in OpenAndActivateMap: " + e.Message);
            }
        }

        /// <summary>
        /// Returns the enum member name of the current license level. Unlike every other member
        /// here it is an instance method, so it needs an instance of this class.
        /// </summary>
        internal string CheckProLicenses()
        {
            var myLicenseLevel = ArcGIS.Core.Licensing.LicenseInformation.Level;
            return Enum.GetName(typeof(ArcGIS.Core.Licensing.LicenseLevels), myLicenseLevel);
        }
        /// <summary>
        /// Because of the as cast, this returns null when the id does not resolve to a wrapper that
        /// implements ICommand, so callers must check for null before using it.
        /// </summary>
        internal static System.Windows.Input.ICommand GetICommand(string commandId)
        {
            return FrameworkApplication.GetPlugInWrapper(commandId, true) as ICommand;
        }
        /// <summary>
        /// Builds a string of ten uppercase letters. Random.Next treats its upper bound as
        /// exclusive, so 'A' + 26 gives character codes from 'A' through 'Z'.
        /// </summary>
        public static string GenerateRandomString()
        {
            var builder = new StringBuilder(10);
            var randomGenerator = new Random();

            char offset = 'A';
            const int lettersOffset = 26; // A...Z

            for (var i = 0; i < 10; i++)
            {
                var randomChar = (char)randomGenerator.Next(offset, offset + lettersOffset);
                builder.Append(randomChar);
            }

            return builder.ToString();
        }
 
        /// <summary>
        /// Posts f=pjson with a token to the portal's sharing/content/items/{itemId}/data URL. It
        /// returns the body text when the status is 200 with content, and otherwise an empty
        /// string. Exceptions are logged with their message only and also produce an empty string.
        /// The token is fetched on the QueuedTask thread, with cp passed as the progressor.
        /// </summary>
        private static async Task<string> UpdateItemData(ArcGISPortal portal, string user, string itemId, CancelableProgressor cp, ILog log)
        {
            string response = string.Empty;
            try
            {
                EsriHttpClient myClient = new EsriHttpClient();
                var requestUrl = $"{portal.PortalUri}/sharing/content/items/" + itemId + "/data";
                var token = string.Empty;
                await QueuedTask.Run(() =>
                {
                    token = portal.GetToken();
                }, cp);


                HttpContent requestContent = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("f","pjson"),
                    new KeyValuePair<string, string>("token",token)
                });

                var output = await myClient.PostAsync(requestUrl, requestContent);
                if (output.StatusCode == HttpStatusCode.OK && (output.Content != null))
                {
                    response = output.Content.ReadAsStringAsync().Result;
                }

            }
            catch (Exception ex)
            {
                log.Error("ERROR: " + ex.Message);
            }
            return response;
        }

        /// <summary>
        /// Runs the bundled rdbconvert.exe through cmd, with --cfg pointing at JsonFilePath, and
        /// reports progress through cps. Nothing runs if cancellation was already requested. Any
        /// text on standard error counts as failure: the progressor shows an error, a message box
        /// appears in Single import mode, and cps is cancelled. Callers therefore learn of failure
        /// through the cancellation token rather than through an exception.
        /// </summary>
        public static void CreateLAS(string JsonFilePath, CancelableProgressorSource cps)
        {
            var log = MainModule.Log;
            log.Info(".Create LAS.");

            if (!cps.Progressor.CancellationToken.IsCancellationRequested)
            {
                cps.Progressor.Value = 0;
                cps.Progressor.Status = "Running...";

                string assemblyFolder = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).AbsolutePath);
                // GetDirectoryName returns null only for a root path; in that case the method
                // returns quietly, leaving the progressor showing its running status.
                if (assemblyFolder == null) return;

                string resourceFolder = Uri.UnescapeDataString(assemblyFolder);

                // The converter is expected in an rdbconvertItems folder beside the add-in
                // assembly. If it is missing, cmd writes an error to standard error, which is
                // handled by the check below.
                var exe = Path.Combine(resourceFolder, @"rdbconvertItems\rdbconvert.exe");
                var jFile = JsonFilePath.Replace('\\', '/');
                var cmd = $"/c \"\"{exe}\" --cfg \"{jFile}\"";

                log.Debug("rdb to LAS Command: " + cmd);

                var startInfo = new ProcessStartInfo("cmd", cmd);
                startInfo.RedirectStandardOutput = true;
                startInfo.RedirectStandardError = true;
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;

                var process = new Process();
                process.StartInfo = startInfo;

                try
                {
                    process.Start();
                    
                    //setup the cancellation token on the cps
                    cps.Progressor.CancellationToken.Register(() => process.Kill());

                    // After a fixed two-second pause, ReadToEnd on standard output blocks until
                    // the converter closes that stream, normally when it exits, so this call runs
                    // synchronously for the whole conversion. Cancelling cps in the meantime kills
                    // the process through the registration above.
                    Task.Delay(2000).Wait();
                    var standardOutPut = process.StandardOutput.ReadToEnd();
                    var standardError = process.StandardError.ReadToEnd();
                    if (!String.IsNullOrEmpty(standardError))
                    {
                        MainModule.Log.Error("ERROR in Create LAS: " + standardError);
                        cps.Progressor.Value = 1;
                        cps.Progressor.Status = "Error occured...";
                        cps.Message = standardError;
                        // Thrown only to reach the catch below, which turns the failure into a
                        // message and a cancellation.
                        throw new Exception(standardError);
                    }
                }
                catch (Exception ex)
                {
                    if (MainModule.ImportMode == "Single")
                    {
                        MessageBox.Show("Error occured during file conversion. " + ex.Message);
                    }
                    // Cancelling the source is how a conversion failure reaches the caller, since
                    // the exception itself is not rethrown.
                    cps.CancellationTokenSource.Cancel();
                }
            }
            log.Info("_Create LAS Done_");

        }

        /// <summary>
        /// Zips the folder and reports success as a bool. ZipFile.CreateFromDirectory will not
        /// overwrite an existing destination file, so an archive left from an earlier run makes
        /// this return false, with the error logged.
        /// </summary>
        internal static bool CreateFolderArchive(string sourceFolderName, string destinationArchiveFileName)
        {
            try
            {
                ZipFile.CreateFromDirectory(sourceFolderName, destinationArchiveFileName);
                return true;
            }
            catch  (Exception ex)
            {
                MainModule.Log.Error(ex.Message + " SOURCE: RiMAP.UtilitiesLibrary.CreateFolderArchive(" + sourceFolderName + ", " + destinationArchiveFileName + ")");
                return false;
            }
        }

        /// <summary>
        /// Unzips into the folder and returns false, with the error logged, on failure. One such
        /// failure is an entry whose target file already exists, since this ExtractToDirectory
        /// overload does not overwrite.
        /// </summary>
        internal static bool ExtractFolderArchive(string sourceArchiveFileName, string destinationFolderName)
        {
            try
            {
                ZipFile.ExtractToDirectory(sourceArchiveFileName, destinationFolderName);
                return true;
            }
            catch (Exception ex)
            {
                MainModule.Log.Error(ex.Message + " SOURCE: RiMAP.UtilitiesLibrary.ExtractFolderArchive(" + sourceArchiveFileName + ", " + destinationFolderName + ")");
                return false;
            }
        }


        /// <summary>
        /// Returns a JSON array of field mappings for a layer index: 0 for the sensor record layer
        /// with its scan statistics, 1 and 2 for just OBJECTID, ProjectId and GlobalID, and any
        /// other index for the project table fields. Each entry maps a field to the source field of
        /// the same name, so the mapping copies fields by name.
        /// </summary>
        internal static string GetFieldMappings(int p_ilayerIndex)
        {
            // The initial empty list is always replaced, because the default case covers every
            // index not listed.
            var fieldMapList = new List<FieldMapping>();
            switch ( p_ilayerIndex)
            {
                case 0:
                    //RdbxSensorRecord
                    fieldMapList = new List<FieldMapping>
                    {
                        new FieldMapping
                        {
                            name = "OBJECTID",
                            sourceName = "OBJECTID"
                        },
                        new FieldMapping
                        {
                        name = "ProjectId",
                        sourceName = "ProjectId"
                        },
                        new FieldMapping
                        {
                        name = "RecordName",
                        sourceName = "RecordName"
                        },
                        new FieldMapping
                        {
                        name = "RDBName",
                        sourceName = "RDBName"
                        },
                        new FieldMapping
                        {
                        name = "ScannerType",
                        sourceName = "ScannerType"
                        },
                        new FieldMapping
                        {
                        name = "SerialNum",
                        sourceName = "SerialNum"
                        },
                        new FieldMapping
                        {
                        name = "PRR",
                        sourceName = "PRR"
                        },
                        new FieldMapping
                        {
                        name = "AverageAlt",
                        sourceName = "AverageAlt"
                        },
                        new FieldMapping
                        {
                        name = "StartAlt",
                        sourceName = "StartAlt"
                        },
                        new FieldMapping
                        {
                        name = "StopAlt",
                        sourceName = "StopAlt"
                        },
                        new FieldMapping
                        {
                        name = "TrajStart",
                        sourceName = "TrajStart"
                        },
                        new FieldMapping
                        {
                        name = "TrajStop",
                        sourceName = "TrajStop"
                        },
                        new FieldMapping
                        {
                        name = "ScanDuration",
                        sourceName = "ScanDuration"
                        },
                        new FieldMapping
                        {
                        name = "ScanDurationMins",
                        sourceName = "ScanDurationMins"
                        },
                        new FieldMapping
                        {
                        name = "AvgSpeed",
                        sourceName = "AvgSpeed"
                        },
                        new FieldMapping
                        {
                        name = "ScanCaptureDistance",
                        sourceName = "ScanCaptureDistance"
                        },
                        new FieldMapping
                        {
                        name = "GlobalID",
                        sourceName = "GlobalID"
                        }
                    };
                    break;

                // Indexes 1 and 2 produce identical mappings; only the label in the comment
                // differs.
                case 1:
                    //RdbxTrajectoryData
                    fieldMapList = new List<FieldMapping>
                    {
                        new FieldMapping
                        {
                            name = "OBJECTID",
                            sourceName = "OBJECTID"
                        },
                        new FieldMapping
                        {
                        name = "ProjectId",
                        sourceName = "ProjectId"
                        },
                        new FieldMapping
                        {
                        name = "GlobalID",
                        sourceName = "GlobalID"
                        }
                    };
                    break;

                case 2:
                    //RpdRddInfo
                    fieldMapList = new List<FieldMapping>
                    {
                        new FieldMapping
                        {
                            name = "OBJECTID",
                            sourceName = "OBJECTID"
                        },
                        new FieldMapping
                        {
                        name = "ProjectId",
                        sourceName = "ProjectId"
                        },
                        new FieldMapping
                        {
                        name = "GlobalID",
                        sourceName = "GlobalID"
                        }
                    };
                    break;

                default:
                    //RdbxRpdProject
                    fieldMapList = new List<FieldMapping>
                    {
                        new FieldMapping
                        {
                            name = "OBJECTID",
                            sourceName = "OBJECTID"
                        },
                        new FieldMapping
                        {
                            name = "ProjectPath",
                            sourceName = "ProjectPath"
                        },
                        new FieldMapping
                        {
                            name = "ProjectType",
                            sourceName = "ProjectType"
                        },
                        new FieldMapping
                        {
                            name = "ProjectDate",
                            sourceName = "ProjectDate"
                        },
                        new FieldMapping
                        {
                            name = "NumberOfSensors",
                            sourceName = "NumberOfSensors"
                        },
                        new FieldMapping
                        {
                            name = "SensorType",
                            sourceName = "SensorType"
                        },
                        new FieldMapping
                        {
                            name = "IMUType",
                            sourceName = "IMUType"
                        },
                        new FieldMapping
                        {
                            name = "NumberOfRecords",
                            sourceName = "NumberOfRecords"
                        },
                        new FieldMapping
                        {
                            name = "HasCameraData",
                            sourceName = "HasCameraData"
                        },
                        new FieldMapping
                        {
                            name = "CaptureDistance",
                            sourceName = "CaptureDistance"
                        },
                        new FieldMapping
                        {
                            name = "ScanOnDistance",
                            sourceName = "ScanOnDistance"
                        },
                        new FieldMapping
                        {
                            name = "AvgCaptureSpeed",
                            sourceName = "AvgCaptureSpeed"
                        },
                        new FieldMapping
                        {
                            name = "TotalCaptureTime",
                            sourceName = "TotalCaptureTime"
                        },
                        new FieldMapping
                        {
                            name = "TotalScannerOnTime",
                            sourceName = "TotalScannerOnTime"
                        },
                        new FieldMapping
                        {
                            name = "AcquiRatio",
                            sourceName = "AcquiRatio"
                        },
                        new FieldMapping
                        {
                            name = "RppLastModifiedDate",
                            sourceName = "RppLastModifiedDate"
                        },
                        new FieldMapping
                        {
                            name = "Comments",
                            sourceName = "Comments"
                        },
                        new FieldMapping
                        {
                            name = "GlobalID",
                            sourceName = "GlobalID"
                        }
                    };
                    break;

            }
            // Serialized with JsonConvert's default settings, so index 1, for example, yields
            // three objects whose name and sourceName are OBJECTID, ProjectId and GlobalID.
            string jsonString = JsonConvert.SerializeObject(fieldMapList);

            return jsonString;
        }
        /// <summary>
        /// Returns a JSON array of field names for a layer index, using the same index scheme as
        /// GetFieldMappings: index 0 gives the sensor record fields, 1 and 2 give OBJECTID,
        /// ProjectId and GlobalID, and any other index gives the project fields.
        /// </summary>
        internal static string GetAppendFields(int p_ilayerIndex)
        {

            var addFields = new List<string>();
            switch (p_ilayerIndex)
            {
                case 0:
                    addFields = new List<string>
                    {
                        "OBJECTID",
                        "ProjectId",
                        "RecordName",
                        "RDBName",
                        "ScannerType",
                        "SerialNum",
                        "PRR",
                        "AverageAlt",
                        "StartAlt",
                        "StopAlt",
                        "TrajStart",
                        "TrajStop",
                        "ScanDuration",
                        "ScanDurationMins",
                        "AvgSpeed",
                        "ScanCaptureDistance",
                        "GlobalID"
                    };
                    break;
                case 1:
                    addFields = new List<string>
                    {
                        "OBJECTID",
                        "ProjectId",
                        "GlobalID"
                    };
                    break;
                case 2:
                    addFields = new List<string>
                    {
                        "OBJECTID",
                        "ProjectId",
                        "GlobalID"
                    };
                    break;
                default:
                    addFields = new List<string>
                    {
                        "OBJECTID",
                        "ProjectName",
                        "ProjectPath",
                        "ProjectType",
                        "ProjectDate",
                        "NumberOfSensors",
                        "SensorType",
                        "IMUType",
                        "NumberOfRecords",
                        "HasCameraData",
                        "CaptureDistance",
                        "ScanOnDistance",
                        "AvgCaptureSpeed",
                        "TotalCaptureTime",
                        "TotalScannerOnTime",
                        "AcquiRatio",
                        "RppLastModifiedDate",
                        "Comments",
                        "GlobalID"
                    };
                    break;
            }
            // Serializes to a bare JSON array of strings, e.g. ["OBJECTID","ProjectId","GlobalID"]
            // for index 1 or 2.
            string jsonString = JsonConvert.SerializeObject(addFields);

            return jsonString;
        }
    }
}

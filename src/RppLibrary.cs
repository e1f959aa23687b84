/*
 * Static helpers for importing a scan project into ArcGIS Pro. They locate a folder of Python
 * scripts, run those scripts as child processes with the interpreter of the ArcGIS Pro install,
 * and parse the text they print; they also read binary trajectory files directly, count camera
 * image files, pick scanner defaults from a JSON resource and copy the parsed values onto scan
 * records. Shared state lives in MainModule: the log, the import mode, running distance totals,
 * the waveform and project-type values, and the batch error list that many failures are reported
 * to. ReadRdbxPofxAsync runs ReadRdbxPofx, then ReadRDBStatus, then UpdateScanRecordOC2, while
 * ReadPofRdbAsync runs ReadPOFBinaryToFile and then UpdateScanRecordOC1, and both binary readers
 * take their sampling stride from CalcPointFactor. The async methods move the blocking reads and
 * the record updates onto the ArcGIS Pro worker thread through QueuedTask.Run.
 */
using ArcGIS.Desktop.Framework.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;

namespace RiMAP
{
    /// <summary>
    /// The class has no fields; every member is static and works only on its arguments and on
    /// MainModule.
    /// </summary>
    class RppLibrary
    {
        /// <summary>
        /// A method to check if the rdbLIb exits from the add in installation
        /// </summary>
        /// <returns></returns>
        internal static Tuple<bool, string> CheckRdblib()
        {
            //path gave us [user]\AppData\Local\ESRI\ArcGISPro
            log4net.ILog log = MainModule.Log;
            log.Info(@"..Check Rdblib..");

            // The id is used only as a folder name under the user's local application data, and
            // the check passes or fails on that one folder.
            string addInID = "{75533225-3693-411e-9cc8-673d071632f2}";
            log.Info("AddIn ID: " + addInID);
            // GetEntryAssembly is the host process, so this is the folder of the running
            // executable; CodeBase is a file URI whose AbsolutePath keeps percent escapes such as
            // %20, which the unescape step below removes.
            string arcGisExePath = Path.GetDirectoryName(new Uri(Assembly.GetEntryAssembly().CodeBase).AbsolutePath);
            if (arcGisExePath == null)
            {
                log.Error("Check Rdblib...Cannot find Pro exe path.");
                return Tuple.Create<bool, string>(false, "Cannot find ArcGIS Pro path.");
            }

            arcGisExePath = Uri.UnescapeDataString(arcGisExePath);
            // The interpreter folder built here is only logged; the script runners further down
            // find the install folder through the registry instead.
            arcGisExePath = Path.Combine(arcGisExePath, @"Python\envs\arcgispro-py3");
            log.Debug("ArcGIS Pro Python Environment: " + arcGisExePath);

            // On success Item2 is this toolboxes folder, not the interpreter folder; on failure
            // Item2 holds a user-facing message, so callers must check Item1 before treating Item2
            // as a path.
            string pythonPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                @"ESRI\ArcGISPro\Toolboxes\" + addInID + @"\toolboxes");
            log.Debug("RiMAP Python Environment: " + pythonPath);

            if (!Directory.Exists(pythonPath))
            {
                var logMessage = "No rdb library was found. Please check your installation. The python path returned: " + pythonPath;
                log.Error($"Check Rdblib...{logMessage}");
                return Tuple.Create<bool, string>(false, logMessage);
            }
            log.Debug("__Check Rdblib__done");
            return Tuple.Create(true, pythonPath);
        }

        /// <summary>
        /// find the original Referenced traj of the given trajectory
        /// </summary>
        /// <returns></returns>
        internal static Dictionary<int, string> IdentifyMainRefTrajectory()
        {
            log4net.ILog log = MainModule.Log;
            log.Debug(".Indentify Main Ref Trajectory.");
            // Maps each referenced trajectory number to the current POFx path of the trajectory
            // with the matching name.
            Dictionary<int, string> outDict = new Dictionary<int, string>();
            // These two loops only log the inputs and change nothing.
            foreach (int item in MainModule.TrajNumbersReferencedList)
            {
                log.Debug($"ITEM from Module1.TrajNumbersReferencedList: {item}");
            }
            foreach (rppTrajectory item in MainModule.ListOfTrajectories)
            {
                log.Debug("ITEM from list Module1.ListOfTrajectories: " + item.TrajName);
            }
            // refKey keeps the key being processed so that the catch can attach the fallback path
            // to the key that failed.
            int refKey = 0;
            try
            {

                foreach (int key in MainModule.TrajNumbersReferencedList)
                {
                    refKey = key;
                    string pofxPathRef = string.Empty;
                    log.Debug($"Count of Traj Numbers Referenced List (count from 1): {MainModule.TrajNumbersReferencedList.Count}");
                    log.Debug($"using main trajectory (index number): {key} of {MainModule.TrajNumbersReferencedList.Count}");
                    log.Debug($"Num of trajs in List of Trajectories: {MainModule.ListOfTrajectories.Count}");
                    // reference the trajectory from the dictionary using the key to get the referenced trajectory name
                    var pofxNameRef = MainModule.TrajNumbersReferencedDict[key].Replace(" ", "_").Replace(@"-","_").Replace("(","").Replace(")","");
                    log.Debug($"number of possible references from dict: {MainModule.TrajNumbersReferencedDict.Count()}. We use the key index {key} which is: {pofxNameRef}");

                    // use the traj name we just found and look through the rppTrajectoy dct we saved for a match and retrieve the path to pass
                    pofxPathRef = MainModule.ListOfTrajectories.Where(i => i.TrajName == pofxNameRef).FirstOrDefault().POFxCurrentPath;
                    log.Debug("     The item path used is: " + pofxPathRef);
                    outDict.Add(key, pofxPathRef);
                }
                log.Debug("_Indentify Main Ref Trajectory_");
                return outDict;
            }
            catch (Exception e)
            {
                log.Warn("warning stack..." + e);
                // The catch returns the entries added before the failure, and ListOfTrajectories[0]
                // for the key that failed unless an earlier key already uses it, so that it is not
                // read twice; later keys are not looked up. An empty list makes this line throw
                // out of the method.
                var pofxPathRef = MainModule.ListOfTrajectories[0].POFxCurrentPath;
                if (!outDict.ContainsValue(pofxPathRef)) outDict.Add(refKey, pofxPathRef);
                log.Debug("that name was not in the list! Therefore we use the first item in the list instead which is: " + pofxPathRef);
                log.Warn("Main trajectory to be used: " + MainModule.ListOfTrajectories[0].TrajName);
                log.Debug("_Indentify Main Ref Trajectory_");
                // to exception announcement list and report
                MainModule.AddToBatchErrorList("Import", MainModule.MainRppItemPath, "Problem with identifying the main trajectory.","", "detail");
                return outDict;
            }
        }

        /// <summary>
        /// Read the riscan scan project trajectory risd file
        /// </summary>
        /// <param name="rdbLibPath"></param>
        /// <param name="risdPath"></param>
        /// <returns></returns>
        internal static string ReadRisd(string rdbLibPath, string risdPath)
        {
            log4net.ILog log = MainModule.Log;
            log.Info(".Read Risd.");

            string stdErr;
            string outfile = string.Empty;
            try
            {
                //Get the installation directory for ArcGIS Pro.
                var installPath = Registry.LocalMachine.OpenSubKey(@"Software\ESRI\ArcGISPro").GetValue("InstallDir") as string;
                if (installPath == null)
                    return null;
                log.Debug("         _install directory: " + installPath);

                // Scripts run with the Python interpreter of the ArcGIS Pro install, so they see
                // that environment's packages.
                var f = Path.Combine(installPath, @"bin\Python\envs\arcgispro-py3");

                //Full path with file name to the python script
                var p = Path.Combine(rdbLibPath, "ReadRisd.py");
                // myCommand is built only for the log; the process below starts python.exe
                // directly and passes each argument through ArgumentList, which quotes paths
                // containing spaces by itself.
                var myCommand = string.Format(@"/c """"{0}"" ""{1}"" ""{2}""", Path.Combine(f, "python.exe"), p, risdPath);
                log.Debug("Read pofx myCommand: " + myCommand);
                //And set all parameters main code file, remote path, etc..
                var start = new ProcessStartInfo(Path.Combine(f, "python.exe"))
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                start.ArgumentList.Add(p);
                start.ArgumentList.Add(risdPath);

                var prs = new Process { StartInfo = start };
                prs.Start();

                //Capture the outputs presented by the file
                var stdErrTask = prs.StandardError.ReadToEndAsync();
                string stdOut = prs.StandardOutput.ReadToEnd();
                log.Debug("risd output: " + stdOut);
                outfile = stdOut;
                stdErr = stdErrTask.Result;

                // Any stderr text, warnings included, is logged; callers still get the script
                // output.
                if (!string.IsNullOrEmpty(stdErr))
                {
                    stdOut += string.Format("{0} Error: {1}", stdOut, stdErr);
                    log.Error("Error: " + stdOut + stdErr);
                }

                log.Info("_Read Risd Done_");
                return outfile;
            }
            catch (Exception e)
            {
                // The message box appears only when ImportMode is exactly "Single"; the batch
                // error entry is added in every mode, and null is returned.
                if (MainModule.ImportMode == "Single")
                {
                    MessageBox.Show("An error occured while reading the Risd file. Please ensure RiMAP has access to this file.");
                }
                // to exception announcement list and report
                MainModule.AddToBatchErrorList("Import",MainModule.MainRppItemPath,"Error with reading the risd.",e.Message,"detail");

                log.Error("Read Risd: " + e);
                return null;
            }
        }

        /// <summary>
        /// calculate duration :: Stop - Start
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="stopTime"></param>
        /// <returns></returns>
        internal static string CaptureDuration(string startTime, string stopTime)
        {
            log4net.ILog log = MainModule.Log;
            // A null or empty value for either timestamp gives an empty string rather than an
            // exception.
            if (string.IsNullOrEmpty(startTime) || string.IsNullOrEmpty(stopTime))
            {
                log.Warn("    No timestamps were found. Cannot calculate durations.");
                return string.Empty;
            }

            // Each timestamp is split on space, plus and comma, and only the second piece is
            // parsed, so the text needs a separator before the time part; with none, index 1 does
            // not exist, and the IndexOutOfRangeException leaves the method because there is no
            // catch here.
            var arrStart = startTime.Split(new[] { ' ', '+', ',' });

            // Example: start "x 10:00:05+01" splits to ["x", "10:00:05", "01"]; with stop "x
            // 10:12:35+01" the result is "00:12:30". Time-only text is parsed against the same
            // current day, so a stop of 00:10:00 after a start of 23:50:00 yields "-23:40:00".
            DateTime fullstop = DateTime.Parse(stopTime.Split(new[] { ' ', '+', ',' })[1]);
            DateTime fullstart = DateTime.Parse(arrStart[1]);
            TimeSpan duration = fullstop.Subtract(fullstart);

            // TimeSpan.ToString uses the constant format [-][d.]hh:mm:ss[.fffffff], so a duration
            // over one day gains a day prefix.
            return duration.ToString();
        }

        /// <summary>
        /// Find the extensions to count
        /// </summary>
        /// <param name="currentFolderDirectory"></param>
        /// <returns></returns>
        internal static Dictionary<string, double> FindImageryFiles(string currentFolderDirectory)
        {
            log4net.ILog log = MainModule.Log;
            log.Info(".Find Imagery Files.");

            // The keys are "raw" and "imageFiles", plus a third key that counts folders matching
            // the directory pattern below when there are any.
            Dictionary<string, double> output = new Dictionary<string, double>();

            double numImageFiles = 0;

            // The camera folder is a fixed subfolder of currentFolderDirectory, joined with a
            // backslash; if it is missing, both counts come back as zero.
            string camFolderPath = string.Join("", new[] { currentFolderDirectory, @"\04_CAM_RAW\" });
            if (Directory.Exists(camFolderPath))
            {
                log.Info("directory exisits " + camFolderPath);
            }
            else
            {
                log.Info("directory doesnt exit.");
                output.Add("raw", 0);
                output.Add("imageFiles", 0);
                return output;
            }


            try
            {
                // check for ladybug
                string[] ladybugfolders = Directory.GetDirectories(camFolderPath, "*Ladybug", SearchOption.AllDirectories);
                if (ladybugfolders.Length != 0)
                {
                    output.Add("Ladybug", ladybugfolders.Length);
                }

                // Extension matching goes through IndexOf and is exact and case-sensitive, so
                // ".jpg" and ".JPG" count but ".Jpg", ".jpeg" and ".tiff" do not.
                List<string> imageTypeExt = new List<string>() {".eif",".jpg",".JPG", ".JPEG",".tif", ".TIFF", ".png" , ".PNG", ".dng", ".iiq", ".pgr" };
                // get all files
                var filesFound = Directory.GetFiles(camFolderPath, "*.*", SearchOption.AllDirectories).Where(f => imageTypeExt.IndexOf(Path.GetExtension(f)) >= 0).Where(f => !f.Contains("small")).ToArray();
                log.Info("Total images found: " + filesFound.Length.ToString());
                // check if dng file was found
                var rawImageFiles = filesFound.Where(f => Path.GetExtension(f) == ".dng" || Path.GetExtension(f) == ".pgr" || Path.GetExtension(f) == ".iiq").ToArray();
                log.Info("raw image files: " + rawImageFiles.Length.ToString());

                var eifImageFiles = filesFound.Where(f => Path.GetExtension(f) == ".eif").ToArray();
                log.Info("EIF files found: " + eifImageFiles.Length.ToString());
                var dngImageFiles = filesFound.Where(f => Path.GetExtension(f) == ".dng").ToArray();
                log.Info("dng files found: " + dngImageFiles.Length.ToString());
                var pgrImageFiles = filesFound.Where(f => Path.GetExtension(f) == ".pgr").ToArray();
                log.Info("pgr files found: " + pgrImageFiles.Length.ToString());
                var iiqImageFiles = filesFound.Where(f => Path.GetExtension(f) == ".iiq").ToArray();
                log.Info("iiq files found: " + iiqImageFiles.Length.ToString());
                var pngImageFiles = filesFound.Where(f => Path.GetExtension(f) == ".png").ToArray();
                if (pngImageFiles.Length != 0) { numImageFiles += pngImageFiles.Length; }
                log.Info("png files found: " + pngImageFiles.Length.ToString());
                var PNGImageFiles = filesFound.Where(f => Path.GetExtension(f) == ".PNG").ToArray();
                if (PNGImageFiles.Length != 0) { numImageFiles += PNGImageFiles.Length; }
                log.Info("PNG files found: " + PNGImageFiles.Length.ToString());
                var jpgImageFiles = filesFound.Where(f => Path.GetExtension(f) == ".jpg").ToArray();
                if (jpgImageFiles.Length != 0) { numImageFiles += jpgImageFiles.Length; }
                log.Info("jpg files found: " + jpgImageFiles.Length.ToString());
                // Files matched here are also in the .jpg set, so each .jpg whose path contains
                // "proc_" adds two: three .jpg files, one of them a proc_ file, give 4.
                var jpgProcImageFiles = filesFound.Where(f => Path.GetExtension(f) == ".jpg" && f.Contains("proc_")).ToArray();
                if (jpgProcImageFiles.Length != 0) { numImageFiles += jpgProcImageFiles.Length; }
                log.Info("jpgProc files found: " + jpgProcImageFiles.Length.ToString());
                var JPGImageFiles = filesFound.Where(f => Path.GetExtension(f) == ".JPG").ToArray();
                if (JPGImageFiles.Length != 0) { numImageFiles += JPGImageFiles.Length; }
                log.Info("JPG files found: " + JPGImageFiles.Length.ToString());
                var JPEGImageFiles = filesFound.Where(f => Path.GetExtension(f) == ".JPEG").ToArray();
                if (JPEGImageFiles.Length != 0) { numImageFiles += JPEGImageFiles.Length; }
                log.Info("JPEG files found: " + JPEGImageFiles.Length.ToString());
                var tifImageFiles = filesFound.Where(f => Path.GetExtension(f) == ".tif").ToArray();
                if (tifImageFiles.Length != 0) { numImageFiles += tifImageFiles.Length; }
                log.Info("tif files found: " + tifImageFiles.Length.ToString());
                var TIFImageFiles = filesFound.Where(f => Path.GetExtension(f) == ".TIFF").ToArray();
                if (TIFImageFiles.Length != 0) { numImageFiles += TIFImageFiles.Length; }
                log.Info("TIFF files found: " + TIFImageFiles.Length.ToString());

                // The two main keys are written only after every count has succeeded; on an
                // exception the error is logged and the dictionary is returned without them,
                // possibly holding only the folder count.
                output.Add("raw", rawImageFiles.Length);
                output.Add("imageFiles", numImageFiles);
            }
            catch (Exception e)
            {
                log.Error("Error caught while checking for image types: " + e);
            }

            log.Info("_Identify Imagery Files_ done dict contents:" + output.Count.ToString());

            return output;
        }

        /// <summary>
        /// Search specified directory for file, by name, and return full file path
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="rFolder"></param>
        /// <returns></returns>
        internal static Tuple<bool, string> SearchForFile(string filePath, string rFolder, string currentFolderDirectory)
        {
            log4net.ILog log = MainModule.Log;
            log.Debug(".SEARCH FOR FILE. in " + rFolder);

            // (false, null) is returned when neither the stored path nor the search finds the
            // file.
            Tuple<bool, string> outputTuple = new Tuple<bool, string>(false, null);

            // Our search is limited to one specified directory and directories within it.
            try
            {
                // Try : check first if path in project document is valid. (same path)
                if (File.Exists(filePath))
                {
                    log.Debug("_it's chilled. Same path exists: " + filePath);
                    outputTuple = new Tuple<bool, string>(true, filePath);
                }
                else
                {
                    // Retrieve information of file currently being parsed.
                    // Get the name of the file currently being analyzed.
                    var assetName = Path.GetFileName(filePath);
                    log.Debug("_file named..." + assetName + " in the current directory..." + currentFolderDirectory);

                    // Assemble the file path for the sub-folder we want to search within.
                    var folderPath = Path.Combine(currentFolderDirectory, rFolder);
                    log.Debug("_current folder path..." + folderPath);

                    // Search the data folder for a file with the same name as the current directory
                    var searchResult = Directory.GetFiles(folderPath, assetName, SearchOption.AllDirectories);

                    if (searchResult.Count() > 0)
                    {
                        log.Debug("_no worries we found the file path eventually at: " + searchResult[0]);
                        outputTuple = new Tuple<bool, string>(true, searchResult[0]);
                    }
                }
            }
            catch (IOException)  //If there is a network disconnection or file copy error raised by OS
            {
                log.Error("Network issue caught during File Search");
                System.Windows.MessageBox.Show(@"The network path was not found. Please check your connection.");
                throw;
            }
            // default return
            log.Warn("_well damn!...no file at path found = null return");
            return outputTuple;
        }


        /// <summary>
        /// call from welnenex scanner json to start fixing the scanners
        /// </summary>
        /// <param name="scannerType"></param>
        /// <returns></returns>
        internal static Tuple<double, string, string, string, int, int, string> RetrieveScannerSystemDetails(string scannerType)
        {
            log4net.ILog log = MainModule.Log;
            // incorrectScannerTypeList is local and starts empty on each call, so for a non-empty
            // scannerType the note in Item7 is always the single sentence built in the catches.
            string incorrectScannerTypeList = string.Empty;
            // Read scanner details from Resources/WelnenexScanners.json
            try
            {
                // The JSON file is read from a Resources folder next to this assembly, not next to
                // the host executable.
                var path = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).AbsolutePath);
                path = Uri.UnescapeDataString(path);
                path = Path.Combine(path, @"Resources\WelnenexScanners.json");
                using (StreamReader reader = File.OpenText(path))
                {
                    using (var jReader = new JsonTextReader(reader))
                    {
                        JObject oScanner = (JObject)JToken.ReadFrom(jReader);

                        // Json.NET indexers return null for a missing key, so an unlisted
                        // scannerType makes the next lookup on null throw NullReferenceException,
                        // which selects the prefix-based defaults in the first catch.
                        double bufferValue = (double)(oScanner["Welnenex Scanners"][scannerType]["value"]);

                        string bufferUnit = (string)(oScanner["Welnenex Scanners"][scannerType]["unit"]);

                        string scanCategory = (string)(oScanner["Welnenex Scanners"][scannerType]["category"]);

                        string scanPattern = (string)(oScanner["Welnenex Scanners"][scannerType]["scanPattern"]);
                        int channelCount = (int)(oScanner["Welnenex Scanners"][scannerType]["channels"]);

                        int noOfSensors = (int)(oScanner["Welnenex Scanners"][scannerType]["no.OfSensors"]);

                        // Item order is value, unit, category, scan pattern, channel count, sensor
                        // count, and a note that holds a fixed text on success.
                        return new Tuple<double, string, string, string, int, int, string>(bufferValue, bufferUnit, scanCategory, scanPattern, channelCount, noOfSensors, "this is rest...");

                    }
                }
            }
            catch (NullReferenceException)
            {
                log.Warn(scannerType + " is not listed in the WelnenexScanners.json. We use default data based on scanner main type");
                if (!incorrectScannerTypeList.Contains(scannerType))
                {
                    incorrectScannerTypeList = incorrectScannerTypeList + @"Scanner type, " + scannerType + @", is not listed.";
                }
                // Zero values with the note are returned when the prefix matches none of the
                // branches below.
                Tuple<double, string, string, string, int, int, string> defaultReturn = new Tuple<double, string, string, string, int, int, string>(0, "", "", "", 0, 0, incorrectScannerTypeList);
                string separator = "-";
                // The type is split on hyphens and only the first two pieces are used: "VUX-1UAV"
                // gives prefix "VUX" and model "1UAV".
                string[] scanModel = System.Text.RegularExpressions.Regex.Split(scannerType, separator);
                // A VQ, VUX, miniVUX or VMX prefix with no hyphen has no second piece; the
                // IndexOutOfRangeException then leaves the method, because the sibling catch below
                // does not cover code running inside this catch.
                if (scanModel[0] == "VQ")
                {
                    // VQ means Airborne LiDAR / BathymetriSystems
                    if (scanModel[1].Contains("880") || scanModel[1].Contains("860") || scanModel[1].Contains("840") || scanModel[1].Contains("820"))
                    {
                        defaultReturn = new Tuple<double, string, string, string, int, int, string>(40, "degree", "BLS", "circular", 2, 1, incorrectScannerTypeList);
                    }
                    else //remaining ends in 580 - NIR channel
                    {
                        defaultReturn = new Tuple<double, string, string, string, int, int, string>(60, "degree", "ALS", "parallel", 1, 1, incorrectScannerTypeList);
                    }

                }
                if (scanModel[0] == "VUX")
                {
                    // VUX means ULS + ALS...cross fingers
                    if (scanModel[1].Contains("LR"))
                    {
                        defaultReturn = new Tuple<double, string, string, string, int, int, string>(120, "degree", "ALS", "parallel", 1, 1, incorrectScannerTypeList);
                    }
                    else if (scanModel[1].Contains("1UAV"))
                    {
                        //            uav type is ULS though they say might be ALS
                        defaultReturn = new Tuple<double, string, string, string, int, int, string>(120, "degree", "ULS", "parallel", 1, 1, incorrectScannerTypeList);
                    }
                    else if (scanModel[1].Contains("100"))
                    {
                        // This default carries metres as its unit rather than degrees, so callers
                        // must read Item2 together with Item1.
                        defaultReturn = new Tuple<double, string, string, string, int, int, string>(160, "m", "ULS", "parallel", 1, 1, incorrectScannerTypeList);
                    }
                    else if (scanModel[1].Contains("120") || scanModel[1].Contains("160"))
                    {
                        defaultReturn = new Tuple<double, string, string, string, int, int, string>(100, "degree", "ULS", "NFB", 1, 1, incorrectScannerTypeList);
                    }
                    else if (scanModel[1].Contains("180") || scanModel[1].Contains("240"))
                    {
                        defaultReturn = new Tuple<double, string, string, string, int, int, string>(78, "degree", "ULS", "parallel", 1, 1, incorrectScannerTypeList);
                    }
                    else if (scanModel[1].Contains("HA"))
                    {
                        defaultReturn = new Tuple<double, string, string, string, int, int, string>(30, "m", "MLS", "parallel", 1, 1, incorrectScannerTypeList);
                    }
                    else
                    {
                        log.Warn("The scanner type " + scannerType + " is not listed so default values are used.");
                        defaultReturn = new Tuple<double, string, string, string, int, int, string>(120, "degree", "ALS", "parallel", 1, 1, incorrectScannerTypeList);
                    }
                }
                if (scanModel[0] == "miniVUX")
                {
                    //           miniVUX could be uav/HA/LR
                    if (scanModel[1].Contains("UAV"))
                    {
                        defaultReturn = new Tuple<double, string, string, string, int, int, string>(120, "degree", "ULS", "parallel", 1, 1, incorrectScannerTypeList);
                    }
                    else if (scanModel[1].Contains("HA"))
                    {
                        defaultReturn = new Tuple<double, string, string, string, int, int, string>(120, "degree", "MLS", "parallel", 1, 1, incorrectScannerTypeList);
                    }
                    else if (scanModel[1].Contains("LR"))
                    {
                        defaultReturn = new Tuple<double, string, string, string, int, int, string>(120, "degree", "MLS", "parallel", 1, 1, incorrectScannerTypeList);
                    }
                    else
                    {
                        log.Warn("The scanner type " + scannerType + " is not listed so default values are used.");
                        defaultReturn = new Tuple<double, string, string, string, int, int, string>(120, "degree", "ULS", "parallel", 1, 1, incorrectScannerTypeList);
                    }


                }
                if (scanModel[0] == "VMY")
                {
                    // vmx is MMS scanner
                    defaultReturn = new Tuple<double, string, string, string, int, int, string>(30, "m", "MLS", "parallel", 1, 1, incorrectScannerTypeList);
                }
                if (scanModel[0] == "VMX")
                {
                    // The two cases differ only in sensor count: 3 when the model piece contains
                    // "RAIL" (case-sensitive), otherwise 2.
                    if (scanModel[1].Contains("RAIL"))
                    {
                        // if it contains rail, there are 3 systems, else there is only 2
                        log.Warn("The scanner type " + scannerType + " is used on RAIL so assume 3 scanners");
                        defaultReturn = new Tuple<double, string, string, string, int, int, string>(30, "m", "MLS", "parallel", 1, 3, incorrectScannerTypeList);
                    }
                    else { defaultReturn = new Tuple<double, string, string, string, int, int, string>(30, "m", "MLS", "parallel", 1, 2, incorrectScannerTypeList); }
                }
                if (scanModel[0] == "VMQ")
                {
                    // vmq is MMS scanner
                    defaultReturn = new Tuple<double, string, string, string, int, int, string>(30, "m", "MLS", "parallel", 1, 1, incorrectScannerTypeList);
                }
                if (scanModel[0] == "VMZ")
                {
                    //vmz is MMS scanner
                    defaultReturn = new Tuple<double, string, string, string, int, int, string>(30, "m", "MLS", "parallel", 1, 1, incorrectScannerTypeList);
                }
                // VZ is the only prefix given the "360" pattern and the TLS category.
                if (scanModel[0] == "VZ")
                {
                    defaultReturn = new Tuple<double, string, string, string, int, int, string>(40, "m", "TLS", "360", 1, 1, incorrectScannerTypeList);
                }
                return defaultReturn;
            }
            catch (Exception errx)
            {
                log.Debug("The error in scanner type is actually:: " + errx);
                log.Error(scannerType + " is not listed in the WelnenexScanners.json");
                if (!incorrectScannerTypeList.Contains(scannerType))
                {
                    incorrectScannerTypeList = incorrectScannerTypeList + @"Scanner type, " + scannerType + @", is not listed.";
                }
                Tuple<double, string, string, string, int, int, string> defaultReturn = new Tuple<double, string, string, string, int, int, string>(0, "", "", "", 0, 0, incorrectScannerTypeList);
                return defaultReturn;
            }
        }

        /// <summary>
        /// Short function to retrieve major and minor version numbers from 1.(1).76
        /// </summary>
        /// <param name="modVersion"></param>
        /// <returns></returns>
        internal static string Version(string modVersion)
        {
            // Example: "x 1.1.76" splits on the space to "1.1.76", then on dots to "1" and "1",
            // giving "1.1"; "x .5.2" gives "-1" because the major piece is empty. Text with no
            // space, or a version with no dot, has no second piece and throws
            // IndexOutOfRangeException.
            var arrMod = modVersion.Split(' ');
            string separator = "\\.";
            string[] arrVer = System.Text.RegularExpressions.Regex.Split(arrMod[1], separator);
            if (string.IsNullOrEmpty(arrVer[0]))
            {
                return "-1";
            }
            if (string.IsNullOrEmpty(arrVer[1]))
            {
                return "-1";
            }
            var majorMinor = arrVer[0] + "." + arrVer[1];
            return majorMinor;
        }


        /// <summary>
        /// using command prompt to run the python function to read the pofx for assigned scan record within the selected project.
        /// </summary>
        /// <param name="rdbLibPath"></param>
        /// <param name="pofxPath"></param>
        /// <param name="p_cp"></param>
        /// <returns></returns>
        internal static bool ReadPofx(string rdbLibPath, string pofxPath, CancelableProgressor p_cp)
        {
            log4net.ILog log = MainModule.Log;
            log.Info(".Read Pofx.");

            try
            {
                // The shared progressor advances one step before any work, so the bar moves even
                // if the read then fails.
                p_cp.Message = "Reading POFX...";
                p_cp.Value += 1;
                log.Info(".Read Full project POFX. " + pofxPath);
                

                //Get the installation directory for ArcGIS Pro.
                var installPath = Registry.LocalMachine.OpenSubKey(@"Software\ESRI\ArcGISPro").GetValue("InstallDir") as string;
                // A missing InstallDir value returns false without logging an error or adding to
                // the batch error list.
                if (installPath == null)
                    return false;
                log.Debug("         _install directory: " + installPath);

                var f = Path.Combine(installPath, @"bin\Python\envs\arcgispro-py3");

                //Full path with file name to the python script
                var p = Path.Combine(rdbLibPath, "Read_full_pofx.py");
                var myCommand = string.Format(@"/c """"{0}"" ""{1}"" ""{2}""", Path.Combine(f, "python.exe"), p, pofxPath);
                log.Debug("Read pofx myCommand: " + myCommand);
                //And set all parameters main code file, remote path, etc..
                var start = new ProcessStartInfo(Path.Combine(f, "python.exe"))
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                start.ArgumentList.Add(p);
                start.ArgumentList.Add(pofxPath);

                var prs = new Process { StartInfo = start };
                prs.Start();

                //Capture the outputs presented by the file
                var stdErrTask = prs.StandardError.ReadToEndAsync();
                string stdOut = prs.StandardOutput.ReadToEnd();

                log.Debug("pofx output: " + stdOut);
                // The script's whole stdout must be one invariant-culture number, with surrounding
                // whitespace and a trailing newline allowed; it is added to the running
                // MainModule.TotalScannerOnDistance, so repeated calls accumulate. Non-numeric
                // output throws here, before stderr is collected, and goes to the catch.
                MainModule.TotalScannerOnDistance += double.Parse(stdOut, CultureInfo.InvariantCulture);
                log.Info("POFX distance: " + stdOut);
                string stdErr = stdErrTask.Result;

                if (!string.IsNullOrEmpty(stdErr))
                {
                    stdOut += string.Format("{0} Error: {1}", stdOut, stdErr);
                    log.Error("Error: " + stdOut + stdErr);
                }

                log.Info("_Read Pofx Done_");
                return true;
            }
            catch (Exception e)
            {
                if (MainModule.ImportMode == "Single")
                {
                    MessageBox.Show("An error occured while reading the full pofx. Please ensure RiMAP has access to this file.");
                }
                // to exception announcement list and report
                MainModule.AddToBatchErrorList("Import",MainModule.MainRppItemPath,"Error with reading the full pofx.",e.Message,"detail");
                log.Error(@"Read full Pofx issue: " + e);
                return false;
            }
        }

        /// <summary>
        /// using command prompt to run the python function to read the pofx for assigned scan record within the selected project.
        /// </summary>
        /// <param name="rdbLibPath"></param>
        /// <param name="record"></param>
        /// <param name="tempFile"></param>
        /// <returns></returns>
        internal static string ReadRdbxPofx(string rdbLibPath, rppScanRecord record, string tempFile)
        {
            log4net.ILog log = MainModule.Log;
            log.Info(".Read RDBX Pofx.");

            try
            {

                // The per-record path comes from RDBPofxIndiPath, and tempFile is passed to the
                // script as a second argument.
                string pofxPath = record.RDBPofxIndiPath;

                //Get the installation directory for ArcGIS Pro.
                var installPath = Registry.LocalMachine.OpenSubKey(@"Software\ESRI\ArcGISPro").GetValue("InstallDir") as string;
                log.Debug("         _install directory: " + installPath);
                var f = Uri.UnescapeDataString(installPath);
                f = Path.Combine(installPath, @"bin\Python\envs\arcgispro-py3");

                //Full path with file name to the python script
                var p = Path.Combine(rdbLibPath, "Read_pofx.py");
                var myCommand = string.Format(@"/c """"{0}"" ""{1}"" ""{2}"" ""{3}""", Path.Combine(f, "python.exe"), p, pofxPath, tempFile);
                log.Debug("Read rdbx pofx myCommand: " + myCommand);
                //And set all parameters main code file, remote path, etc..
                var start = new ProcessStartInfo(Path.Combine(f, "python.exe"))
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                start.ArgumentList.Add(p);
                start.ArgumentList.Add(pofxPath);
                start.ArgumentList.Add(tempFile);

                var prs = new Process { StartInfo = start };
                prs.Start();

                //Capture the outputs presented by the file
                var stdErrTask = prs.StandardError.ReadToEndAsync();
                string stdOut = prs.StandardOutput.ReadToEnd();
                string stdErr = stdErrTask.Result;

                // Stderr text is only logged; stdout is returned unchanged, and ReadRdbxPofxAsync
                // expects it to be comma-separated as date, start altitude, stop altitude, mean
                // altitude and distance.
                if (!string.IsNullOrEmpty(stdErr))
                {
                    string stdOutWithErr = string.Format("{0} Error: {1}", stdOut, stdErr);
                    log.Error("Error: " + stdOutWithErr);
                }

                log.Info("_Read RDBX POFX Done_");
                return stdOut;
            }
            catch (Exception e)
            {
                log.Error(@"Read Rdbx Pofx issue: " + e);
                MainModule.AddToBatchErrorList("Import", MainModule.MainRppItemPath, "Error with reading the rdbx pofx.", e.Message, "detail");
                return null;
            }
        }


        /// <summary>
        /// using command prompt to run the python function to read the rdb status for assigned scan record within the selected project.
        /// </summary>
        /// <param name="rdbLibPath"></param>
        /// <param name="record"></param>
        /// <returns></returns>
        internal static string ReadRDBStatus(string rdbLibPath, rppScanRecord record)
        {
            log4net.ILog log = MainModule.Log;
            log.Info(@"..Read RDB Status..");

            try
            {

                string rdbFullPath = record.RDBFullPath;
                log.Debug("rdb path used = " + rdbFullPath);

                //Get the installation directory for ArcGIS Pro.
                var installPath = Registry.LocalMachine.OpenSubKey(@"Software\ESRI\ArcGISPro").GetValue("InstallDir") as string;
                log.Debug("         _install directory: " + installPath);
                var f = Uri.UnescapeDataString(installPath);
                f = Path.Combine(installPath, @"bin\Python\envs\arcgispro-py3");

                //Full path with file name to the python script
                var p = Path.Combine(rdbLibPath, "RDBStatusItems.py");
                var myCommand = string.Format(@"/c """"{0}"" ""{1}"" ""{2}""", Path.Combine(f, "python.exe"), p, rdbFullPath);
                log.Debug("Read rdb status myCommand: " + myCommand);
                //And set all parameters main code file, remote path, etc..
                var start = new ProcessStartInfo(Path.Combine(f, "python.exe"))
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                start.ArgumentList.Add(p);
                start.ArgumentList.Add(rdbFullPath);

                var prs = new Process { StartInfo = start };
                prs.Start();

                //Capture the outputs presented by the file
                var stdErrTask = prs.StandardError.ReadToEndAsync();
                string stdOut = prs.StandardOutput.ReadToEnd();
                // The output is split on semicolons and the log below reads indices 0 to 11, so
                // fewer than 12 fields throw IndexOutOfRangeException and the method returns null;
                // unlike the other runners, this catch adds no batch error.
                var statusFields = stdOut.Split(';');
                string stdErr = stdErrTask.Result;

                if (!string.IsNullOrEmpty(stdErr))
                {
                    stdOut += string.Format("{0} Error: {1}", stdOut, stdErr);
                    log.Error("Error: " + stdOut + stdErr);
                }
                log.Info("rdbx read output: " + stdOut);
                log.Info($@"     datacreated: {statusFields[0]}, lastmod: {statusFields[1]}, pointsclassified: {statusFields[2]}, 
                            ground: {statusFields[3]}, build:{statusFields[4]}, colour: {statusFields[5]},
                            noiseRemove: {statusFields[6]}, waveforms: {statusFields[7]}, classlist: {statusFields[8]}, Project Type: {statusFields[10]}, 
                            Possible warnings: {statusFields[11]}");
                log.Debug("     TIME FROM PYTHON:: whole = " + statusFields[9]);

                log.Info(@"__Read RDB Status Done__");
                // When stderr has text, the string returned is the one extended above, not the
                // bare script output.
                return stdOut;
            }
            catch (Exception e)
            {
                log.Error(@"Read Rdb Status issue: " + e);
                return null;
            }
        }

        /// <summary>
        /// Copies the parsed pofx and status values onto p_rppScanRecord on the ArcGIS Pro worker
        /// thread and returns a one-entry dictionary that maps the temp file path to that record.
        /// </summary>
        internal static async Task<Dictionary<string, rppScanRecord>> UpdateScanRecordOC2(ObservableCollection<rppScanRecord> listOfScanRecordsItems, rppScanRecord p_rppScanRecord, string tempFile, double altStartdub, double altStopdub, double altAvedub, double rpofDistance, string dataCreated, string lastMod, int pointsClassified, int ground, int build, int color, int noiseRemoval, int waveforms, string s_classList)
        {
            log4net.ILog log = MainModule.Log;
            log.Info("...Update Scan Record OC 2...rdb2");


            Dictionary<string, rppScanRecord> dctResult = new Dictionary<string, rppScanRecord>();

            try
            {
                // Each status count becomes a flag through a greater-than-zero test; Classified is
                // set when any of pointsClassified, ground or build is positive, and zero or
                // negative counts read as false.
                bool noiseRemoved = false;
                if (noiseRemoval > 0) { noiseRemoved = true; }
                bool isColored = false;
                if (color > 0) { isColored = true; }
                bool wasClassified = false;
                if (pointsClassified > 0 || ground > 0 || build > 0) { wasClassified = true; }
                bool hasWaveforms = false;
                if (waveforms > 0) { hasWaveforms = true; }
                
                log.Debug("class codes: " + s_classList);
                log.Debug("class codes length: " + s_classList.Length);
                // The lock object is created inside this call, so it is not shared with other
                // calls or with UpdateScanRecordOC1.
                var _lockItemCollection = new object();
                // Choose the right record
                await QueuedTask.Run(() =>
                {

                    lock (_lockItemCollection)
                    {
                        // The check only asks whether some item has the same RDBName; the fields
                        // are written to p_rppScanRecord itself, not to the matching item, and
                        // with no match nothing is written.
                        if (listOfScanRecordsItems.Any(x => x.RDBName == p_rppScanRecord.RDBName))
                        {
                            p_rppScanRecord.AltStart = altStartdub;
                            p_rppScanRecord.AltStop = altStopdub;
                            p_rppScanRecord.AltAve = altAvedub;
                            p_rppScanRecord.ScanLength = rpofDistance;
                            p_rppScanRecord.RDBCreated = dataCreated;
                            p_rppScanRecord.RDBModified = lastMod;
                            p_rppScanRecord.Classified = wasClassified;
                            p_rppScanRecord.IsColorized = isColored;
                            p_rppScanRecord.NoiseRemoval = noiseRemoved;
                            p_rppScanRecord.HasWaveform = hasWaveforms;
                            p_rppScanRecord.ClassCodes = s_classList;
                        }
                    }
                });

                // The entry is added whether or not the record was updated; a null s_classList
                // throws at the length log above, and that or any other exception leaves the
                // dictionary empty.
                dctResult.Add(tempFile, p_rppScanRecord);
            }
            catch (Exception e)
            {
                log.Error("Error caught on Update Scan Record rdb2: " + e);
            }

            log.Info(@"___Update Scan Record OC 2___done");
            return dctResult;
        }


        /// <summary>
        /// Runs the pofx script and then the status script for one scan record on the worker
        /// thread, parses both outputs and hands the values to UpdateScanRecordOC2.
        /// </summary>
        internal static async Task<Dictionary<string, rppScanRecord>> ReadRdbxPofxAsync(string rdbLibPath, rppScanRecord p_rppScanRecord, ObservableCollection<rppScanRecord> listOfScanRecordsItems, CancelableProgressor p_cp)
        {
            log4net.ILog log = MainModule.Log;
            log.Info(@".Read Pofx Async.");

            Dictionary<string, rppScanRecord> dctResult = new Dictionary<string, rppScanRecord>();
            try
            {
                // GetTempFileName creates an empty file and returns its path; that path goes to
                // the script and becomes the key of the result dictionary, and the file is not
                // deleted here.
                var sTempFile = System.IO.Path.GetTempFileName();
                System.Diagnostics.Stopwatch stopWatchReadFullPofx = new Stopwatch();
                stopWatchReadFullPofx.Start();

                // read the pofx
                string output = await QueuedTask.Run(() => ReadRdbxPofx(rdbLibPath, p_rppScanRecord, sTempFile), p_cp);

                stopWatchReadFullPofx.Stop();
                TimeSpan tsTimepofxfile = stopWatchReadFullPofx.Elapsed;
                log.Debug("TIMING FOR READING POFX::: " + tsTimepofxfile.TotalMilliseconds);
                // check if data was returned
                if (string.IsNullOrEmpty(output)) { throw new Exception("An Error occured while reading from the pofx."); }
                string separator = ",";
                // Example output "t,10.5,12.0,11.2,850.3" gives start 10.5, stop 12.0, mean 11.2
                // and distance 850.3, while the first field is read but not used; fewer than five
                // fields throw IndexOutOfRangeException.
                string[] pofxFields = System.Text.RegularExpressions.Regex.Split(output.Trim(), separator);
                // pull out datetime
                string stringDate = pofxFields[0];
                // pull out altitude START
                string stringAltStart = pofxFields[1];
                var altStartdub = double.Parse(stringAltStart, CultureInfo.InvariantCulture);
                // pull out altitude STOP
                string stringAltStop = pofxFields[2];
                var altStopdub = double.Parse(stringAltStop, CultureInfo.InvariantCulture);
                // pull out altitude AVE
                string stringAltAverage = pofxFields[3];
                var altAveragedub = double.Parse(stringAltAverage, CultureInfo.InvariantCulture);
                // pull out distance
                string stringRpofxDistance = pofxFields[4];
                var rpofxDistance = double.Parse(stringRpofxDistance, CultureInfo.InvariantCulture);
                log.Debug(@" capture distance of this scan record: " + rpofxDistance);

                // get more rdb status now - dataCreated, lastMod, pointsClassified, ground, build, colour, noiseRemove, waveforms, classlist
                System.Diagnostics.Stopwatch rdbStatusInfoWatchRead = new Stopwatch();
                rdbStatusInfoWatchRead.Start();

                // read the rdb status info
                string responseFromRdbStatus = await QueuedTask.Run(() => ReadRDBStatus(rdbLibPath, p_rppScanRecord), p_cp);

                rdbStatusInfoWatchRead.Stop();
                TimeSpan tsRdbStatusRead = rdbStatusInfoWatchRead.Elapsed;
                log.Debug("!!TIMING FOR READING RDBX STATUS INFO::: " + tsRdbStatusRead.TotalMilliseconds);
                // check if data was returned
                if (string.IsNullOrEmpty(responseFromRdbStatus)) { throw new Exception("An Error occured while reading from the rdbx status."); }
                string rdbStatusSeparator = ";";
                // Field order is created, last modified, then integer counts for classified
                // points, ground, build, colour, noise removal and waveforms, then the class list;
                // index 9 is skipped and index 10 holds the project type, so at least 11 fields
                // are needed here.
                string[] rdbStatusFields = System.Text.RegularExpressions.Regex.Split(responseFromRdbStatus.Trim(), rdbStatusSeparator);
                // pull out data created date
                string dataCreated = rdbStatusFields[0];
                // pull out lastmod
                string lastMod = rdbStatusFields[1];
                // pull out pointsClassified
                int pointsClassified = int.Parse(rdbStatusFields[2], CultureInfo.InvariantCulture);
                // pull out ground
                int ground = int.Parse(rdbStatusFields[3], CultureInfo.InvariantCulture);
                // pull out build
                int build = int.Parse(rdbStatusFields[4], CultureInfo.InvariantCulture);
                // pull out colour
                int color = int.Parse(rdbStatusFields[5], CultureInfo.InvariantCulture);
                // pull out noiseRemoval
                int noiseRemoval = int.Parse(rdbStatusFields[6], CultureInfo.InvariantCulture);
                // pull out waveforms
                string stringWaveforms = rdbStatusFields[7];
                int waveforms = int.Parse(stringWaveforms, CultureInfo.InvariantCulture);
                // pull out classlist
                string s_classList = rdbStatusFields[8];

                //Get Project type
                if (!string.IsNullOrEmpty(rdbStatusFields[10]))
                {
                    // Only the first three characters of the trimmed field are kept, so "abcdef"
                    // sets "abc"; a non-empty value shorter than three characters after trimming
                    // throws and goes to the catch.
                    MainModule.ProjectType = rdbStatusFields[10].Trim().Substring(0, 3);
                    log.Debug("Project Type was updated to " + MainModule.ProjectType);
                }
                //Get Waveform status
                log.Debug("     Has Waveform data before: " + MainModule.HasWaveformData);
                log.Debug("     from rdbx read - waveform: " + stringWaveforms);
                // HasWaveformData is only ever raised here, never cleared, so once any record
                // reports 1 it stays true for later records.
                if (MainModule.HasWaveformData == false)
                {
                    if (waveforms == 1) { MainModule.HasWaveformData = true; }
                }
                log.Debug("     after check main module Has Waveform is now: " + MainModule.HasWaveformData);

                // pass everything to update OC
                var taskUpdateScanRecordOC = UpdateScanRecordOC2(listOfScanRecordsItems, p_rppScanRecord, sTempFile, altStartdub, altStopdub, altAveragedub, rpofxDistance, dataCreated, lastMod, pointsClassified, ground, build, color, noiseRemoval, waveforms, s_classList);
                await taskUpdateScanRecordOC;

                dctResult = taskUpdateScanRecordOC.Result;
            }
            catch (Exception e)
            {
                log.Error("An Error occured while reading the scan data:" + e);
                // Single mode shows a message box and other modes add to the batch error list;
                // either way the exception is rethrown, so callers see the failure rather than an
                // empty dictionary.
                if (MainModule.ImportMode == "Single")
                {
                    MessageBox.Show("An error occured while reading the scan data. Please ensure RiMAP has access to these files. Refer to the documentation for error help.");
                }
                else
                {
                    MainModule.AddToBatchErrorList("Import", MainModule.MainRppItemPath,"Error with reading the scan data.",e.Message,"detail");
                }
                throw;
            }

            log.Info(@"_Read Pofx Async Done_");
            return dctResult;
        }

        /// <summary>
        /// Reads a binary trajectory file, writes a sampled point table to tempFile and returns
        /// success, first altitude, last altitude, mean altitude, the last record's eighth value
        /// and a report.
        /// </summary>
        internal static Tuple<bool, string, string, string, string, string> ReadPOFBinaryToFile(rppScanRecord record, string category, string tempFile)
        {
            bool readTest;
            var readSummary = "";
            // These string defaults stay "0", so a failure before the altitudes are set still
            // yields numbers that can be parsed.
            var firstAltitude = "0";
            var lastAltitude = "0";
            double meanAltitude = 0;
            List<double> listOfscanPointAltitudes = new List<double>();
            string lastRecordValue = "0";
            try
            {
                string pofPath = record.RDBPofxIndiPath;
                log4net.ILog log = MainModule.Log;
                log.Info("READING POF for: " + record.RDBName + " from the pof path: " + pofPath);

                // The factor sets how many records are skipped between samples; see
                // CalcPointFactor.
                uint pointCountFactor = CalcPointFactor(category);
                //Read pof file to extract the altitude and then if its hd copy to an output.

                using (FileStream fs = new FileStream(pofPath, FileMode.Open, FileAccess.Read))
                {

                    string filelength = fs.Length.ToString();

                    using (var binReader = new BinaryReader(fs))
                    {
                        System.Diagnostics.Stopwatch st = new Stopwatch();
                        st.Start();

                        //start after magic value
                        var position = 27;
                        binReader.BaseStream.Position = position;
                        // The loop below stops once the record offset reaches this length in
                        // bytes.
                        var BasePosition = (int)binReader.BaseStream.Length;

                        var hdVersionMajor = binReader.ReadUInt16().ToString();
                        var hdVersionMinor = binReader.ReadUInt16().ToString();
                        uint intOffsetInBytes = binReader.ReadUInt32();

                        readSummary = readSummary + "version " + hdVersionMajor + "." + hdVersionMinor;

                        //part of newer pof file specs, not needed for 1617 apparently.
                        binReader.BaseStream.Position = 41;//40 bytes in BI including fitting padding of 1 byte
                        var reserved = binReader.ReadUInt64();

                        //now the cursor should be at offset in bytes to POFPointData_BI
                        binReader.BaseStream.Position = intOffsetInBytes;

                        StringBuilder stringBuilderPointValue = new StringBuilder();
                        stringBuilderPointValue.AppendLine("ID; LONGITUDE; LATITUDE; ALTITUDE");

                        int Counter = 0;
                        //telliing myself when to stop. 
                        while (intOffsetInBytes < BasePosition)
                        {
                            var longitude = binReader.ReadDouble().ToString();
                            var latitude = binReader.ReadDouble().ToString();
                            var ellipsoidalHeight = binReader.ReadDouble().ToString();
                            var elevation = binReader.ReadDouble();
                            var localX = binReader.ReadDouble().ToString();
                            var localY = binReader.ReadDouble().ToString();
                            var localZ = binReader.ReadDouble().ToString();
                            var intensity = binReader.ReadDouble().ToString();

                            // Rows read "Counter; longitude; latitude; elevation" under the header
                            // line, with doubles formatted in the current culture; the altitude is
                            // the fourth double of the record.
                            stringBuilderPointValue.AppendLine(Counter.ToString() + "; " + longitude + "; " + latitude + "; " + elevation.ToString());
                            // Only the eighth double of the last sampled record survives the loop,
                            // and it is returned as Item5.
                            lastRecordValue = intensity;
                            listOfscanPointAltitudes.Add(elevation);
                            //next record
                            intOffsetInBytes += (64 * pointCountFactor);
                            //set next cursor position
                            binReader.BaseStream.Position = intOffsetInBytes;
                            Counter++;
                        }

                        System.Diagnostics.Stopwatch stopwatch4Write = new Stopwatch();
                        stopwatch4Write.Start();
                        readSummary = readSummary + "This many read: " + Counter;
                        readSummary = readSummary + "\\n " + tempFile;
                        // WriteAllText replaces whatever tempFile held with the whole table at
                        // once.
                        File.WriteAllText(tempFile, stringBuilderPointValue.ToString());
                        // This tests the length of the path string, so any non-empty tempFile
                        // gives true.
                        if (tempFile.Length > 0)
                        {
                            readTest = true;
                        }
                        else
                        {
                            readTest = false;
                        }
                        // Example: sampled altitudes 10, 12, 14 give "10", "14" and a mean of 12.
                        // With no records read the list is empty, so indexing throws
                        // ArgumentOutOfRangeException and the catch returns false with the
                        // altitude strings still "0".
                        firstAltitude = listOfscanPointAltitudes[0].ToString();
                        lastAltitude = listOfscanPointAltitudes[listOfscanPointAltitudes.Count - 1].ToString();
                        meanAltitude = listOfscanPointAltitudes.Sum() / listOfscanPointAltitudes.Count;
                        stopwatch4Write.Stop();
                        TimeSpan ts = stopwatch4Write.Elapsed;

                        st.Stop();
                        TimeSpan ts2 = st.Elapsed;

                        var readReport = $"Record position: {intOffsetInBytes}; point factor: {pointCountFactor}; base length: {BasePosition}; count: {Counter}; size of pof file: {filelength}; calculated average alt: {meanAltitude}";

                        log.Debug($"Read pof to {tempFile} of size {tempFile.Length}");
                        // Altitudes are turned into text with the current culture, and
                        // ReadPofRdbAsync parses them back with the current culture, so the two
                        // must stay in step.
                        return Tuple.Create<bool, string, string, string, string, string>(readTest, firstAltitude, lastAltitude, meanAltitude.ToString(), lastRecordValue, readReport);
                    }
                }
            }
            catch (Exception ex)
            {
                readTest = false;
                // The report is the exception message followed by the partial summary;
                // ReadPofRdbAsync does not test Item1, so these fallback values still flow on.
                return Tuple.Create<bool, string, string, string, string, string>(readTest, firstAltitude, lastAltitude, meanAltitude.ToString(), "0", ex.Message + "Additionally: " + readSummary);
            }
        }


        /// <summary>
        /// Follows the same pattern as UpdateScanRecordOC2 but writes only the altitudes and the
        /// scan length.
        /// </summary>
        internal static async Task<Dictionary<string, rppScanRecord>> UpdateScanRecordOC1(ObservableCollection<rppScanRecord> listOfScanRecordsItems, rppScanRecord p_rppScanRecord, string tempFile, double altStartdub, double altStopdub, double altAvedub, double rpofDistance)
        {
            log4net.ILog log = MainModule.Log;
            log.Info("...Update Scan Record OC 1...rdb1");

            Dictionary<string, rppScanRecord> dctResult = new Dictionary<string, rppScanRecord>();
            var _lockItemCollection = new object();

            try
            {

                await QueuedTask.Run(() =>
                {

                    lock (_lockItemCollection)
                    {
                        if (listOfScanRecordsItems.Any(x => x.RDBName == p_rppScanRecord.RDBName))
                        {
                            p_rppScanRecord.AltStart = altStartdub;
                            p_rppScanRecord.AltStop = altStopdub;
                            p_rppScanRecord.AltAve = altAvedub;
                            p_rppScanRecord.ScanLength = rpofDistance;
                        }
                    }
                });

                // The entry is added even when no item matched by RDBName, and any exception
                // leaves the dictionary empty.
                dctResult.Add(tempFile, p_rppScanRecord);
            }
            catch (Exception e)
            {
                log.Error("Error caught on Update Scan Record rdb1: " + e);
            }

            log.Info(@"___Update Scan Record OC 1___done");
            return dctResult;
        }


        /// <summary>
        /// Reads a record's trajectory file in .NET rather than through a script, adds its distance
        /// to MainModule.TotalCaptureDistance and updates the record through UpdateScanRecordOC1.
        /// </summary>
        internal static async Task<Dictionary<string, rppScanRecord>> ReadPofRdbAsync(rppScanRecord p_rppScanRecord, ObservableCollection<rppScanRecord> listOfScanRecordsItems, ObservableCollection<rppSensorDescription> rppScanner, CancelableProgressor p_cp)
        {
            log4net.ILog log = MainModule.Log;
            log.Info(@".Read Pof Async.");

            Dictionary<string, rppScanRecord> dctResult = new Dictionary<string, rppScanRecord>();
            try
            {
                var sTempFile = System.IO.Path.GetTempFileName();
                System.Diagnostics.Stopwatch timepoffile = new Stopwatch();
                timepoffile.Start();
                //Get scanner category from RIMAP DictList of scanners
                string scannerRecorded = rppScanner[p_rppScanRecord.ScannerReference].ScannerCategory;

                Tuple<bool, string, string, string, string, string> tupleAltitude = await QueuedTask.Run(() => ReadPOFBinaryToFile(p_rppScanRecord, scannerRecorded, sTempFile), p_cp);
                timepoffile.Stop();
                TimeSpan tsTimeRead = timepoffile.Elapsed;
                log.Debug("TIMING FOR READING POF::: " + tsTimeRead.TotalMilliseconds);
                log.Debug("Result of POF READ boolian: " + tupleAltitude.Item1 + " message: " + tupleAltitude.Item6);

                // update the altitude for current scan
                var altStartdub = double.Parse(tupleAltitude.Item2, CultureInfo.CurrentCulture);
                var altStopdub = double.Parse(tupleAltitude.Item3, CultureInfo.CurrentCulture);
                var altAveragedub = double.Parse(tupleAltitude.Item4, CultureInfo.CurrentCulture);
                var rpofxDistance = double.Parse(tupleAltitude.Item5, CultureInfo.CurrentCulture);
                log.Debug("Trajectory Distance/length: " + rpofxDistance);
                // The distance is added to a running total in MainModule, so each call accumulates
                // into it.
                MainModule.TotalCaptureDistance += rpofxDistance;
                log.Debug("Accumulative total Capture DISTANCE: " + MainModule.TotalCaptureDistance);
                var taskGetDictionary = UpdateScanRecordOC1(listOfScanRecordsItems, p_rppScanRecord, sTempFile, altStartdub, altStopdub, altAveragedub, rpofxDistance);
                await taskGetDictionary;
                dctResult = taskGetDictionary.Result;
            }
            catch (Exception ex)
            {
                // Errors are logged and added to the batch list but not rethrown, so the caller
                // gets an empty dictionary, unlike ReadRdbxPofxAsync.
                log.Error("Error while reading pof file " + ex.Message);
                MainModule.AddToBatchErrorList("Import", MainModule.MainRppItemPath, "Error with reading pof file.", ex.Message, "detail");
            }

            return dctResult;
        }

        /// <summary>
        /// Returns the sampling stride in records: 25 for "ALS" and "BLS", and 50 for "MLS", "ULS",
        /// "FULL" and any other or null category. Matching is case-sensitive, so "als" gets 50;
        /// with 64-byte records the step is 1600 or 3200 bytes.
        /// </summary>
        internal static uint CalcPointFactor(string category)
        {

            uint pointCountFactor = 50;

            if (category == "MLS")
            {
                pointCountFactor = 50;
            }

            if (category == "ALS")
            {
                pointCountFactor = 25;
            }

            if (category == "ULS")
            {
                pointCountFactor = 50;
            }

            if (category == "BLS")
            {
                pointCountFactor = 25;
            }

            if (category == "FULL")
            {
                pointCountFactor = 50;
            }

            return pointCountFactor;
        }

        /// <summary>
        /// Returns a boolian if able to read the pof path provided: reading a pof file and calcuating its length from start to end of point cloud.
        /// </summary>
        /// <param name="pofFilePath"></param>
        /// <param name="category"></param>
        /// <param name="p_cp"></param>
        /// <returns></returns>
        internal static Tuple<bool, double, string> ReadPOFBinaryDistance(string pofFilePath, string category, CancelableProgressor p_cp)
        {
            log4net.ILog log = MainModule.Log;
            log.Info("...Read POF Binary Distance.. reading " + pofFilePath + " and category " + category);
            //Read pof file to extract the altitude and then if its hd copy to an output.
            List<double> listOfscanPointAltitudes = new List<double>();
            double outputDouble = 0;

            try
            {
                // The progressor advances one step on each call, before the file is opened.
                p_cp.Message = "Reading POF...";
                p_cp.Value += 1;
                uint pointCountFactor = CalcPointFactor(category);

                using (FileStream fs = new FileStream(pofFilePath, FileMode.Open, FileAccess.Read))
                {
                    string filelength = fs.Length.ToString();

                    using (var binReader = new BinaryReader(fs))
                    {

                        // Stopwatch to time how an operation is taking in the loop
                        System.Diagnostics.Stopwatch stopWatchReadPof = new Stopwatch();
                        stopWatchReadPof.Start();

                        // The header layout and sampling match ReadPOFBinaryToFile, but nothing is
                        // written and no altitudes are returned.
                        var position = 27;
                        binReader.BaseStream.Position = position;
                        var BasePosition = (int)binReader.BaseStream.Length;

                        var hdVersionMajor = binReader.ReadUInt16().ToString();
                        var hdVersionMinor = binReader.ReadUInt16().ToString();
                        uint intOffsetInBytes = binReader.ReadUInt32();

                        binReader.BaseStream.Position = 41;
                        var reserved = binReader.ReadUInt64();


                        binReader.BaseStream.Position = intOffsetInBytes;

                        int Counter = 0;
                        //telliing myself when to stop. 
                        while (intOffsetInBytes < BasePosition)
                        {
                            var longitude = binReader.ReadDouble();
                            var latitude = binReader.ReadDouble();
                            var ellipsoidalHeight = binReader.ReadDouble();
                            var elevation = binReader.ReadDouble();
                            var localX = binReader.ReadDouble();
                            var localY = binReader.ReadDouble();
                            var localZ = binReader.ReadDouble();
                            // outputDouble is overwritten by each record, so the method returns
                            // the eighth double of the last sampled record, or 0 when none was
                            // read.
                            outputDouble = binReader.ReadDouble();

                            listOfscanPointAltitudes.Add(elevation);
                            //next record
                            intOffsetInBytes += (64 * pointCountFactor);
                            //set next cursor position
                            binReader.BaseStream.Position = intOffsetInBytes;
                            Counter++;
                        }
                        stopWatchReadPof.Stop();
                        TimeSpan ts = stopWatchReadPof.Elapsed;

                        string readSummary = $"Record position: {intOffsetInBytes}; point factor: {pointCountFactor}; base length: {BasePosition}; count: {Counter}; size of pof file: {filelength}";

                        bool readTest = true;
                        log.Info("___Read POF Binary Distance___");
                        return Tuple.Create<bool, double, string>(readTest, outputDouble, readSummary);
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the value read so far is still returned alongside false, so callers
                // must check Item1.
                return Tuple.Create<bool, double, string>(false, outputDouble, "Error: " + ex.Message);
            }
        }
    }
}

/*
 * Opens ArcGIS geodatabases and checks which RiMAP datasets they hold. The ArcGIS data calls all
 * run through QueuedTask.Run, so they execute on the queued worker thread. A path ending in ".sde"
 * is opened as an enterprise connection file, and any other path as a file geodatabase folder. The
 * table, feature class and relationship class checks share one pattern: fetch a definition, and
 * treat a GeodatabaseException as absence. The IfGDBExistsAsync overloads chain these checks one
 * after another to fill nine shared boolean flags on MainModule, while GetFullExtent queries the
 * hosted feature service over HTTP.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace RiMAP
{  
    internal partial class GeodataLibrary
    {
        /// <summary>
        /// Opens the geodatabase at p_gdbPath, with p_cps as the progressor for the queued work,
        /// and returns null instead of throwing when opening fails; the warning log then holds the
        /// reason. The path must be at least four characters long, because the suffix test runs
        /// before the try block and Substring throws on a shorter string. A non-null result is an
        /// open Geodatabase that this method does not dispose, so the caller must.
        /// </summary>
        internal static async Task<ArcGIS.Core.Data.Geodatabase> GetGeodatabaseAsync(string p_gdbPath, ArcGIS.Desktop.Framework.Threading.Tasks.CancelableProgressor p_cps, log4net.ILog p_log)
        {            
            p_log.Info("..Get Geodatabase Async..: " + p_gdbPath);
            ArcGIS.Core.Data.Geodatabase gdbResult = null;
            string dbType = "file";
            // Only an exact, case-sensitive ".sde" ending selects an enterprise connection:
            // "C:\data\main.sde" gives sde, while "C:\data\RiMAP.gdb" or "MAIN.SDE" stay on the
            // file branch.
            if (p_gdbPath.Substring(p_gdbPath.Length - 4) == ".sde")
                dbType = "sde";
            try
            {
                if (dbType == "file")
                {
                    // The constructor runs inside QueuedTask.Run and writes to the captured
                    // gdbResult, which is read only after the await completes.
                    await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
                    {
                        gdbResult = new ArcGIS.Core.Data.Geodatabase(
                        new ArcGIS.Core.Data.FileGeodatabaseConnectionPath(new Uri(p_gdbPath, UriKind.Absolute)));
                    }, p_cps);
                }
                else
                {
                    // An .sde path names a connection file, so it is wrapped in
                    // DatabaseConnectionFile rather than FileGeodatabaseConnectionPath.
                    await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
                    {
                        gdbResult = new ArcGIS.Core.Data.Geodatabase(
                        new ArcGIS.Core.Data.DatabaseConnectionFile(new Uri(p_gdbPath, UriKind.Absolute)));
                    }, p_cps);

                }
            }
            catch (Exception ex)
            {
                // Any failure to open, such as a malformed URI or an unreachable database, ends
                // here and leaves gdbResult null.
                p_log.Warn("Get Geodatabase failed: " + ex.Message);
            }
            // The done entry is logged only on success, so its absence next to the warning marks a
            // failed open.
            if (gdbResult != null)
                p_log.Info("__Get Geodatabase Async done__ ");
            return gdbResult;
        }    
        
        /// <summary>
        /// Works like the overload above without a progressor, but first checks that the path
        /// exists on disk before opening it.
        /// </summary>
        internal static async Task<ArcGIS.Core.Data.Geodatabase> GetGeodatabaseAsync(string p_gdbPath, log4net.ILog p_log)
        {            
            p_log.Info("..Get Geodatabase Async..: " + p_gdbPath);
            ArcGIS.Core.Data.Geodatabase gdbResult = null;
            string dbType = "file";
            if (p_gdbPath.Substring(p_gdbPath.Length - 4) == ".sde")
                dbType = "sde";
            try
            {
                if (dbType == "file")
                {
                    // A file geodatabase is a folder, hence Directory.Exists. The error is only
                    // logged and the open is still attempted, so a missing folder ends in the
                    // catch below with a null result.
                    if (!Directory.Exists(p_gdbPath))
                    {
                        p_log.Error("Database path not found. Check network connect.");                        
                    }
                    await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
                    {
                        gdbResult = new ArcGIS.Core.Data.Geodatabase(
                        new ArcGIS.Core.Data.FileGeodatabaseConnectionPath(new Uri(p_gdbPath, UriKind.Absolute)));
                    });
                }
                else
                {
                    // An .sde connection is a single file, hence File.Exists; as on the file
                    // branch, a miss is only logged.
                    if (!File.Exists(p_gdbPath))
                    {
                        p_log.Error("Database path not found. Check network connect.");
                    }
                    await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
                    {
                        gdbResult = new ArcGIS.Core.Data.Geodatabase(
                        new ArcGIS.Core.Data.DatabaseConnectionFile(new Uri(p_gdbPath, UriKind.Absolute)));
                    });
                    
                }
            }
            catch (Exception ex)
            {
                p_log.Warn("Get Geodatabase failed: " + ex.Message);                
            }
            if (gdbResult != null)
                p_log.Info("__Get Geodatabase Async done__ ");
            return gdbResult;
        }    

        /// <summary>
        /// Refreshes the nine MainModule existence flags for the RiMAP datasets, showing p_cp while
        /// each check runs. For gdbType "sde" it opens MainModule.GeodatabasePath and ignores
        /// rimapGDBPath; any other value opens rimapGDBPath as a file geodatabase. This overload
        /// has no catch, so an error while opening the database faults the returned task and leaves
        /// every flag false.
        /// </summary>
        internal static Task IfGDBExistsAsync(string rimapGDBPath, string gdbType, ArcGIS.Desktop.Framework.Threading.Tasks.CancelableProgressor p_cp)
        {            
            log4net.ILog log = MainModule.Log;

            // The flags are cleared before the queued work starts, so a caller awaiting the task
            // never sees values left over from an earlier database.
            MainModule.TrajectoryFCExists = false;
            MainModule.OverviewFCExists = false;
            MainModule.ExtentFCExists = false;
            MainModule.LocationFCExists = false;
            MainModule.ProjectTblExists = false;

            MainModule.ProjectTrajectoryRCExists = false;
            MainModule.ProjectExtentRCExists = false;
            MainModule.ProjectLocationRCExists = false;
            MainModule.ProjectOverviewRCExists = false;

            return ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(async () =>
            {
                ArcGIS.Core.Data.Geodatabase gdb;
                if (gdbType == "sde")
                {
                    gdb = new ArcGIS.Core.Data.Geodatabase(
                        new ArcGIS.Core.Data.DatabaseConnectionFile(new Uri(MainModule.GeodatabasePath)));
                }
                else
                {
                    gdb = new ArcGIS.Core.Data.Geodatabase(
                    new ArcGIS.Core.Data.FileGeodatabaseConnectionPath(
                    new Uri(rimapGDBPath, UriKind.Absolute)));
                }
                // The using block disposes the connection after the nine checks, so the
                // Geodatabase must not be kept beyond this lambda.
                using (gdb)
                {                                                                
                    // Each check is awaited before the next one starts, so the checks run one at a
                    // time against the same open connection, and reading Result after the await
                    // cannot block. A check that catches its own error returns false, so a false
                    // flag means either not found or not checkable.
                    var taskTrajectoryFCExists = FeatureClassExistsAsync(gdb, Properties.Settings.Default.RiMAP_FeatureClass_Name_Trajectory, p_cp);
                    await taskTrajectoryFCExists;

                    MainModule.TrajectoryFCExists = taskTrajectoryFCExists.Result;                    
                    var taskOverviewFCExists = FeatureClassExistsAsync(gdb, Properties.Settings.Default.RiMAP_FeatureClass_Name_Overview, p_cp);
                    await taskOverviewFCExists;
                    MainModule.OverviewFCExists = taskOverviewFCExists.Result;

                    var taskExtentFCExists = FeatureClassExistsAsync(gdb, Properties.Settings.Default.RiMAP_FeatureClass_Name_Extent, p_cp);
                    await taskExtentFCExists;
                    MainModule.ExtentFCExists = taskExtentFCExists.Result;

                    var taskLocationFCExists = FeatureClassExistsAsync(gdb, Properties.Settings.Default.RiMAP_FeatureClass_Name_Location, p_cp);
                    await taskLocationFCExists;
                    MainModule.LocationFCExists = taskLocationFCExists.Result;

                    // The project table is probed as a TableDefinition, unlike the four feature
                    // classes before it.
                    var taskPrjTableExists = TableExistsAsync(gdb, Properties.Settings.Default.RiMAP_Table_Name_Project, p_cp);
                    await taskPrjTableExists;
                    MainModule.ProjectTblExists = taskPrjTableExists.Result;

                    // The relationship class flags follow the same found-or-false rule, through
                    // RelationshipClassExistsAsync.
                    var taskProjectTrajectoryRCExists = RelationshipClassExistsAsync(gdb, Properties.Settings.Default.RiMAP_RelationshipClass_Name_ProjectTrajectory, p_cp);
                    await taskProjectTrajectoryRCExists;
                    MainModule.ProjectTrajectoryRCExists = taskProjectTrajectoryRCExists.Result;

                    var taskProjectExtentRCExists = RelationshipClassExistsAsync(gdb, Properties.Settings.Default.RiMAP_RelationshipClass_Name_ProjectExtent, p_cp);
                    await taskProjectExtentRCExists;
                    MainModule.ProjectExtentRCExists = taskProjectExtentRCExists.Result;

                    var taskProjectLocationRCExists = RelationshipClassExistsAsync(gdb, Properties.Settings.Default.RiMAP_RelationshipClass_Name_ProjectLocation, p_cp);
                    await taskProjectLocationRCExists;
                    MainModule.ProjectLocationRCExists = taskProjectLocationRCExists.Result;

                    var taskProjectOverviewRCExists = RelationshipClassExistsAsync(gdb, Properties.Settings.Default.RiMAP_RelationshipClass_Name_ProjectOverview, p_cp);
                    await taskProjectOverviewRCExists;
                    MainModule.ProjectOverviewRCExists = taskProjectOverviewRCExists.Result;
                    // Only three of the nine flags appear in this log entry.
                    log.Debug($"ifGDBExistsAsync returned: trajFCExists = {MainModule.TrajectoryFCExists} and overviewFCExits = {MainModule.OverviewFCExists} and prjTableExists = {MainModule.ProjectTblExists.ToString()}");                    

                }
            });
        }
        /// <summary>
        /// Checks only the project table, in the database at MainModule.GeodatabasePath, which is
        /// always opened as a connection file. It returns whether that table exists and also stores
        /// the answer in MainModule.ProjectTblExists, leaving the other eight flags untouched.
        /// </summary>
        internal static Task<bool> GDBpreCheckAsync()
        {
            bool sResult = false;

            return ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(async () =>
            {
                // The connection is built outside the try block, so a failure to open faults the
                // returned task instead of yielding false.
                ArcGIS.Core.Data.Geodatabase gdb = new ArcGIS.Core.Data.Geodatabase(
                        new ArcGIS.Core.Data.DatabaseConnectionFile(new Uri(MainModule.GeodatabasePath)));

                try
                {
                    using (gdb)
                    {
                        var taskPrjTableExists = TableExistsAsync(gdb, Properties.Settings.Default.RiMAP_Table_Name_Project);
                        await taskPrjTableExists;
                        MainModule.ProjectTblExists = taskPrjTableExists.Result;
                        sResult = taskPrjTableExists.Result;
                    }                       
                    
                }
                catch 
                {
                    
                }
                // The empty catch swallows errors inside the using block, leaving sResult false
                // and ProjectTblExists at its previous value.
                return sResult;
            });
        } 
        
        
        /// <summary>
        /// Runs the same nine checks as the progressor overload, but the task yields only whether
        /// the trajectory feature class was found. The other eight results reach callers only
        /// through the MainModule flags. For example, a database holding every dataset except the
        /// overview feature class returns true while OverviewFCExists is false.
        /// </summary>
        internal static Task<bool> IfGDBExistsAsync(string rimapGDBPath, string gdbType)
        {                     
            var log = MainModule.Log;
            log.Info(".If GDB Exists Async.");
            bool sResult = false;

            MainModule.TrajectoryFCExists = false;
            MainModule.OverviewFCExists = false;
            MainModule.ExtentFCExists = false;
            MainModule.LocationFCExists = false;
            MainModule.ProjectTblExists = false;

            MainModule.ProjectTrajectoryRCExists = false;
            MainModule.ProjectExtentRCExists = false;
            MainModule.ProjectLocationRCExists = false;
            MainModule.ProjectOverviewRCExists = false;

            return ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(async () =>
            {
                ArcGIS.Core.Data.Geodatabase gdb;
                if (gdbType == "sde")
                {
                    gdb = new ArcGIS.Core.Data.Geodatabase(
                        new ArcGIS.Core.Data.DatabaseConnectionFile(new Uri(MainModule.GeodatabasePath)));
                }
                else
                {
                    gdb = new ArcGIS.Core.Data.Geodatabase(
                    new ArcGIS.Core.Data.FileGeodatabaseConnectionPath(
                    new Uri(rimapGDBPath, UriKind.Absolute)));
                }

                // The connection is opened before this try, so only failures inside the checks are
                // swallowed; an open failure still faults the task.
                try
                {
                    using (gdb)
                    {                        
                        var taskTrajectoryFCExists = FeatureClassExistsAsync(gdb, Properties.Settings.Default.RiMAP_FeatureClass_Name_Trajectory);
                        await taskTrajectoryFCExists;

                        MainModule.TrajectoryFCExists = taskTrajectoryFCExists.Result;
                        // The return value comes from this first check alone; later checks only
                        // update flags.
                        sResult = taskTrajectoryFCExists.Result;
                        var taskOverviewFCExists = FeatureClassExistsAsync(gdb, Properties.Settings.Default.RiMAP_FeatureClass_Name_Overview);
                        await taskOverviewFCExists;
                        MainModule.OverviewFCExists = taskOverviewFCExists.Result;

                        var taskExtentFCExists = FeatureClassExistsAsync(gdb, Properties.Settings.Default.RiMAP_FeatureClass_Name_Extent);
                        await taskExtentFCExists;
                        MainModule.ExtentFCExists = taskExtentFCExists.Result;

                        var taskLocationFCExists = FeatureClassExistsAsync(gdb, Properties.Settings.Default.RiMAP_FeatureClass_Name_Location);
                        await taskLocationFCExists;
                        MainModule.LocationFCExists = taskLocationFCExists.Result;

                        var taskPrjTableExists = TableExistsAsync(gdb, Properties.Settings.Default.RiMAP_Table_Name_Project);
                        await taskPrjTableExists;
                        MainModule.ProjectTblExists = taskPrjTableExists.Result;

                        var taskProjectTrajectoryRCExists = RelationshipClassExistsAsync(gdb, Properties.Settings.Default.RiMAP_RelationshipClass_Name_ProjectTrajectory);
                        await taskProjectTrajectoryRCExists;
                        MainModule.ProjectTrajectoryRCExists = taskProjectTrajectoryRCExists.Result;

                        var taskProjectExtentRCExists = RelationshipClassExistsAsync(gdb, Properties.Settings.Default.RiMAP_RelationshipClass_Name_ProjectExtent);
                        await taskProjectExtentRCExists;
                        MainModule.ProjectExtentRCExists = taskProjectExtentRCExists.Result;

                        var taskProjectLocationRCExists = RelationshipClassExistsAsync(gdb, Properties.Settings.Default.RiMAP_RelationshipClass_Name_ProjectLocation);
                        await taskProjectLocationRCExists;
                        MainModule.ProjectLocationRCExists = taskProjectLocationRCExists.Result;

                        var taskProjectOverviewRCExists = RelationshipClassExistsAsync(gdb, Properties.Settings.Default.RiMAP_RelationshipClass_Name_ProjectOverview);
                        await taskProjectOverviewRCExists;
                        MainModule.ProjectOverviewRCExists = taskProjectOverviewRCExists.Result;

                        log.Debug($"ifGDBExistsAsync returned: trajFCExists = {MainModule.TrajectoryFCExists} and overviewFCExits = {MainModule.OverviewFCExists} and prjTableExists = {MainModule.ProjectTblExists.ToString()}");
                        log.Debug($"                         Relationships: ProjTraj = {MainModule.ProjectTrajectoryRCExists} ProjExtent = {MainModule.ProjectExtentRCExists} ProjLocdation = {MainModule.ProjectLocationRCExists} ProjOverview = {MainModule.ProjectOverviewRCExists}");

                    }                       
                    
                }
                catch 
                {
                    
                }
                finally
                { 
                    // The finally runs whether or not a check threw, so the completion entry with
                    // the returned value is logged on every path that gets this far.
                    gdb.Dispose();
                    log.Info("_If GDB Exists Async_done " + sResult.ToString());
                }
                return sResult;
            });
        }
        /// <summary>
        /// Reports whether the database at gdbPath can be opened, returning false instead of
        /// throwing for any open failure after the suffix test. For a file geodatabase, a
        /// successful open sets all nine MainModule flags to true without probing the datasets one
        /// by one. For an .sde path the flags keep whatever values they already had.
        /// </summary>
        public static Task<bool> GDBExistsAsync(string gdbPath)
        {
            var log = MainModule.Log;
            log.Debug(".GDB Exists Async. " + gdbPath);
            
            string dbType = "file";
            if (gdbPath.Substring(gdbPath.Length - 4) == ".sde")
                dbType = "sde";

            return ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                try
                {
                    if (dbType == "file")
                    {
                        var gdb = new ArcGIS.Core.Data.Geodatabase(
                            new ArcGIS.Core.Data.FileGeodatabaseConnectionPath(new Uri(gdbPath, UriKind.Absolute)));
                        // The connection is closed at once; only the fact that the constructor
                        // succeeded matters here.
                        gdb.Dispose();
                        MainModule.TrajectoryFCExists = true;
                        MainModule.OverviewFCExists = true;
                        MainModule.ExtentFCExists = true;
                        MainModule.LocationFCExists = true;

                        MainModule.ProjectTblExists = true;

                        MainModule.ProjectTrajectoryRCExists = true;
                        MainModule.ProjectExtentRCExists = true;
                        MainModule.ProjectLocationRCExists = true;
                        MainModule.ProjectOverviewRCExists = true;
                    }
                    else
                    {
                        var gdb = new ArcGIS.Core.Data.Geodatabase(
                            new ArcGIS.Core.Data.DatabaseConnectionFile(new Uri(gdbPath, UriKind.Absolute)));
                        gdb.Dispose();
                    }                        
                    
                    // Both branches reach this point only when the constructor did not throw.
                    log.Info("RiMAP.gdb does exist in project.");
                    return true;
                }
                catch (ArcGIS.Core.Data.Exceptions.GeodatabaseEnterpriseException ex)
                {
                    // Enterprise connection failures are logged as errors, separately from the
                    // not-found case below.
                    log.Error("An enterprise geodatabase excpetion error occured: " + ex);
                    return false;
                }
                catch (ArcGIS.Core.Data.Exceptions.GeodatabaseNotFoundOrOpenedException)
                {
                    // A database that cannot be found or opened is logged at warning level rather
                    // than as an error.
                    log.Warn("A RiMAP.gdb wasn't found in the project. ");
                    return false;
                }
                catch (Exception ex)
                {
                    log.Error("Something is wrong with the geodatabase selected: " + ex);
                    return false;
                }
            });
        }

        
        /// <summary>
        /// Returns true only when a table definition named tableName can be fetched from the open
        /// geodatabase. A GeodatabaseException is read as absence and logged at info level.
        /// InvalidOperationException and ArgumentException are logged as errors and also give
        /// false, and any other exception faults the returned task. p_cp is passed to the queued
        /// work.
        /// </summary>
        public static async Task<bool> TableExistsAsync(ArcGIS.Core.Data.Geodatabase geodatabase, string tableName, ArcGIS.Desktop.Framework.Threading.Tasks.CancelableProgressor p_cp)
        {
            var log = MainModule.Log;
            bool bExists = false;
            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                try
                {
                    // Fetching the definition is the existence probe; it is disposed straight away
                    // because only the success of the call matters.
                    geodatabase.GetDefinition<ArcGIS.Core.Data.TableDefinition>(tableName).Dispose();
                    bExists = true;
                }
                catch (ArcGIS.Core.Data.Exceptions.GeodatabaseException)
                {
                    log.Info($"Table '{tableName}' does not exist in the target gdb.");
                }
                catch (InvalidOperationException ex)
                {
                    log.Error("Invalid exception caught in TableExistsAsync: " + ex.Message, ex);
                }
                catch (ArgumentException ex)
                {
                    log.Error("Argument exception caught in TableExistsAsync: " + ex.Message, ex);
                }
            },p_cp);
            return bExists;
        }

        /// <summary>
        /// Runs the same probe as the overload above without a progressor, and writes a debug entry
        /// on each call.
        /// </summary>
        public static async Task<bool> TableExistsAsync(ArcGIS.Core.Data.Geodatabase geodatabase, string tableName)
        {            
            var log = MainModule.Log;
            log.Debug("..Table Exists Async..");
            bool bExists = false;
            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                try
                {
                    geodatabase.GetDefinition<ArcGIS.Core.Data.TableDefinition>(tableName).Dispose();
                    bExists = true;
                }
                catch (ArcGIS.Core.Data.Exceptions.GeodatabaseException)
                {
                    log.Info($"Table '{tableName}' does not exist in the target gdb.");
                }
                catch (InvalidOperationException ex)
                {
                    log.Error("Invalid exception caught in TableExistsAsync: " + ex.Message, ex);
                }
                catch (ArgumentException ex)
                {
                    log.Error("Argument exception caught in TableExistsAsync: " + ex.Message, ex);
                }
            });
            return bExists;
        }

        /// <summary>
        /// Returns whether at least one row of the project table has ProjectName equal to projName.
        /// Any failure, such as a missing project table, is logged and gives false, so false does
        /// not prove the name is free.
        /// </summary>
        internal static Task<bool> ProjectExists(ArcGIS.Core.Data.Geodatabase mainGdb, string projName)
            {
            var log = MainModule.Log;            
            return ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                try
                {
                    using (var projectTable = mainGdb.OpenDataset<ArcGIS.Core.Data.Table>(Properties.Settings.Default.RiMAP_Table_Name_Project))
                    {
                        // Single quotes are doubled so the SQL literal stays intact: River's Edge
                        // becomes ProjectName = 'River''s Edge'. A null projName becomes an empty
                        // string in the interpolation, giving ProjectName = ''.
                        ArcGIS.Core.Data.QueryFilter queryFilter = new ArcGIS.Core.Data.QueryFilter
                        {
                            WhereClause = $"ProjectName = '{projName?.Replace("'", "''")}'"
                        };

                        // An ObjectID selection only gathers row ids, which is enough to count
                        // matches without reading attribute values.
                        using (ArcGIS.Core.Data.Selection selection = projectTable.Select(queryFilter, ArcGIS.Core.Data.SelectionType.ObjectID, ArcGIS.Core.Data.SelectionOption.Normal))    
                        {
                            // The using blocks dispose the selection and the table even on this
                            // early return.
                            if (selection.GetCount() > 0)
                            {
                                log.Debug("Does project exist in table: " + true);
                                return true;
                            }
                        }                            
                    }
                    log.Debug("Does project exist in table: " + false);
                    return false;
                }
                catch (Exception ex)
                {
                    log.Error("Project exists issue: returned false, " + ex.Message);
                    return false;
                }
            });
        }

        /// <summary>
        /// Returns whether the project table holds any rows at all, using the same
        /// false-on-any-error rule as ProjectExists.
        /// </summary>
        internal static Task<bool> AnyProjectsInSchema(ArcGIS.Core.Data.Geodatabase mainGdb)
        {
            var log = MainModule.Log;           
            return ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                try
                {
                    using (var projectTable = mainGdb.OpenDataset<ArcGIS.Core.Data.Table>(Properties.Settings.Default.RiMAP_Table_Name_Project))
                    {
                        // The where clause 1=1 is true for every row, so the selection covers the
                        // whole table.
                        ArcGIS.Core.Data.QueryFilter queryFilter = new ArcGIS.Core.Data.QueryFilter
                        {
                            WhereClause = $"1=1"
                        };

                        using (ArcGIS.Core.Data.Selection selection = projectTable.Select(queryFilter, ArcGIS.Core.Data.SelectionType.ObjectID, ArcGIS.Core.Data.SelectionOption.Normal))
                        {
                            if (selection.GetCount() > 0)
                            {
                                log.Debug("There is one or more projects in the project table");
                                return true;
                            }
                        }
                    }
                    log.Debug("no projects in the project table.");
                    return false;
                }
                catch (Exception ex)
                {
                    log.Error("AnyProjectsInSchema: returned false, " + ex.Message);
                    return false;
                }
            });
        }

        /// <summary>
        /// Probes for a feature class by fetching a FeatureClassDefinition, with the same exception
        /// mapping as TableExistsAsync. A GeodatabaseException means absent, the two argument-style
        /// exceptions are logged as errors, and all three give false.
        /// </summary>
        public static async Task<bool> FeatureClassExistsAsync(ArcGIS.Core.Data.Geodatabase geodatabase, string featureClassName, ArcGIS.Desktop.Framework.Threading.Tasks.CancelableProgressor p_cp)
        {
            bool bExists = false;
            var log = MainModule.Log;
            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                try
                {
                    geodatabase.GetDefinition<ArcGIS.Core.Data.FeatureClassDefinition>(featureClassName).Dispose();
                    bExists = true;                    
                }
                catch (ArcGIS.Core.Data.Exceptions.GeodatabaseException)
                {
                    log.Info($"Feature Class '{featureClassName}' does not exist in the target gdb.");
                }
                catch (InvalidOperationException ex)
                {
                    log.Error("Invalid exception caught in FeatureClassExistsAsync: " + ex.Message, ex);
                }
                catch (ArgumentException ex)
                {
                    log.Error("Argument exception caught in FeatureClassExistsAsync: " + ex.Message, ex);
                }
            },p_cp);
            return bExists;
        }

        /// <summary>
        /// Runs the same feature class probe without a progressor; the IfGDBExistsAsync overload
        /// without one calls this form.
        /// </summary>
        public static async Task<bool> FeatureClassExistsAsync(ArcGIS.Core.Data.Geodatabase geodatabase, string featureClassName)
        {
            bool bExists = false;
            var log = MainModule.Log;
            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                try
                {
                    geodatabase.GetDefinition<ArcGIS.Core.Data.FeatureClassDefinition>(featureClassName).Dispose();
                    bExists = true;
                }
                catch (ArcGIS.Core.Data.Exceptions.GeodatabaseException)
                {
                    log.Info($"Feature Class '{featureClassName}' does not exist in the target gdb.");                    
                }
                catch (InvalidOperationException ex)
                {
                    log.Error("Invalid exception caught in FeatureClassExistsAsync: " + ex.Message, ex);
                }
                catch (ArgumentException ex)
                {
                    log.Error("Argument exception caught in FeatureClassExistsAsync: " + ex.Message, ex);
                }
            });
            return bExists;
        }

        /// <summary>
        /// Probes for a relationship class through RelationshipClassDefinition, with the same
        /// outcomes as the table and feature class probes.
        /// </summary>
        public static async Task<bool> RelationshipClassExistsAsync(ArcGIS.Core.Data.Geodatabase geodatabase, string relationshipClassName, ArcGIS.Desktop.Framework.Threading.Tasks.CancelableProgressor p_cp)
        {
            bool bExists = false;
            var log = MainModule.Log;
            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                try
                {
                    geodatabase.GetDefinition<ArcGIS.Core.Data.RelationshipClassDefinition>(relationshipClassName).Dispose();
                    bExists = true;                    
                }
                catch (ArcGIS.Core.Data.Exceptions.GeodatabaseException)
                {
                    log.Info($"Relationship Class '{relationshipClassName}' does not exist in the target gdb.");
                }
                catch (InvalidOperationException ex)
                {
                    log.Error("Invalid exception caught in RealtionshipClassExistsAsync: " + ex.Message, ex);
                }
                catch (ArgumentException ex)
                {
                    log.Error("Argument exception caught in RealtionshipClassExistsAsync: " + ex.Message, ex);
                }
            },p_cp);
            return bExists;
        }

        /// <summary>
        /// Runs the same relationship class probe without a progressor, as used by the
        /// Task&lt;bool&gt; IfGDBExistsAsync overload.
        /// </summary>
        public static async Task<bool> RelationshipClassExistsAsync(ArcGIS.Core.Data.Geodatabase geodatabase, string relationshipClassName)
        {
            bool bExists = false;
            var log = MainModule.Log;
            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                try
                {
                    geodatabase.GetDefinition<ArcGIS.Core.Data.RelationshipClassDefinition>(relationshipClassName).Dispose();
                    bExists = true;                    
                }
                catch (ArcGIS.Core.Data.Exceptions.GeodatabaseException)
                {
                    log.Info($"Relationship Class '{relationshipClassName}' does not exist in the target gdb.");
                }
                catch (InvalidOperationException ex)
                {
                    log.Error("Invalid exception caught in RealtionshipClassExistsAsync: " + ex.Message, ex);
                }
                catch (ArgumentException ex)
                {
                    log.Error("Argument exception caught in RealtionshipClassExistsAsync: " + ex.Message, ex);
                }
            });
            return bExists;
        }
   
        /// <summary>
        /// Queries the overview layer of the RiMAP feature service and returns the number of
        /// features read, paired with the union of their extents enlarged by 20 percent. The
        /// envelope is null when no feature was read. Any failure after the portal setup is logged,
        /// and the tuple still returns whatever was gathered up to that point, so after an error
        /// the count and envelope may be partial.
        /// </summary>
        internal static async Task<Tuple<int, ArcGIS.Core.Geometry.Envelope>> GetFullExtent(ArcGIS.Desktop.Core.ArcGISPortal portal, log4net.ILog log)
        {
            string destToken;
            ArcGIS.Core.Geometry.Envelope envFullExtent = null;
            int numRows = 0;
            string user = string.Empty;
            // setupFSlayers is awaited outside the try, so its failure propagates to the caller;
            // it runs before getFSlayerID is called below.
            await PortalLibrary.setupFSlayers();
            //  Get the full extent across all RiMap map service layers. 

            try
            {
                destToken = string.Empty;

                await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(async () =>
                {
                    user = portal.GetSignOnUsername();
                    // The portal token is sent as the token form field, so the query runs with the
                    // signed-on user's access.
                    destToken = portal.GetToken();

                    // Appending /query targets the service-level query operation, which takes
                    // layerDefs to choose the layers and filters in one request.
                    string featureServiceUrl = Properties.Settings.Default.RiMAP_FeatureService_Url + "/query";
                    int fclayerId = UtilitiesLibrary.getFSlayerID(Properties.Settings.Default.RiMAP_FeatureClass_Name_Overview, "match");

                    // layerDefs maps the layer id to a where clause: for a layer id of 2 it is
                    // {"2":"1=1"}, selecting every feature of that layer. f=json and
                    // returnGeometry=true ask for a JSON reply that includes geometries.
                    var formContent = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("f", "json"),
                        new KeyValuePair<string, string>("returnGeometry", "true"),
                        new KeyValuePair<string, string>("layerDefs", "{\"" + fclayerId.ToString() + "\":\"1=1\"}"),
                        new KeyValuePair<string, string>("token", destToken)
                    });
                    //  overview layer is the 1st queried
                    var getResponseOV = await MainModule.HttpClient.PostAsync(featureServiceUrl, formContent);
                    // The body is parsed whatever the HTTP status. A reply without a layers array
                    // makes the cast or index below throw, and the outer catch logs it.
                    var dataResponse = await getResponseOV.Content.ReadAsStringAsync();
                    var JSONresponse = JObject.Parse(dataResponse);
                    var jlayers = (JArray)JSONresponse.SelectToken("layers");
                    // Only one layer was requested, so its features are at index 0.
                    var featuresOV = (JArray)jlayers[0].SelectToken("features");
                    ArcGIS.Core.Geometry.Envelope envRow = null;
                    foreach (JObject ov in featuresOV.Cast<JObject>())
                    {
                        // The count rises before the geometry is imported, so a feature whose
                        // geometry fails to import is still counted.
                        numRows++;   //  counter

                        var envJSONrow = (JObject)ov.SelectToken("geometry");
                        // Each feature geometry is parsed from its JSON and reduced to its
                        // bounding envelope.
                        envRow = ArcGIS.Core.Geometry.GeometryEngine.Instance.ImportFromJson(ArcGIS.Core.Geometry.JsonImportFlags.jsonImportDefaults, envJSONrow.ToString()).Extent;
                        if (envFullExtent == null)
                        {
                            // The first envelope seeds the running extent with the Web Mercator
                            // spatial reference; each later one is unioned into it.
                            envFullExtent = ArcGIS.Core.Internal.Geometry.EnvelopeBuilder.CreateEnvelope(envRow, ArcGIS.Core.Geometry.SpatialReferences.WebMercator);
                        }
                        else
                        {
                            envFullExtent = envFullExtent.Union(envRow);
                        }
                    }
                    if (numRows > 0)
                    {
                        // Expanding by the ratio 1.2 about the centre scales both sides: a 1000 by
                        // 500 extent becomes 1200 by 600 with the same centre.
                        envFullExtent = envFullExtent.Expand(1.2, 1.2, true);
                        log.Debug("Full Extent: " + envFullExtent.XMin.ToString() + " " + envFullExtent.XMax.ToString() + " " + envFullExtent.YMin.ToString() + " " + envFullExtent.YMax.ToString());

                    }

                });
            }
            catch (Exception exc)
            {
                log.Error("GetFullExtent(): " + exc.Message);
            }
            // With zero features the tuple is (0, null), so callers must check the count or the
            // envelope before using it.
            return new Tuple<int, ArcGIS.Core.Geometry.Envelope>(numRows, envFullExtent);
        }
    }

}

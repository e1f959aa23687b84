/*
 * Computes three map extents over every project row in the RiMAP geodatabase: one for all
 * projects, one for projects shown on the dashboard and one for projects shown in the searcher.
 * The caller's two dictionaries map a project's global ID to a flag, and the flag decides which
 * extents the project joins. All geodatabase work runs inside a single QueuedTask. Each project's
 * extent comes from the overview feature related to it. The three unions are then enlarged about
 * their centres and returned with a status text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Catalog;

using ArcGIS.Core.Geometry;
using ArcGIS.Core.Data;
using ArcGIS.Core.CIM;
using EnvelopeBuilder = ArcGIS.Core.Internal.Geometry.EnvelopeBuilder;

using RiMAP.Properties;

using System.IO.Compression;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Net.Http.Headers;



using DataTable = System.Data.DataTable;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Markup;
using System.Windows;
using System.Diagnostics;
using System.Windows.Media.Media3D;
using System.Windows.Controls;


using System.Net.Http;
using static System.Net.Mime.MediaTypeNames;
using System.Text.Json.Nodes;




namespace RiMAP
{
	internal partial class GeodataLibrary
	{


		/// <summary>
		/// A project missing from either dictionary counts as enabled there. Only a stored value of
		/// exactly 1 includes it. Any envelope can come back null if no project contributed to it.
		/// </summary>
		internal static async Task<(string, Envelope, Envelope, Envelope)> GetAllEnvelopesAsync(Dictionary<Guid, short> dashboardProjects, Dictionary<Guid, short> searcherProjects, CancelableProgressor cp)
		{
			
            MainModule.Log.Debug("...GetVisibilityUpdates()");

			// Becomes "ok" only after the whole queued task finishes, and "error" if anything
			// inside it throws.
			string returntext = string.Empty;
			Table tbProject = null;
            FeatureClass fcOverview = null;
            RelationshipClass rcProjectOverview = null;


            TableDefinition tbProjectDef = null;


            // These are assigned inside the lambda, so after an exception part-way through the
            // loop they can still hold partial unions.
            Envelope dashboardEnv = null;
            Envelope searcherEnv = null;
            Envelope fullEnv = null;


            JArray jarrayLayers = new JArray();




            try
			{
				// Moves the caller's progressor one step before the work starts.
				cp.Value += 1;

                // Geodatabase objects are opened and read on ArcGIS Pro's worker thread, and the
                // progressor is passed along so it can track or cancel the task.
                await QueuedTask.Run(() =>
				{


					// A path ending in ".sde" opens an enterprise connection file, and any other
					// path opens a file geodatabase. A path shorter than four characters throws in
					// Substring and ends in "error".
					string geodatabasePath = MainModule.GeodatabasePath;

                    // open geodatabase

                    Geodatabase geodatabase;



                    // 2025-09-04, gdb location is now sde-file
                    if (geodatabasePath.Substring(geodatabasePath.Length - 4, 4) == ".sde")
                    {
                        geodatabase = new Geodatabase(new DatabaseConnectionFile(new Uri(MainModule.GeodatabasePath, UriKind.Absolute)));

                    }
                    else
                    {
                        geodatabase = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(MainModule.GeodatabasePath, UriKind.Absolute)));

                    }






                    // Counts searcher-enabled projects so the final padding can depend on whether
                    // one project or several are shown.
                    int nofProjectsInSearcher = 0;




                    using (geodatabase)
                    {
                        tbProject = geodatabase.OpenDataset<Table>(Settings.Default.RiMAP_Table_Name_Project);
                        tbProjectDef = tbProject.GetDefinition();
                        fcOverview = geodatabase.OpenDataset<FeatureClass>(Settings.Default.RiMAP_FeatureClass_Name_Overview);
                        rcProjectOverview = geodatabase.OpenDataset<RelationshipClass>(Settings.Default.RiMAP_RelationshipClass_Name_ProjectOverview);







                        // Runs an unfiltered search, so every row in the project table is visited
                        // once, in cursor order.
                        using (RowCursor rowCursorProject = tbProject.Search())
                        {
                            while (rowCursorProject.MoveNext())
                            {
                                using (Row rowProject = rowCursorProject.Current)
                                {
                                    string projectName = rowProject[tbProjectDef.FindField("ProjectName")].ToString();
                                    MainModule.Log.Debug("     in table at project: " + projectName);


                                    Guid projectId = rowProject.GetGlobalID();

                                    short enabledDashboard = 1;
                                    if (dashboardProjects.ContainsKey(projectId))
                                    {
                                        enabledDashboard = dashboardProjects[projectId];
                                    }

                                    short enabledSearcher = 1;
                                    if (searcherProjects.ContainsKey(projectId))
                                    {
                                        enabledSearcher = searcherProjects[projectId];
                                    }
                                    


                                    // get extent
                                    QueryFilter queryProject = new QueryFilter();
                                    // Doubling single quotes keeps names with apostrophes valid in
                                    // the where clause, so O'Hara becomes 'O''Hara'.
                                    queryProject.WhereClause = "ProjectName = '" + projectName.Replace("'", "''") + "'";
                                    Selection selectionProject = tbProject.Select(queryProject);

                                    // Uses the first row related through the project-overview
                                    // relationship to the selected object IDs. A project with no
                                    // related overview feature throws here, and the whole call
                                    // returns "error".
                                    Envelope envProject = ((Feature)rcProjectOverview.GetRowsRelatedToOriginRows(selectionProject.GetObjectIDs()).FirstOrDefault()).GetShape().Extent;



                                    

                                    
                                    // The first envelope is built with a Web Mercator spatial
                                    // reference, and every later project is unioned into it. Every
                                    // project joins this extent whatever its flags are.
                                    if (fullEnv is null)
                                    {
                                        fullEnv = EnvelopeBuilder.CreateEnvelope(envProject, SpatialReferences.WebMercator);
                                    }
                                    else
                                    {
                                        fullEnv = fullEnv.Union(envProject);
                                    }



                                    
                                    // Unlike the full extent, this one only gathers projects whose
                                    // dashboard flag is 1.
                                    if (enabledDashboard == 1)
                                    {
                                        if (dashboardEnv is null)
                                        {
                                            dashboardEnv = EnvelopeBuilder.CreateEnvelope(envProject, SpatialReferences.WebMercator);
                                        }
                                        else
                                        {
                                            dashboardEnv = dashboardEnv.Union(envProject);
                                        }
                                    }

                                    // Only projects whose searcher flag is 1 are counted and
                                    // unioned here.
                                    if (enabledSearcher == 1)
                                    {
                                        nofProjectsInSearcher++;
                                        if (searcherEnv is null)
                                        {
                                            searcherEnv = EnvelopeBuilder.CreateEnvelope(envProject, SpatialReferences.WebMercator);
                                        }
                                        else
                                        {
                                            searcherEnv = searcherEnv.Union(envProject);
                                        }
                                    }



                                    


                                }
                            }
                        }





                        


                    }


                    if (!(fullEnv is null))
                    {
                        // Expanding as a ratio scales about the centre, so a 1000 m wide extent
                        // becomes 1500 m wide, with 250 m added on each side.
                        fullEnv = fullEnv.Expand(1.5, 1.5, true);
                    }

                    if (!(dashboardEnv is null))
                    {
                        dashboardEnv = dashboardEnv.Expand(1.5, 1.5, true);
                    }

                    if (!(searcherEnv is null))
                    {
                        // Several projects get a factor of 2, so 1000 m becomes 2000 m. A single
                        // project gets a factor of 3, so a 1000 m extent becomes 3000 m and the
                        // view shows more of its surroundings.
                        if (nofProjectsInSearcher>1)
                        {
                            searcherEnv = searcherEnv.Expand(2.0, 2.0, true);
                        }
                        else
                        {
                            searcherEnv = searcherEnv.Expand(3.0, 3.0, true);
                        }



                        
                    }


                }, cp);

                // Reached only after QueuedTask.Run completes without throwing.
                returntext = "ok";
            }
			catch (Exception ex)
			{
				// The exception is logged and turned into a status text instead of being rethrown,
				// so callers must check the first tuple item.
				MainModule.Log.Error("GeodataLibrary.GetVisibilityUpdates(): " + ex);
				returntext = "error";
			}
			finally
			{
				// Runs on both the success and error paths. The null-conditional guards against
				// datasets that were never opened.
				fcOverview?.Dispose();
				rcProjectOverview?.Dispose();
                
            }

            // The tuple order is status, dashboard extent, searcher extent and full extent, and
            // this order differs from the order the locals are declared in.
            return (returntext, dashboardEnv, searcherEnv, fullEnv);
        }









    }

}

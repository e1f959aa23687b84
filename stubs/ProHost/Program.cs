// Stand-in for ArcGIS Pro, the host: starts the add-in the way ArcGIS Pro does, from its Config.daml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;

namespace ProHost
{
    internal static class Program
    {
        private static readonly XNamespace ns = "http://schemas.esri.com/DADF/Registry";
        private static Assembly addIn;
        private static string defaultNamespace;

        private static int Main()
        {
            // The add-in's output (RiMAP.dll, Config.daml, Resources, Templates) is copied beside this program.
            addIn = Assembly.Load("RiMAP");
            string addInFolder = Path.GetDirectoryName(addIn.Location);
            string damlPath = Path.Combine(addInFolder, "Config.daml");
            Console.WriteLine($"Reading {damlPath}");

            // The module logs through log4net and catches its own errors; those are shown here.
            var appender = new ConsoleAppender { Layout = new PatternLayout("  module log: %level %message%newline"), Threshold = Level.Error };
            appender.ActivateOptions();
            BasicConfigurator.Configure(LogManager.GetRepository(addIn), appender);
            XElement daml = XDocument.Load(damlPath).Root;
            defaultNamespace = (string)daml.Attribute("defaultNamespace");

            // The add-in list, as ArcGIS Pro probes it.
            XElement info = daml.Element(ns + "AddInInfo");
            FrameworkApplication.AddAddInInfo(new AddInInfo
            {
                ID = (string)info.Attribute("id"),
                Name = (string)info.Element(ns + "Name"),
                Version = (string)info.Attribute("version"),
                Description = (string)info.Element(ns + "Description"),
                FullPath = addIn.Location,
                IsCompatible = true
            });
            Console.WriteLine($"Add-in {(string)info.Element(ns + "Name")} {(string)info.Attribute("id")}");

            // The module, then every plug-in it declares.
            foreach (XElement module in daml.Descendants(ns + "insertModule"))
            {
                string id = (string)module.Attribute("id");
                Step($"module {id}", () =>
                {
                    var instance = (ArcGIS.Desktop.Framework.Contracts.Module)Create((string)module.Attribute("className"));
                    bool initialized = FrameworkApplication.AddModule(id, instance);
                    return $"{instance.GetType().FullName}, initialized: {initialized}";
                });

                foreach (XElement control in module.Element(ns + "controls")?.Elements() ?? Enumerable.Empty<XElement>())
                    AddPlugIn(control);
                foreach (XElement pane in module.Element(ns + "dockPanes")?.Elements(ns + "dockPane") ?? Enumerable.Empty<XElement>())
                    AddPlugIn(pane);
            }
            foreach (XElement tab in daml.Element(ns + "backstage")?.Elements(ns + "insertTab") ?? Enumerable.Empty<XElement>())
                AddPlugIn(tab);

            // A project opens: ArcGIS Pro publishes the project-opened event to the module.
            string projectPath = Path.Combine(Path.GetTempPath(), "RiMAP_ProHost", "RiMAP_ProHost.aprx");
            Directory.CreateDirectory(Path.GetDirectoryName(projectPath));
            Step($"open project {projectPath}", () =>
            {
                Project.OpenAsync(projectPath).GetAwaiter().GetResult();
                return "ProjectOpenedEvent published";
            });

            // The ribbon: the states named in the conditions, and what each condition gives.
            XElement conditions = daml.Element(ns + "conditions");
            List<string> states = conditions.Descendants(ns + "state").Select(s => (string)s.Attribute("id")).Distinct().ToList();
            Console.WriteLine("Ribbon states:");
            foreach (string state in states)
                Console.WriteLine($"  {state}: {(FrameworkApplication.State.Contains(state) ? "active" : "inactive")}");
            Console.WriteLine("Conditions:");
            foreach (XElement condition in conditions.Elements(ns + "insertCondition"))
                Console.WriteLine($"  {(string)condition.Attribute("id")}: {Holds(condition.Elements().First())}");
            return 0;
        }

        /// <summary>Creates the plug-in of a control, dock pane or backstage tab and registers it under its id; its view (WPF) is reported.</summary>
        private static void AddPlugIn(XElement element)
        {
            string id = (string)element.Attribute("id");
            string kind = element.Name.LocalName;
            Step($"{kind} {id}", () =>
            {
                var plugIn = (PlugIn)Create((string)element.Attribute("className"));
                FrameworkApplication.AddPlugIn(id, plugIn).GetAwaiter().GetResult();
                string condition = (string)element.Attribute("condition");
                return plugIn.GetType().FullName + (condition == null ? string.Empty : $" (condition {condition})");
            });
            string view = (string)element.Element(ns + "content")?.Attribute("className");
            if (view != null)
                Step($"  view of {id}", () => Create(view).GetType().FullName);
        }

        private static object Create(string className)
        {
            // A name without a namespace is in the manifest's default namespace. Loading a type whose
            // base is a WPF class throws FileNotFoundException for PresentationFramework.
            string fullName = className.Contains('.') ? className : defaultNamespace + "." + className;
            Type type = addIn.GetType(fullName, true);
            return Activator.CreateInstance(type, true);
        }

        /// <summary>Runs one step and prints its outcome; a step that reaches WPF is reported and the host goes on.</summary>
        private static void Step(string name, Func<string> step)
        {
            try
            {
                Console.WriteLine($"{name}: {step()}");
            }
            catch (Exception ex)
            {
                Exception inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                string file = (inner as FileNotFoundException)?.FileName ?? string.Empty;
                string outcome = file.StartsWith("Presentation") || file.StartsWith("Microsoft.VisualBasic.Forms") ? "reaches WPF / Windows Forms, not run here: " : "failed: ";
                Console.WriteLine($"{name}: {outcome}{inner.GetType().Name}: {inner.Message.Split('\n')[0].Trim()}");
            }
        }

        private static bool Holds(XElement expression)
        {
            switch (expression.Name.LocalName)
            {
                case "state": return FrameworkApplication.State.Contains((string)expression.Attribute("id"));
                case "not": return !Holds(expression.Elements().First());
                case "and": return expression.Elements().All(Holds);
                case "or": return expression.Elements().Any(Holds);
                default: return false;
            }
        }
    }
}

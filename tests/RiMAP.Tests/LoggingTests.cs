/*
 * Logs a unique line through MainModule.LogBatch after loading the shipped log4net.config, then
 * checks that batchReport.log under LocalApplicationData contains it.
 */
using System;
using System.IO;
using log4net.Config;
using Xunit;

namespace RiMAP.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void ShippedConfig_WritesTheBatchLogWhereTheBatchLogWindowReadsIt()
        {
            // Loaded as UtilitiesLibrary.ConfigureLogging loads it (that method names Windows Forms' AssemblyInfo).
            string config = Path.Combine(Path.GetDirectoryName(typeof(MainModule).Assembly.Location), "log4net.config");
            XmlConfigurator.ConfigureAndWatch(new FileInfo(new FileInfo(config).FullName));
            // A fresh GUID keeps text from earlier runs from passing the check.
            string line = "Importing project: " + Guid.NewGuid();

            MainModule.LogBatch.Info(line);

            // The path BatchLogWin reads.
            string reportFilePath = string.Format("{0}{1}", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"\WELNENEX\RiMAP\Log\batchReport.log");
            Assert.Contains(line, File.ReadAllText(reportFilePath));
        }
    }
}

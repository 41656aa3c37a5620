using System;
using System.IO;
using ZalmeFen.Device;

namespace ZalmeFen.ManagerService.Tests
{
    /// <summary>
    /// A fresh root folder, made the current directory and PathHelper.RootPath, with the
    /// Configuration/Hardware.xml that a test writes.
    /// </summary>
    static class Root
    {
        public const string Card = "<PersistenceObject xsi:type='AxisCardPO' ID='card1' CategoryName='Card' AxisCardType='Simulated'><Axes><AxisPO ID='X' Name='X' /><AxisPO ID='Y' Name='Y' /></Axes></PersistenceObject>";
        public const string Camera = "<PersistenceObject xsi:type='CameraPO' ID='cam1' CategoryName='Camera' Interval='50' Width='4' Height='2' />";

        public static string Make(params string[] devices)
        {
            var dir = Path.Combine(Path.GetTempPath(), "zmf-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "Configuration"));
            Directory.SetCurrentDirectory(dir);
            PathHelper.RootPath = dir;
            File.WriteAllText(Path.Combine(dir, "Configuration", "Hardware.xml"),
                "<ArrayOfPersistenceObject xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'>" + string.Concat(devices) + "</ArrayOfPersistenceObject>");
            ModelTypeNames.ReOpen();
            return dir;
        }
    }
}

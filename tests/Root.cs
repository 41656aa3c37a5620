using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using ZallavoFramework.Core.Interfaces;
using ZalmeFen.Device;

namespace ZalmeFen.ManagerService.Tests
{
    /// <summary>
    /// A fresh root folder, made the current directory and PathHelper.RootPath, with the
    /// Configuration/Hardware.xml that a test writes; and the services joined as the host joins them.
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
            Hardware(devices);
            return dir;
        }

        public static void Hardware(params string[] devices)
        {
            File.WriteAllText(Path.Combine(PathHelper.RootPath, "Configuration", "Hardware.xml"),
                "<ArrayOfPersistenceObject xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'>" + string.Concat(devices) + "</ArrayOfPersistenceObject>");
            ModelTypeNames.ReOpen();
        }

        /// <summary>
        /// A device manager over the configured devices, reporting to context.
        /// </summary>
        public static DeviceManagerService Devices(InitTaskContext context = null)
        {
            return new DeviceManagerService { ProjectManager = new ProjectManager { CurrentInitTaskContext = context } };
        }

        /// <summary>
        /// The IParameter sets exported by this component and by the tests, composed through MEF.
        /// </summary>
        public static IParameter[] Sets()
        {
            var catalog = new AggregateCatalog(new AssemblyCatalog(typeof(ParameterService).Assembly), new AssemblyCatalog(typeof(Root).Assembly));
            return new CompositionContainer(catalog).GetExportedValues<IParameter>().ToArray();
        }
    }
}

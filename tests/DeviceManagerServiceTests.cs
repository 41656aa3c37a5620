using System.IO;
using System.Linq;
using Xunit;
using ZallavoFramework.Core.Interfaces;
using ZalmeFen.Device;
using ZalmeFen.Device.Drivers;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalmeFen.ManagerService.Tests
{
    public class DeviceManagerServiceTests
    {
        [Fact]
        public void OpenLoadsEveryConfiguredDevice()
        {
            Root.Make(Root.Card, Root.Camera);
            var context = new InitTaskContext();
            var service = new DeviceManagerService { ProjectManager = new ProjectManager { CurrentInitTaskContext = context } };

            Assert.True(service.Open());
            Assert.Equal(new[] { "Card", "Camera" }, service.Select(d => d.DeviceName));
            Assert.IsType<MwAxisCard>(service.GetDevice<MwAxisCard>("Card"));
            Assert.Equal("硬件加载完成", context.Description);
            Assert.Equal(1, context.ProgressRate);
        }
    }
}

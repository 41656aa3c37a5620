using System.Linq;
using Xunit;
using ZallavoFramework.Core.Interfaces;
using ZalmeFen.Device.Drivers;
using ZalmeFen.Device.Interface;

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
            var service = Root.Devices(context);

            Assert.True(service.Open());
            Assert.Equal(new[] { "Card", "Camera" }, service.Select(d => d.DeviceName));
            Assert.Equal("硬件加载完成", context.Description);
            Assert.Equal(1, context.ProgressRate);
        }

        [Fact]
        public void ReOpenReopensEveryConfiguredDevice()
        {
            Root.Make(Root.Card, Root.Camera);
            var service = Root.Devices();
            service.Open();
            var card = service.GetDevice<MwAxisCard>("Card");

            Assert.True(service.ReOpen());
            Assert.Equal(new[] { "Card", "Camera" }, service.Select(d => d.DeviceName));
            Assert.NotSame(card, service.GetDevice<MwAxisCard>("Card"));

            Root.Hardware(Root.Camera);
            Assert.True(service.ReOpen(true));
            Assert.Equal(new[] { "Camera" }, service.Select(d => d.DeviceName));
        }

        [Fact]
        public void IsExistDeviceFindsADeviceByItsBaseTypes()
        {
            Root.Make(Root.Camera);
            var service = Root.Devices();
            service.Open();

            Assert.True(service.IsExistDevice(typeof(MwCamera)));
            Assert.True(service.IsExistDevice(typeof(MwDevice)));
            Assert.True(service.IsExistDevice(typeof(IMwDevice)));
            Assert.False(service.IsExistDevice(typeof(MwAxisCard)));
        }
    }
}

/*
 * Exercises the device manager against a fresh temporary root. Each test writes
 * Configuration/Hardware.xml through Root.Make and builds a DeviceManagerService with
 * Root.Devices. It then drives Open, ReOpen, Close or the lookups and checks the loaded devices,
 * the init context's text and progress, the relayed DeviceState events and the published status
 * messages. The tests share process-wide state: the current directory, PathHelper.RootPath,
 * ModelTypeNames, ConfigDataHelper values and IoC.GetInstance. For that reason the assembly
 * attribute below turns off parallel test runs, and every test begins with Root.Make.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ConfigResolver;
using Stylet;
using Xunit;
using ZallavoFramework.Core.Data;
using ZallavoFramework.Core.Events;
using ZallavoFramework.Core.Interfaces;
using ZalmeFen.Device;
using ZalmeFen.Device.Drivers;
using ZalmeFen.Device.Interface;
using ZalmeFen.Device.Model;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalmeFen.ManagerService.Tests
{
    public class DeviceManagerServiceTests
    {
        [Fact]
        public void OpenLoadsEveryConfiguredDevice()
        {
            // Card is listed before Camera, and the name order asserted below follows that order
            // in Hardware.xml.
            Root.Make(Root.Card, Root.Camera);
            var context = new InitTaskContext();
            var service = Root.Devices(context);

            Assert.True(service.Open());
            Assert.Equal(new[] { "Card", "Camera" }, service.Select(d => d.DeviceName));
            // After a full load, the context carries the completion text and a progress rate of 1.
            Assert.Equal("硬件加载完成", context.Description);
            Assert.Equal(1, context.ProgressRate);
        }

        [Fact]
        public void AnUnpluggedDeviceFailsIsLoggedAndAloneIsTriedAgain()
        {
            // Replacing the self-closing "/>" puts Connected='false' on the Camera element, so the
            // camera fails to open while the card still loads.
            Root.Make(Root.Card, Root.Camera.Replace("/>", "Connected='false' />"));
            var context = new InitTaskContext();
            var service = Root.Devices(context);

            Assert.False(service.Open());
            // The description holds one CRLF-terminated failure line for each device that did not
            // load; here that is only Camera.
            Assert.Equal("加载Camera失败\r\n", context.Description);
            // The log path is relative, so it resolves under the root that Root.Make made the
            // current directory.
            Assert.Contains("Create Failed", File.ReadAllText(Path.Combine("Log", "ZallavoFrameWork.log")));
            Assert.Null(service.GetDevice<MwCamera>("Camera"));

            var card = service.GetDevice<MwAxisCard>("Card");
            // PO2BOpen holds the entries in Hardware.xml order, so index 1 is the Camera. Marking
            // it connected lets the next Open succeed.
            ModelTypeNames.PO2BOpen[1].Connected = true;
            Assert.True(service.Open());
            // The retry keeps the card built by the first Open (same instance) and opens only the
            // camera that failed.
            Assert.Same(card, service.GetDevice<MwAxisCard>("Card"));
            Assert.True(service.GetDevice<MwCamera>("Camera").IsOpen);

            // With Hardware.xml rewritten to list no devices, constructing a new manager throws.
            Root.Hardware();
            Assert.Throws<Exception>(() => new DeviceManagerService());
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
            // A plain ReOpen builds every device again, so the card is a new instance.
            Assert.NotSame(card, service.GetDevice<MwAxisCard>("Card"));

            // Hardware.xml now lists only Camera, and ReOpen(true) picks up that rewritten list.
            Root.Hardware(Root.Camera);
            Assert.True(service.ReOpen(true));
            Assert.Equal(new[] { "Camera" }, service.Select(d => d.DeviceName));
        }

        [Fact]
        public void ReOpenByNameOpensThatDeviceAgain()
        {
            Root.Make(Root.Card, Root.Camera);
            var service = Root.Devices();
            service.Open();
            var camera = service.GetDevice<MwCamera>("Camera");
            // The camera is closed behind the manager's back; ReOpen by name then reopens the same
            // instance.
            camera.Close();

            Assert.True(service.ReOpen("Camera"));
            Assert.True(camera.IsOpen);
            // Open with a name absent from Hardware.xml returns false.
            Assert.False(service.Open("Laser"));
        }

        [Fact]
        public void CloseClosesEveryDevice()
        {
            Root.Make(Root.Card, Root.Camera);
            var service = Root.Devices();
            // Close before any Open returns false.
            Assert.False(service.Close());
            service.Open();
            var states = new List<DeviceStatus?>();
            // The handler is added after Open, so only the events raised by Close are recorded.
            service.DeviceState += (sender, e) => states.Add(e.DeviceState);

            Assert.True(service.Close());
            Assert.False(service.GetDevice<MwCamera>("Camera").IsOpen);
            // Closing the two configured devices yields two NotKnown states.
            Assert.Equal(new DeviceStatus?[] { DeviceStatus.NotKnown, DeviceStatus.NotKnown }, states);
        }

        [Fact]
        public void DevicesAreFoundByNameIdTypeAndPath()
        {
            var root = Root.Make(Root.Card, Root.Camera);
            var service = Root.Devices();
            service.Open();
            var camera = service.GetDevice<MwCamera>("Camera");
            var path = Path.Combine(root, "Configuration", "MwCamera");

            // cam1 is the ID attribute in Root.Camera, while "Camera" is its CategoryName, which
            // serves as the device name.
            Assert.Same(camera, service.GetDeviceById<MwCamera>("cam1"));
            Assert.Null(service.GetDevice<MwCamera>("Laser"));
            Assert.Equal(new[] { camera }, service.GetDevices<MwCamera>());
            // Asking by the interface returns both the card and the camera.
            Assert.Equal(2, service.GetDevices<IMwDevice>().Count);
            // Each device's path is Configuration/<type name> under the root, and there is one
            // entry per device of that type.
            Assert.Equal(new[] { path }, service.GetPath<MwCamera>());
            Assert.Equal(path, service.GetPath<MwCamera>("Camera"));
            Assert.True(service.IsExistDevice("Card"));
            Assert.False(service.IsExistDevice("Laser"));
        }

        [Fact]
        public void DeviceStatesAreRelayedAndPublishedAsStatusTypes()
        {
            Root.Make(Root.Card);
            var aggregator = new EventAggregator();
            var published = new List<StatusType>();
            aggregator.Subscribe<DeviceStatusChanged>(message => published.Add(message.Status));
            var service = Root.Devices();
            // The aggregator is set before Open, so the card's reports are published from the
            // start.
            service.EventAggregator = aggregator;
            service.Open();
            var relayed = new List<string>();
            service.DeviceState += (sender, e) => relayed.Add(e.Device + " " + e.DeviceState);
            var card = service.GetDevice<MwAxisCard>("Card");

            // One move makes the card report InDevice and then Idle, which are published as
            // Warning and Normal.
            card.Axes[0].AbsoluteMove(5);
            Assert.Equal(new[] { "Card InDevice", "Card Idle" }, relayed);
            Assert.Equal(new[] { StatusType.Warning, StatusType.Normal }, published.ToArray());

            published.Clear();
            // Reported directly, DeviceError, NotKnown and OpenDevice are published as Error,
            // Unknow and PowerDown, in that order.
            card.Report(DeviceStatus.DeviceError);
            card.Report(DeviceStatus.NotKnown);
            card.Report(DeviceStatus.OpenDevice);
            Assert.Equal(new[] { StatusType.Error, StatusType.Unknow, StatusType.PowerDown }, published.ToArray());
        }

        [Fact]
        public void PlcAlarmsAndWarningsAreRaisedWhenTheirValueTurnsTrue()
        {
            var root = Root.Make(Root.Card);
            // Door_Open (code 101) is an alarm; Air_Low (code 202) carries IsWarning='true' and is
            // a warning.
            File.WriteAllText(Path.Combine(root, "Configuration", "PLCAlarm.xml"),
                "<ArrayOfPLCAlarmItem><PLCAlarmItem Name='Door_Open' Code='101' Message='门未关' /><PLCAlarmItem Name='Air_Low' Code='202' Message='气压低' IsWarning='true' /></ArrayOfPLCAlarmItem>");
            var service = Root.Devices();
            var raised = new List<string>();
            Action<long, string> alarm = (code, message) => raised.Add("alarm " + code + " " + message);
            Action<long, string> warning = (code, message) => raised.Add("warning " + code + " " + message);
            service.AlarmAction += alarm;
            service.WarningAction += warning;
            bool state;

            Assert.True(service.ReLoadPLCAlarm());
            // Turning each value true raises it: the alarm goes to AlarmAction and the warning to
            // WarningAction.
            ConfigDataHelper.SetCmd("Door_Open", true);
            ConfigDataHelper.SetCmd("Air_Low", true);
            Assert.True(service.GetState("Door_Open", out state) && state);
            // ClearPLCAlarm sets Door_Open back to false, as GetState then shows.
            Assert.True(service.ClearPLCAlarm());
            Assert.True(service.GetState("Door_Open", out state));
            Assert.False(state);
            service.AlarmAction -= alarm;
            service.WarningAction -= warning;
            Assert.Equal(new[] { "alarm 101 门未关", "warning 202 气压低" }, raised);
        }

        [Fact]
        public void PauseStateIsRelayedAndPlcContinueRunsPause()
        {
            Root.Make(Root.Card);
            var alarmPage = new AlarmManager();
            // The manager gets IAlarmManager from Stylet's IoC.GetInstance, so prompts on this
            // AlarmManager reach it.
            IoC.GetInstance = type => type == typeof(IAlarmManager) ? alarmPage : null;
            int paused = 0;
            // The Pause function counts its calls, so the test can tell how often a PLCContinue
            // prompt ran it.
            ConfigDataHelper.SetFunc("Pause", () => paused++);
            ConfigDataHelper.SetCmd("State_Pause", false);
            var service = Root.Devices();
            var relayed = new List<string>();
            service.DeviceState += (sender, e) => relayed.Add(e.Device + " " + e.Status);

            service.Open();
            // The two PauseState Normal entries asserted below come from this sequence of the
            // pause flag and the two prompts.
            ConfigDataHelper.SetCmd("State_Pause", true);
            alarmPage.Prompt("Reset");
            alarmPage.Prompt("PLCContinue");

            Assert.Equal(new[] { "PauseState Normal", "PauseState Normal" }, relayed);
            Assert.Equal(1, paused);
            // After a second Open, one more PLCContinue adds exactly one call, so the count
            // reaches 2.
            service.Open();
            alarmPage.Prompt("PLCContinue");
            // IoC is reset before the assertion, so a failing assert cannot leave the global hook
            // set for the tests that follow.
            IoC.GetInstance = null;
            Assert.Equal(2, paused);
        }

        [Fact]
        public void IsExistDeviceFindsADeviceByItsBaseTypes()
        {
            Root.Make(Root.Camera);
            var service = Root.Devices();
            service.Open();

            // A device is found by its exact type and also by its base class or interface, but not
            // by an unrelated device type.
            Assert.True(service.IsExistDevice(typeof(MwCamera)));
            Assert.True(service.IsExistDevice(typeof(MwDevice)));
            Assert.True(service.IsExistDevice(typeof(IMwDevice)));
            Assert.False(service.IsExistDevice(typeof(MwAxisCard)));
        }
    }
}

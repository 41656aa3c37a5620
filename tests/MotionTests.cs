/*
 * Covers the motion helpers. AxisCalib converts between command and display positions from a text
 * table. A MotionMoveParameter speed segment is applied to a simulated axis. A taught
 * MotionPositionParameter moves its axis through a calibration file found under the card's folder.
 * A Leadshine card takes its positions from the ConfigPos singleton instead. Tests that need axes
 * open a DeviceManagerService over Root.Card, which defines axes X and Y.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ConfigResolver;
using Xunit;
using ZalmeFen.Device.Drivers;
using ZalmeFen.Device.Model;

namespace ZalmeFen.ManagerService.Tests
{
    public class MotionTests
    {
        [Fact]
        public void CalibrationCorrectsListedAxesAndElseReturnsTheInput()
        {
            var table = Path.Combine(Root.Make(), "axis.txt");
            // The second row pairs command 100 with display 101 on axis 0, so 101 converts to
            // command 100 and 100 converts to display 101.
            File.WriteAllText(table, "0 0 0\n0 100 101\n");
            var calib = AxisCalib.GetInstance();
            double value;

            Assert.True(calib.Init(new List<string> { table }));
            Assert.True(calib.GetCmdPosition(0, 101, out value));
            Assert.Equal(100, value);
            Assert.True(calib.GetDisplayPosition(0, 100, out value));
            Assert.Equal(101, value);
            // Axis 1 has no rows, so the call returns false and hands back the input 7 unchanged.
            Assert.False(calib.GetCmdPosition(1, 7, out value));
            Assert.Equal(7, value);

            // A non-numeric field makes Init fail. After that the earlier table no longer applies
            // either: axis 0 returns false and echoes its input.
            File.WriteAllText(table, "0 zero 0\n");
            Assert.False(calib.Init(new List<string> { table }));
            Assert.False(calib.GetDisplayPosition(0, 7, out value));
            Assert.Equal(7, value);
        }

        [Fact]
        public void ASpeedSegmentIsAppliedToItsAxis()
        {
            Root.Make(Root.Card);
            var service = Root.Devices();
            service.Open();
            // Axes[1] is Y, and the parameter entry below names it with AxisNum = 1.
            var axis = service.GetDevice<MwAxisCard>("Card").Axes[1];
            var mp = new ParameterService(Root.Sets().ToList()).GetParameter<MotionMoveParameter>();
            // The segment's four values are distinct, so each axis setting can be traced back to
            // its source field.
            mp.MoveParameterList.Add(new MotionMoveParameterItem { AxisNum = 1, MaxVelocity = 500, MoveParameterList = { new SegmentionMoveParameterItem { Velocity = 10, Accelerate = 20, Decelerate = 30, Jerk = 40 } } });

            var item = axis.GetAxisMoveParamItem(mp);
            Assert.Equal(500, item.MaxVelocity);
            Assert.Single(item.SegmentMoveParamList);
            // Segment index 0 copies velocity, acceleration, deceleration and jerk onto the axis.
            Assert.True(axis.SetAxisByMoveParam(mp, 0));
            Assert.Equal(new[] { 10.0, 20, 30, 40 }, new[] { axis.Velocity, axis.Acceleration, axis.Deceleration, axis.Jerk });

            mp.MoveParameterList[0].MoveParameterList[0].Velocity = 99;
            // Index 1 is past the single segment, so the call returns false and the axis keeps
            // velocity 10, not the edited 99.
            Assert.False(axis.SetAxisByMoveParam(mp, 1));
            Assert.Equal(10, axis.Velocity);
        }

        [Fact]
        public void ATaughtPositionMovesItsAxisThroughTheCalibration()
        {
            // One folder name off Windows, nested folders on Windows, as Open names it.
            var calib = Path.Combine(Root.Make(Root.Card), "Configuration\\Card\\Calib");
            Directory.CreateDirectory(calib);
            // This is the same table as in the AxisCalib test: command 100 displays as 101 on axis
            // 0.
            File.WriteAllText(Path.Combine(calib, "x.txt"), "0 0 0\n0 100 101\n");
            var service = Root.Devices();
            service.Open();
            var axis = service.GetDevice<MwAxisCard>("Card").Axes[0];
            var mp = new ParameterService(Root.Sets().ToList()).GetParameter<MotionPositionParameter>();
            // The X item matches Axes[0] by name; the Y item belongs to the other axis, so
            // GetPosItem returns only Load.
            mp.Items.Add(new MotionPositionParameterItem("X", 101) { Name = "Load" });
            mp.Items.Add(new MotionPositionParameterItem("Y", 5) { Name = "Other" });

            var position = Assert.Single(axis.GetPosItem(mp));
            Assert.Equal("Load", position.Name);
            // The taught 101 is a display value. The calibration turns it into command 100, and
            // the axis then reports display position 101.
            position.TriggerPosition();
            Assert.Equal(100, axis.CommandPosition);
            Assert.Equal(101, axis.Position);
        }

        [Fact]
        public void ALeadshineCardTakesItsPositionsFromConfigPos()
        {
            // Swapping AxisCardType yields a Leadshine card, whose axes ignore the parameter
            // passed (null here) and read ConfigPos.
            Root.Make(Root.Card.Replace("Simulated", "Leadshine"));
            var service = Root.Devices();
            service.Open();
            var axes = service.GetDevice<MwAxisCard>("Card").Axes;
            var kept = new AxisPosItem { Name = "Home" };
            // ConfigPos is a shared singleton, so it is cleared first. With only one inner list,
            // axis 0 gets Home and axis 1 gets null.
            ConfigPos.GetInstance().PosItemList.Clear();
            ConfigPos.GetInstance().PosItemList.Add(new List<AxisPosItem> { kept });

            Assert.Same(kept, Assert.Single(axes[0].GetPosItem(null)));
            Assert.Null(axes[1].GetPosItem(null));
        }
    }
}

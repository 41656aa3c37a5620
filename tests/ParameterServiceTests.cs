using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace ZalmeFen.ManagerService.Tests
{
    public class ParameterServiceTests
    {
        [Fact]
        public void ACopysSegmentEditsStayInTheCopyUntilWrittenBack()
        {
            var sets = Root.Sets();
            var service = new ParameterService(sets.ToList());
            var shared = sets.OfType<MotionMoveParameter>().Single();
            shared.MoveParameterList.Add(new MotionMoveParameterItem { AxisNum = 0, MoveParameterList = { new SegmentionMoveParameterItem { Velocity = 10 } } });

            var copy = service.GetParameter<MotionMoveParameter>();
            copy.MoveParameterList[0].MoveParameterList[0].Velocity = 20;
            Assert.Equal(10, shared.MoveParameterList[0].MoveParameterList[0].Velocity);

            copy.UpdateCopy(copy);
            Assert.Equal(20, service.GetParameter<MotionMoveParameter>().MoveParameterList[0].MoveParameterList[0].Velocity);
        }

        [Fact]
        public void RenamingATaughtPositionNotifiesItsBinding()
        {
            var sets = Root.Sets();
            sets.OfType<MotionPositionParameter>().Single().Items.Add(new MotionPositionParameterItem("X", 1) { Name = "P1" });
            var item = new ParameterService(sets.ToList()).GetParameter<MotionPositionParameter>().Items[0];
            var changed = new List<string>();
            item.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            item.Name = "P2";

            Assert.Equal(new[] { "Name" }, changed);
        }
    }
}

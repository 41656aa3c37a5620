/*
 * Checks that the assembly holding ParameterService is marked as a MEF component, then composes
 * the IParameter sets that assembly exports and wraps them in a ParameterService. It fills the
 * static IoC lookup before it builds and opens the device manager. It then takes the first axis of
 * the device named "Card", applies one speed segment to it and prints the values the axis holds.
 * Next it adds two taught positions on that axis, triggers each in turn and prints the axis
 * reading, and closes the devices last.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using Stylet;
using ZallavoFramework.Core.Interfaces;
using ZalmeFen.Device.Drivers;

namespace ZalmeFen.ManagerService.Example
{
    /// <summary>
    /// The host's part: composes the parameter sets, opens the devices of Configuration/Hardware.xml,
    /// applies a speed segment and two taught positions to the card's first axis, and closes.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            var assembly = typeof(ParameterService).Assembly;
            // Comparing with != true covers both cases: a missing attribute, where ?. yields null,
            // and one set to false.
            if (assembly.GetCustomAttribute<ComponentMefAttribute>()?.IsMef != true)
            {
                Console.WriteLine(assembly.GetName().Name + " is no MEF component");
                return;
            }
            // The catalog holds only this assembly's exports. ToList composes once, so the printed
            // names and the service refer to the same instances.
            var sets = new CompositionContainer(new AssemblyCatalog(assembly)).GetExportedValues<IParameter>().ToList();
            var parameters = new ParameterService(sets);
            Console.WriteLine("Parameter sets: " + string.Join(", ", sets.Select(s => s.GetType().Name)));

            var aggregator = new EventAggregator();
            var alarmManager = new AlarmManager();
            // Only these two types resolve, and any other type gets null. The cast gives the inner
            // conditional the type object, because EventAggregator and AlarmManager have no
            // conversion between them.
            IoC.GetInstance = type => type == typeof(IEventAggregator) ? aggregator : type == typeof(IAlarmManager) ? (object)alarmManager : null;

            var context = new InitTaskContext();
            // The same context object is read back after Open, so the progress printed there is
            // whatever it holds at that point.
            var devices = new DeviceManagerService { ProjectManager = new ProjectManager { CurrentInitTaskContext = context }, EventAggregator = aggregator };
            devices.DeviceState += (sender, e) => Console.WriteLine("State: " + e.Device + " " + (e.DeviceState?.ToString() ?? e.Status.ToString()));
            // C# evaluates the operands left to right, so ProgressRate and Description are read
            // only after Open has returned.
            Console.WriteLine("Open: " + devices.Open() + ", progress " + context.ProgressRate + ", " + context.Description);

            // Axes[0] throws ArgumentOutOfRangeException when the card has no axes.
            var axis = devices.GetDevice<MwAxisCard>("Card").Axes[0];
            var move = parameters.GetParameter<MotionMoveParameter>();
            // The nested initializer adds the segment to the item's existing MoveParameterList
            // rather than assigning a new list.
            move.MoveParameterList.Add(new MotionMoveParameterItem { AxisNum = axis.Id, MoveParameterList = { new SegmentionMoveParameterItem { Velocity = 100, Accelerate = 500, Decelerate = 400, Jerk = 2000 } } });
            Console.WriteLine("SetAxisByMoveParam: " + axis.SetAxisByMoveParam(move, 0));
            Console.WriteLine("Axis " + axis.Axis.Name + ": velocity " + axis.Velocity + ", acceleration " + axis.Acceleration + ", deceleration " + axis.Deceleration + ", jerk " + axis.Jerk);

            var positions = parameters.GetParameter<MotionPositionParameter>();
            positions.Items.Add(new MotionPositionParameterItem(axis.Axis.ID, 25) { Name = "Load" });
            positions.Items.Add(new MotionPositionParameterItem(axis.Axis.ID, 80.5f) { Name = "Unload" });
            // The printed Position is read from the axis after each trigger, not taken from the
            // item.
            foreach (var position in axis.GetPosItem(positions))
            {
                position.TriggerPosition();
                Console.WriteLine(position.Name + ": axis " + axis.Axis.Name + " at " + axis.Position);
            }

            Console.WriteLine("Close: " + devices.Close());
        }
    }
}

/*
 * Holds per-axis motion settings as a saveable parameter. MotionMoveParameter keeps a list of
 * MotionMoveParameterItem, one per axis, each with limits for velocity, acceleration,
 * deceleration, jerk and position. Each axis item also keeps a list of SegmentionMoveParameterItem
 * segments. Copy fills the parameter from another one by cloning every axis item, and each axis
 * Clone in turn clones its segments, so a copy shares no list or item with its source. The items
 * raise PropertyChanged so bound views can follow edits.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Runtime.CompilerServices;

namespace ZalmeFen.ManagerService
{
    /// <summary>
    /// Exported through MEF as IParameter. ParameterBase supplies file reading and writing, and the
    /// Copy override here is how values read from the file reach this instance.
    /// </summary>
    [Export(typeof(IParameter))]
    public class MotionMoveParameter : ParameterBase
    {
        List<MotionMoveParameterItem> moveParameterList = new List<MotionMoveParameterItem>();

        /// <summary>
        /// 轴移动参数集合
        /// </summary>
        public List<MotionMoveParameterItem> MoveParameterList
        {
            get { return moveParameterList; }
        }

        /// <summary>
        /// Does nothing when source is not a MotionMoveParameter. When the source list is null or
        /// empty, the current list is kept as it is, not cleared. Otherwise it is replaced by a
        /// fresh list of clones, so a caller still holding the old list from MoveParameterList
        /// keeps seeing the old items.
        /// </summary>
        public override void Copy(IParameter source)
        {
            if (!(source is MotionMoveParameter s)) return;

            if (s.MoveParameterList != null && s.MoveParameterList.Count > 0)
            {
                moveParameterList = new List<MotionMoveParameterItem>();
                foreach (var item in s.MoveParameterList)
                {
                    // Adds through the property, which now returns the new list assigned just
                    // above.
                    MoveParameterList.Add(item.Clone() as MotionMoveParameterItem);
                }
            }
        }
    }

    /// <summary>
    /// One segment of a move profile. Each setter stores the value and raises PropertyChanged, even
    /// when the value is unchanged.
    /// </summary>
    public class SegmentionMoveParameterItem : INotifyPropertyChanged, IParameterItem
    {
        /// <summary>
        /// 速度
        /// </summary>
        public double Velocity
        {
            get { return velocity; }
            set
            {
                velocity = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 加速度
        /// </summary>
        public double Accelerate
        {
            get { return accelerate; }
            set
            {
                accelerate = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 减速度
        /// </summary>
        public double Decelerate
        {
            get { return decelerate; }
            set
            {
                decelerate = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 加速加速度
        /// </summary>
        public double Jerk
        {
            get { return jerk; }
            set
            {
                jerk = value;
                OnPropertyChanged();
            }
        }



        private double velocity;
        private double accelerate;
        private double decelerate;
        private double jerk;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propName with the calling property's name, e.g. "Jerk" when
        /// called from the Jerk setter.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        public IParameterItem Clone()
        {
            // A shallow copy is enough here because every field is a double; the copy starts
            // without this item's PropertyChanged handlers.
            var ret = this.MemberwiseClone() as SegmentionMoveParameterItem;
            ret.PropertyChanged = null;
            return ret;
        }
    }

    /// <summary>
    /// Limits for one axis plus its segment list. Only AxisNum, MinPosition and MaxPosition raise
    /// PropertyChanged. The velocity, acceleration, deceleration and jerk limit setters store the
    /// value silently, so a bound view is not told of changes to them.
    /// </summary>
    public class MotionMoveParameterItem : INotifyPropertyChanged, IParameterItem
    {
        private int axisNum;
        private double minVelocity;
        private double maxVelocity;

        private double minAccelerate;
        private double maxAccelerate;

        private double minDecelerate;
        private double maxDecelerate;

        private double minJerk;
        private double maxJerk;

        private double minPosition;
        private double maxPosition;

        List<SegmentionMoveParameterItem> moveParameterList = new List<SegmentionMoveParameterItem>();

        /// <summary>
        /// 轴号
        /// </summary>
        public int AxisNum
        {
            get => axisNum;
            set
            {
                axisNum = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// 最小速度
        /// </summary>
        public double MinVelocity
        {
            get => minVelocity;
            set => minVelocity = value;
        }

        /// <summary>
        /// 最大速度
        /// </summary>
        public double MaxVelocity
        {
            get => maxVelocity;
            set => maxVelocity = value;
        }



        /// <summary>
        /// 最小加速度
        /// </summary>
        public double MinAccelerate
        {
            get => minAccelerate;
            set => minAccelerate = value;
        }

        /// <summary>
        /// 最大加速度
        /// </summary>
        public double MaxAccelerate
        {
            get => maxAccelerate;
            set => maxAccelerate = value;
        }


        /// <summary>
        /// 最小减速度
        /// </summary>
        public double MinDecelerate
        {
            get => minDecelerate;
            set => minDecelerate = value;
        }

        /// <summary>
        /// 最大减速度
        /// </summary>
        public double MaxDecelerate
        {
            get => maxDecelerate;
            set => maxDecelerate = value;
        }


        /// <summary>
        /// 最小加减速度
        /// </summary>
        public double MinJerk
        {
            get => minJerk;
            set => minJerk = value;
        }

        /// <summary>
        /// 最大加减速度
        /// </summary>
        public double MaxJerk
        {
            get => maxJerk;
            set => maxJerk = value;
        }

        /// <summary>
        /// 最小位置
        /// </summary>
        public double MinPosition
        {

            get => minPosition;
            set
            {
                minPosition = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 最大位置
        /// </summary>
        public double MaxPosition
        {
            get => maxPosition;
            set
            {
                maxPosition = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 分段移动参数集合
        /// </summary>
        public List<SegmentionMoveParameterItem> MoveParameterList
        {
            get => moveParameterList;
            set => moveParameterList = value;
        }








        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        public IParameterItem Clone()
        {
            // MemberwiseClone copies the list reference. Without the fresh list assigned below,
            // the clone would share the original's segments, and adding to that shared list while
            // the loop enumerates it would throw.
            var ret = this.MemberwiseClone() as MotionMoveParameterItem;
            ret.PropertyChanged = null;
            ret.MoveParameterList = new List<SegmentionMoveParameterItem>();
            foreach (var item in MoveParameterList)
            {
                // Each segment is cloned, so editing a segment through the clone leaves the
                // original as it is.
                ret.MoveParameterList.Add(item.Clone() as SegmentionMoveParameterItem);
            }
            return ret;
        }
    }
}

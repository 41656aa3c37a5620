/*
 * Extension methods that move per-axis motion limits and segment settings from a
 * MotionMoveParameter onto an axis. SetAxisByMoveParam builds the flattened AxisMoveParamItem
 * through GetAxisMoveParamItem and applies one segment's velocity, acceleration, deceleration and
 * jerk to the axis.
 */
using ZalmeFen.Device.Model;
using ZalmeFen.Device.Motion;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalmeFen.ManagerService
{
    /// <summary>
    /// 轴运动参数扩展服务
    /// <summary>
    public static class AxisMoveParameterService
    {
        /// <summary>
        /// 从运动参数获取轴运动参数项AxisMoveParamItem
        /// <param name="axis">运动轴</param>
        /// <param name="mp">运动参数</param>
        /// <returns>运动轴运动参数项</returns>
        public static AxisMoveParamItem GetAxisMoveParamItem(this IAxis axis, MotionMoveParameter mp)
        {
            // If several entries have an AxisNum equal to the axis id, only the first one is used.
            MotionMoveParameterItem item = mp.MoveParameterList.FirstOrDefault(w => w.AxisNum == axis.Id);
            if (item == null)
            {
                // A missing entry is added to mp itself, with no segments, so reading the
                // parameters also grows the shared parameter list and later lookups find this
                // empty entry.
                item = new MotionMoveParameterItem()
                {
                    AxisNum = axis.Id,
                    MoveParameterList = new List<SegmentionMoveParameterItem>()
                };
                mp.MoveParameterList.Add(item);
                item = mp.MoveParameterList.FirstOrDefault(w => w.AxisNum == axis.Id);
            }
            AxisMoveParamItem amp = new AxisMoveParamItem()
            {
                AxisNum = (int)axis.Id,
                MinVelocity = item.MinVelocity,
                MaxVelocity = item.MaxVelocity,
                MinAccelerate = item.MinAccelerate,
                MaxAccelerate = item.MaxAccelerate,
                MinDecelerate = item.MinDecelerate,
                MaxDecelerate = item.MaxDecelerate,
                MinJerk = item.MinJerk,
                MaxJerk = item.MaxJerk,
                MinPosition = item.MinPosition,
                MaxPosition = item.MaxPosition
            };
            // Segments keep their list order, so an index in SetAxisByMoveParam refers to a
            // position in item.MoveParameterList.
            foreach (var p in item.MoveParameterList)
            {
                amp.SegmentMoveParamList.Add(new SegmentMoveParamItem()
                {
                    Velocity = p.Velocity,
                    Accelerate = p.Accelerate,
                    Decelerate = p.Decelerate,
                    Jerk = p.Jerk,
                });
            }
            return amp;
        }

        /// <summary>
        /// 从运动参数设置轴运动参数项AxisMoveParamItem
        /// <param name="axis">运动轴</param>
        /// <param name="mp">运动参数</param>
        /// <returns>设置是否成功</returns>
        /// <summary>
        public static bool SetAxisByMoveParam(this IAxis axis, MotionMoveParameter mp, int index)
        {
            if (axis == null)
            {
                return false;
            }
            AxisMoveParamItem item = axis.GetAxisMoveParamItem(mp);
            // index must be below the segment count. With three segments, index 2 applies the last
            // one and index 3 returns false without touching the axis. An axis with no entry gets
            // an empty one and also returns false.
            if (item == null || item.SegmentMoveParamList == null || item.SegmentMoveParamList.Count <= index)
            {
                return false;
            }
            SegmentMoveParamItem p = item.SegmentMoveParamList[index];
            axis.SetVelocity(p.Velocity);
            axis.SetAcceleration(p.Accelerate);
            axis.SetDeceleration(p.Decelerate);
            axis.SetJerk(p.Jerk);
            return true;
        }
    }
}

/*
 * Wraps one shared PositionCorrection that maps axis positions between commanded and displayed
 * values. Init loads the calibration files and keeps the corrector only if loading succeeds. Until
 * then, or when a correction fails, both lookups hand back the input position unchanged and return
 * false, so callers always get a usable value.
 */
using MotionCorrection;
using ZalmeFen.Device.Motion;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalmeFen.ManagerService
{
    public class AxisCalib : IAxisCalib
    {
        PositionCorrection pc;
        /// <summary>
        /// Lazy creates the single instance on the first GetInstance call, thread-safely by
        /// default.
        /// </summary>
        static Lazy<AxisCalib> instance = new Lazy<AxisCalib>(() => { return new AxisCalib(); });

        AxisCalib() { }

        public static AxisCalib GetInstance()
        {
            return instance.Value;
        }

        /// <summary>
        /// Each call replaces the corrector, so a failed reload drops any earlier calibration.
        /// </summary>
        public bool Init(List<string> files)
        {
            pc = new PositionCorrection();
            bool flag = pc.Initialize(files.ToArray());
            if (flag)
            {
                return true;
            }
            else
            {
                pc = null;
                return false;
            }
        }
        public bool GetCmdPosition(int axisId, double pos, out double cmdPos)
        {
            if (pc == null)
            {
                cmdPos = pos;
                return false;
            }
            bool flag = pc.CorrectAxisCommand(axisId, pos, out cmdPos);
            if (!flag)
            {
                cmdPos = pos;
                return false;
            }
            return true;
        }

        public bool GetDisplayPosition(int axisId, double pos, out double displayPos)
        {
            if (pc == null)
            {
                displayPos = pos;
                return false;
            }
            bool flag = pc.CorrectAxisDisplay(axisId, pos, out displayPos);
            if (!flag)
            {
                displayPos = pos;
                return false;
            }
            return true;
        }
    }
}

// Stand-in for MotionCorrection (the axis calibration library): tables of commanded and measured
// positions per axis, interpolated both ways.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace MotionCorrection
{
    public class PositionCorrection
    {
        // Per axis: points of { commanded, measured }.
        private readonly Dictionary<int, List<double[]>> tables = new Dictionary<int, List<double[]>>();

        /// <summary>
        /// Reads lines "axis commanded measured"; false when there is no file or a line does not parse.
        /// </summary>
        public bool Initialize(string[] files)
        {
            tables.Clear();
            if (files == null || files.Length == 0)
            {
                return false;
            }
            foreach (var file in files)
            {
                if (!File.Exists(file))
                {
                    return false;
                }
                foreach (var line in File.ReadAllLines(file))
                {
                    var parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 0)
                    {
                        continue;
                    }
                    int axis;
                    double commanded, measured;
                    if (parts.Length != 3
                        || !int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out axis)
                        || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out commanded)
                        || !double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out measured))
                    {
                        return false;
                    }
                    if (!tables.ContainsKey(axis))
                    {
                        tables[axis] = new List<double[]>();
                    }
                    tables[axis].Add(new[] { commanded, measured });
                }
            }
            return true;
        }

        /// <summary>
        /// The command that brings the axis to the measured target.
        /// </summary>
        public bool CorrectAxisCommand(int axis, double target, out double cmd)
        {
            return Map(axis, 1, 0, target, out cmd);
        }

        /// <summary>
        /// The measured position that a command reaches.
        /// </summary>
        public bool CorrectAxisDisplay(int axis, double cmd, out double shown)
        {
            return Map(axis, 0, 1, cmd, out shown);
        }

        private bool Map(int axis, int from, int to, double value, out double result)
        {
            result = value;
            List<double[]> table;
            if (!tables.TryGetValue(axis, out table))
            {
                return false;
            }
            var points = table.OrderBy(p => p[from]).ToList();
            var first = points[0];
            var last = points[points.Count - 1];
            if (value <= first[from])
            {
                result = value + first[to] - first[from];
            }
            else if (value >= last[from])
            {
                result = value + last[to] - last[from];
            }
            else
            {
                int i = points.FindIndex(p => p[from] >= value);
                var a = points[i - 1];
                var b = points[i];
                result = a[to] + (value - a[from]) * (b[to] - a[to]) / (b[from] - a[from]);
            }
            return true;
        }
    }
}

// Stand-in for ConfigResolver (the PLC's values, functions and alarm table): values and functions
// are set by the PLC side (SetCmd, SetFunc); the alarm table is Configuration/PLCAlarm.xml.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using ZallavoFramework.Core;
using ZalmeFen.Device;
using ZalmeFen.Device.Model;

namespace ConfigResolver
{
    public static class ConfigDataHelper
    {
        private static readonly Dictionary<string, object> cmds = new Dictionary<string, object>();
        private static readonly Dictionary<string, PropertyChangedEventHandler> updates = new Dictionary<string, PropertyChangedEventHandler>();
        private static readonly Dictionary<string, Action> funcs = new Dictionary<string, Action>();

        public static bool HasCmd(string name)
        {
            return cmds.ContainsKey(name);
        }

        public static bool GetCmd<T>(string name, out T value)
        {
            object stored;
            bool found = cmds.TryGetValue(name, out stored) && stored is T;
            value = found ? (T)stored : default(T);
            return found;
        }

        /// <summary>
        /// The PLC side: stores the value and runs the name's update delegates when it changes.
        /// </summary>
        public static void SetCmd(string name, object value)
        {
            object old;
            bool changed = !cmds.TryGetValue(name, out old) || !Equals(old, value);
            cmds[name] = value;
            PropertyChangedEventHandler handler;
            if (changed && updates.TryGetValue(name, out handler))
            {
                handler(null, new PropertyChangedEventArgs(name));
            }
        }

        public static void SetUpdateDelegate(string name, PropertyChangedEventHandler handler)
        {
            PropertyChangedEventHandler old;
            updates.TryGetValue(name, out old);
            updates[name] = old + handler;
        }

        public static bool HasFunc(string name)
        {
            return funcs.ContainsKey(name);
        }

        public static void InvokeFunc(string name)
        {
            funcs[name]();
        }

        /// <summary>
        /// The PLC side: registers a function under its name.
        /// </summary>
        public static void SetFunc(string name, Action func)
        {
            funcs[name] = func;
        }
    }

    public class PLCAlarmItem
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public long Code { get; set; }

        [XmlAttribute]
        public string Message { get; set; }

        [XmlAttribute]
        public bool IsWarning { get; set; }
    }

    /// <summary>
    /// Raises AlarmFunc or WarningFunc with code and message when a listed PLC value turns true.
    /// </summary>
    public class ConfigAlarm
    {
        private static readonly ConfigAlarm instance = new ConfigAlarm();
        private readonly HashSet<string> watched = new HashSet<string>();
        private List<PLCAlarmItem> alarms = new List<PLCAlarmItem>();

        public event Action<long, string> AlarmFunc;

        public event Action<long, string> WarningFunc;

        public static ConfigAlarm GetInstance()
        {
            return instance;
        }

        public void ReLoadPLCAlarm()
        {
            alarms = XmlFormatHelper<PLCAlarmItem>.Read_TSB(null, Path.Combine(PathHelper.RootPath, "Configuration", "PLCAlarm.xml")) ?? new List<PLCAlarmItem>();
            foreach (var alarm in alarms)
            {
                var name = alarm.Name;
                if (watched.Add(name))
                {
                    ConfigDataHelper.SetUpdateDelegate(name, (sender, e) => Raise(name));
                }
            }
        }

        private void Raise(string name)
        {
            var alarm = alarms.Find(a => a.Name == name);
            bool on;
            if (alarm != null && GetState(name, out on) && on)
            {
                (alarm.IsWarning ? WarningFunc : AlarmFunc)?.Invoke(alarm.Code, alarm.Message);
            }
        }

        public void ClearPLCAlarm()
        {
            foreach (var alarm in alarms)
            {
                ConfigDataHelper.SetCmd(alarm.Name, false);
            }
        }

        public bool GetState(string name, out bool state)
        {
            return ConfigDataHelper.GetCmd(name, out state);
        }
    }

    /// <summary>
    /// Per axis Id, the positions that a Leadshine card keeps itself; filled by the host.
    /// </summary>
    public class ConfigPos
    {
        private static readonly ConfigPos instance = new ConfigPos();

        public List<List<AxisPosItem>> PosItemList { get; } = new List<List<AxisPosItem>>();

        public static ConfigPos GetInstance()
        {
            return instance;
        }
    }
}

// Stand-in for ZallavoFramework.Core (the host application's framework): the view-model base,
// the host's project, alarm and device manager surfaces, device status events and the XML list
// helper. ProjectManager and AlarmManager are plain stand-ins for the host's own.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq.Expressions;
using System.Xml.Serialization;
using ZallavoFramework.Core.Data;
using ZallavoFramework.Core.Events;
using ZalmeFen.Device.Model;

namespace ZallavoFramework.Core
{
    public static class XmlFormatHelper<T>
    {
        /// <summary>
        /// The list stored in file, or null when the file is missing or unreadable.
        /// </summary>
        public static List<T> Read_TSB(Type[] extraTypes, string file)
        {
            if (!File.Exists(file))
            {
                return null;
            }
            try
            {
                using (var stream = File.OpenRead(file))
                {
                    return (List<T>)new XmlSerializer(typeof(List<T>), extraTypes ?? Type.EmptyTypes).Deserialize(stream);
                }
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        public static void Save_TSB(List<T> list, Type[] extraTypes, string file)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            using (var stream = File.Create(file))
            {
                new XmlSerializer(typeof(List<T>), extraTypes ?? Type.EmptyTypes).Serialize(stream, list);
            }
        }
    }
}

namespace ZallavoFramework.Core.Common
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyOfPropertyChange<T>(Expression<Func<T>> property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(((MemberExpression)property.Body).Member.Name));
        }
    }
}

namespace ZallavoFramework.Core.Data
{
    public enum StatusType
    {
        Normal,
        Warning,
        Error,
        Unknow,
        PowerDown
    }
}

namespace ZallavoFramework.Core.Events
{
    /// <summary>
    /// Published on the event aggregator when a device's status changes.
    /// </summary>
    public class DeviceStatusChanged
    {
        public DeviceStatusChanged(string device, StatusType status)
        {
            Device = device;
            Status = status;
        }

        public string Device { get; }

        public StatusType Status { get; }
    }

    public class DeviceStatusEventArgs : EventArgs
    {
        public DeviceStatusEventArgs(string device, StatusType status)
        {
            Device = device;
            Status = status;
        }

        public DeviceStatusEventArgs(string device, DeviceStatus deviceState)
        {
            Device = device;
            DeviceState = deviceState;
        }

        public string Device { get; }

        public StatusType? Status { get; }

        public DeviceStatus? DeviceState { get; }
    }
}

namespace ZallavoFramework.Core.Interfaces
{
    /// <summary>
    /// The splash screen's current start-up task.
    /// </summary>
    public class InitTaskContext
    {
        public string Description { get; set; }

        public double ProgressRate { get; set; }
    }

    public interface IProjectManager
    {
        /// <summary>
        /// Null when no start-up task runs.
        /// </summary>
        InitTaskContext GetCurrentInitTaskContext();
    }

    public class ProjectManager : IProjectManager
    {
        public InitTaskContext CurrentInitTaskContext { get; set; }

        public InitTaskContext GetCurrentInitTaskContext()
        {
            return CurrentInitTaskContext;
        }
    }

    public interface IAlarmManager
    {
        event Action<string> AlarmPageCommand;
    }

    /// <summary>
    /// The alarm page: a prompt's answer raises AlarmPageCommand.
    /// </summary>
    public class AlarmManager : IAlarmManager
    {
        public event Action<string> AlarmPageCommand;

        public void Prompt(string command)
        {
            AlarmPageCommand?.Invoke(command);
        }
    }

    public interface IDeviceManager
    {
        event EventHandler<DeviceStatusEventArgs> DeviceState;

        event Action<long, string> AlarmAction;

        event Action<long, string> WarningAction;

        bool Open();

        bool Open(string categoryName);

        bool ReOpen(bool IsReopenFromFile = false);

        bool ReOpen(string deviceType);

        bool Close();

        T GetDevice<T>(string modelName);

        List<T> GetDevices<T>();

        T GetDeviceById<T>(string id);

        List<string> GetPath<T>();

        string GetPath<T>(string modelName);

        bool IsExistDevice(string modelName);

        bool IsExistDevice(Type type);

        bool ReLoadPLCAlarm();

        bool ClearPLCAlarm();

        bool GetState(string propname, out bool state);
    }
}

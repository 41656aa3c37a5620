/*
 * Keeps the hardware devices opened from the configuration, keyed by their configuration entries,
 * and serves lookups by category name, ID or type. The parameterless Open first loads axis
 * calibration into the shared AxisCalib, then creates each pending device, reporting progress on
 * the current init task and keeping failures for a retry. It finally hooks the emergency-stop
 * state and alarm page commands. ReOpen closes and clears everything and runs Open over every
 * named entry, while Close shuts devices but leaves them in the map. Device state changes go to
 * DeviceState listeners and the event aggregator, and alarm and warning subscriptions pass through
 * to ConfigAlarm.
 */
using ZallaVoGeneralLog.Extension;
using ZalmeFen.Device;
using ZalmeFen.Device.Drivers;
using ZalmeFen.Device.Interface;
using ZalmeFen.Device.Model;
using Stylet;
using StyletIoC;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ConfigResolver;
using System.IO;
using System.Configuration;
using System.Runtime.Remoting.Contexts;
using ZallavoFramework.Core.Common;
using ZallavoFramework.Core.Interfaces;
using ZallavoFramework.Core.Events;
using System.Security.Policy;
using MotionCorrection;
using ZalmeFen.Device.Motion;
using ZallavoFramework.Core.Data;

namespace ZalmeFen.ManagerService
{
    public class DeviceManagerService : IDeviceList, IDeviceManager
    {
        //硬件列表
        private Dictionary<PersistenceObject, IMwDevice> _drivers = new Dictionary<PersistenceObject, IMwDevice>();
        /// <summary>
        /// Entries still to be opened: all named entries at first, then only those that failed, so
        /// a repeated Open retries just the failures.
        /// </summary>
        private List<PersistenceObject> Devices2BOpen;
        // The configured devices that Open loads: those with a category name.
        private static List<PersistenceObject> NamedDevices => ModelTypeNames.PO2BOpen.Where(item => !String.IsNullOrEmpty(item.CategoryName)).ToList();

        public event EventHandler<DeviceStatusEventArgs> DeviceState;

        /// <summary>
        /// 项目管理器
        /// </summary>
        [Inject]
        public IProjectManager ProjectManager { get; set; }
        public DeviceManagerService()
        {
            // A missing or empty configuration list stops construction with an exception.
            if (ModelTypeNames.PO2BOpen == null || ModelTypeNames.PO2BOpen.Count == 0)//获取硬件列表
            {
                throw new Exception("硬件配置文件错误");
            }
            // Entries without a category name are never opened; the ContainsKey check never
            // matches here, as the map is still empty.
            Devices2BOpen = ModelTypeNames.PO2BOpen.Where(item => !String.IsNullOrEmpty(item.CategoryName) && !_drivers.ContainsKey(item)).ToList();
        }

        /// <summary>
        /// 加载所有硬件
        /// </summary>
        /// <returns></returns>
        public bool Open()
        {
            // Null when no ProjectManager is injected or it has no current init task. Every
            // progress and message update below is then skipped.
            var context = ProjectManager?.GetCurrentInitTaskContext();

            //添加加载标定文件
            var startPath = new DirectoryInfo("Configuration\\Card\\Calib");

            DeviceManagement.Instance.CalibInstance = AxisCalib.GetInstance();
            // The shared AxisCalib is reinitialised on each Open from the top-level .txt files. If
            // the directory is missing, Init is not called and any earlier calibration stays. A
            // failure only sets a description, and Open carries on.
            if (!startPath.Exists || !DeviceManagement.Instance.CalibInstance.Init(startPath.GetFiles("*.txt", SearchOption.TopDirectoryOnly).Select(p => p.FullName).ToList()))
            {
                if (context != null)
                {
                    context.Description = "轴标定文件未加载";
                }
            }

            // A double, so the progress ratio is fractional: with four devices, the entry at index
            // 2 reports 2 / 4 = 0.5 before it loads.
            double nTotal = Devices2BOpen.Count();
            string sMessage = string.Empty;
            List<PersistenceObject> list = new List<PersistenceObject>();
            int nCur = 0;
            //加载所有硬件
            foreach (PersistenceObject obj in Devices2BOpen)
            {
                try
                {
                    //更新界面进度

                    if (context != null)
                    {
                        context.ProgressRate = nCur / nTotal;
                        context.Description = string.Format("开始加载{0}", obj.CategoryName);
                    }

                    // A false result and an exception are handled the same way: the entry is
                    // logged, its message collected and the entry kept for the next Open.
                    if (obj.CreateDevice())
                    {
                        obj.Device.DeviceStateChanged += Device_DeviceStateChanged;
                        // The configuration entry becomes the map key, and the device's state
                        // changes are followed from here on.
                        _drivers.Add(obj, obj.Device);
                    }
                    else
                    {
                        (obj.GetType().ToString() + " Create Failed!").LogErrorWrite("ZallavoFrameWork");

                        if (context != null)
                        {
                            context.Description = string.Format("加载{0}失败", obj.CategoryName);
                        }
                        sMessage += string.Format("加载{0}失败\r\n", obj.CategoryName);
                        list.Add(obj);
                    }
                    continue;
                }
                catch (Exception ex)
                {
                    (obj.GetType().ToString() + " Create Failed!\t" + ex.ToString()).LogErrorWrite("ZallavoFrameWork");

                    if (context != null)
                    {
                        context.Description = string.Format("加载{0}失败", obj.CategoryName);
                    }
                    sMessage += string.Format("加载{0}失败\r\n", obj.CategoryName);
                    list.Add(obj);
                    continue;
                }
                finally
                {
                    // Counts failed entries too, so progress advances for every entry.
                    nCur++;
                }
            }
            Devices2BOpen = list;

            // Success means every configured device with a category name is open, including any
            // left from earlier calls.
            bool opened = _drivers.Count == NamedDevices.Count;
            // With five named entries and one failing, 4 is not 5, so the description shows the
            // collected failure lines and Open returns false.
            if (context != null)
            {
                if (opened)
                {
                    context.ProgressRate = 1;
                    context.Description = "硬件加载完成";
                }
                else
                {
                    context.Description = sMessage;
                }
            }

            //获取急停信号状态
            if (ConfigDataHelper.HasCmd("State_Pause"))
            {
                bool pausestate;
                ConfigDataHelper.GetCmd("State_Pause", out pausestate);

                // Both values of State_Pause raise the same PauseState event with
                // StatusType.Normal. The delegate registered below repeats this on each change.
                if (pausestate)
                {
                    DeviceState?.Invoke(this, new DeviceStatusEventArgs("PauseState", StatusType.Normal));
                }
                else
                {
                    DeviceState?.Invoke(this, new DeviceStatusEventArgs("PauseState", StatusType.Normal));
                }
                ConfigDataHelper.SetUpdateDelegate("State_Pause", PauseState);
            }
            //监听并处理报警页面的promt操作

            if (AlarmManager != null)
            {
                // Removed first so a repeated Open keeps a single handler.
                AlarmManager.AlarmPageCommand -= AlarmPageCommandTriggered;
                AlarmManager.AlarmPageCommand += AlarmPageCommandTriggered;
            }

            return opened;
        }

        /// <summary>
        /// 急停状态
        /// </summary>
        private void PauseState(object sender, PropertyChangedEventArgs e)
        {
            // Same check as in Open, run when State_Pause changes.
            if (ConfigDataHelper.HasCmd("State_Pause"))
            {
                bool pausestate;
                ConfigDataHelper.GetCmd("State_Pause", out pausestate);

                if (pausestate)
                {
                    DeviceState?.Invoke(this, new DeviceStatusEventArgs("PauseState", StatusType.Normal));
                }
                else
                {
                    DeviceState?.Invoke(this, new DeviceStatusEventArgs("PauseState", StatusType.Normal));
                }
            }
        }

        /// <summary>
        /// 处理报警页面的promt操作
        /// </summary>
        private void AlarmPageCommandTriggered(string command)
        {
            // Only PLCContinue is acted on, and only if a Pause function is configured. Other
            // commands are ignored.
            if (command == "PLCContinue")
            {
                if (ConfigDataHelper.HasFunc("Pause"))
                {
                    ConfigDataHelper.InvokeFunc("Pause");
                }
            }
        }

        /// <summary>
        /// 关闭再打开
        /// </summary>
        /// <returns></returns>
        public bool ReOpen(bool IsReopenFromFile = false)
        {
            // Unsubscribes and closes each open device through its own Close before the map is
            // cleared, so no old handlers or entries carry into Open.
            foreach (var device in _drivers)
            {
                device.Value.DeviceStateChanged -= Device_DeviceStateChanged;
                device.Value.Close();
            }
            _drivers.Clear();

            if (IsReopenFromFile)
            {
                // Reloads the configuration list.
                ModelTypeNames.ReOpen();
            }
            // Every configured device is reopened, from the reloaded list when asked.
            Devices2BOpen = NamedDevices;

            return Open();
        }

        /// <summary>
        /// 加载单个硬件
        /// </summary>
        /// <param name="categoryName"></param>
        /// <returns></returns>
        public bool Open(string categoryName)
        {
            // Works only on devices already in the map, so a category that never opened returns
            // false. It calls the device's Open again without closing it first.
            var device = _drivers.Keys.ToList().Find(w => w.CategoryName == categoryName);
            return device != null && _drivers.ContainsKey(device) && _drivers[device].Open() == DriverLibResult.Ok;
        }

        /// <summary>
        /// 单个硬件关闭再重新打开
        /// </summary>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        public bool ReOpen(string deviceType)
        {
            // Delegates straight to Open(string), so the device is reopened without being closed.
            return Open(deviceType);
        }

        /// <summary>
        /// 关闭所有硬件
        /// </summary>
        /// <returns></returns>
        public bool Close()
        {
            // Returns false when nothing is open.
            if (_drivers == null || _drivers.Count == 0)
            {
                return false;
            }
            bool flag = true;
            foreach (var device in _drivers)
            {
                // Closing continues past a failure, and the result is false if any entry failed.
                // Devices stay in the map, so lookups still find them after Close.
                if (!device.Key.CloseDevice())
                {
                    flag = false;
                }
                if (device.Key.Device != null)
                {
                    device.Key.Device.DeviceStateChanged -= Device_DeviceStateChanged;
                }
            }
            return flag;
        }

        [Inject]
        public IEventAggregator EventAggregator { get; set; }

        /// <summary>
        /// Resolved from the IoC container on every access rather than injected.
        /// </summary>
        public IAlarmManager AlarmManager => IoC.Get<IAlarmManager>();

        /// <summary>
        /// 设备状态改变事件
        /// </summary>
        /// <param name="sender">设备</param>
        /// <param name="e">设备状态</param>
        private void Device_DeviceStateChanged(object sender, DeviceStateChangedEventArgs e)
        {
            //推送设备状态

            var devInstance = sender as IMwDevice;
            // Sender must be an IMwDevice so that its DeviceName can be read.
            var stateArgs = new DeviceStatusEventArgs(devInstance.DeviceName, e.DeviceState);
            DeviceState?.Invoke(sender, stateArgs);

            var dev = devInstance.DeviceName;
            // Publishes a coarser status: DeviceError becomes Error, Idle becomes Normal, NotKnown
            // becomes Unknow, OpenDevice becomes PowerDown and InDevice becomes Warning. Any other
            // state reaches only DeviceState listeners.
            switch (e.DeviceState)
            {
                case DeviceStatus.DeviceError://报警->（设备异常）
                    EventAggregator?.Publish(new DeviceStatusChanged(dev, StatusType.Error));
                    break;
                case DeviceStatus.Idle://normal->（空闲）
                    EventAggregator?.Publish(new DeviceStatusChanged(dev, StatusType.Normal));
                    break;
                case DeviceStatus.NotKnown://(unKnow)
                    EventAggregator?.Publish(new DeviceStatusChanged(dev, StatusType.Unknow));
                    break;
                case DeviceStatus.OpenDevice:
                    EventAggregator?.Publish(new DeviceStatusChanged(dev, StatusType.PowerDown));
                    break;
                case DeviceStatus.InDevice: //warning(任务中)
                    EventAggregator?.Publish(new DeviceStatusChanged(dev, StatusType.Warning));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 获取指定设备对象
        /// </summary>
        /// <typeparam name="T">设备类型</typeparam>
        /// <param name="modelName">设备类型名称</param>
        /// <returns></returns>
        public T GetDevice<T>(string modelName)
        {
            // Looks up by category name among opened devices, and the first match wins. A missing
            // name gives default(T), and a T the device does not implement makes the cast throw.
            var device = _drivers.Keys.ToList().Find(w => w.CategoryName == modelName);
            if (device != null && _drivers.ContainsKey(device))
            {
                return (T)_drivers[device];
            }
            return default(T);
        }

        /// <summary>
        /// 获取指定类型的所有设备对象
        /// </summary>
        /// <typeparam name="T">要获取的所有设备类型</typeparam>
        /// <returns></returns>
        public List<T> GetDevices<T>()
        {
            // Keeps devices whose runtime type is T or derives from it. If none match, the result
            // is an empty list, not null.
            var devices = _drivers.Values.Where(p => typeof(T).IsAssignableFrom(p?.GetType()))
                .ToList();
            List<T> deviceList = new List<T>();
            foreach (IMwDevice p in devices)
            {
                deviceList.Add((T)(object)p);
            }
            if (deviceList != null)
            {
                return deviceList;
            }
            return null;
        }

        /// <summary>
        /// 获取指定类型的所有设备路径
        /// </summary>
        /// <typeparam name="T">要获取的所有设备类型</typeparam>
        /// <returns></returns>
        public List<string> GetPath<T>()
        {
            var devices = _drivers.Values.Where(p => typeof(T).IsAssignableFrom(p.GetType()))
                .ToList();
            List<string> deviceList = new List<string>();
            foreach (IMwDevice p in devices)
            {
                // One entry per matching device, looked up from its runtime type.
                deviceList.Add(ModelTypeNames.GetPath(p.GetType()));
            }
            return deviceList;
        }
        public string GetPath<T>(string modelName)
        {
            // Looks up by category name among opened devices and gives null for an unknown name.
            var device = _drivers.Keys.ToList().Find(w => w.CategoryName == modelName);
            if (device != null && _drivers.ContainsKey(device))
            {
                return ModelTypeNames.GetPath(_drivers[device].GetType());
            }
            return null;
        }

        /// <summary>
        /// 判断是否存在指定类型名称的设备对象
        /// </summary>
        /// <param name="modelName">设备类型名称</param>
        /// <returns></returns>
        public bool IsExistDevice(string modelName)
        {
            // Checks opened devices only, so a configured entry that failed to open is reported as
            // absent.
            return _drivers.Keys.ToList().Exists(w => w.CategoryName == modelName);
        }
        public bool IsExistDevice(Type type)
        {
            // Matches devices of the given type or derived from it, as GetDevices does.
            var res = _drivers.Values.FirstOrDefault(p => type.IsAssignableFrom(p.GetType()));
            return res != null;
        }

        /// <summary>
        /// 获取指定ID对象
        /// </summary>
        /// <typeparam name="T">设备类型</typeparam>
        /// <param name="id">设备名称</param>
        /// <returns></returns>
        public T GetDeviceById<T>(string id)
        {
            // Same as GetDevice, but matched on the entry's ID.
            var device = _drivers.Keys.ToList().Find(w => w.ID == id);
            if (device != null && _drivers.ContainsKey(device))
            {
                return (T)_drivers[device];
            }
            return default(T);
        }

        /// <summary>
        /// Yields devices in the map's enumeration order. Changing the map while enumerating, as
        /// ReOpen does, throws.
        /// </summary>
        public IEnumerator<IMwDevice> GetEnumerator()
        {
            foreach (var device in _drivers)
            {
                yield return device.Value;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Subscriptions go straight to the ConfigAlarm singleton, not to this instance.
        /// </summary>
        public event Action<long, string> AlarmAction
        {
            add => ConfigAlarm.GetInstance().AlarmFunc += value;
            remove => ConfigAlarm.GetInstance().AlarmFunc -= value;
        }

        public event Action<long, string> WarningAction
        {
            add => ConfigAlarm.GetInstance().WarningFunc += value;
            remove => ConfigAlarm.GetInstance().WarningFunc -= value;
        }

        /// <summary>
        /// Always reports success, so the result says nothing about the reload.
        /// </summary>
        public bool ReLoadPLCAlarm()
        {
            ConfigAlarm.GetInstance().ReLoadPLCAlarm();
            return true;
        }

        public bool ClearPLCAlarm()
        {
            ConfigAlarm.GetInstance().ClearPLCAlarm();
            return true;
        }

        public bool GetState(string propname, out bool state)
        {
            return ConfigAlarm.GetInstance().GetState(propname, out state);
        }
    }
}

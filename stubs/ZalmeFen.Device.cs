// Stand-in for ZalmeFen.Device (the device layer and its hardware): the configured device list,
// simulated axis cards whose axes move through the calibration, and a simulated camera.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using ZallavoFramework.Core;
using ZalmeFen.Device.Drivers;
using ZalmeFen.Device.Interface;
using ZalmeFen.Device.Model;
using ZalmeFen.Device.Motion;

namespace ZalmeFen.Device
{
    public static class PathHelper
    {
        private static string rootPath;

        /// <summary>
        /// The application's root folder; the current directory until set.
        /// </summary>
        public static string RootPath
        {
            get { return rootPath ?? Directory.GetCurrentDirectory(); }
            set { rootPath = value; }
        }
    }

    public class DeviceManagement
    {
        public static DeviceManagement Instance { get; } = new DeviceManagement();

        public IAxisCalib CalibInstance { get; set; }
    }

    /// <summary>
    /// The configured devices, kept in Configuration/Hardware.xml under PathHelper.RootPath.
    /// </summary>
    public static class ModelTypeNames
    {
        private static readonly Type[] poTypes = { typeof(CameraPO), typeof(AxisCardPO) };
        private static List<PersistenceObject> po2BOpen;

        private static string SettingFile
        {
            get { return Path.Combine(PathHelper.RootPath, "Configuration", "Hardware.xml"); }
        }

        public static List<PersistenceObject> PO2BOpen
        {
            get { return po2BOpen ?? ReOpen(); }
        }

        public static List<PersistenceObject> ReOpen()
        {
            return po2BOpen = XmlFormatHelper<PersistenceObject>.Read_TSB(poTypes, SettingFile) ?? new List<PersistenceObject>();
        }

        public static void SaveSetting()
        {
            XmlFormatHelper<PersistenceObject>.Save_TSB(PO2BOpen, poTypes, SettingFile);
        }

        /// <summary>
        /// The configuration folder of a device type.
        /// </summary>
        public static string GetPath(Type deviceType)
        {
            return Path.Combine(PathHelper.RootPath, "Configuration", deviceType.Name);
        }
    }
}

namespace ZalmeFen.Device.Interface
{
    public interface IMwDevice
    {
        string DeviceName { get; }

        object ConnectId { get; set; }

        event EventHandler<DeviceStateChangedEventArgs> DeviceStateChanged;

        DriverLibResult Open();

        DriverLibResult Close();
    }

    public interface IDeviceList : IEnumerable<IMwDevice>
    {
    }
}

namespace ZalmeFen.Device.Drivers
{
    public enum DriverLibResult
    {
        Ok,
        Error
    }

    public delegate void OnUpdateImage(WriteableBitmap bitmap);

    /// <summary>
    /// A device opened for its configuration object (ConnectId); unplugged hardware fails to open.
    /// </summary>
    public abstract class MwDevice : IMwDevice
    {
        public string DeviceName
        {
            get { return (ConnectId as PersistenceObject)?.CategoryName; }
        }

        public object ConnectId { get; set; }

        public event EventHandler<DeviceStateChangedEventArgs> DeviceStateChanged;

        public virtual DriverLibResult Open()
        {
            if (!((PersistenceObject)ConnectId).Connected)
            {
                return DriverLibResult.Error;
            }
            Report(DeviceStatus.Idle);
            return DriverLibResult.Ok;
        }

        public virtual DriverLibResult Close()
        {
            Report(DeviceStatus.NotKnown);
            return DriverLibResult.Ok;
        }

        public void Report(DeviceStatus state)
        {
            DeviceStateChanged?.Invoke(this, new DeviceStateChangedEventArgs { DeviceState = state });
        }
    }

    /// <summary>
    /// A motion card with one axis per configured axis.
    /// </summary>
    public class MwAxisCard : MwDevice
    {
        public List<MwAxis> Axes { get; } = new List<MwAxis>();

        public override DriverLibResult Open()
        {
            Axes.Clear();
            foreach (var axis in ((AxisCardPO)ConnectId).Axes)
            {
                Axes.Add(new MwAxis(this, Axes.Count, axis));
            }
            return base.Open();
        }
    }

    /// <summary>
    /// An axis that keeps the speed values set on it and moves through the calibration.
    /// </summary>
    public class MwAxis : IAxis
    {
        public MwAxis(MwAxisCard parent, int id, AxisPO axis)
        {
            Parent = parent;
            Id = id;
            Axis = axis;
        }

        public int Id { get; }

        public IMwDevice Parent { get; }

        public AxisPO Axis { get; }

        public double Velocity { get; private set; }

        public double Acceleration { get; private set; }

        public double Deceleration { get; private set; }

        public double Jerk { get; private set; }

        public double CommandPosition { get; private set; }

        public double Position { get; private set; }

        public void SetVelocity(double value) { Velocity = value; }

        public void SetAcceleration(double value) { Acceleration = value; }

        public void SetDeceleration(double value) { Deceleration = value; }

        public void SetJerk(double value) { Jerk = value; }

        public void AbsoluteMove(double position)
        {
            var card = (MwAxisCard)Parent;
            card.Report(DeviceStatus.InDevice);
            double command, shown;
            DeviceManagement.Instance.CalibInstance.GetCmdPosition(Id, position, out command);
            DeviceManagement.Instance.CalibInstance.GetDisplayPosition(Id, command, out shown);
            CommandPosition = command;
            Position = shown;
            card.Report(DeviceStatus.Idle);
        }
    }

    /// <summary>
    /// A simulated camera whose 8-bit frames change with each frame taken.
    /// </summary>
    public class MwCamera : MwDevice
    {
        private int frame;

        public bool IsOpen { get; private set; }

        public bool IsGrabbing { get; private set; }

        public Timer Timer { get; set; }

        public OnUpdateImage OnUpdateImage { get; set; }

        public override DriverLibResult Open()
        {
            var result = base.Open();
            IsOpen = result == DriverLibResult.Ok;
            return result;
        }

        public override DriverLibResult Close()
        {
            IsOpen = IsGrabbing = false;
            return base.Close();
        }

        public DriverLibResult StartGrab()
        {
            IsGrabbing = IsOpen;
            return IsOpen ? DriverLibResult.Ok : DriverLibResult.Error;
        }

        public void StopGrab()
        {
            IsGrabbing = false;
        }

        public DriverLibResult GetFrameData(ref CameraData data)
        {
            if (!IsGrabbing)
            {
                return DriverLibResult.Error;
            }
            var po = (CameraPO)ConnectId;
            frame++;
            data.Width = po.Width;
            data.Height = po.Height;
            data.Bit = 8;
            data.BufferData = new byte[po.Width * po.Height];
            for (int i = 0; i < data.BufferData.Length; i++)
            {
                data.BufferData[i] = (byte)(i + frame);
            }
            return DriverLibResult.Ok;
        }

        /// <summary>
        /// Expands an 8-bit frame to 24-bit grey.
        /// </summary>
        public void GetColorData(CameraData data)
        {
            if (data.Bit != 8)
            {
                return;
            }
            var color = new byte[data.BufferData.Length * 3];
            for (int i = 0; i < color.Length; i++)
            {
                color[i] = data.BufferData[i / 3];
            }
            data.BufferData = color;
            data.Bit = 24;
        }

        public WriteableBitmap UpdateWritableBitmap(byte[] buffer, int width, int height, int bit)
        {
            var bitmap = new WriteableBitmap(width, height, 96, 96, bit == 24 ? PixelFormats.Rgb24 : PixelFormats.Gray8, null);
            bitmap.WritePixels(new Int32Rect(0, 0, width, height), buffer, width * bit / 8, 0);
            return bitmap;
        }
    }
}

namespace ZalmeFen.Device.Model
{
    public enum DeviceStatus
    {
        NotKnown,
        OpenDevice,
        Idle,
        InDevice,
        DeviceError
    }

    public class DeviceStateChangedEventArgs : EventArgs
    {
        public DeviceStatus DeviceState { get; set; }
    }

    public enum EnumCardType
    {
        Leadshine,
        Simulated
    }

    /// <summary>
    /// One configured device; Connected false stands for unplugged hardware.
    /// </summary>
    public abstract class PersistenceObject
    {
        [XmlAttribute]
        public string ID { get; set; }

        [XmlAttribute]
        public string CategoryName { get; set; }

        [XmlAttribute]
        public bool Connected { get; set; } = true;

        [XmlIgnore]
        public IMwDevice Device { get; private set; }

        protected abstract IMwDevice Build();

        /// <summary>
        /// Builds the device for this object and opens it.
        /// </summary>
        public bool CreateDevice()
        {
            Device = Build();
            Device.ConnectId = this;
            return Device.Open() == DriverLibResult.Ok;
        }

        public bool CloseDevice()
        {
            return Device != null && Device.Close() == DriverLibResult.Ok;
        }
    }

    public class CameraPO : PersistenceObject
    {
        /// <summary>
        /// Frame refresh interval in milliseconds.
        /// </summary>
        [XmlAttribute]
        public int Interval { get; set; }

        [XmlAttribute]
        public int Width { get; set; }

        [XmlAttribute]
        public int Height { get; set; }

        protected override IMwDevice Build()
        {
            return new MwCamera();
        }
    }

    public class AxisCardPO : PersistenceObject
    {
        [XmlAttribute]
        public EnumCardType AxisCardType { get; set; }

        public List<AxisPO> Axes { get; set; } = new List<AxisPO>();

        protected override IMwDevice Build()
        {
            return new MwAxisCard();
        }
    }

    public class AxisPO
    {
        [XmlAttribute]
        public string ID { get; set; }

        [XmlAttribute]
        public string Name { get; set; }
    }

    public class CameraData : IDisposable
    {
        public byte[] BufferData { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public int Bit { get; set; }

        public void Dispose()
        {
            BufferData = null;
        }
    }

    public class SegmentMoveParamItem
    {
        public double Velocity { get; set; }

        public double Accelerate { get; set; }

        public double Decelerate { get; set; }

        public double Jerk { get; set; }
    }

    public class AxisMoveParamItem
    {
        public int AxisNum { get; set; }

        public double MinVelocity { get; set; }

        public double MaxVelocity { get; set; }

        public double MinAccelerate { get; set; }

        public double MaxAccelerate { get; set; }

        public double MinDecelerate { get; set; }

        public double MaxDecelerate { get; set; }

        public double MinJerk { get; set; }

        public double MaxJerk { get; set; }

        public double MinPosition { get; set; }

        public double MaxPosition { get; set; }

        public List<SegmentMoveParamItem> SegmentMoveParamList { get; } = new List<SegmentMoveParamItem>();
    }

    /// <summary>
    /// A taught position; TriggerPosition moves the axis there.
    /// </summary>
    public class AxisPosItem
    {
        public string Name { get; set; }

        public double Position { get; set; }

        public Action TriggerPosition { get; set; }
    }
}

namespace ZalmeFen.Device.Motion
{
    public interface IAxis
    {
        int Id { get; }

        IMwDevice Parent { get; }

        AxisPO Axis { get; }

        void AbsoluteMove(double position);

        void SetVelocity(double value);

        void SetAcceleration(double value);

        void SetDeceleration(double value);

        void SetJerk(double value);
    }

    public interface IAxisCalib
    {
        bool Init(List<string> files);

        bool GetCmdPosition(int axisId, double pos, out double cmdPos);

        bool GetDisplayPosition(int axisId, double pos, out double displayPos);
    }
}

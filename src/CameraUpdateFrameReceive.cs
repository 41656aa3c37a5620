/*
 * Polls a camera on a timer and hands each grabbed frame, converted to a WriteableBitmap, to a
 * callback on the dispatcher captured at start. StartUIFrame stores the callback and creates the
 * per-camera timer if none exists. RefreshCameraData fetches a frame on a pool thread and marshals
 * conversion and callback onto that dispatcher, and StopUIFrame disposes the timer.
 */
using ZalmeFen.Device;
using ZalmeFen.Device.Drivers;
using ZalmeFen.Device.Model;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ZalmeFen.ManagerService
{
    public static class CameraUpdateFrameReceive
    {
        /// <summary>
        /// Shared by all cameras, so the thread of the most recent StartUIFrame call receives
        /// frames from every camera.
        /// </summary>
        static Dispatcher workerDispatcher;
        //启动界面更新
        public static void StartUIFrame(this MwCamera camera, OnUpdateImage updateCallback)
        {
            camera.OnUpdateImage = updateCallback;
            //设置更新线程
            workerDispatcher = Dispatcher.CurrentDispatcher;
            //如果未启动更新线程,则启动更新线程
            if (camera.Timer == null)
            {
                //获取相机刷新间隔
                int nInterval = (camera.ConnectId as CameraPO).Interval;
                // The first tick comes after 10 ms, then every Interval ms, and ConnectId must be
                // a CameraPO. A later StartUIFrame with a timer already present only swaps the
                // callback and dispatcher and keeps the old interval.
                camera.Timer = new Timer(new TimerCallback(RefreshCameraData), camera, 10, nInterval);
            }
        }
        //停止刷新
        public static void StopUIFrame(this MwCamera camera)
        {
            //如果更新线程不为空,则释放
            if (camera.Timer != null)
            {
                camera.Timer.Dispose();
                camera.Timer = null;
            }
        }
        private static void RefreshCameraData(object obj)
        {
            // Locking on the camera skips a tick while the previous one is still running,
            // including while Invoke waits for the UI thread.
            if (Monitor.TryEnter(obj))
            {
                try
                {
                    MwCamera camera = obj as MwCamera;
                    if (!camera.IsOpen || !camera.IsGrabbing)
                    {
                        return;
                    }
                    if (camera.OnUpdateImage == null)
                    {
                        return;
                    }
                    CameraData data = new CameraData();
                    //获取帧数据
                    if (camera.GetFrameData(ref data) != DriverLibResult.Ok)
                    {
                        return;
                    }
                    if (data.BufferData == null)
                    {
                        return;
                    }
                    //更新UI;
                    workerDispatcher.Invoke((Action)delegate
                    {
                        WriteableBitmap b;
                        try
                        {
                            camera.GetColorData(data);
                            b = camera.UpdateWritableBitmap(data.BufferData, (int)data.Width, (int)data.Height, data.Bit);
                        }
                        finally
                        {
                            // The frame buffer is released before the callback, also when the
                            // conversion throws, so handlers must use only the bitmap.
                            data.Dispose();
                        }
                        camera.OnUpdateImage(b);
                    });
                }
                catch
                {
                    // Any failure in fetching, converting or the callback drops that frame
                    // silently.
                    return;
                }
                finally
                {
                    Monitor.Exit(obj);
                }
            }
        }
    }
}

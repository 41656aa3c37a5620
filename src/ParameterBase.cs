/*
 * Base for parameters that persist as XML files named after their own type. Read loads the file
 * into a temporary object and hands it to Copy, which subclasses override to take the values over.
 * Write saves this object, then calls the UpdateCopy callback and publishes a
 * CopyParameterWriteArgs on the event aggregator.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Stylet;

namespace ZalmeFen.ManagerService
{
    public abstract class ParameterBase : IParameter
    {
        [XmlIgnore]
        public virtual string FileName
        {
            // Uses the runtime type name, e.g. MotionPositionParameter.xml for that subclass.
            get { return this.GetType().Name + ".xml"; }
        }
        [XmlIgnore]
        public virtual string Dir
        {
            get { return GlobalPathHelper.G_ParameterConfigurePath; }
        }
        [XmlIgnore]
        public UpdateCopy UpdateCopy { get; set; }

        public ParameterBase()
        {
        }

        public void Read()
        {
            string fileName = MakePath(Dir, FileName);
            Read(fileName);
        }


        public void Read(string path)
        {
            IParameter parameter = this;

            // A missing file is created from the current values through Write, which also runs the
            // callback and publishes the event.
            if (!File.Exists(path))
            {
                Write();
                return;
            }

            try
            {
                var serializer = new XmlSerializer(this.GetType());
                using (FileStream fileStream = new FileStream(path, FileMode.Open))
                {
                    parameter = serializer.Deserialize(fileStream) as IParameter;
                }
            }
            catch (Exception e)
            {
            }

            // If deserialization throws, parameter is still this, so Copy runs on itself.
            this.Copy(parameter);
        }

        /// <summary>
        /// Creates the directory when it is missing and joins with a backslash. A blank directory
        /// gives the bare file name, which resolves against the working directory.
        /// </summary>
        private string MakePath(string directory, string fileName)
        {
            string fileTotalName = null;

            if (!string.IsNullOrWhiteSpace(directory))
            {
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                fileTotalName = directory + "\\" + fileName;
            }
            else
                fileTotalName = fileName;

            return fileTotalName;
        }

        public void Write()
        {
            try
            {

                string fileName = MakePath(Dir, FileName);
                Write(fileName);

                // Runs after the file is saved, so the receiver sees values already on disk.
                // Errors from here or from Publish reach the message box below, not the caller.
                if (this.UpdateCopy != null)
                {
                    this.UpdateCopy(this);
                }

                /*向事件相应器发送修改参数文件的消息*/
                var eventargs = new CopyParameterWriteArgs
                {
                    Parameter = this
                };
                IoC.Get<IEventAggregator>().Publish(eventargs);

            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }
        }

        public void Write(string fileName)
        {
            var serializer = new XmlSerializer(this.GetType());

            var file = new FileInfo(fileName);

            if (!file.Directory.Exists)
            {
                file.Directory.Create();
            }
            // FileMode.Create truncates any existing file. If serialization throws, the file may
            // be partly written.
            using (var fileStream = new FileStream(fileName, FileMode.Create))
            {
                serializer.Serialize(fileStream, this);
            }
        }

        /// <summary>
        /// Empty by default, so a subclass that does not override it takes nothing from a file it
        /// reads.
        /// </summary>
        public virtual void Copy(IParameter source)
        {
        }
    }
    /// <summary>
    /// 参数服务改变参数文件时发出的包含改变的参数的事件参数
    /// </summary>
    public class CopyParameterWriteArgs
    {
        public IParameter Parameter { get; set; }
    }
}

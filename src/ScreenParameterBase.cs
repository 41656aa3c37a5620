/*
 * Gives view-model screens the same XML file storage as ParameterBase, named after the runtime
 * type in the parameter folder. Its Write only saves, with no UpdateCopy call and no published
 * event. Its Copy takes every writable property from the source by reflection, so subclasses need
 * no Copy of their own.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using ZallavoFramework.Core.Common;

namespace ZalmeFen.ManagerService
{
    public abstract class ScreenParameterBase :  ViewModelBase, IParameter 
    {
        public ScreenParameterBase()
        {
        }

        [XmlIgnore]
        public virtual string FileName
        {
            get { return this.GetType().Name + ".xml"; }
        }

        [XmlIgnore]
        public virtual string Dir
        {
            get { return GlobalPathHelper.G_ParameterConfigurePath; }
        }

        [XmlIgnore]
        public UpdateCopy UpdateCopy { get; set; }

        public void Read()
        {
            string fileName = MakePath(Dir, FileName);
            Read(fileName);
        }


        public void Read(string path)
        {
            IParameter parameter = this;

            // A missing file is created from the current values.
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

            // If deserialization threw, parameter is still this, so the copy is from itself and
            // the values stay as they were.
            this.Copy(parameter);
        }

        private string MakePath(string directory, string fileName)
        {
            string fileTotalName = null;

            if (!string.IsNullOrWhiteSpace(directory))
            {
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                // Joins with a backslash. A blank directory gives the bare file name.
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
            using (var fileStream = new FileStream(fileName, FileMode.Create))
            {
                serializer.Serialize(fileStream, this);
            }
        }

        /// <summary>
        /// Reads each public property with a setter on this object's runtime type, so source must
        /// be that type or derive from it, or GetValue throws. UpdateCopy is writable too, so a
        /// source read from XML, where it is ignored, sets it to null here.
        /// </summary>
        public virtual void Copy(IParameter source)
        {
            //用反射拷贝.

            foreach (var property in this.GetType().GetProperties())
            {
                if (property.CanWrite)
                {
                    //对应属性值 拷贝
                    var v = property.GetValue(source);
                    property.SetValue(this, v);
                }
            }
        }
    }
}

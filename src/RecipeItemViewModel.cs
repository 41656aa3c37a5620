/*
 * Supports recipe editing. RecipeItemViewModel pairs a header and a visibility flag with an
 * IRecipeTabModel. RecipeTabModelBase<T> holds one recipe parameter of type T and reads, writes or
 * deletes it as Dir\T.xml. RecipeItem records a recipe's PPID, folder and comment. Setting a tab
 * model's Parameter, whether through New, Read or Copy, runs InjectProperties and then raises
 * PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace ZalmeFen.ManagerService
{
    /// <summary>
    /// Each setter raises PropertyChanged even when the value is the same.
    /// </summary>
    public class RecipeItemViewModel : INotifyPropertyChanged
    {
        private string _header;
        private IRecipeTabModel _tabModel;
        private bool _isHidden;

        public string Header
        {
            get { return _header; }
            set
            {
                _header = value;
                RaisePropertyChanged("Header");
            }
        }

        public IRecipeTabModel TabModel
        {
            get { return _tabModel; }
            set
            {
                _tabModel = value;
                RaisePropertyChanged("TabModel");
            }
        }

        public bool IsHidden
        {
            get { return _isHidden; }
            set
            {
                _isHidden = value;
                RaisePropertyChanged("IsHidden");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Recipe 参数基类
    /// </summary>
    public class RecipeTabModelBase<T> : IRecipeTabModel, INotifyPropertyChanged
        where T : IRecipeParameter, new()
    {
        /// <summary>
        /// Fixed from T's name, so a T named X gives X.xml. Dir is combined with it on every file
        /// operation.
        /// </summary>
        private string _fileName = typeof(T).Name + ".xml";
        private IRecipeParameter _parameter;

        public string FileName
        {
            get
            {
                return _fileName;
            }
        }

        /// <summary>
        /// Must be set before Read, Write or Delete, since Path.Combine throws on a null Dir.
        /// </summary>
        public string Dir { get; set; }

        public string ParamType { get { return typeof(T).FullName; } }

        /// <summary>
        /// Overridable so a subclass can supply a prepared default. New and Read both start from
        /// it.
        /// </summary>
        public virtual T GetInstance()
        {
            return new T();
        }

        public Type ParameterType
        {
            get { return typeof(T); }
        }

        /// <summary>
        /// The item argument is not used. The result is always a fresh default from GetInstance.
        /// </summary>
        public void New(RecipeItem item)
        {
            Parameter = GetInstance();
        }

        public virtual void InjectProperties()
        {
        }

        public IRecipeParameter Parameter
        {
            get { return _parameter; }
            set
            {
                _parameter = value;
                // InjectProperties runs before the notification, so listeners see the parameter
                // after a subclass has prepared it.
                InjectProperties();
                RaisePropertyChanged("Parameter");
            }
        }

        public void Read()
        {
            string fileName = System.IO.Path.Combine(Dir, FileName);
            IRecipeParameter parameter = GetInstance();

            // A missing file gives a default instance rather than an error. A malformed file
            // throws.
            if (System.IO.File.Exists(fileName))
            {
                XmlSerializer myDeserializer = new XmlSerializer(typeof(T));
                using (var myFileStream = new System.IO.FileStream(fileName, System.IO.FileMode.Open))
                {
                    parameter = (IRecipeParameter)myDeserializer.Deserialize(myFileStream);
                }
            }

            Parameter = parameter;
        }

        /// <summary>
        /// Creates the folder when needed. FileMode.Create truncates any old file before the
        /// parameter is written.
        /// </summary>
        public void Write()
        {
            string fileName = System.IO.Path.Combine(Dir, FileName);
            XmlSerializer mySerializer = new XmlSerializer(typeof(T));

            var file = new System.IO.FileInfo(fileName);

            if (!file.Directory.Exists)
            {
                file.Directory.Create();
            }
            using (System.IO.FileStream myFileStream = new System.IO.FileStream(fileName, System.IO.FileMode.Create))
            {
                mySerializer.Serialize(myFileStream, Parameter);
            }
        }

        public void Delete()
        {
            string fileName = System.IO.Path.Combine(Dir, FileName);
            // An absent file is not an error; nothing happens.
            if (System.IO.File.Exists(fileName))
            {
                System.IO.File.Delete(fileName);
            }
        }

        /// <summary>
        /// Replaces Parameter with its clone, so the tab stops sharing the object that other
        /// holders still reference. The cast throws when Parameter is not a T.
        /// </summary>
        public void Copy()
        {
            T param = (T)Parameter;
            Parameter = param.Clone();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Entry in the recipe list, cloned item by item by Recipes.Copy. PPID and ParentPath raise no
    /// PropertyChanged. IsHaveCreate is left out of the XML, so each item read back has it set to
    /// true.
    /// </summary>
    public class RecipeItem : INotifyPropertyChanged, IParameterItem
    {
        private string _comment;
        private string _createTime;
        /// <summary>
        /// Starts empty so that Path.Combine drops it and the recipe folder sits straight under the
        /// recipe root.
        /// </summary>
        private string _parentPath = "";

        public string PPID { get; set; }

        public string Comment
        {
            get { return _comment; }
            set
            {
                _comment = value;
                RaisePropertyChanged("Comment");
            }
        }

        public string CreateTime
        {
            get { return _createTime; }
            set
            {
                _createTime = value;
                RaisePropertyChanged("CreateTime");
            }
        }

        public string ParentPath
        {
            get { return _parentPath; }
            set { _parentPath = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 检查工单是否已经创建
        /// </summary>
        [XmlIgnore]
        public bool IsHaveCreate { get; set; } = true;

        public IParameterItem Clone()
        {
            // A shallow copy is enough because every field is a string or a bool; the copy starts
            // without this item's PropertyChanged handlers.
            var ret = MemberwiseClone() as RecipeItem;
            ret.PropertyChanged = null;
            return ret;
        }

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

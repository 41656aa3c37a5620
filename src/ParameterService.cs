/*
 * Coordinates the program's parameters: single-file IParameter objects, each read and written to
 * its own file; a CutterParameter list kept in one XML file; and recipe parameters stored under
 * the current recipe folder given by IMessage. GetParameter hands out copies linked back through
 * the UpdateCopy callback, so writing a copy updates the shared instance through Handle.
 */
using System;
using System.IO;
using System.Xml.Serialization;

using StyletIoC;
using ZallavoFramework.Core.Interfaces;
using ZalmeFen.Device;
using System.Collections.Generic;
using ZallavoFramework.Core;
using ZalmeFen.Device.Drivers;

namespace ZalmeFen.ManagerService
{
    public class ParameterService : IParameterManager, IParamList
    {
        [Inject]
        public List<CutterParameter> Parameters
        {
            get { return _parameters; }
            set { _parameters = value; }
        }

        List<IParameter> singleFileParameters { get; set; }

        private List<CutterParameter> _parameters = new List<CutterParameter>();

        public Type[] ParamTypes { get; }

        public List<IRecipeTabModel> RecipeParameters { get; private set; }

        public IRecipeService IMessage { get; set; }

        public ParameterService(List<IParameter> paramlist)
        {
            singleFileParameters = paramlist;
            RecipeParameters = new List<IRecipeTabModel>();
        }

        /// <summary>
        /// Keeps the previous list when the helper returns null, and reports that as false.
        /// </summary>
        public virtual bool Read(string fileName)
        {
            var list = XmlFormatHelper<CutterParameter>.Read_TSB(ParamTypes, fileName);

            if (list != null) _parameters = list;

            return list != null;
        }

        /// <summary>
        /// Reports true whenever the save call returns without throwing.
        /// </summary>
        public bool Write(string fileName)
        {
            XmlFormatHelper<CutterParameter>.Save_TSB(
                Parameters,
                ParamTypes, fileName);

            return true;
        }

        /// <summary>
        /// Returns false only when no list was given. Each parameter's Read creates its file when
        /// it is missing.
        /// </summary>
        public bool Read()
        {
            if (singleFileParameters == null) return false;

            foreach (var param in singleFileParameters)
            {
                param.Read();
            }

            return true;
        }

        public bool Write()
        {
            if (singleFileParameters == null) return false;

            foreach (var param in singleFileParameters)
            {
                param.Write();
            }
            //保存板卡类型
            ModelTypeNames.SaveSetting();
            return true;
        }



        public T GetRecipeParameter<T>()
            where T : IRecipeParameter
        {
            // With no IMessage set, the result is default(T).
            if (IMessage != null)
            {
                IMessage.ChangeRecipeToCurrent();
            }

            // Matches the exact runtime type, so an instance of a subclass of T is not found.
            return (T)IMessage?.RecipeParameters.Find(w => w.GetType() == typeof(T));
        }

        /// <summary>
        /// Saves to CurRecipePath under the type name, so a type named X is saved as X.xml. The
        /// finally block closes the stream and calls OpenParameter with the type's full name
        /// whether or not serialization succeeded. A serialization error is then rethrown.
        /// </summary>
        public void Write(IRecipeParameter parameter)
        {
            string paramFileName = parameter.GetType().Name + ".xml";
            string fileName = Path.Combine(IMessage.CurRecipePath, paramFileName);
            XmlSerializer mySerializer = new XmlSerializer(parameter.GetType());
            FileStream myFileStream = new FileStream(fileName, FileMode.Create);
            try
            {
                mySerializer.Serialize(myFileStream, parameter);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                myFileStream.Close();

                IMessage.OpenParameter(parameter.GetType().FullName);
            }

        }

        /// <summary>
        /// Reads one file per entry in IMessage.RecipeItemList from the folder
        /// RecipeConfigurePath\ParentPath\PPID. Path.Combine skips an empty ParentPath, so PPID "A"
        /// with the default "" gives Recipes\A. Any missing file or null result makes the whole
        /// call return null. Each result is cast to T, so T must fit every entry.
        /// </summary>
        public List<T> ReadRecipe<T>(RecipeItem item)
            where T : IRecipeParameter
        {
            List<T> result = new List<T>();
            string dir = Path.Combine(GlobalPathHelper.G_RecipeConfigurePath, item.ParentPath, item.PPID);

            foreach (var param in IMessage.RecipeItemList)
            {
                string fileName = Path.Combine(dir, param.TabModel.FileName);

                if (!File.Exists(fileName))
                {
                    return null;
                }
                FileStream myFileStream = new FileStream(fileName, FileMode.Open);
                IRecipeParameter parameter = null;
                try
                {
                    var deserializer = new XmlSerializer(param.TabModel.ParameterType);
                    var obj = deserializer.Deserialize(myFileStream);
                    if (obj != null)
                    {
                        parameter = (IRecipeParameter)obj;
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    myFileStream.Close();
                }
                if (parameter == null)
                {
                    return null;
                }
                result.Add((T)parameter);
            }
            return result;
        }

        public IRecipeTabModel GetRecipeOpenParameter<T>()

        {
            // Skips tab models without a Parameter and needs the exact type T.
            return RecipeParameters.Find(w => w.Parameter != null && w.Parameter.GetType() == typeof(T));
        }

        public T GetParameter<T>()
            where T : IParameter

        {
            var para = singleFileParameters.Find(w => w.GetType().FullName == typeof(T).FullName);
            if (para != null)
            {
                // The caller gets a new instance copied from the shared one, not the shared one
                // itself. Calling Write on it sends the values back through Handle.
                T ret = (T)Activator.CreateInstance(typeof(T));
                ret.Copy(para);
                ret.UpdateCopy = this.Handle;
                return ret;
            }
            return default(T);


        }

        internal void Handle(IParameter message)
        {
            // Finds the shared instance of the same type and copies the written values into it.
            var para = singleFileParameters.Find(w => w.GetType().FullName == message.GetType().FullName);
            if (para != null)
            {
                para.Copy(message);
            }
        }
    }
}

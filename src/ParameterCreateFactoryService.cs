/*
 * Looks up an IParameterProxy for a parameter type by comparing the type's full name with each
 * proxy's ParameterType, through one shared instance.
 */
using System;
using System.Collections.Generic;

namespace ZalmeFen.ManagerService
{
    public class ParameterCreateFactoryService : IParameterCreateFactoryService
    {
        private List<IParameterProxy> _paramsList = new List<IParameterProxy>();

        public List<IParameterProxy> ParametersInit
        {
            get
            {
                return _paramsList;
            }
        }

        private ParameterCreateFactoryService() { }

        private static ParameterCreateFactoryService _service;
        /// <summary>
        /// Created on first access and reused after that. The private constructor leaves this as
        /// the only way to get an instance.
        /// </summary>
        public static ParameterCreateFactoryService Service
        {
            get
            {
                if (_service == null)
                {
                    _service = new ParameterCreateFactoryService();
                }
                return _service;
            }
        }

        public void CreateParameters(IParameter pType)
        {
            if(ParametersInit == null|| ParametersInit.Count == 0)
            {
                return;
            }
            // Uses the runtime type of the argument. The first matching proxy wins, and when
            // nothing matches the call does nothing.
            var param  = ParametersInit.Find(w => w.ParameterType == pType.GetType().FullName);
            if (param != null)
            {
                param.CreateParameters(pType);
            }
            
        }

        /// <summary>
        /// Returns null when the list is empty or when no proxy matches the type's full name.
        /// </summary>
        public ParameterPath GetParameterPath(Type pType)
        {
            if(ParametersInit == null || ParametersInit.Count == 0)
            {
                return null;
            }
            var param = ParametersInit.Find(w => w.ParameterType == pType.FullName);
            if (param != null)
            {
                return param.GetParameterPath();
            }
            return null;
        }
    }
}

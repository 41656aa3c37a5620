/*
 * Assembly-level attribute carrying a single read-only flag, IsMef, fixed when the attribute is
 * declared. It is not inherited and may be applied once per assembly.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.Contracts;

namespace ZalmeFen.ManagerService
{
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false)]
    public class ComponentMefAttribute : Attribute
    {
        private bool _isMef = false;

        public ComponentMefAttribute(bool isMef)
        {
            _isMef = isMef;
        }

        public bool IsMef
        {
            get
            {
                return _isMef;
            }
        }
    }

}

/*
 * Keeps a saveable list of named axis positions, filled by Copy from another instance.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using StyletIoC;

using ZallavoFramework.Core;

namespace ZalmeFen.ManagerService
{
    [Export(typeof(IParameter))]
    public class MotionPositionParameter : ParameterBase
    {
        private List<MotionPositionParameterItem> _items = new List<MotionPositionParameterItem>();

        public List<MotionPositionParameterItem> Items
        {
            get { return _items; }
        }

        public MotionPositionParameter()
        {
        }

        /// <summary>
        /// Clears Items before anything else, so a null source, a source of another type or one
        /// with no items leaves the list empty. Otherwise each item is cloned, so edits here do not
        /// reach the source's items.
        /// </summary>
        public override void Copy(IParameter source)
        {
            var positionSource = source as MotionPositionParameter;
            Items.Clear();
            if (positionSource != null && positionSource.Items != null && positionSource.Items.Count != 0)
            {
                foreach (var item in positionSource.Items)
                {
                    Items.Add(item.Clone() as MotionPositionParameterItem);
                }
            }
        }
    }
}

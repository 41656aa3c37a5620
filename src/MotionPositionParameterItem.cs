/*
 * Describes one named position for an axis, matched to axes by Id, with change notification for
 * IsUsed, Name and Position.
 */
using System;
using System.ComponentModel;

namespace ZalmeFen.ManagerService
{
    public class MotionPositionParameterItem : INotifyPropertyChanged, IParameterItem
    {
        private int _posIndex = -1;
        private bool _isUsed;
        private string _id;
        private String _name;
        private float _position = 0;

        public bool IsUsed
        {
            get { return _isUsed; }
            set
            {
                _isUsed = value;

                RaisePropertyChanged("IsUsed");
            }
        }

        /// <summary>
        /// Id and PositionIndex raise no PropertyChanged, so a bound view is not told when they
        /// change.
        /// </summary>
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public int PositionIndex
        {
            get { return _posIndex; }
            set { _posIndex = value; }
        }
        public String Name
        {
            get { return _name; }
            set
            {
                _name = value;

                RaisePropertyChanged("Name");
            }
        }

        public float Position
        {
            get { return _position; }
            set
            {
                // Exact float comparison: assigning the same value raises nothing, while any
                // different value, however close, is stored and announced.
                if (_position == value)
                {
                    return;
                }

                _position = value;

                RaisePropertyChanged("Position");
            }
        }

        /// <summary>
        /// Sets the fields directly, so construction raises no PropertyChanged.
        /// </summary>
        public MotionPositionParameterItem(string id, float position)
        {
            _id = id;
            _position = position;
        }

        public MotionPositionParameterItem()
        {
        }


        public IParameterItem Clone()
        {
            // A shallow copy is enough because every field is a value type or a string; the
            // copy starts without this item's PropertyChanged handlers.
            var ret = this.MemberwiseClone() as MotionPositionParameterItem;
            ret.PropertyChanged = null;
            return ret;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // Copying the handler to a local first means a handler removed on another thread
            // between the check and the call cannot leave a null to invoke.
            PropertyChangedEventHandler handler = PropertyChanged; if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

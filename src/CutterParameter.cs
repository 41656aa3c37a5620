/*
 * Plain holder for three string values, a parameter type, an Sn and a name, each stored in its own
 * backing field with no checks or change notification.
 */
namespace ZalmeFen.ManagerService
{
   public class CutterParameter
    {
        private string _parameterType;
        private string _sn;
        private string _name;

        public string ParameterType
        {
            get { return _parameterType; }
            set { _parameterType = value; }
        }
        public string Sn
        {
            get { return _sn; }
            set { _sn = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
}

/*
 * Holds a directory and a file name as two independent settable strings.
 */
namespace ZalmeFen.ManagerService
{
   public class ParameterPath
    {
        public string Dir { get; set; }
        public string FileName { get; set; }
    }
}

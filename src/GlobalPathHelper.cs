/*
 * Gives the static folder paths under PathHelper.RootPath where recipe files and parameter files
 * are stored.
 */
using System.IO;
using ZalmeFen.Device;

namespace ZalmeFen.ManagerService
{
    public class GlobalPathHelper
    {
        private static string _G_RecipeConfigurePath;

        public static string G_RecipeConfigurePath
        {
            get
            {
                // Each read rebuilds the path from RootPath, so a value stored through the setter
                // is replaced the next time the property is read.
                _G_RecipeConfigurePath = Path.Combine(PathHelper.RootPath, "Recipes");
                return _G_RecipeConfigurePath;
            }
            set => _G_RecipeConfigurePath = value;
        }

        private static string _G_ParameterConfigurePath;

        public static string G_ParameterConfigurePath
        {
            get
            {
                _G_ParameterConfigurePath = Path.Combine(PathHelper.RootPath, "Parameters");
                return _G_ParameterConfigurePath;
            }
            set => _G_ParameterConfigurePath = value;
        }
    }
}

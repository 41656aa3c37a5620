using System;
using System.Collections.Generic;

namespace ZalmeFen.ManagerService
{
    public interface IRecipeParameter
    {
        IRecipeParameter Clone();
    }

    /// <summary>
    /// One tab of a recipe, stored as FileName in Dir.
    /// </summary>
    public interface IRecipeTabModel
    {
        string FileName { get; }

        string Dir { get; set; }

        Type ParameterType { get; }

        IRecipeParameter Parameter { get; set; }

        void Read();
    }

    /// <summary>
    /// The host's recipe page, handed in through ParameterService.IMessage.
    /// </summary>
    public interface IRecipeService
    {
        List<IRecipeParameter> RecipeParameters { get; }

        string CurRecipePath { get; }

        List<RecipeItemViewModel> RecipeItemList { get; }

        void ChangeRecipeToCurrent();

        void OpenParameter(string typeFullName);
    }
}

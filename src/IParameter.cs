using System;
using System.Collections.Generic;

namespace ZalmeFen.ManagerService
{
    /// <summary>
    /// Called by a copy's Write with the written copy, so the shared set can take its values.
    /// </summary>
    public delegate void UpdateCopy(IParameter parameter);

    /// <summary>
    /// A parameter set stored in its own file.
    /// </summary>
    public interface IParameter
    {
        UpdateCopy UpdateCopy { get; set; }

        void Read();

        void Write();

        void Copy(IParameter source);
    }

    public interface IParameterItem
    {
        IParameterItem Clone();
    }

    /// <summary>
    /// 刀具参数列表
    /// </summary>
    public interface IParamList
    {
        List<CutterParameter> Parameters { get; set; }

        bool Read(string fileName);

        bool Write(string fileName);
    }

    /// <summary>
    /// Parameter sets and recipe parameters as ParameterService offers them.
    /// </summary>
    public interface IParameterManager
    {
        List<IRecipeTabModel> RecipeParameters { get; }

        IRecipeService IMessage { get; set; }

        bool Read();

        bool Write();

        T GetParameter<T>() where T : IParameter;

        T GetRecipeParameter<T>() where T : IRecipeParameter;

        void Write(IRecipeParameter parameter);

        List<T> ReadRecipe<T>(RecipeItem item) where T : IRecipeParameter;

        IRecipeTabModel GetRecipeOpenParameter<T>();
    }

    public interface IParameterCreateFactoryService
    {
        List<IParameterProxy> ParametersInit { get; }

        void CreateParameters(IParameter pType);

        ParameterPath GetParameterPath(Type pType);
    }

    /// <summary>
    /// Registered in ParametersInit for the parameter type whose full name is ParameterType.
    /// </summary>
    public interface IParameterProxy
    {
        string ParameterType { get; }

        void CreateParameters(IParameter p);

        ParameterPath GetParameterPath();
    }
}

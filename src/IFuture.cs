using System.Threading.Tasks;

namespace ZalmeFen.ManagerService
{
    /// <summary>
    /// A background job that runs on its context and can be cancelled.
    /// </summary>
    public interface IFuture
    {
        object Context { get; set; }

        Task Run();

        void Cancel();
    }

    public interface IFuture<T> : IFuture where T : class
    {
        new T Context { get; set; }
    }
}

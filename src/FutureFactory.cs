/*
 * Keeps one shared cache of IFuture instances, at most one per concrete type, so each Create call
 * for the same type returns the same object. Run assigns a context and awaits the future, showing
 * a message box for exceptions that reach it. Close cancels every cached future but leaves it in
 * the cache.
 */
using ZallavoControl.Controls;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using MessageBox = ZallavoControl.Controls.MessageBox;

namespace ZalmeFen.ManagerService
{
    public class FutureFactory
    {
        private List<IFuture> futures = new List<IFuture>();
        static Lazy<FutureFactory> instance = new Lazy<FutureFactory>(() => { return new FutureFactory(); });

        private FutureFactory() { }

        public static FutureFactory GetInstance()
        {
            return instance.Value;
        }

        public async Task Run<T>(IFuture<T> executor, T context) where T : class
        {
            try
            {
                // For an AbstractTask that is still running, the context is replaced here even
                // though its Run then returns without starting again.
                executor.Context = context;
                await executor.Run();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        public IFuture Create(Type type)
        {
            // Matches the exact runtime type only. Activator needs a public parameterless
            // constructor, and the cast throws if the type is not an IFuture.
            var val = futures.Find(w => w.GetType() == type);
            if (val == null)
            {
                val = (IFuture)Activator.CreateInstance(type);
                futures.Add(val);
            }
            return val;
        }

        public IFuture Create<T>() where T : class, IFuture, new()
        {
            var val = futures.Find(w => w.GetType() == typeof(T));
            if (val == null)
            {
                val = new T();
                futures.Add(val);
            }
            return val;
        }

        public IFuture<U> Create<T, U>() where T : class, IFuture, new() where U : class
        {
            var val = futures.Find(w => w.GetType() == typeof(T));
            if (val == null)
            {
                // When T is not an IFuture<U>, the new object is dropped without being cached, so
                // every such call builds a fresh T and returns null.
                var future = new T() as IFuture<U>;
                if (future == null)
                {
                    return null;
                }
                futures.Add(future);
                return future;
            }
            else
            {
                if (val is IFuture<U> future)
                {
                    return future;
                }
                else
                {
                    return null;
                }
            }
        }

        public void Close()
        {
            foreach (var item in futures)
            {
                item.Cancel();
            }
        }

    }
}

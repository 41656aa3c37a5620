/*
 * Base for a background job that runs at most once at a time. Run creates a fresh cancel source,
 * marks the task busy, runs Check and then ExecuteMethod on a pool thread, and always ends by
 * calling Finish and setting IsComplete back to true. Subclasses supply the four abstract members.
 * ExecuteMethod stops early by calling CheckCancel after Cancel, and Run turns the resulting
 * OperationCanceledException into a StopInfo message box.
 */
using ConfigResolver;
using ZallavoControl.Controls;
using ZallavoFramework.Core.Common;
using ZalmeFen.Device;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using MessageBox = ZallavoControl.Controls.MessageBox;

namespace ZalmeFen.ManagerService
{
    public abstract class AbstractTask<T> : ViewModelBase, IFuture<T> where T : class
    {
        protected Dispatcher workerDispatcher;

        /// <summary>
        /// Replaced by each Run. Cancel before the first Run does nothing, while CheckCancel needs
        /// Run to have created it.
        /// </summary>
        protected CancellationTokenSource token;
        //abstract start
        protected abstract string StopInfo { get; }
        protected abstract void Finish();
        protected abstract bool Check();
        protected abstract void ExecuteMethod();
        //abstract end
        private bool isComplete = true;

        public AbstractTask()
        {
            workerDispatcher = Dispatcher.CurrentDispatcher;
        }

        //virtual start

        object IFuture.Context { get => Context; set => Context = value as T; }

        public virtual T Context { get; set; }

        public virtual async Task Run()
        {
            // A call while busy is ignored; the running job keeps its cancel source and completion.
            if (!IsComplete) return;
            try
            {
                token = new CancellationTokenSource();
                IsComplete = false;
                // No token is passed to StartNew, so cancelling only takes effect where
                // ExecuteMethod calls CheckCancel. The exception then faults the task, and await
                // rethrows it into the catch below.
                await Task.Factory.StartNew(() =>
                {
                    if (Check())
                    {
                        ExecuteMethod();
                    }
                });
            }
            catch (OperationCanceledException)
            {
                MessageBox.Show(StopInfo, "", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", "提示", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs after success, cancel or error, and also after a run that Check stops.
                Finish();
                IsComplete = true;
            }
        }
        public virtual void Cancel()
        {
            token?.Cancel();
        }
        public virtual void CheckCancel()
        {
            token.Token.ThrowIfCancellationRequested();
        }
        //virtual end
        public bool IsComplete
        {
            get
            {
                return isComplete;
            }
            set
            {
                isComplete = value;
                NotifyOfPropertyChange(() => IsComplete);
            }
        }
    }
}

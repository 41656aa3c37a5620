/*
 * Checks that FutureFactory.GetInstance hands out a factory that keeps one task per type. Create
 * by Type, Create<T> and Create<T, TResult> all return the same Job, while a non-matching result
 * type gives null. Close cancels that Job, so CheckCancel then throws.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace ZalmeFen.ManagerService.Tests
{
    public class Job : AbstractTask<string>
    {
        public Job()
        {
            // As a run sets it; Run itself shows its outcome in a WPF message box.
            token = new CancellationTokenSource();
        }

        protected override string StopInfo => "已停止";

        protected override void Finish()
        {
        }

        protected override bool Check()
        {
            return true;
        }

        protected override void ExecuteMethod()
        {
            // The body only checks for cancellation, which lets the test observe Close through
            // CheckCancel.
            CheckCancel();
        }
    }

    public class FutureFactoryTests
    {
        [Fact]
        public void TheFactoryKeepsOneJobPerTypeAndCloseCancelsThem()
        {
            var factory = FutureFactory.GetInstance();
            var job = (Job)factory.Create(typeof(Job));

            Assert.Same(job, factory.Create<Job>());
            Assert.Same(job, factory.Create<Job, string>());
            // Job derives from AbstractTask<string>, so asking for it with List<int> as the result
            // type gives null.
            Assert.Null(factory.Create<Job, List<int>>());
            job.CheckCancel();
            factory.Close();
            Assert.Throws<OperationCanceledException>(() => job.CheckCancel());
        }
    }
}

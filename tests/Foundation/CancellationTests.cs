/*
 * Checks the cancellation base classes. A token-based worker must run DoCancel once however many
 * Cancel calls arrive, cancel its token at once, and reach Cancelled only when the confirmation it
 * was handed is used. A critical cancellation must not return from Cancel before a confirmation
 * that arrives later on another thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SoldeLor.Cancellation;
using Xunit;

namespace SoldeLor.Tests.Foundation
{
    public class CancellationTests
    {
        private class Worker : CancellableByToken
        {
            public int DoCancelCalls;
            /// <summary>
            /// Keeps the confirmation so the test decides when the cancel finishes.
            /// </summary>
            public ConfirmCancel Pending;
            protected override void DoCancel(ConfirmCancel confirmCancel, CancellationInfo info)
            {
                DoCancelCalls++;
                Pending = confirmCancel;
            }
        }

        private class Critical : CriticalCancelation
        {
            protected override void DoCancel(ConfirmCancel confirmCancel, CancellationInfo info)
            {
                // Confirms from a pool thread after 200 ms, so Status is Cancelled right after
                // Cancel only if Cancel waited.
                Task.Run(() => { Thread.Sleep(200); confirmCancel.Confirm(); });
            }
        }

        [Fact]
        public void CancelRunsOnceCancelsTheTokenAndEndsWhenConfirmed()
        {
            using (var worker = new Worker())
            {
                var token = worker.GetToken();
                Assert.Equal(CancellationState.NotInitiated, worker.Status);

                worker.Cancel(new CancellationInfo("test", "first"));
                // The second call must not run DoCancel again.
                worker.Cancel(new CancellationInfo("test", "second"));

                Assert.Equal(1, worker.DoCancelCalls);
                Assert.True(token.IsCancellationRequested);
                Assert.Throws<OperationCanceledException>(() => worker.ThrowWhenCancelled());
                // Until the confirmation arrives, the token is cancelled and ThrowWhenCancelled
                // throws, but the state stays Initiated.
                Assert.Equal(CancellationState.Initiated, worker.Status);

                worker.Pending.Confirm();
                Assert.Equal(CancellationState.Cancelled, worker.Status);
            }
        }

        [Fact]
        public void CriticalCancelWaitsForALateConfirm()
        {
            var critical = new Critical();
            critical.Cancel(new CancellationInfo("test", "stop"));
            Assert.Equal(CancellationState.Cancelled, critical.Status);
        }
    }
}

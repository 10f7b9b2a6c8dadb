/*
 * Checks the delayed queue that batches added changes. Changes added within the delay come out as
 * one batch in insertion order. Flush raises any pending batch at once followed by Flushed, and a
 * Flush with nothing pending raises Flushed alone.
 */
using System.Collections.Generic;
using System.Threading;
using Utils.Delay;
using Xunit;

namespace SoldeLor.Tests.Foundation
{
    public class DelayedQueueTests
    {
        [Fact]
        public void ChangesAddedWithinTheDelayArriveAsOneBatch()
        {
            var batches = new List<List<int>>();
            var arrived = new ManualResetEventSlim();
            using (var queue = new DelayedQueueComponent<int> { ProcessChangesDelay = 1 })
            {
                // The handler can run off the test thread, so the list is locked before adding.
                queue.DelayElapsed += (s, e) => { lock (batches) batches.Add(e.Changes); arrived.Set(); };
                queue.AddChange(1);
                // The pause is short enough that the later changes still fall within the same
                // delay.
                Thread.Sleep(50);
                queue.AddChange(2);
                queue.AddChange(3);

                Assert.True(arrived.Wait(10000));
                // The extra wait gives a second, unwanted batch time to show up before the count.
                Thread.Sleep(300);
                Assert.Single(batches);
                Assert.Equal(new[] { 1, 2, 3 }, batches[0]);
            }
        }

        [Fact]
        public void FlushRaisesThePendingBatchAtOnceThenFlushed()
        {
            var order = new List<string>();
            using (var queue = new DelayedQueueComponent<string> { ProcessChangesDelay = 60 })
            {
                queue.DelayElapsed += (s, e) => order.Add("batch:" + string.Join(",", e.Changes));
                queue.Flushed += (s, e) => order.Add("flushed");
                queue.AddChange("a");
                queue.AddChange("b");

                queue.Flush();
                // The second flush has nothing pending, so it adds only another flushed entry and
                // no empty batch.
                queue.Flush();

                Assert.Equal(new[] { "batch:a,b", "flushed", "flushed" }, order);
            }
        }
    }
}

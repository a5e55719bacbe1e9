using System.Collections.Generic;
using System.Threading.Tasks;
using UI.Core.Factory.DynamicProperties;
using UI.Core.Helpers;
using Xunit;

namespace Tests
{
    public class CoreTypeTests
    {
        [Fact]
        public async Task AsyncSemaphoreLetsItsHolderInAgainButNoOtherFlow()
        {
            var semaphore = new AsyncSemaphore(1);
            var order = new List<string>();
            var entered = new TaskCompletionSource();
            var finish = new TaskCompletionSource();
            var holder = Task.Run(async () =>
            {
                using (await semaphore.EnterAsync())
                {
                    // With a count of 1, this nested entry must not block the holder; the holder
                    // then releases it at once.
                    await semaphore.WaitAsync();
                    semaphore.Release();
                    entered.SetResult();
                    await finish.Task;
                    order.Add("holder");
                }
            });

            await entered.Task;
            // The second flow starts only after the holder has signalled that it is inside.
            var other = Task.Run(async () =>
            {
                using (await semaphore.EnterAsync())
                    order.Add("other");
            });
            // Gives the other flow 100 ms to get in. Had it entered, "other" would be listed
            // before "holder".
            await Task.Delay(100);
            finish.SetResult();
            await Task.WhenAll(holder, other);

            Assert.Equal(new[] { "holder", "other" }, order);
        }

        [Fact]
        public void DynamicPropertyChangesOnlyForAnotherValue()
        {
            var property = new DynamicProperty(20004, typeof(byte), 0);
            var changes = 0;
            property.PropertyChanged += (sender, e) => changes++;

            // 0 equals the initial value, so no change is raised. "1" converts to 1, which is one
            // change. 1.0 is again 1, so no change. That gives a count of 1, and the model value
            // is byte 1.
            property.Value = 0;
            property.Value = "1";
            property.Value = 1.0;

            Assert.Equal(1, changes);
            Assert.Equal((byte)1, property.GetModelValue());
        }
    }
}

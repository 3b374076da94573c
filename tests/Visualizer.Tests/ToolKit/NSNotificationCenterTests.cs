using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using com.dormetro.windows.ToolKit;
using Xunit;

namespace Visualizer.Tests.ToolKit
{
    /// <summary>
    /// Each test posts under its own Guid-suffixed name, so observers that other tests left on the
    /// shared defaultCenter never receive these posts.
    /// </summary>
    public class NSNotificationCenterTests
    {
        private readonly List<string> _received = new List<string>();
        /// <summary>
        /// Holds the thread of the last delivery, so a test can check that a post runs on the
        /// poster's thread.
        /// </summary>
        private int _thread;

        private void UpdateDevice(string notificationName, object sender, object userInfo)
        {
            _thread = Thread.CurrentThread.ManagedThreadId;
            // Parallel posts can reach the same observer at once.
            lock (_received)
            {
                _received.Add(notificationName + ":" + sender + ":" + userInfo);
            }
        }

        [Fact]
        public void PostDeliversSynchronouslyToTheObserversOfThatName()
        {
            string name = "DeviceAttached." + Guid.NewGuid();
            NSNotificationCenter.defaultCenter.addNotificationObserver(name, UpdateDevice);
            NSNotificationCenter.defaultCenter.postNotification(name, "camera", "info");
            NSNotificationCenter.defaultCenter.postNotification("Other." + Guid.NewGuid(), "camera", "info");

            Assert.Equal(new[] { name + ":camera:info" }, _received);
            Assert.Equal(Thread.CurrentThread.ManagedThreadId, _thread);
        }

        [Fact]
        public void RemovalMatchesAnEqualDelegateAndRemovingAnUnknownHandlerIsHarmless()
        {
            string name = "DeviceDetached." + Guid.NewGuid();
            // Removing a handler that was never added must not throw.
            NSNotificationCenter.defaultCenter.removeNotificationObserver(name, UpdateDevice);
            NSNotificationCenter.defaultCenter.addNotificationObserver(name, UpdateDevice);
            // This handler has the same method but another target, so it is not equal to ours and
            // stays registered. What it receives goes into that instance's list, not this one's.
            NSNotificationCenter.defaultCenter.addNotificationObserver(name, new NSNotificationCenterTests().UpdateDevice);

            // A method group makes a new delegate instance: equal by target and method, so this removes ours only.
            NSNotificationCenter.defaultCenter.removeNotificationObserver(name, UpdateDevice);
            NSNotificationCenter.defaultCenter.postNotification(name, null, null);
            Assert.Empty(_received);
        }

        [Fact]
        public void AHandlerAddedTwiceIsCalledTwiceAndRemovedAtOnce()
        {
            string name = "Logger." + Guid.NewGuid();
            NSNotificationCenter.defaultCenter.addNotificationObserver(name, UpdateDevice);
            NSNotificationCenter.defaultCenter.addNotificationObserver(name, UpdateDevice);
            NSNotificationCenter.defaultCenter.postNotification(name, 1, 2);
            Assert.Equal(2, _received.Count);

            // One removal drops both registrations, so the second post adds nothing and the count
            // stays at 2.
            NSNotificationCenter.defaultCenter.removeNotificationObserver(name, UpdateDevice);
            NSNotificationCenter.defaultCenter.postNotification(name, 1, 2);
            Assert.Equal(2, _received.Count);
        }

        [Fact]
        public void ObserversAddedAndPostedFromManyThreadsAreAllDelivered()
        {
            string name = "UpdateFPS." + Guid.NewGuid();
            NSNotificationCenterTests[] observers = new NSNotificationCenterTests[16];
            Parallel.For(0, observers.Length, i =>
            {
                observers[i] = new NSNotificationCenterTests();
                NSNotificationCenter.defaultCenter.addNotificationObserver(name, observers[i].UpdateDevice);
                // Posts to an unrelated name while other workers add, so the registry is read and
                // changed at the same time.
                NSNotificationCenter.defaultCenter.postNotification("Other." + Guid.NewGuid(), null, i);
            });

            // 16 observers and 8 posts: each observer must hold exactly 8 entries, none lost and
            // none doubled.
            Parallel.For(0, 8, i => NSNotificationCenter.defaultCenter.postNotification(name, null, i));
            foreach (NSNotificationCenterTests observer in observers)
            {
                Assert.Equal(8, observer._received.Count);
            }
        }
    }
}

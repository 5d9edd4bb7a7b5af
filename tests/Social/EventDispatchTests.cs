using System;
using System.Collections.Generic;
using Evrivik.RCTM.Events;
using Xunit;

namespace Game.Tests.Social
{
    // The game's events: a handler that throws (as the gift view did on entering the park) must not leave
    // the event system dispatching, or every later event would only be queued; a handler that unregisters
    // an earlier listener still hears each event once.
    public class EventDispatchTests : IEventObserver
    {
        enum TestEvent { Throw, Later, DropEarlier }

        readonly List<TestEvent> heard = new List<TestEvent>();
        IEventObserver earlier;

        public void HandleEvent(IComparable gameEvent, object data)
        {
            heard.Add((TestEvent)gameEvent);
            if ((TestEvent)gameEvent == TestEvent.Throw) throw new InvalidOperationException();
            if ((TestEvent)gameEvent == TestEvent.DropEarlier) EventSystem.Unregister(earlier, typeof(TestEvent));
        }

        [Fact]
        public void EventsAfterAThrowingHandlerAreStillDelivered()
        {
            EventSystem.Register(this, typeof(TestEvent));
            Assert.Throws<InvalidOperationException>(() => EventSystem.Dispatch(TestEvent.Throw));

            EventSystem.Dispatch(TestEvent.Later);
            EventSystem.Unregister(this, typeof(TestEvent));

            Assert.Equal(new[] { TestEvent.Throw, TestEvent.Later }, heard);
            Assert.False(EventSystem.IsProcessingEvents());
        }

        [Fact]
        public void AHandlerThatUnregistersAnEarlierListenerHearsTheEventOnce()
        {
            var first = new EventDispatchTests();
            earlier = first;
            EventSystem.Register(first, typeof(TestEvent));
            EventSystem.Register(this, typeof(TestEvent));   // newest first: heard before the earlier one

            EventSystem.Dispatch(TestEvent.DropEarlier);
            EventSystem.Unregister(this, typeof(TestEvent));

            Assert.Equal(new[] { TestEvent.DropEarlier }, heard);
            Assert.Empty(first.heard);
        }
    }
}

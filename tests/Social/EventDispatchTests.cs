using System;
using System.Collections.Generic;
using Evrivik.RCTM.Events;
using Xunit;

namespace Game.Tests.Social
{
    // The game's events: a handler that throws (as the gift view did on entering the park) must not leave
    // the event system dispatching, or every later event would only be queued.
    public class EventDispatchTests : IEventObserver
    {
        enum TestEvent { Throw, Later }

        readonly List<TestEvent> heard = new List<TestEvent>();

        public void HandleEvent(IComparable gameEvent, object data)
        {
            heard.Add((TestEvent)gameEvent);
            if ((TestEvent)gameEvent == TestEvent.Throw) throw new InvalidOperationException();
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
    }
}

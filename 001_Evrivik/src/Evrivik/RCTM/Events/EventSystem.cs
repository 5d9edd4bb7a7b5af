/*
 * Routes game events, each a value of an enum, to observers through one lazily created shared
 * instance. Observers register per enum type, keyed by that type's hash code, and then hear every
 * value of that enum. Each dispatch puts the event and its payload on a FIFO queue. A dispatch
 * made while no processing is running drains the queue, so events raised inside a handler wait
 * until the current event has reached all its observers. Listeners may unregister during a
 * handler, because the backward walk tolerates the list shrinking.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Evrivik.RCTM.Debugging;
using UnityEngine;

namespace Evrivik.RCTM.Events {
    public class EventSystem {
        /// <summary>
        /// Maps an enum type's hash code to the observers of that type, in registration order.
        /// </summary>
        private Dictionary<int, List<IEventObserver>> registeredObservers;
        /// <summary>
        /// DispatchNextEvent reuses this field as the out target for the current event's observer
        /// list.
        /// </summary>
        private List<IEventObserver> activeObservers;
        private Queue<GameEventData> gameEvents;
        /// <summary>
        /// Set while DispatchNextEvent drains the queue. While it is set, DispatchInternal only
        /// enqueues, so a dispatch from inside a handler does not recurse.
        /// </summary>
        private bool processingEvents;
        private static EventSystem instance;

        private EventSystem() {
            registeredObservers = new Dictionary<int, List<IEventObserver>>();
            gameEvents = new Queue<GameEventData>();
            processingEvents = false;
        }

        private static EventSystem Instance {
            get {
                if (instance == null) {
                    instance = new EventSystem();
                }
                return instance;
            }
        }

        public static void Register(IEventObserver observer, params Type[] eventTypes) {
            Instance.RegisterInternal(observer, eventTypes);
        }
        public static void Unregister(IEventObserver observer, params Type[] eventTypes) {
            Instance.UnregisterInternal(observer, eventTypes);
        }
        public static void UnregisterFromAll(IEventObserver observer) {
            Instance.UnregisterFromAllInternal(observer);
        }

        /// <summary>
        /// The single data argument reaches handlers as it is, not wrapped in an array.
        /// </summary>
        public static void Dispatch<T>(T gameEvent, object data = null) where T : IComparable {
            Instance.DispatchInternal(gameEvent, data);
        }

        /// <summary>
        /// Several values reach the handlers as one object[], in the order given, the form the
        /// handlers unpack (e.g. { AchievementGoalEnum, value }).
        /// </summary>
        public static void Dispatch<T>(T gameEvent, object data, object data2, params object[] moreData) where T : IComparable {
            // For example, Dispatch(e, a, b, c) gives moreData a length of 1 and allData the
            // contents { a, b, c }.
            object[] allData = new object[moreData.Length + 2];
            allData[0] = data;
            allData[1] = data2;
            moreData.CopyTo(allData, 2);
            Instance.DispatchInternal(gameEvent, allData);
        }
        
        public static bool IsProcessingEvents() {
            // This also returns true when events still wait in the queue, as happens after a
            // handler threw before the queue emptied.
            return Instance.gameEvents.Count > 0 || Instance.processingEvents;
        }

        private void RegisterInternal(IEventObserver observer, Type[] eventTypes) {
            if (observer == null || eventTypes == null || eventTypes.Length == 0)
                return;

            for (int i = 0, length = eventTypes.Length; i < length; i++) {
                Type eventType = eventTypes[i];
                // A non-enum type is logged and skipped, and the remaining types in the same call
                // are still registered.
                if (!eventType.IsEnum) {
                    DebugTools.LogError(
                        string.Format("GameEvent of type {0} is not an enum. Game Events be enums",
                            eventType.Name));
                }
                else {
                    int eventID = eventType.GetHashCode();
                    List<IEventObserver> observersList = null;
                
                    if (!registeredObservers.TryGetValue(eventID, out observersList)) {
                        observersList = new List<IEventObserver>();
                        observersList.Add(observer);
                        registeredObservers[eventID] = observersList;
                    }
                    else if (observersList == null) {
                        observersList = new List<IEventObserver>();
                        observersList.Add(observer);
                        registeredObservers[eventID] = observersList;
                    }
                    else if(observersList.Contains(observer) == false) {
                        observersList.Add(observer);
                    }
                }
            }
        }
        private void UnregisterInternal(IEventObserver observer, Type[] eventTypes) {
            if (observer == null || eventTypes == null || eventTypes.Length == 0)
                return;

            for (int i = 0, length = eventTypes.Length; i < length; i++) {
                Type eventType = eventTypes[i];
                if (eventType.IsEnum == false) {
                    DebugTools.LogError(
                        string.Format(
                            "GameEvent of type {0} is not an enum. Game Events be enums", 
                            eventType.Name));
                }
                else {
                    int eventID = eventType.GetHashCode();
                
                    // A type that was never registered is skipped without an error.
                    if (registeredObservers.ContainsKey(eventID) == false)
                        continue;
                
                    List<IEventObserver> observersList = registeredObservers[eventID];
                    if (observersList != null) {
                        observersList.Remove(observer);
                    }
                }
            }
        }
        private void UnregisterFromAllInternal(IEventObserver observer) {
            if (observer == null)
                return;
            
            foreach (KeyValuePair<int, List<IEventObserver>> eventObserver in this.registeredObservers) {
                eventObserver.Value.Remove(observer);
            }
        }
        
        private void DispatchInternal<T>(T gameEvent, object data) where T : IComparable {
            // The event is queued before the flag check, so a dispatch from inside a handler is
            // picked up by the loop that is already running.
            gameEvents.Enqueue(new GameEventData(gameEvent, data));
            if(this.processingEvents == false)
                DispatchNextEvent();
        }
        private void DispatchNextEvent() {
            this.processingEvents = true;
            // A handler that throws must not leave the flag set, or every later event only queues.
            try {
            while (this.gameEvents.Count > 0) {
                GameEventData ge = gameEvents.Dequeue();
                // The key is the event value's enum type, the same key Register stored, so one
                // dispatch reaches every observer of that enum.
                int gameEventKey = ge.gameEvent.GetType().GetHashCode();

                if (registeredObservers.TryGetValue(gameEventKey, out activeObservers)) {
                    HashSet<IEventObserver> calledObservers = new HashSet<IEventObserver>();
                    // The walk goes from the last-registered observer to the first, so later
                    // registrations hear the event first. Observers added during a handler land
                    // past the current index and only hear later events.
                    for (int i = activeObservers.Count - 1; i >= 0; i--) {
                        // A handler that removed several observers can leave i past the end of the
                        // shortened list.
                        if (i >= activeObservers.Count)
                            continue;
                        if (activeObservers[i] == null)
                            continue;
                        // Removals below the current index move listeners already called down to
                        // the indexes still to walk; each hears the event once.
                        if (!calledObservers.Add(activeObservers[i]))
                            continue;
                    
                        activeObservers[i].HandleEvent(ge.gameEvent, ge.data);
                    }
                }
            }
            } finally {
                // If a handler throws, the events still in the queue stay there and are drained
                // ahead of the next dispatched event.
                this.processingEvents = false;
            }
        }

        private struct GameEventData {
            public IComparable gameEvent;
            public object data;
            public GameEventData(IComparable ge, object d) {
                gameEvent = ge;
                data = d;
            }
        }
    }
}

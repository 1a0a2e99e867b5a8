/*
 * Keeps two sets of event handlers and raises them together. Handlers whose target is a
 * MarshalByRefObject go into a locked list; all others are merged into one multicast delegate that
 * is swapped atomically. AddHandler and RemoveHandler pick the set under dataLock. Raise copies
 * both sets under that lock, then invokes them outside it, so handlers run without holding the
 * lock and a concurrent add or remove affects only later raises. List handlers that fail with a
 * SocketException or RemotingException are logged and dropped after the pass.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Utils;
using System.Net.Sockets;
using System.Runtime.Remoting;

namespace Utils
{
    /// <summary>
    /// Poskytují transparentní vlákenně-byezpečný prostředek pro odeílání událostí,
    /// který je ale řádu větších rychlostí než defaultní implemetnace. Zjednodušuje
    /// kód programu.
    /// </summary>
    public class ThreadSafeEventWrapper<TEventArgs> where TEventArgs : EventArgs
    {
        /// <summary>
        /// Combined delegate of all non-remoting handlers; it is only ever replaced whole, so the
        /// copy Raise reads stays usable while other threads change the field.
        /// </summary>
        private EventHandler<TEventArgs> eventStatic;
        private Object dataLock = new object();
        /// <summary>
        /// Remoting handlers are invoked one by one in Raise, so an unreachable receiver can be
        /// caught and removed without losing the rest.
        /// </summary>
        private List<EventHandler<TEventArgs>> eventDynamic = new List<EventHandler<TEventArgs>>();

        private void RegisterEventHandler(EventHandler<TEventArgs> handler)
        {
            EventHandler<TEventArgs> oldEventHandler = eventStatic;
            EventHandler<TEventArgs> expectedEventHandler;
            // Compare-and-swap loop: combine onto the value last read and store the result only if
            // eventStatic still holds that value. If another thread changed it meanwhile,
            // CompareExchange returns the newer delegate and the combine is redone on it.
            do
            {
                expectedEventHandler = oldEventHandler;
                EventHandler<TEventArgs> newEventHandler = (EventHandler<TEventArgs>)Delegate.Combine(expectedEventHandler, handler);
                oldEventHandler = Interlocked.CompareExchange(ref eventStatic, newEventHandler, expectedEventHandler);
            } while (!ReferenceEquals(oldEventHandler, expectedEventHandler));
        }

        private void UnregisterEventHandler(EventHandler<TEventArgs> handler)
        {
            EventHandler<TEventArgs> oldEventHandler = eventStatic;
            EventHandler<TEventArgs> expectedEventHandler;
            do
            {
                expectedEventHandler = oldEventHandler;
                // Delegate.Remove drops the last matching invocation; if the handler is absent,
                // the same delegate comes back and the swap succeeds on the first pass.
                EventHandler<TEventArgs> newEventHandler = (EventHandler<TEventArgs>)Delegate.Remove(expectedEventHandler, handler);
                oldEventHandler = Interlocked.CompareExchange(ref eventStatic, newEventHandler, expectedEventHandler);
            }
            while (!ReferenceEquals(oldEventHandler, expectedEventHandler));
        }

        /// <summary>
        /// Registruje event handler (smart-tread-safe)
        /// </summary>
        public void AddHandler(EventHandler<TEventArgs> handler)
        {
            lock (dataLock)
            {
                // A handler on a static method has a null Target, so it goes into the combined
                // delegate.
                if (handler.Target is System.MarshalByRefObject) // je-li remoting objekt event bude volán dynamicky
                    eventDynamic.Add(handler);
                else
                    RegisterEventHandler(handler);
            }
        }

        /// <summary>
        /// Odregistruje event handler (smart-tread-safe)
        /// </summary>
        public void RemoveHandler(EventHandler<TEventArgs> handler)
        {
            lock (dataLock)
            {
                if (handler.Target is System.MarshalByRefObject) // je-li remoting objekt event bude volán dynamicky
                    eventDynamic.Remove(handler);
                else
                    UnregisterEventHandler(handler);
            }
        }

        /// <summary>
        /// Generuje event.
        /// </summary>
        public void Raise(object sender, TEventArgs args)
        {
            EventHandler<TEventArgs> eventToRaiseStatic;
            List<EventHandler<TEventArgs>> eventsToRaiseDynamic = new List<EventHandler<TEventArgs>>();
            List<EventHandler<TEventArgs>> removedEvents = new List<EventHandler<TEventArgs>>();
            lock (dataLock) // kopie handlerů pod zámkem
            {
                eventToRaiseStatic = eventStatic;
                eventsToRaiseDynamic.AddRange(eventDynamic);
            }
            // Vygenerování statických událostí 
            if (eventToRaiseStatic != null)
            {
                // An exception from a combined handler leaves Raise here, so the remoting handlers
                // are not called.
                eventToRaiseStatic(sender, args);
            }
            // Vygenerování dynamických událostí
            foreach (EventHandler<TEventArgs> handler in eventsToRaiseDynamic)
            {
                try
                {
                    handler(sender, args);
                }
                catch (SocketException exception)
                {   // Nedostupný příjemce je odregistrován, výjimka se znovu nevyvolává
                    removedEvents.Add(handler);
                    Logger.WriteException(exception);
                }
                catch (RemotingException exception)
                {   // Nedostupný příjemce je odregistrován, výjimka se znovu nevyvolává
                    removedEvents.Add(handler);
                    Logger.WriteException(exception);
                }
            }
            // Odregistrace dynamických událostí
            lock (dataLock) foreach (EventHandler<TEventArgs> handler in removedEvents) 
                eventDynamic.Remove(handler);
        }
    }
}

// Stand-in for MVVM Light's Messenger (GalaSoft.MvvmLight.Messaging): delivers a message to the recipients registered
// for its exact type (and token), holding recipients weakly as MVVM Light does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GalaSoft.MvvmLight.Messaging
{
    public class Messenger
    {
        private static Messenger defaultInstance;
        private readonly List<Registration> registrations = new List<Registration>();

        public static Messenger Default => defaultInstance ?? (defaultInstance = new Messenger());

        public void Register<TMessage>(object recipient, Action<TMessage> action)
        {
            Register(recipient, null, action);
        }

        public void Register<TMessage>(object recipient, object token, Action<TMessage> action)
        {
            lock (registrations)
            {
                registrations.Add(new Registration(typeof(TMessage), recipient, token, action));
            }
        }

        public void Send<TMessage>(TMessage message)
        {
            Send(message, null);
        }

        public void Send<TMessage>(TMessage message, object token)
        {
            List<Registration> targets;
            lock (registrations)
            {
                registrations.RemoveAll(r => !r.IsAlive);
                targets = registrations.Where(r => r.MessageType == typeof(TMessage) && Equals(r.Token, token)).ToList();
            }

            foreach (var registration in targets)
            {
                registration.Invoke(message);
            }
        }

        public void Unregister(object recipient)
        {
            lock (registrations)
            {
                registrations.RemoveAll(r => !r.IsAlive || r.Recipient == recipient);
            }
        }

        public void Unregister<TMessage>(object recipient, Action<TMessage> action)
        {
            lock (registrations)
            {
                registrations.RemoveAll(r => !r.IsAlive || (r.MessageType == typeof(TMessage) && r.Recipient == recipient && r.Method == action.Method));
            }
        }

        private sealed class Registration
        {
            private readonly WeakReference recipient;
            private readonly WeakReference target;

            public Registration(Type messageType, object recipient, object token, Delegate action)
            {
                MessageType = messageType;
                Token = token;
                Method = action.Method;
                this.recipient = new WeakReference(recipient);
                target = new WeakReference(action.Target);
            }

            public Type MessageType { get; }

            public object Token { get; }

            public MethodInfo Method { get; }

            public object Recipient => recipient.Target;

            /// <summary>
            /// A static method has a null target, so IsAlive is false and Send removes its
            /// registration before delivering; MVVM Light's Messenger delivers to static actions
            /// too.
            /// </summary>
            public bool IsAlive => recipient.IsAlive && target.IsAlive;

            public void Invoke(object message)
            {
                var actionTarget = target.Target;
                if (actionTarget != null)
                {
                    Method.Invoke(actionTarget, new[] { message });
                }
            }
        }
    }
}

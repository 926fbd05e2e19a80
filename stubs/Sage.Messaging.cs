// Stand-in for the Sage.Messaging assembly, so this library builds and runs without it.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Sage.Messaging
{
    public interface IMessageBoard
    {
        void SendMessage(string messageType, object argument);
    }

    public interface IMessageTargetDispatcher
    {
        void RegisterMessageTargetDelegate(string messageType, object target, string methodName);
    }

    /// <summary>
    /// Calls each target method registered for a message type with (messageType, argument).
    /// </summary>
    public class MessageBoard : IMessageBoard
    {
        private readonly List<Tuple<string, object, MethodInfo>> _targets = new List<Tuple<string, object, MethodInfo>>();

        internal void Register(string messageType, object target, string methodName)
        {
            MethodInfo method = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?? throw new MissingMethodException(target.GetType().Name, methodName);
            _targets.Add(Tuple.Create(messageType, target, method));
        }

        public void SendMessage(string messageType, object argument)
        {
            foreach (Tuple<string, object, MethodInfo> target in _targets.ToArray())
            {
                if (target.Item1 == messageType)
                {
                    target.Item3.Invoke(target.Item2, new object[] { messageType, argument });
                }
            }
        }
    }

    public class MessageTargetDispatcher : IMessageTargetDispatcher
    {
        private readonly MessageBoard _board;

        public MessageTargetDispatcher(IMessageBoard board)
        {
            _board = (MessageBoard)board;
        }

        public void RegisterMessageTargetDelegate(string messageType, object target, string methodName)
        {
            _board.Register(messageType, target, methodName);
        }
    }

    public static class MessageBoardFactory
    {
        /// <summary>
        /// There is no catalog file here: a new, empty board.
        /// </summary>
        public static IMessageBoard CreateMessageBoardFromDefaultCatalogFile()
        {
            return new MessageBoard();
        }
    }
}

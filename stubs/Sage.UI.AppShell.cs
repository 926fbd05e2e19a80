// Stand-in for the Sage.UI.AppShell assembly, so this library builds and runs without it.
using System.Collections.Generic;
using Sage.Messaging;

namespace Sage.UI.AppShell
{
    public interface IAppShell
    {
        string ID { get; }
        DataStore GlobalDataStore { get; }
    }

    public interface IMessageTargetDispatchers
    {
        IMessageTargetDispatcher this[string name] { get; }
    }

    public class DataStore
    {
        private readonly Dictionary<string, object> _data = new Dictionary<string, object>();

        public bool Contains(string key)
        {
            return _data.ContainsKey(key);
        }

        public object GetData(string key)
        {
            return _data[key];
        }

        public void SetData(string key, object value)
        {
            _data[key] = value;
        }
    }

    /// <summary>
    /// The desktop shell: an ID, a global data store and a broadcast board.
    /// </summary>
    public class AppShell : IAppShell, IMessageTargetDispatchers
    {
        public AppShell(string id)
        {
            ID = id;
        }

        public string ID { get; }
        public DataStore GlobalDataStore { get; } = new DataStore();
        public IMessageBoard Broadcast { get; } = new MessageBoard();

        public IMessageTargetDispatcher this[string name]
        {
            get
            {
                if (name != "BROADCAST")
                {
                    throw new KeyNotFoundException(name);
                }
                return new MessageTargetDispatcher(Broadcast);
            }
        }
    }
}

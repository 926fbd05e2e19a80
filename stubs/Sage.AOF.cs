// Stand-in for the Sage.AOF assembly, so this library builds and runs without it.
using System;
using System.Collections.Generic;

namespace Sage.AOF
{
    public enum WorkingSetScope
    {
        Operation
    }

    public static class Constants
    {
        public const string Session = "Session";
    }

    public interface ISession
    {
        object GetObject(string name);
    }

    public class Session : ISession
    {
        private readonly Dictionary<string, object> _objects = new Dictionary<string, object>();

        public object GetObject(string name)
        {
            object value;
            _objects.TryGetValue(name, out value);
            return value;
        }

        public void SetObject(string name, object value)
        {
            _objects[name] = value;
        }
    }

    /// <summary>
    /// Every instance shares one process-wide store, kept per scope.
    /// </summary>
    public class WorkingSet
    {
        private static readonly Dictionary<Tuple<WorkingSetScope, string>, object> _store = new Dictionary<Tuple<WorkingSetScope, string>, object>();

        public bool Contains(string key, WorkingSetScope scope)
        {
            return _store.ContainsKey(Tuple.Create(scope, key));
        }

        public object GetValue(string key, WorkingSetScope scope)
        {
            return _store[Tuple.Create(scope, key)];
        }

        public void SetValue(string key, object value, WorkingSetScope scope)
        {
            _store[Tuple.Create(scope, key)] = value;
        }
    }
}

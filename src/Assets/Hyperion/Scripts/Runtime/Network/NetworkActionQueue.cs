/*
 * Holds deferred actions and runs them all as one batch during the first Update after
 * ExecuteActions is called, then empties itself. Each entry is tagged with its target method's
 * name. An action whose method name is already queued is dropped, so same-named methods of two
 * different objects cannot both be queued. AddHighPriority puts an action at the front, so it runs
 * before earlier entries.
 */
using System;
using System.Collections.Generic;

namespace HyperionApi.Network
{
    public class NetworkActionQueue
    {
        public DebugTools.LogLevel logLevel;
        private IList<KeyValuePair<Action, string>> _actions;
        private bool _executeActions;

        public NetworkActionQueue()
        {
            _actions = new List<KeyValuePair<Action, string>>();
        }

        public void ExecuteActions()
        {
            _executeActions = true;
        }

        public void Update()
        {
            if (_executeActions)
            {
                // Actions run in list order. They must not add to this queue, since the list is
                // being enumerated here.
                foreach (KeyValuePair<Action, string> entry in _actions)
                {
                    Action action = entry.Key;
                    action();
                }
                _actions.Clear();
                _executeActions = false;
            }
        }

        bool _exists(string actionId)
        {
            foreach (KeyValuePair<Action, string> entry in _actions)
            {
                if (entry.Value.Equals(actionId))
                {
                    return true;
                }
            }
            return false;
        }

        public void AddHighPriority(Action action)
        {
            if (_exists(action.Method.Name))
            {
                return;
            }
            _actions.Insert(0, new KeyValuePair<Action, string>(action, action.Method.Name));
        }

        public void Add(Action action)
        {
            if (_exists(action.Method.Name))
            {
                return;
            }
            _actions.Add(new KeyValuePair<Action, string>(action, action.Method.Name));
        }
    }
}

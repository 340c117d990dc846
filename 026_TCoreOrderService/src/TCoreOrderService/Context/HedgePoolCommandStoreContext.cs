/*
 * Event context that pairs a string key with a hedge-pool command and an action, supplying the
 * overridden members of EPDedicatedEventBase. Whatever consumes the base type reads Key, Value and
 * DedicateTask through these overrides.
 */
using Puzzle.Predefine.Domains.Infrastructure;
using System;
using System.Collections.Generic;
using TCoreOrderService.Command;

namespace TCoreOrderService.Context
{
    public class HedgePoolCommandStoreContext : EPDedicatedEventBase
    {
        HedgePoolCommand _value;
        string _key;
        /// <summary>
        /// The action takes a string, an object and two string-keyed dictionaries, and is stored
        /// and returned without change.
        /// </summary>
        Action<string, object, Dictionary<string, object>, Dictionary<string, object>> _dedicateTask;

        public override string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public override object Value
        {
            get { return _value; }
            // The as cast means any value that is not a HedgePoolCommand is stored as null rather
            // than throwing an exception.
            set { _value = value as HedgePoolCommand; }
        }

        public override Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask
        {
            get { return _dedicateTask; }
            set { _dedicateTask = value; }
        }
    }
}

/*
 * Holds a queue event as a name plus an ordered list of key/value arguments, with key lookups that
 * return null or the type default for an absent key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IncidentReporter.DuplicateIncidentDetector.Models
{
    public class Event
    {
        public string EventName { get; set; }

        public IList<KeyValuePair<string, object>> EventArgs { get; set; }

        public object this[string strKey]
        {
            get
            {
                return Get(strKey);
            }
        }

        /// <summary>
        /// Keeps keys unique by removing any pair with the same key and appending the new one, so
        /// Add("a",1), Add("b",2), Add("a",3) leaves b=2, a=3.
        /// </summary>
        public void Add(string strKey, object objValue)
        {
            if(EventArgs == null)
            {
                EventArgs = new List<KeyValuePair<string, object>>();
            }

            int nIndex = 0;
            for (; nIndex < EventArgs.Count; nIndex++)
            {
                if(EventArgs[nIndex].Key.Equals(strKey))
                {
                    break;
                }
            }

            if(nIndex != EventArgs.Count)
            {
                EventArgs.RemoveAt(nIndex);
            }

            EventArgs.Add(new KeyValuePair<string, object>(strKey, objValue));
        }

        public object Get(string strKey)
        {
            if (EventArgs == null)
            {
                return null;
            }

            // Find returns a default pair when no key matches, so a missing key yields a null
            // Value.
            return EventArgs
               .ToList()
               .Find(k => k.Key.Equals(strKey))
               .Value;
        }

        public T Get<T>(string strKey)
        {
            object objValue = Get(strKey);
            if(objValue != null)
            {
                // Unboxing needs the exact stored type, so a value of another type throws
                // InvalidCastException.
                return (T)objValue;
            }

            return default(T);
        }
    }
}

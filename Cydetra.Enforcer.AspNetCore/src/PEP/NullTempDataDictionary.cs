/*
 * Supplies the ITempDataDictionary that RazorRenderer has to pass when it builds a ViewContext for
 * a deny page. It holds no data. Every method and the indexer throw NotImplementedException, so a
 * deny view rendered through it must not read or write TempData.
 */
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using System;
using System.Collections.Generic;

namespace Cydetra.Enforcer.AspNetCore.PEP
{
    /// <summary>
    /// A null implementation of <see cref="ITempDataDictionary"/> provided because ViewContext requires
    /// a temp data implementation but we don't.
    /// </summary>
    public class NullTempDataDictionary : ITempDataDictionary
    {
        /// <summary>
        /// Enumeration throws as soon as it is requested, so a view cannot iterate TempData even
        /// when it is empty.
        /// </summary>
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The non-generic enumerator forwards to the generic one, so it throws as well.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(KeyValuePair<string, object> item)
        {
            throw new NotImplementedException();
        }

        public void Clear()
        {
            throw new NotImplementedException();
        }

        public bool Contains(KeyValuePair<string, object> item)
        {
            throw new NotImplementedException();
        }

        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
        {
            throw new NotImplementedException();
        }

        public bool Remove(KeyValuePair<string, object> item)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Count and IsReadOnly have no setter and are never assigned, so they always report 0 and
        /// false.
        /// </summary>
        public int Count { get; }
        public bool IsReadOnly { get; }
        public void Add(string key, object value)
        {
            throw new NotImplementedException();
        }

        public bool ContainsKey(string key)
        {
            throw new NotImplementedException();
        }

        public bool Remove(string key)
        {
            throw new NotImplementedException();
        }

        public bool TryGetValue(string key, out object value)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The indexer throws on both get and set, so a lookup such as TempData["key"] in a view
        /// fails instead of returning null.
        /// </summary>
        public object this[string key]
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        /// <summary>
        /// Keys and Values are never assigned, so both stay null.
        /// </summary>
        public ICollection<string> Keys { get; }
        public ICollection<object> Values { get; }
        /// <summary>
        /// Keep, Load, Peek and Save throw like the other members.
        /// </summary>
        public void Keep()
        {
            throw new NotImplementedException();
        }

        public void Keep(string key)
        {
            throw new NotImplementedException();
        }

        public void Load()
        {
            throw new NotImplementedException();
        }

        public object Peek(string key)
        {
            throw new NotImplementedException();
        }

        public void Save()
        {
            throw new NotImplementedException();
        }
    }
}

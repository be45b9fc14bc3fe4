/*
 * Keeps a list in which each item implementing INamedObject has its own Id. Adding an item whose
 * Id is already present replaces the earlier item at the same index rather than appending. The
 * string indexer reads items by Id, and its setter goes through the same Add.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// A named object list.
    /// </summary>
    public class NamedObjectList<T> : List<T>
    {
        /// <summary>
        /// Returns the object with the specified ID.
        /// </summary>
        public T this[string objectId]
        {
            get
            {
                // Linear scan in list order. Items that are not INamedObject are skipped, and the
                // first Id match wins; default(T) is returned when nothing matches.
                foreach (T obj in this)
                {
                    INamedObject namedObject = obj as INamedObject;
                    if (namedObject != null)
                        if (namedObject.Id == objectId)
                            return obj;
                }
                return default(T);
            }
            // The key string is ignored: list["a"] = x stores x under x.Id.
            set
            {
                Add(value);
            }
        }

        /// <summary>
        /// Adds a named object to the list.
        /// </summary>
        public new void Add(T obj)
        {
            // A null item is dropped silently, while a non-named item throws.
            if (obj == null)
                return;
            INamedObject namedObject = obj as INamedObject;
            if (namedObject == null)
                throw new Exception("Cannot add object type '" + obj.GetType().Name + "' to a(n) '" + this.GetType().Name + "'.");
            int overRide = -1;
            for (int i = 0; i < Count ; i++)
            {
                INamedObject existingObj = this[i] as INamedObject;
                if (namedObject.Id == existingObj.Id)
                {
                    overRide = i;
                    break;
                }
            }
            // An item is replaced in place, so its position is kept: with [A(id 1), B(id 2)],
            // adding C(id 1) gives [C, B].
            if (overRide >= 0)
            {
                RemoveAt(overRide);
                Insert(overRide, obj);
            }
            else
                base.Add(obj);
        }
    }

}

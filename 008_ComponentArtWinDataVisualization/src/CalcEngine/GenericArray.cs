/*
 * Provides an array for the expression engine that tolerates out-of-range indexes. Reads past
 * either end give null, writes past the end grow the list with nulls, and a text form lists the
 * elements up to a length limit.
 */
using System;
using System.Collections.ObjectModel;

namespace ComponentArt.Win.DataVisualization.CalcEngine
{
    /// <summary>
    /// GenericArray is a special array type for use in expression evaluations.  
    /// </summary>
    public class GenericArray : Collection<object>
    {
        /// <summary>
        /// Gets or sets the item at the given index.
        /// </summary>
        public object this[int index]
        {
            get
            {
                // An index outside 0..Count−1 reads as null rather than throwing.
                if (index < 0 || index >= this.Count)
                    return null;
                return base[index];
            }
            set
            {
                // Negative indexes are ignored without any error.
                if (index < 0)
                    return;

                // Pads with null up to the index. Example: setting index 2 on an empty array
                // leaves [null, null, value].
                while (Count <= index)
                    Add(null);

                base[index] = value;
            }
        }

        public override string ToString()
        {
            return ToString(100);
        }

        /// <summary>
        /// Appends elements until the text exceeds maxLength; if elements remain at that point,
        /// ",..." stands in for them. Example: elements 1, 2 and 3 give "{GenericArray[3] =
        /// 1,2,3}".
        /// </summary>
        public string ToString(int maxLength)
        {
            string ret = "{" + typeof(GenericArray).Name + "[" + Count + "] = ";

            for (int i = 0; i < this.Count; i++)
            {
                if (i > 0)
                    ret += ",";

                ret += Convert.ToString(this[i]);
                if (ret.Length > maxLength)
                {
                    if (i < (this.Count - 1))
                    {
                        ret += ",...";
                        break;
                    }
                }
            }
            return ret + "}";
        }
    }
}

/*
 * Reorders an object array by a parallel array of double keys. Each key is paired with its object
 * in a tuple, the tuples are sorted with the comparer below, and the objects are written back in
 * place; the key array is left unchanged.
 */
using System;
using System.Collections.Generic;


namespace ComponentArt.Win.DataVisualization.Utils
{
      using System.Collections.Generic;
    using System;

    public static class ArrayExt
    {
        /// <summary>
        /// objects needs at least x.Length entries. Keys {1,3,2} with objects {a,b,c} give {b,c,a},
        /// because larger keys sort first.
        /// </summary>
        public static void SortAsc<T>(double[] x,T[] objects)
        {
            Tuple<double,T>[] sortarray = new Tuple<double,T>[x.Length];

            for (int i = 0; i < x.Length; i++)
            {
                sortarray[i] = new Tuple<double,T>(x[i], objects[i]);
            }

             Array.Sort(sortarray, new ArraySortComparer<T>());
           
            for (int i = 0; i < x.Length; i++)
            {
                objects[i] = sortarray[i].Item2;
            }

        }
    }
    public class ArraySortComparer<T> : IComparer<Tuple<double,T>>
    {
        public int Compare(Tuple<double,T> x, Tuple<double,T> y)
        {
            // Array.Sort is not stable, so objects with equal keys may end up in any order.
            if (x.Item1 > y.Item1) return -1;
            if (x.Item1 < y.Item1) return 1;
            return 0;
        }
    }

}

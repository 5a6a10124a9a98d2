using System.Collections.Generic;

namespace Telreto.ProjectD
{
    /// <summary>
    /// In-place shuffles drawn from UnityEngine.Random, so a seeded run shuffles the same way.
    /// </summary>
    public static class RandomHelper
    {
        /// <summary>
        /// Fisher-Yates: each position from the end swaps with a random one at or before it, so
        /// every order is equally likely.
        /// </summary>
        public static void Shuffle<T>(ref List<T> list)
        {
            for (int i = list.Count - 1; i > 0; --i)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                T temp = list[i];
                list[i] = list[j];
                list[j] = temp;
            }
        }

        public static void Shuffle<T>(ref T[] array)
        {
            for (int i = array.Length - 1; i > 0; --i)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                T temp = array[i];
                array[i] = array[j];
                array[j] = temp;
            }
        }
    }
}

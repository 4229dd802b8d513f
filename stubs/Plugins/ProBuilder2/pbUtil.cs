// Stand-in for ProBuilder2.Common (ProBuilder plug-in): the array helpers the game's scripts call.
using System;

namespace ProBuilder2.Common
{
    public static class pbUtil
    {
        public static T[] Concat<T>(this T[] first, T[] second)
        {
            T[] result = new T[first.Length + second.Length];
            Array.Copy(first, 0, result, 0, first.Length);
            Array.Copy(second, 0, result, first.Length, second.Length);
            return result;
        }
    }
}

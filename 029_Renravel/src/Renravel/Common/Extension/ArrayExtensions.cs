/*
 * Returns a new array one element longer than the source, with the value in the last slot, and
 * leaves the source untouched. A null source yields a one-element array.
 */
namespace Renravel.Common.Extension
{
    using System;

    public static class ArrayExtensions
    {
        #region Public Methods

        public static TType[] Append<TType>(this TType[] sourceArray, TType value)
        {
            if (sourceArray == null)
            {
                return new[] { value };
            }

            var newArray = new TType[sourceArray.Length + 1];
            Array.Copy(sourceArray, newArray, sourceArray.Length);
            newArray[sourceArray.Length] = value;
            return newArray;
        }

        #endregion
    }
}

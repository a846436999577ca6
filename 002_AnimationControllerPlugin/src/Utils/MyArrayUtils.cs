/*
 * Array helpers that return a new array for an add, a remove or a resize. Resize returns the input
 * itself when the size is unchanged, and RemoveElement does the same for an empty input.
 */
using System;

namespace AnimationControllerPlugin.Utils
{
    class MyArrayUtils
    {
        /// <summary>
        /// A null array gives a one-element array. Otherwise the items are copied and the element
        /// is placed last, so [a, b] plus c gives [a, b, c].
        /// </summary>
        public static T[] AddElement<T>(T[] array, T element)
        {
            if (array == null)
            {
                return new T[1] { element };
            }

            T[] newArray = new T[array.Length + 1];

            for(int i = 0; i < array.Length; i++)
            {
                newArray[i] = array[i];
            }

            newArray[array.Length] = element;     

            return newArray;
        }

        /// <summary>
        /// Returns an array one shorter with the element left out, keeping the order of the other
        /// items. A null array gives null. When the element is missing, InvalidOperationException
        /// is thrown at the first kept item that would not fit. For example, removing c from [a, b]
        /// copies a and then finds no room for b.
        /// </summary>
        public static T[] RemoveElement<T>(T[] array, T element)
        {
            if (array == null)
                return null;
            if (array.Length == 0)
                return array;

            T[] newArray = new T[array.Length - 1];
            int target = 0;
            for (int i = 0; i < array.Length; i++)
            {
                if (!array[i].Equals(element))
                {
                    if (target >= array.Length - 1)
                    {
                        throw new InvalidOperationException("Parameter not found.");
                    }

                    newArray[target] = array[i];
                    target++;
                }
                else
                {
                    if (target < i-1)
                        throw new InvalidOperationException("Element in array multiple times.");
                } 
            }

            return newArray;
        }

        /// <summary>
        /// A null array gives a new array of defaults. Otherwise the first min(newSize, Length)
        /// items are copied, so [a, b, c] resized to 2 gives [a, b], and resized to 5 gives [a, b,
        /// c, default, default].
        /// </summary>
        public static T[] Resize<T>(T[] array, int newSize)
        {
            if (array == null)
                return new T[newSize];
            if (newSize == array.Length)
                return array;

            T[] newArray = new T[newSize];
            int min = Math.Min(newSize, array.Length);

            for (int i = 0; i < min; i++)
            {
                newArray[i] = array[i];
            }

            return newArray;
        }
    }
}

/*
 * Estimates how many bytes one value of a type occupies and caches each answer per type in a
 * thread-safe dictionary. Structs are measured by recursing through their instance fields.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.InteropServices;

namespace VRage.Scripting
{
    /// <summary>
    /// Estimated size of one element of a type: a pointer for reference types, the sum of the fields for structs.
    /// </summary>
    public static class TypeSizeCache
    {
        private static readonly ConcurrentDictionary<Type, int> m_sizes = new ConcurrentDictionary<Type, int>();

        public static int GetTypeSize(Type type)
        {
            return m_sizes.GetOrAdd(type, ComputeSize);
        }

        private static int ComputeSize(Type type)
        {
            // Reference types and pointers count as one pointer, 8 bytes in a 64-bit process.
            if (!type.IsValueType || type.IsPointer)
                return IntPtr.Size;
            if (type.IsEnum)
                return GetTypeSize(Enum.GetUnderlyingType(type));
            // Marshal.SizeOf would give marshalled sizes here, 4 for bool and 1 for char.
            if (type == typeof(bool))
                return 1;
            if (type == typeof(char))
                return 2;
            if (type.IsPrimitive || type == typeof(decimal))
                return Marshal.SizeOf(type);

            int size = 0;
            // Padding is not counted, so a struct of a byte and an int gives 5. Static fields are
            // skipped.
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                size += GetTypeSize(field.FieldType);
            return Math.Max(size, 1);
        }
    }
}

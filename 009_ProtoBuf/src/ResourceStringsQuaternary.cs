/*
 * Turns a masked key, offset and length into text taken from an embedded resource, and remembers
 * each result. DecryptQuaternary reads the resource, shifts the offset by the assembly's public
 * key token, copies the slice, XORs it with a Random pad seeded by the unmasked key and decodes it
 * as UTF-16, all under one lock.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace ProtoBuf
{
    /// <summary>
    /// Methods to access encrypted string resources.
    /// </summary>
    internal static class ResourceStringsQuaternary
    {
        //  Constructor to guarantee the static fields will be initialized before any of the static methods get accessed.
        static ResourceStringsQuaternary()
        {
        }

        private static readonly object SyncRoot = new object();
        /// <summary>
        /// Null until the first uncached call; every read and write happens under SyncRoot, so the
        /// ContainsKey test and the later Add cannot interleave across threads.
        /// </summary>
        private static Dictionary<int, String> Strings_EncryptedResources = null;

        /// <summary>
        /// Returns the decrypted string resource for the specified key.
        /// </summary>
        internal static String DecryptQuaternary(Int32 Key, Int32 Start, Int32 Length)
        {
            // The unmasked key both indexes the cache and seeds the pad, so a different key gives
            // a different pad and different text.
            var LocalKey = Key ^ 676437920;

            lock (SyncRoot)
            {
                if (Strings_EncryptedResources != null && Strings_EncryptedResources.ContainsKey(LocalKey))
                {
                    return Strings_EncryptedResources[LocalKey];
                }
                else
                {
                    var Assembly = System.Reflection.Assembly.GetExecutingAssembly();

                    Byte[] Array;
                    using (var Stream = Assembly.GetManifestResourceStream("629957aa6cd141fd9f57ef5c9186d265"))
                    {
                        Array = new Byte[Stream.Length];
                        Stream.Read(Array, 0, Convert.ToInt32(Stream.Length));
                    }

                    var StartIndex = Start;
                    var TokenBuffer = Assembly.GetName().GetPublicKeyToken();
                    // Only an 8-byte token, as a strong-named assembly has, feeds its two Int32
                    // halves into the offset. A null or empty token falls back to the constant
                    // below.
                    if (TokenBuffer != null && TokenBuffer.Length == 8)
                    {
                        var Num1 = BitConverter.ToInt32(TokenBuffer, 0);
                        var Num2 = BitConverter.ToInt32(TokenBuffer, 4);
                        StartIndex ^= (Num1 ^ Num2);
                    }
                    else
                    {
                        StartIndex ^= 1162802291;
                    }

                    var EncryptedLength = Length ^ 761050122;
                    var Buffer = new Byte[EncryptedLength];

                    var Index = 0;
                    // Copies EncryptedLength bytes from StartIndex on; a slice running past the
                    // end of the resource throws IndexOutOfRangeException.
                    for (var i = StartIndex; i < (StartIndex + EncryptedLength); i++)
                    {
                        Buffer[Index++] = Array[i];
                    }

                    var EncodingArray = new Byte[EncryptedLength];
                    var Random = new Random(LocalKey);
                    Random.NextBytes(EncodingArray);

                    for (var i = 0; i < EncryptedLength; i++)
                    {
                        Buffer[i] ^= EncodingArray[i];
                    }

                    // Two bytes make each char in little-endian order, so bytes 0x41 0x00 give
                    // 'A'.
                    var Value = Encoding.Unicode.GetString(Buffer);
                    if (Strings_EncryptedResources == null)
                    {
                        Strings_EncryptedResources = new Dictionary<Int32, String>();
                    }

                    Strings_EncryptedResources.Add(LocalKey, Value);
                    return Value;
                }
            }
        }
    }
}

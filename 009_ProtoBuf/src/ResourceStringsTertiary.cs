/*
 * Yields plain text for a masked key, offset and length by XOR-decoding part of an embedded
 * resource, and keeps the result in a locked per-class cache. DecryptTertiary unmasks the
 * arguments, adjusts the offset by the public key token or a fallback constant, copies the bytes,
 * XORs them with a key-seeded Random pad and reads them as UTF-16.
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
    internal static class ResourceStringsTertiary
    {
        //  Constructor to guarantee the static fields will be initialized before any of the static methods get accessed.
        static ResourceStringsTertiary()
        {
        }

        private static readonly object SyncRoot = new object();
        /// <summary>
        /// Maps unmasked keys to decoded text; it stays null until first needed and is guarded by
        /// SyncRoot.
        /// </summary>
        private static Dictionary<int, String> Strings_EncryptedResources = null;

        /// <summary>
        /// Returns the decrypted string resource for the specified key.
        /// </summary>
        internal static String DecryptTertiary(Int32 Key, Int32 Start, Int32 Length)
        {
            // The unmasked key is both the cache key and the Random seed, so the same key always
            // returns the same text.
            var LocalKey = Key ^ 656858436;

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
                    using (var Stream = Assembly.GetManifestResourceStream("e02b81591a7e426fad7b2de5b74caf48"))
                    {
                        Array = new Byte[Stream.Length];
                        Stream.Read(Array, 0, Convert.ToInt32(Stream.Length));
                    }

                    var StartIndex = Start;
                    var TokenBuffer = Assembly.GetName().GetPublicKeyToken();
                    // Only a token of exactly 8 bytes adjusts the offset from its two Int32
                    // halves. A null or shorter token takes the fixed constant.
                    if (TokenBuffer != null && TokenBuffer.Length == 8)
                    {
                        var Num1 = BitConverter.ToInt32(TokenBuffer, 0);
                        var Num2 = BitConverter.ToInt32(TokenBuffer, 4);
                        StartIndex ^= (Num1 ^ Num2);
                    }
                    else
                    {
                        StartIndex ^= 448068601;
                    }

                    // The length mask gives the byte count, which is twice the number of
                    // characters returned.
                    var EncryptedLength = Length ^ 867343402;
                    var Buffer = new Byte[EncryptedLength];

                    var Index = 0;
                    for (var i = StartIndex; i < (StartIndex + EncryptedLength); i++)
                    {
                        Buffer[Index++] = Array[i];
                    }

                    var EncodingArray = new Byte[EncryptedLength];
                    var Random = new Random(LocalKey);
                    Random.NextBytes(EncodingArray);

                    for (var i = 0; i < EncryptedLength; i++)
                    {
                        // XOR with the pad byte restores the stored byte: 0x3C ^ 0x5A gives 0x66,
                        // and applying 0x5A again gives 0x3C back.
                        Buffer[i] ^= EncodingArray[i];
                    }

                    var Value = Encoding.Unicode.GetString(Buffer);
                    if (Strings_EncryptedResources == null)
                    {
                        Strings_EncryptedResources = new Dictionary<Int32, String>();
                    }

                    // Add meets no duplicate because the lookup above ran under the same lock.
                    Strings_EncryptedResources.Add(LocalKey, Value);
                    return Value;
                }
            }
        }
    }
}

/*
 * Decodes strings stored as XOR-masked UTF-16 slices of one embedded resource and caches them per
 * key. DecryptPrimary unmasks its three arguments with fixed constants, locates and copies the
 * slice, XORs it with a pad from Random seeded by the unmasked key, and stores the text under a
 * lock.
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
    internal static class ResourceStringsPrimary
    {
        //  Constructor to guarantee the static fields will be initialized before any of the static methods get accessed.
        static ResourceStringsPrimary()
        {
        }

        private static readonly object SyncRoot = new object();
        /// <summary>
        /// Created on the first miss and read or written only inside the lock on SyncRoot, so Add
        /// never meets a key that ContainsKey has just missed.
        /// </summary>
        private static Dictionary<int, String> Strings_EncryptedResources = null;

        /// <summary>
        /// Returns the decrypted string resource for the specified key.
        /// </summary>
        internal static String DecryptPrimary(Int32 Key, Int32 Start, Int32 Length)
        {
            var LocalKey = Key ^ 988523476;

            lock (SyncRoot)
            {
                // The cache is keyed by the unmasked key alone, so after the first decode Start
                // and Length are ignored for that key.
                if (Strings_EncryptedResources != null && Strings_EncryptedResources.ContainsKey(LocalKey))
                {
                    return Strings_EncryptedResources[LocalKey];
                }
                else
                {
                    var Assembly = System.Reflection.Assembly.GetExecutingAssembly();

                    Byte[] Array;
                    using (var Stream = Assembly.GetManifestResourceStream("3965db29eaa64da49badee9c2f7b55ab"))
                    {
                        Array = new Byte[Stream.Length];
                        Stream.Read(Array, 0, Convert.ToInt32(Stream.Length));
                    }

                    var StartIndex = Start;
                    var TokenBuffer = Assembly.GetName().GetPublicKeyToken();
                    // A strong-named assembly gives an 8-byte token whose two Int32 halves, read
                    // in machine byte order, adjust the offset. Any other token uses the fixed
                    // constant instead.
                    if (TokenBuffer != null && TokenBuffer.Length == 8)
                    {
                        var Num1 = BitConverter.ToInt32(TokenBuffer, 0);
                        var Num2 = BitConverter.ToInt32(TokenBuffer, 4);
                        StartIndex ^= (Num1 ^ Num2);
                    }
                    else
                    {
                        StartIndex ^= 1850876381;
                    }

                    // This counts bytes, not chars: UTF-16 takes two bytes per char, so 10 bytes
                    // decode to 5 characters.
                    var EncryptedLength = Length ^ 805195746;
                    var Buffer = new Byte[EncryptedLength];

                    var Index = 0;
                    for (var i = StartIndex; i < (StartIndex + EncryptedLength); i++)
                    {
                        Buffer[Index++] = Array[i];
                    }

                    var EncodingArray = new Byte[EncryptedLength];
                    // The same seed yields the same pad, and XOR with it undoes itself: 0x5A ^
                    // 0x3C = 0x66, and 0x66 ^ 0x3C = 0x5A.
                    var Random = new Random(LocalKey);
                    Random.NextBytes(EncodingArray);

                    for (var i = 0; i < EncryptedLength; i++)
                    {
                        Buffer[i] ^= EncodingArray[i];
                    }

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

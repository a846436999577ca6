/*
 * Recovers strings kept as XOR-masked byte slices of an embedded resource, caching each by key.
 * DecryptSecondary removes fixed masks from its arguments, offsets into the resource by a value
 * taken from the public key token, XORs the slice with Random bytes seeded by the key, and decodes
 * UTF-16 inside a lock.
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
    internal static class ResourceStringsSecondary
    {
        //  Constructor to guarantee the static fields will be initialized before any of the static methods get accessed.
        static ResourceStringsSecondary()
        {
        }

        private static readonly object SyncRoot = new object();
        /// <summary>
        /// Filled lazily; it exists only after the first decode and is touched only while SyncRoot
        /// is held.
        /// </summary>
        private static Dictionary<int, String> Strings_EncryptedResources = null;

        /// <summary>
        /// Returns the decrypted string resource for the specified key.
        /// </summary>
        internal static String DecryptSecondary(Int32 Key, Int32 Start, Int32 Length)
        {
            var LocalKey = Key ^ 732062367;

            lock (SyncRoot)
            {
                // A hit returns the stored string without reading the resource, whatever Start and
                // Length are.
                if (Strings_EncryptedResources != null && Strings_EncryptedResources.ContainsKey(LocalKey))
                {
                    return Strings_EncryptedResources[LocalKey];
                }
                else
                {
                    var Assembly = System.Reflection.Assembly.GetExecutingAssembly();

                    Byte[] Array;
                    // Each cache miss reads the whole resource into memory, not only the slice it
                    // needs.
                    using (var Stream = Assembly.GetManifestResourceStream("cc6179bfdd424e7195a64683c72df903"))
                    {
                        Array = new Byte[Stream.Length];
                        Stream.Read(Array, 0, Convert.ToInt32(Stream.Length));
                    }

                    var StartIndex = Start;
                    var TokenBuffer = Assembly.GetName().GetPublicKeyToken();
                    if (TokenBuffer != null && TokenBuffer.Length == 8)
                    {
                        var Num1 = BitConverter.ToInt32(TokenBuffer, 0);
                        var Num2 = BitConverter.ToInt32(TokenBuffer, 4);
                        // The two 32-bit halves of the 8-byte token are XORed together and then
                        // into the offset, so a signed and an unsigned build map the same Start to
                        // different positions.
                        StartIndex ^= (Num1 ^ Num2);
                    }
                    else
                    {
                        StartIndex ^= 482319281;
                    }

                    // The masked length is the slice size in bytes; 8 bytes decode to 4 UTF-16
                    // characters.
                    var EncryptedLength = Length ^ 990621726;
                    var Buffer = new Byte[EncryptedLength];

                    var Index = 0;
                    for (var i = StartIndex; i < (StartIndex + EncryptedLength); i++)
                    {
                        Buffer[Index++] = Array[i];
                    }

                    var EncodingArray = new Byte[EncryptedLength];
                    // A Random seeded with the same key repeats its byte sequence, which gives the
                    // pad for this slice.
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

/*
 * Ten static classes each turn three masked integers into a text string. Each reads one embedded
 * manifest resource of the executing assembly, cuts a byte range out of it, and removes a
 * byte-wise XOR mask before decoding the bytes as UTF-16 text. Every class keeps its own lock
 * object and its own lazily created cache, so the classes share no state and differ only in
 * resource name and constants. On a call, the key is unmasked and a cached string is returned if
 * present. Otherwise the whole resource is read, the start is unmasked with the assembly's public
 * key token, the length is unmasked, and those bytes are copied, XORed with bytes from a Random
 * seeded by the key, decoded and cached.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Has no instance state, so every caller shares the single cache below.
/// </summary>
static class SettingsStringLoader
{
    /// <summary>
    /// Maps an unmasked key to its decoded string; stays null until the first cache miss and is
    /// read or written only while syncRoot is held.
    /// </summary>
    static Dictionary<int, string> cache;
    /// <summary>
    /// Private lock guarding both the cache lookup and the insert, so two threads asking for one
    /// key cannot both reach Add and throw on the duplicate.
    /// </summary>
    static readonly object syncRoot = new object();
    /// <summary>
    /// All three arguments arrive masked and are XORed with this class's constants before use. The
    /// key alone names the cache entry, so a later call with the same Key but a different Start or
    /// Length gets the first cached text back.
    /// </summary>
    internal static string DecodeSettingText(int Key, int Start, int Length)
    {
        // The whole decode, resource read included, runs under the lock, so concurrent callers are
        // serialized even when they ask for different keys.
        lock (syncRoot)
        {
            // The unmasked key is both the cache lookup value and the Random seed further down, so
            // the mask applied to the bytes depends on it.
            var key = (Key ^ 1848977038);
            if (cache != null
                && cache.ContainsKey(key))
                return cache[key];
            // The resource is opened and read in full on every cache miss; the bytes are not kept
            // between calls.
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            byte[] data;
            // GetManifestResourceStream returns null when no resource of that name exists, and the
            // following stream.Length then throws NullReferenceException.
            using (var stream = assembly.GetManifestResourceStream("75299a11a5b54c659948873a8a8e8343"))
            {
                // Stream.Length is a long, so ToInt32 throws OverflowException for a resource
                // larger than int range.
                data = new byte[stream.Length];
                stream.Read(data, 0, System.Convert.ToInt32(stream.Length));
            }
            // The start offset is unmasked in place, by a value that depends on how the assembly
            // is signed.
            var start = Start;
            // The two 4-byte halves of an 8-byte public key token are XORed together and applied
            // to the start, so signing the assembly with another key changes which bytes are read.
            var token = assembly.GetName().GetPublicKeyToken();
            // When the token is null or not 8 bytes long, the fixed constant on the else branch is
            // used instead.
            if (token != null && token.Length == 8)
            {
                var low = BitConverter.ToInt32(token, 0);
                var high = BitConverter.ToInt32(token, 4);
                start ^= low ^ high;
            }
            else start ^= 1997425094;
            // Length counts bytes, not characters: UTF-16 uses two bytes per character, so an
            // unmasked length of 10 yields a 5-character string. A negative result makes the array
            // allocation throw OverflowException.
            var length = (Length ^ 208673529);
            var buffer = new byte[length];
            var index = 0;
            // Copies data[start] through data[start + length - 1]; for example, start 40 and
            // length 6 copy bytes 40 to 45 into buffer slots 0 to 5. A range past the end of the
            // resource throws IndexOutOfRangeException.
            for (var i = start; i < start + length; i++)
                buffer[index++] = data[i];
            var mask = new byte[length];
            // Random seeded with the same key produces the same byte sequence, so the mask is
            // reproducible from the key alone.
            var random = new Random(key);
            random.NextBytes(mask);
            // XOR is its own inverse: a stored byte b ^ m, XORed again with the same m, gives b
            // back.
            for (var j = 0; j < length; j++)
                buffer[j] ^= mask[j];
            // Encoding.Unicode is UTF-16 little-endian, two bytes per character.
            var text = System.Text.Encoding.Unicode.GetString(buffer);
            // The cache is created on the first miss, not in a static initializer; the lock is
            // held here, so only one thread can create it.
            if (cache == null)
                cache = new Dictionary<int, string>();
            // Add cannot meet an existing key here, because the lookup above ran under the same
            // lock and returns on a hit.
            cache.Add(key, text);
            return text;
        }
    }
}
/// <summary>
/// Follows the same decode steps as the class above, but with its own resource, lock, cache, and
/// XOR constants for key, fallback start and length.
/// </summary>
static class ModelStringLoader
{
    static Dictionary<int, string> cache;
    static readonly object syncRoot = new object();
    internal static string DecodeModelText(int Key, int Start, int Length)
    {
        lock (syncRoot)
        {
            // The key constant differs from the other classes, so one masked Key passed here and
            // to another loader gives different seeds and different text.
            var key = (Key ^ 2080049672);
            if (cache != null
                && cache.ContainsKey(key))
                return cache[key];
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            byte[] data;
            // Each class names a different resource, so offsets passed to this method index only
            // into this resource's bytes.
            using (var stream = assembly.GetManifestResourceStream("f6505bce4cb94c119fe68d45ba8112d7"))
            {
                data = new byte[stream.Length];
                stream.Read(data, 0, System.Convert.ToInt32(stream.Length));
            }
            var start = Start;
            var token = assembly.GetName().GetPublicKeyToken();
            if (token != null && token.Length == 8)
            {
                var low = BitConverter.ToInt32(token, 0);
                var high = BitConverter.ToInt32(token, 4);
                start ^= low ^ high;
            }
            else start ^= 1900428656;
            var length = (Length ^ 96899670);
            var buffer = new byte[length];
            var index = 0;
            for (var i = start; i < start + length; i++)
                buffer[index++] = data[i];
            var mask = new byte[length];
            var random = new Random(key);
            random.NextBytes(mask);
            for (var j = 0; j < length; j++)
                buffer[j] ^= mask[j];
            var text = System.Text.Encoding.Unicode.GetString(buffer);
            if (cache == null)
                cache = new Dictionary<int, string>();
            cache.Add(key, text);
            return text;
        }
    }
}
namespace VRageMath
{
    /// <summary>
    /// This class and those after it sit in the VRageMath namespace; their decode steps are the
    /// same as those of the two classes above.
    /// </summary>
    static class VectorStringLoader
    {
        static Dictionary<int, string> cache;
        static readonly object syncRoot = new object();
        internal static string DecodeVectorText(int Key, int Start, int Length)
        {
            lock (syncRoot)
            {
                // The cache key is the unmasked value, so two callers passing the same masked Key
                // always share one entry here.
                var key = (Key ^ 1279924416);
                if (cache != null
                    && cache.ContainsKey(key))
                    return cache[key];
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                byte[] data;
                using (var stream = assembly.GetManifestResourceStream("7a24ed6429f34a4ebb276e96e9247ad2"))
                {
                    data = new byte[stream.Length];
                    stream.Read(data, 0, System.Convert.ToInt32(stream.Length));
                }
                var start = Start;
                var token = assembly.GetName().GetPublicKeyToken();
                if (token != null && token.Length == 8)
                {
                    var low = BitConverter.ToInt32(token, 0);
                    var high = BitConverter.ToInt32(token, 4);
                    start ^= low ^ high;
                }
                else start ^= 956429136;
                var length = (Length ^ 325213447);
                var buffer = new byte[length];
                var index = 0;
                for (var i = start; i < start + length; i++)
                    buffer[index++] = data[i];
                var mask = new byte[length];
                var random = new Random(key);
                random.NextBytes(mask);
                for (var j = 0; j < length; j++)
                    buffer[j] ^= mask[j];
                var text = System.Text.Encoding.Unicode.GetString(buffer);
                if (cache == null)
                    cache = new Dictionary<int, string>();
                cache.Add(key, text);
                return text;
            }
        }
    }
    /// <summary>
    /// Its cache is separate, so a string decoded here is never returned by another loader, even
    /// for an equal unmasked key.
    /// </summary>
    static class ColorStringLoader
    {
        static Dictionary<int, string> cache;
        static readonly object syncRoot = new object();
        internal static string DecodeColorText(int Key, int Start, int Length)
        {
            lock (syncRoot)
            {
                var key = (Key ^ 624126893);
                if (cache != null
                    && cache.ContainsKey(key))
                    return cache[key];
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                byte[] data;
                using (var stream = assembly.GetManifestResourceStream("07bfb13b469a492da9c405bdc0711477"))
                {
                    data = new byte[stream.Length];
                    stream.Read(data, 0, System.Convert.ToInt32(stream.Length));
                }
                var start = Start;
                // All ten classes unmask the start from the same token, so one signing key shifts
                // the offsets of every resource alike, while each class has its own fallback
                // constant.
                var token = assembly.GetName().GetPublicKeyToken();
                if (token != null && token.Length == 8)
                {
                    var low = BitConverter.ToInt32(token, 0);
                    var high = BitConverter.ToInt32(token, 4);
                    start ^= low ^ high;
                }
                else start ^= 473686441;
                var length = (Length ^ 1562087559);
                var buffer = new byte[length];
                var index = 0;
                for (var i = start; i < start + length; i++)
                    buffer[index++] = data[i];
                var mask = new byte[length];
                var random = new Random(key);
                random.NextBytes(mask);
                for (var j = 0; j < length; j++)
                    buffer[j] ^= mask[j];
                var text = System.Text.Encoding.Unicode.GetString(buffer);
                if (cache == null)
                    cache = new Dictionary<int, string>();
                cache.Add(key, text);
                return text;
            }
        }
    }
    /// <summary>
    /// Follows the shared pattern with its own resource and constants; the decoded text depends on
    /// the masked key, start and length together.
    /// </summary>
    static class RectangleStringLoader
    {
        static Dictionary<int, string> cache;
        static readonly object syncRoot = new object();
        internal static string DecodeRectangleText(int Key, int Start, int Length)
        {
            lock (syncRoot)
            {
                var key = (Key ^ 811854320);
                if (cache != null
                    && cache.ContainsKey(key))
                    return cache[key];
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                byte[] data;
                using (var stream = assembly.GetManifestResourceStream("d7b7320bd1ca46c8bb63d911d8ad7209"))
                {
                    data = new byte[stream.Length];
                    stream.Read(data, 0, System.Convert.ToInt32(stream.Length));
                }
                var start = Start;
                var token = assembly.GetName().GetPublicKeyToken();
                if (token != null && token.Length == 8)
                {
                    var low = BitConverter.ToInt32(token, 0);
                    var high = BitConverter.ToInt32(token, 4);
                    start ^= low ^ high;
                }
                else start ^= 1118588520;
                // If the unmasked length is zero, the buffers are empty and the method caches and
                // returns an empty string.
                var length = (Length ^ 1081268038);
                var buffer = new byte[length];
                var index = 0;
                for (var i = start; i < start + length; i++)
                    buffer[index++] = data[i];
                var mask = new byte[length];
                var random = new Random(key);
                random.NextBytes(mask);
                for (var j = 0; j < length; j++)
                    buffer[j] ^= mask[j];
                var text = System.Text.Encoding.Unicode.GetString(buffer);
                if (cache == null)
                    cache = new Dictionary<int, string>();
                cache.Add(key, text);
                return text;
            }
        }
    }
    /// <summary>
    /// Follows the shared pattern; only the resource name and the three XOR constants set it apart.
    /// </summary>
    static class BoundingStringLoader
    {
        static Dictionary<int, string> cache;
        static readonly object syncRoot = new object();
        internal static string DecodeBoundingText(int Key, int Start, int Length)
        {
            lock (syncRoot)
            {
                var key = (Key ^ 2021188649);
                if (cache != null
                    && cache.ContainsKey(key))
                    return cache[key];
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                byte[] data;
                // The using block disposes the resource stream once its bytes are copied into
                // data.
                using (var stream = assembly.GetManifestResourceStream("595b08e112e04d4a94125bde169a937a"))
                {
                    data = new byte[stream.Length];
                    stream.Read(data, 0, System.Convert.ToInt32(stream.Length));
                }
                var start = Start;
                var token = assembly.GetName().GetPublicKeyToken();
                if (token != null && token.Length == 8)
                {
                    var low = BitConverter.ToInt32(token, 0);
                    var high = BitConverter.ToInt32(token, 4);
                    start ^= low ^ high;
                }
                else start ^= 490102160;
                var length = (Length ^ 1215560154);
                var buffer = new byte[length];
                var index = 0;
                for (var i = start; i < start + length; i++)
                    buffer[index++] = data[i];
                var mask = new byte[length];
                var random = new Random(key);
                random.NextBytes(mask);
                for (var j = 0; j < length; j++)
                    buffer[j] ^= mask[j];
                var text = System.Text.Encoding.Unicode.GetString(buffer);
                if (cache == null)
                    cache = new Dictionary<int, string>();
                cache.Add(key, text);
                return text;
            }
        }
    }
    /// <summary>
    /// Follows the shared pattern over its own resource, lock and cache.
    /// </summary>
    static class RayStringLoader
    {
        static Dictionary<int, string> cache;
        static readonly object syncRoot = new object();
        internal static string DecodeRayText(int Key, int Start, int Length)
        {
            lock (syncRoot)
            {
                var key = (Key ^ 1159955595);
                if (cache != null
                    && cache.ContainsKey(key))
                    return cache[key];
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                byte[] data;
                using (var stream = assembly.GetManifestResourceStream("956c1a971801476f881b2bb890bb85ac"))
                {
                    data = new byte[stream.Length];
                    stream.Read(data, 0, System.Convert.ToInt32(stream.Length));
                }
                var start = Start;
                var token = assembly.GetName().GetPublicKeyToken();
                if (token != null && token.Length == 8)
                {
                    var low = BitConverter.ToInt32(token, 0);
                    var high = BitConverter.ToInt32(token, 4);
                    start ^= low ^ high;
                }
                else start ^= 1785716910;
                var length = (Length ^ 668225537);
                var buffer = new byte[length];
                var index = 0;
                for (var i = start; i < start + length; i++)
                    buffer[index++] = data[i];
                var mask = new byte[length];
                var random = new Random(key);
                // The mask has exactly length bytes, one per copied byte.
                random.NextBytes(mask);
                for (var j = 0; j < length; j++)
                    buffer[j] ^= mask[j];
                var text = System.Text.Encoding.Unicode.GetString(buffer);
                if (cache == null)
                    cache = new Dictionary<int, string>();
                cache.Add(key, text);
                return text;
            }
        }
    }
    /// <summary>
    /// Its fields are declared in the opposite order from the earlier classes; static field order
    /// has no effect on how the method behaves.
    /// </summary>
    static class MathStringLoader
    {
        static readonly object syncRoot = new object();
        static Dictionary<int, string> cache;
        internal static string DecodeMathText(int Key, int Start, int Length)
        {
            lock (syncRoot)
            {
                var key = (Key ^ 1784779658);
                if (cache != null
                    && cache.ContainsKey(key))
                    return cache[key];
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                byte[] data;
                using (var stream = assembly.GetManifestResourceStream("5232bec7647a447180cde5065bce9c38"))
                {
                    data = new byte[stream.Length];
                    stream.Read(data, 0, System.Convert.ToInt32(stream.Length));
                }
                var start = Start;
                var token = assembly.GetName().GetPublicKeyToken();
                if (token != null && token.Length == 8)
                {
                    var low = BitConverter.ToInt32(token, 0);
                    var high = BitConverter.ToInt32(token, 4);
                    start ^= low ^ high;
                }
                else start ^= 1823817908;
                var length = (Length ^ 1340356863);
                var buffer = new byte[length];
                var index = 0;
                for (var i = start; i < start + length; i++)
                    buffer[index++] = data[i];
                var mask = new byte[length];
                var random = new Random(key);
                random.NextBytes(mask);
                for (var j = 0; j < length; j++)
                    buffer[j] ^= mask[j];
                var text = System.Text.Encoding.Unicode.GetString(buffer);
                if (cache == null)
                    cache = new Dictionary<int, string>();
                cache.Add(key, text);
                return text;
            }
        }
    }
    /// <summary>
    /// Follows the shared pattern; the lock is held across the resource read, so a slow read here
    /// blocks other callers of this class only.
    /// </summary>
    static class QuaternionStringLoader
    {
        static readonly object syncRoot = new object();
        static Dictionary<int, string> cache;
        internal static string DecodeQuaternionText(int Key, int Start, int Length)
        {
            lock (syncRoot)
            {
                var key = (Key ^ 1127930454);
                if (cache != null
                    && cache.ContainsKey(key))
                    return cache[key];
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                byte[] data;
                using (var stream = assembly.GetManifestResourceStream("cf57a0a7a5414287bcc299b5d14835ba"))
                {
                    data = new byte[stream.Length];
                    stream.Read(data, 0, System.Convert.ToInt32(stream.Length));
                }
                var start = Start;
                var token = assembly.GetName().GetPublicKeyToken();
                if (token != null && token.Length == 8)
                {
                    var low = BitConverter.ToInt32(token, 0);
                    var high = BitConverter.ToInt32(token, 4);
                    start ^= low ^ high;
                }
                else start ^= 1967492976;
                var length = (Length ^ 949925652);
                var buffer = new byte[length];
                var index = 0;
                for (var i = start; i < start + length; i++)
                    buffer[index++] = data[i];
                var mask = new byte[length];
                var random = new Random(key);
                random.NextBytes(mask);
                for (var j = 0; j < length; j++)
                    buffer[j] ^= mask[j];
                var text = System.Text.Encoding.Unicode.GetString(buffer);
                if (cache == null)
                    cache = new Dictionary<int, string>();
                cache.Add(key, text);
                return text;
            }
        }
    }
    /// <summary>
    /// Follows the shared pattern over its own resource and constants, with a cache that grows by
    /// one entry for each distinct key decoded.
    /// </summary>
    static class MatrixStringLoader
    {
        static readonly object syncRoot = new object();
        static Dictionary<int, string> cache;
        internal static string DecodeMatrixText(int Key, int Start, int Length)
        {
            lock (syncRoot)
            {
                var key = (Key ^ 1593015782);
                if (cache != null
                    && cache.ContainsKey(key))
                    return cache[key];
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                byte[] data;
                using (var stream = assembly.GetManifestResourceStream("9ece82060c32407494871931b63c1259"))
                {
                    data = new byte[stream.Length];
                    stream.Read(data, 0, System.Convert.ToInt32(stream.Length));
                }
                var start = Start;
                var token = assembly.GetName().GetPublicKeyToken();
                if (token != null && token.Length == 8)
                {
                    var low = BitConverter.ToInt32(token, 0);
                    var high = BitConverter.ToInt32(token, 4);
                    start ^= low ^ high;
                }
                else start ^= 2115266150;
                var length = (Length ^ 1577052087);
                var buffer = new byte[length];
                var index = 0;
                for (var i = start; i < start + length; i++)
                    buffer[index++] = data[i];
                var mask = new byte[length];
                var random = new Random(key);
                random.NextBytes(mask);
                for (var j = 0; j < length; j++)
                    buffer[j] ^= mask[j];
                var text = System.Text.Encoding.Unicode.GetString(buffer);
                if (cache == null)
                    cache = new Dictionary<int, string>();
                // Entries are never removed, so every decoded string stays in memory for the life
                // of the process.
                cache.Add(key, text);
                return text;
            }
        }
    }
    /// <summary>
    /// The last of the loaders; it decodes from its own resource with its own constants, the same
    /// way as the rest.
    /// </summary>
    static class PlaneStringLoader
    {
        static Dictionary<int, string> cache;
        static readonly object syncRoot = new object();
        internal static string DecodePlaneText(int Key, int Start, int Length)
        {
            lock (syncRoot)
            {
                var key = (Key ^ 114929625);
                if (cache != null
                    && cache.ContainsKey(key))
                    return cache[key];
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                byte[] data;
                using (var stream = assembly.GetManifestResourceStream("8d845e853096481aae85437220f9ee6a"))
                {
                    data = new byte[stream.Length];
                    stream.Read(data, 0, System.Convert.ToInt32(stream.Length));
                }
                var start = Start;
                var token = assembly.GetName().GetPublicKeyToken();
                if (token != null && token.Length == 8)
                {
                    var low = BitConverter.ToInt32(token, 0);
                    var high = BitConverter.ToInt32(token, 4);
                    start ^= low ^ high;
                }
                else start ^= 442045974;
                var length = (Length ^ 586148837);
                var buffer = new byte[length];
                var index = 0;
                for (var i = start; i < start + length; i++)
                    buffer[index++] = data[i];
                var mask = new byte[length];
                var random = new Random(key);
                random.NextBytes(mask);
                for (var j = 0; j < length; j++)
                    buffer[j] ^= mask[j];
                var text = System.Text.Encoding.Unicode.GetString(buffer);
                if (cache == null)
                    cache = new Dictionary<int, string>();
                // Each successful miss adds one entry, so repeated calls for this key return the
                // cached string without touching the resource again.
                cache.Add(key, text);
                return text;
            }
        }
    }
}

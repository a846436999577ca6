using System;

namespace VRage.Serialization
{
    [Flags]
    public enum MyObjectFlags
    {
        None = 0,
        Nullable = 1 << 0,
        Dynamic = 1 << 1,
        DynamicDefault = 1 << 2,
        DefaultZero = 1 << 3,
        NoSerialize = 1 << 4,
    }

    /// <summary>
    /// How the binary serializer writes a member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class SerializeAttribute : Attribute
    {
        public MyObjectFlags Flags;

        public SerializeAttribute(MyObjectFlags flags = MyObjectFlags.None)
        {
            Flags = flags;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class NullableAttribute : SerializeAttribute
    {
        public NullableAttribute()
            : base(MyObjectFlags.Nullable)
        {
        }
    }

    /// <summary>
    /// The member holds derived types; with defaultTypeCommon the declared type is written without a type name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class DynamicAttribute : SerializeAttribute
    {
        public DynamicAttribute(bool defaultTypeCommon = false)
            : base(defaultTypeCommon ? MyObjectFlags.Dynamic | MyObjectFlags.DynamicDefault : MyObjectFlags.Dynamic)
        {
        }
    }

    /// <summary>
    /// The items of the collection member hold derived types.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class DynamicItemAttribute : SerializeAttribute
    {
        public DynamicItemAttribute(bool defaultTypeCommon = false)
            : base(defaultTypeCommon ? MyObjectFlags.Dynamic | MyObjectFlags.DynamicDefault : MyObjectFlags.Dynamic)
        {
        }
    }
}

namespace VRage.Serialization.Xml
{
    /// <summary>
    /// Marks the object builders that are read and written as XML.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class MyXmlSerializableAttribute : Attribute
    {
    }

    /// <summary>
    /// Names an element whose content is a builder derived from T; the element carries its type as xsi:type.
    /// MyObjectBuilderSerializer reads and writes such members as T with the derived builder types.
    /// </summary>
    public class MyAbstractXmlSerializer<T>
    {
        public T Data;
    }
}

namespace VRage.Network
{
    public interface IActivator
    {
        object CreateInstance();
    }

    public interface IActivator<T>
    {
        T CreateInstance();
    }
}

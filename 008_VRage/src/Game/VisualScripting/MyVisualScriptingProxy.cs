using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using VRageMath;

namespace VRage.Game.VisualScripting
{
    /// <summary>
    /// What visual scripts may use: the [VisualScriptingMember] methods and the [VisualScriptingEvent]
    /// fields of the registered logic providers, found again from the signatures scripts store.
    /// A type's signature is its full name; a method's is "Declaring.Type.Name(ParamSignature,...)".
    /// </summary>
    public static class MyVisualScriptingProxy
    {
        private static readonly Dictionary<string, MethodInfo> m_methods = new Dictionary<string, MethodInfo>();
        private static readonly Dictionary<string, FieldInfo> m_events = new Dictionary<string, FieldInfo>();
        private static readonly Dictionary<string, Type> m_types = new Dictionary<string, Type>();

        /// <summary>
        /// The types a script variable or parameter can have.
        /// </summary>
        public static readonly List<Type> SupportedTypes = new List<Type> { typeof(int), typeof(float), typeof(string), typeof(bool), typeof(long), typeof(Vector3D) };

        public static void Init()
        {
            m_methods.Clear();
            m_events.Clear();
            m_types.Clear();
        }

        public static void RegisterLogicProvider(Type type)
        {
            foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                if (method.GetCustomAttribute<VisualScriptingMember>() != null)
                    m_methods[Signature(method)] = method;
            foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                if (field.FieldType.GetCustomAttribute<VisualScriptingEvent>() != null)
                    m_events[field.Name] = field;
        }

        public static List<MethodInfo> GetMethods()
        {
            return m_methods.Values.ToList();
        }

        public static List<FieldInfo> GetEvents()
        {
            return m_events.Values.ToList();
        }

        /// <summary>
        /// The registered methods declared on the type or extending it.
        /// </summary>
        public static List<MethodInfo> GetWhitelistedMethods(Type type)
        {
            return m_methods.Values.Where(m => m.DeclaringType == type || m.IsDefined(typeof(ExtensionAttribute), false) && m.GetParameters()[0].ParameterType.IsAssignableFrom(type)).ToList();
        }

        public static FieldInfo GetField(string name)
        {
            FieldInfo field;
            return name != null && m_events.TryGetValue(name, out field) ? field : null;
        }

        public static MethodInfo GetMethod(string signature)
        {
            MethodInfo method;
            return signature != null && m_methods.TryGetValue(signature, out method) ? method : null;
        }

        public static MethodInfo GetMethod(Type type, string signature)
        {
            return type.GetMethods().FirstOrDefault(m => Signature(m) == signature);
        }

        /// <summary>
        /// Finds the registered method of the same name on the declaring type (extending extOfType
        /// for an extension method) when the stored signature no longer matches, and updates it.
        /// </summary>
        public static void TryToRecoverMethodInfo(ref string signature, Type declaringType, Type extOfType, ref MethodInfo info)
        {
            if (signature == null || signature.IndexOf('(') < 0)
                return;
            string name = signature.Remove(signature.IndexOf('('));
            name = name.Substring(name.LastIndexOf('.') + 1);
            var method = m_methods.Values.FirstOrDefault(m => m.Name == name && m.DeclaringType == declaringType
                && (extOfType == null || m.GetParameters().Length > 0 && m.GetParameters()[0].ParameterType == extOfType));
            if (method == null)
                return;
            info = method;
            signature = Signature(method);
        }

        public static bool IsSequenceDependent(MethodInfo method)
        {
            var attribute = method.GetCustomAttribute<VisualScriptingMember>();
            return attribute != null && attribute.Sequential;
        }

        public static string MethodGroup(MethodInfo method)
        {
            return method.GetCustomAttribute<VisualScriptingMiscData>()?.Group;
        }

        public static string Signature(Type type)
        {
            return type.FullName;
        }

        public static string Signature(MethodInfo method)
        {
            return method.DeclaringType.FullName + "." + method.Name + "(" + string.Join(",", method.GetParameters().Select(p => Signature(p.ParameterType))) + ")";
        }

        /// <summary>
        /// Finds a type from its signature in the loaded assemblies; a bare name is looked up among
        /// the supported types.
        /// </summary>
        public static Type GetType(string signature)
        {
            if (string.IsNullOrEmpty(signature))
                return null;
            Type type;
            if (m_types.TryGetValue(signature, out type))
                return type;
            type = Type.GetType(signature) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(signature)).FirstOrDefault(t => t != null)
                ?? SupportedTypes.FirstOrDefault(t => t.Name == signature);
            if (type != null)
                m_types[signature] = type;
            return type;
        }

        /// <summary>
        /// The name a script author reads: C# keywords for the basic types, generic arguments in angle
        /// brackets, by-reference types as their element type.
        /// </summary>
        public static string ReadableName(Type type)
        {
            if (type == null)
                return "null";
            if (type.IsByRef)
                return ReadableName(type.GetElementType());
            if (type.IsGenericType)
                return type.Name.Remove(type.Name.IndexOf('`')) + "<" + string.Join(", ", type.GetGenericArguments().Select(ReadableName)) + ">";
            switch (type.IsEnum ? TypeCode.Object : Type.GetTypeCode(type))
            {
                case TypeCode.Int32: return "int";
                case TypeCode.Int64: return "long";
                case TypeCode.Single: return "float";
                case TypeCode.Double: return "double";
                case TypeCode.Boolean: return "bool";
                case TypeCode.String: return "string";
            }
            return type == typeof(void) ? "void" : type.Name;
        }
    }
}

// Stand-in for the game's visual script builder (C# code from a script's nodes), written from this
// project's callers. Build gives one class per script, implementing the script's interface: its
// variables are fields, each entry node (interface method, event, input) a method, and the sequence
// links from there calls of the resolved logic-provider methods (with setters, branches, calls of
// other scripts and returns). Other nodes in a sequence are reported as not supported.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using VRage.Game.ObjectBuilders.VisualScripting;
using VRage.ObjectBuilders;

namespace VRage.Game.VisualScripting.ScriptBuilder
{
    public class MyVisualScriptBuilder
    {
        private const string NAMESPACE = "VisualScripting.CustomScripts";

        private MyObjectBuilder_VisualScript m_script;
        private Dictionary<int, MyObjectBuilder_ScriptNode> m_nodes;
        private StringBuilder m_code;

        public string ScriptFilePath { get; set; }
        public string Syntax { get; private set; }
        public string ErrorMessage { get; private set; }

        public bool Load()
        {
            MyObjectBuilder_VSFiles files;
            m_script = MyObjectBuilderSerializer.DeserializeXML(ScriptFilePath, out files) ? files.LevelScript ?? files.VisualScript : null;
            ErrorMessage = m_script == null ? "Unable to load the script file: " + ScriptFilePath : null;
            return m_script != null;
        }

        public bool Build()
        {
            Syntax = null;
            try
            {
                m_nodes = m_script.Nodes.ToDictionary(node => node.ID);
                m_code = new StringBuilder();
                var @interface = string.IsNullOrEmpty(m_script.Interface) ? null : MyVisualScriptingProxy.GetType(m_script.Interface);
                if (!string.IsNullOrEmpty(m_script.Interface) && @interface == null)
                    throw new Exception("unknown interface " + m_script.Interface);
                m_code.Append("namespace ").AppendLine(NAMESPACE).AppendLine("{");
                m_code.Append("    public class ").Append(m_script.Name).AppendLine(@interface == null ? "" : " : " + TypeName(@interface)).AppendLine("    {");

                foreach (var variable in m_script.Nodes.OfType<MyObjectBuilder_VariableScriptNode>())
                {
                    var type = VariableType(variable.VariableName);
                    string value = type == typeof(VRageMath.Vector3D) ? Vector(variable.Vector) : Literal(variable.VariableValue, type);
                    m_code.Append("        public ").Append(TypeName(type)).Append(' ').Append(variable.VariableName).Append(" = ").Append(value).AppendLine(";");
                }

                var implemented = new HashSet<string>();
                foreach (var node in m_script.Nodes)
                {
                    if (node is MyObjectBuilder_InterfaceMethodNode method && @interface != null)
                    {
                        implemented.Add(method.MethodName);
                        Method(@interface.GetMethod(method.MethodName), method.SequenceOutputIDs.ToArray());
                    }
                    else if (node is MyObjectBuilder_EventScriptNode @event)
                    {
                        var field = MyVisualScriptingProxy.GetField(@event.Name) ?? throw new Exception("unknown event " + @event.Name);
                        Method(field.FieldType.GetMethod("Invoke"), new[] { @event.SequenceOutputID }, @event.Name);
                    }
                    else if (node is MyObjectBuilder_InputScriptNode input)
                    {
                        var parameters = input.OutputNames.Select((name, i) => TypeName(MyVisualScriptingProxy.GetType(input.OuputTypes[i])) + " " + name);
                        m_code.Append("        public void Run(").Append(string.Join(", ", parameters)).AppendLine(")").AppendLine("        {");
                        Sequence(input.SequenceOutputID, "            ");
                        m_code.AppendLine("        }");
                    }
                }
                // Interface methods no entry node stands for (Complete, for one) do nothing.
                if (@interface != null)
                    foreach (var method in @interface.GetMethods().Where(method => !implemented.Contains(method.Name)))
                        Method(method, new int[0]);

                m_code.AppendLine("    }").AppendLine("}");
                Syntax = m_code.ToString();
                ErrorMessage = null;
                return true;
            }
            catch (Exception e)
            {
                ErrorMessage = "Script " + m_script.Name + ": " + e.Message;
                return false;
            }
        }

        private void Method(MethodInfo method, int[] sequence, string name = null)
        {
            var parameters = method.GetParameters().Select(p => TypeName(p.ParameterType) + " " + p.Name);
            m_code.Append("        public ").Append(TypeName(method.ReturnType)).Append(' ').Append(name ?? method.Name)
                .Append('(').Append(string.Join(", ", parameters)).AppendLine(")").AppendLine("        {");
            foreach (var id in sequence)
                Sequence(id, "            ");
            if (method.ReturnType != typeof(void))
                m_code.AppendLine("            return default(" + TypeName(method.ReturnType) + ");");
            m_code.AppendLine("        }");
        }

        /// <summary>
        /// The statements of the node the sequence link goes to, and of the nodes after it.
        /// </summary>
        private void Sequence(int id, string indent)
        {
            if (id == -1)
                return;
            var node = m_nodes[id];
            switch (node)
            {
                case MyObjectBuilder_FunctionScriptNode function:
                    var method = FunctionMethod(function);
                    m_code.Append(indent).Append(method.ReturnType == typeof(void) ? "" : "var " + Local(function.ID, "Return") + " = ").Append(Call(function, method)).AppendLine(";");
                    Sequence(function.SequenceOutputID, indent);
                    break;
                case MyObjectBuilder_SequenceScriptNode sequence:
                    sequence.SequenceOutputs.ForEach(output => Sequence(output, indent));
                    break;
                case MyObjectBuilder_VariableSetterScriptNode setter:
                    var type = VariableType(setter.VariableName);
                    string value = setter.ValueInputID.NodeID != -1 ? Value(setter.ValueInputID, type) : Literal(setter.VariableValue, type);
                    m_code.Append(indent).Append(setter.VariableName).Append(" = ").Append(value).AppendLine(";");
                    Sequence(setter.SequenceOutputID, indent);
                    break;
                case MyObjectBuilder_BranchingScriptNode branch:
                    m_code.Append(indent).Append("if (").Append(Value(branch.InputID, typeof(bool))).AppendLine(")").Append(indent).AppendLine("{");
                    Sequence(branch.SequenceTrueOutputID, indent + "    ");
                    m_code.Append(indent).AppendLine("}").Append(indent).AppendLine("else").Append(indent).AppendLine("{");
                    Sequence(branch.SequnceFalseOutputID, indent + "    ");
                    m_code.Append(indent).AppendLine("}");
                    break;
                case MyObjectBuilder_ScriptScriptNode script:
                    var arguments = script.Inputs.Select(input => input.Input.NodeID != -1 ? Value(input.Input, MyVisualScriptingProxy.GetType(input.Type)) : "default(" + TypeName(MyVisualScriptingProxy.GetType(input.Type)) + ")");
                    m_code.Append(indent).Append("new ").Append(script.Name).Append("().Run(").Append(string.Join(", ", arguments)).AppendLine(");");
                    Sequence(script.SequenceOutput, indent);
                    break;
                case MyObjectBuilder_OutputScriptNode _:
                    m_code.Append(indent).AppendLine("return;");
                    break;
                // Loop and switch nodes end up here and fail the whole build, though the game's
                // builder writes them as for and switch statements.
                default:
                    throw new Exception("node " + id + " (" + node.GetType().Name + ") is not supported by the script builder.");
            }
        }

        private static MethodInfo FunctionMethod(MyObjectBuilder_FunctionScriptNode function)
        {
            return MyVisualScriptingProxy.GetMethod(function.Type) ?? throw new Exception("node " + function.ID + " calls an unknown method " + function.Type);
        }

        /// <summary>
        /// The call with its arguments as named arguments: a linked value, else the value typed in
        /// (text may be empty), else (an optional parameter) none, else the type's default. Out
        /// parameters are locals.
        /// </summary>
        private string Call(MyObjectBuilder_FunctionScriptNode function, MethodInfo method)
        {
            var arguments = new List<string>();
            var parameters = method.GetParameters();
            for (int i = 0; i < parameters.Length; i++)
            {
                var parameter = parameters[i];
                var link = i == 0 && function.ExtOfType != null ? function.InstanceInputID : function.InputParameterIDs.FirstOrDefault(id => id.OriginName == parameter.Name);
                var typed = function.InputParameterValues.Find(value => value.ParameterName == parameter.Name);
                string argument;
                if (parameter.IsOut)
                    argument = "out var " + Local(function.ID, parameter.Name);
                else if (link.NodeID != -1 && link.VariableName != null)
                    argument = Value(link, parameter.ParameterType);
                else if (typed != null && (!string.IsNullOrEmpty(typed.Value) || parameter.ParameterType == typeof(string)))
                    argument = Literal(typed.Value, parameter.ParameterType);
                else if (parameter.IsOptional)
                    continue;
                else
                    argument = "default(" + TypeName(parameter.ParameterType) + ")";
                arguments.Add(parameter.Name + ": " + argument);
            }
            return TypeName(method.DeclaringType) + "." + method.Name + "(" + string.Join(", ", arguments) + ")";
        }

        /// <summary>
        /// The expression a value link reads.
        /// </summary>
        private string Value(MyVariableIdentifier link, Type type)
        {
            var node = m_nodes[link.NodeID];
            switch (node)
            {
                case MyObjectBuilder_ConstantScriptNode constant:
                    var constantType = MyVisualScriptingProxy.GetType(constant.Type) ?? type;
                    return constantType == typeof(VRageMath.Vector3D) ? Vector(constant.Vector) : Literal(constant.Value, constantType);
                case MyObjectBuilder_VariableScriptNode variable:
                    return variable.VariableName;
                case MyObjectBuilder_GetterScriptNode getter:
                    return getter.BoundVariableName;
                case MyObjectBuilder_InterfaceMethodNode _:
                case MyObjectBuilder_EventScriptNode _:
                case MyObjectBuilder_InputScriptNode _:
                    return link.VariableName;
                case MyObjectBuilder_FunctionScriptNode function:
                    var method = FunctionMethod(function);
                    return MyVisualScriptingProxy.IsSequenceDependent(method) || link.VariableName != "Return" ? Local(function.ID, link.VariableName) : Call(function, method);
                // Arithmetic and comparison nodes end up here and fail the build, though the
                // game's builder writes them as expressions.
                default:
                    throw new Exception("node " + node.ID + " (" + node.GetType().Name + ") gives no value the script builder can use.");
            }
        }

        private Type VariableType(string name)
        {
            var variable = m_script.Nodes.OfType<MyObjectBuilder_VariableScriptNode>().FirstOrDefault(node => node.VariableName == name) ?? throw new Exception("unknown variable " + name);
            return MyVisualScriptingProxy.GetType(variable.VariableType) ?? throw new Exception("variable " + name + " has an unknown type " + variable.VariableType);
        }

        private static string Local(int id, string name)
        {
            return "node" + id + "_" + name;
        }

        private static string Vector(SerializableVector3D vector)
        {
            return string.Format(CultureInfo.InvariantCulture, "new global::VRageMath.Vector3D({0}, {1}, {2})", vector.X, vector.Y, vector.Z);
        }

        /// <summary>
        /// A value as typed into the editor, written as a C# value of the type; text that is no such
        /// value is written as it is, for the compiler to report.
        /// </summary>
        private static string Literal(string value, Type type)
        {
            if (type == typeof(string))
                return "@\"" + (value ?? "").Replace("\"", "\"\"") + "\"";
            if (string.IsNullOrEmpty(value))
                return "default(" + TypeName(type) + ")";
            if (type == typeof(bool))
                return value.ToLowerInvariant();
            if (type.IsEnum || type == typeof(VRageMath.Color))
                return TypeName(type) + "." + value;
            return "(" + TypeName(type) + ")(" + value + ")";
        }

        private static string TypeName(Type type)
        {
            if (type.IsByRef)
                type = type.GetElementType();
            if (type == typeof(void))
                return "void";
            if (type.IsGenericType)
                return "global::" + type.FullName.Remove(type.FullName.IndexOf('`')).Replace('+', '.') + "<" + string.Join(", ", type.GetGenericArguments().Select(TypeName)) + ">";
            return "global::" + type.FullName.Replace('+', '.');
        }
    }
}

/*
 * Registers definition types and builds three things for each one: a handler keyed by its
 * object-builder type, entries in a map from each ancestor type to its registered descendants, and
 * the group type it belongs to. RegisterDescriptor runs these steps for each type. Handler and
 * group lookups fall back to a parent factory. SetParent copies the parent's hierarchy map and
 * handler list. Dependencies come from the base type and from MyDependencyAttribute. Reading
 * DefinitionHandlers calls SortHandlers, which expands recursive dependencies through the
 * hierarchy map and reorders the handlers so each one follows the ones it depends on; it logs and
 * drops any edge that closes a cycle.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Reflection;
using VRage.Components;
using VRage.Factory;
using VRage.Game.Definitions;
using VRage.Logging;
using VRage.Meta;

namespace VRage.Game;

public class MyDefinitionFactory : MyObjectFactory<MyDefinitionTypeAttribute, MyDefinitionBase>
{
    /// <summary>
    /// Narrows the base factory's Get result to this type. The cast fails if that instance is not a
    /// MyDefinitionFactory.
    /// </summary>
    public static new MyDefinitionFactory Get() => (MyDefinitionFactory)MyObjectFactory<MyDefinitionTypeAttribute, MyDefinitionBase>.Get();

    private bool m_postprocessorsSorted = false;

    /// <summary>
    /// Returns all subtypes (derived and the type itself) registered for the given type.
    /// </summary>
    /// <remarks>This function is inherited, all definitions inherit their subtypes.</remarks>
    public HashSet<System.Type> GetSubtypes<T>()
    {
        // MapHierarchy creates entries only for ancestor types, so this returns null when no
        // registered type derives from T. The returned set is the one this factory keeps, not a
        // copy.
        m_childDefinitionMap.TryGetValue(typeof(T), out var res);
        return res;
    }

    public Type GetDefinitionGroup(Type defType)
    {
        // Checks this factory first, then each parent in turn. An unknown type is logged only at
        // the root factory, which falls back to MyDefinitionBase.
        if (m_definitionGroupMap.TryGetValue(defType, out var group))
        {
            return group;
        }
        if (Parent != null)
        {
            return Parent.GetDefinitionGroup(defType);
        }
        MyMetadataSystem.Log.Error("Definition type {0} is not registered, this means the type is either not a definition or missing the definition type attribute.", defType);
        return typeof(MyDefinitionBase);
    }

    private MyDefinitionFactory Parent => (MyDefinitionFactory)base.Parent;

    protected override void RegisterDescriptor(MyDefinitionTypeAttribute descriptor, Type type)
    {
        // A type that does not derive from MyDefinitionBase is logged and left out of every map.
        // Otherwise, base registration runs first, then the handler, the ancestor map and the
        // group entry are added.
        if (!typeof(MyDefinitionBase).IsAssignableFrom(type))
        {
            MyLog.Default.Error("Definition {0} is not valid for it does not inherit from MyDefinitionBase!", type);
            return;
        }
        base.RegisterDescriptor(descriptor, type);
        RegisterDefinitionHandler(descriptor, type);
        MapHierarchy(type);
        RegisterDefinitionGroup(type);
    }

    public override void SetParent(IMyMetadataIndexer indexer)
    {
        base.SetParent(indexer);
        // Each parent set is cloned, so types registered here only extend this factory's sets. The
        // whole map is replaced, so anything MapHierarchy recorded in this factory before the call
        // is discarded.
        m_childDefinitionMap = Parent.m_childDefinitionMap.Select((x) => new MyTuple<Type, HashSet<Type>>(x.Key, new HashSet<Type>(x.Value))).ToDictionary(x => x.Item1, x => x.Item2);
        // Parent handlers join this list so that sorting covers them. m_handlersByOb stays local,
        // and GetHandler reaches the parent through its fallback instead.
        m_handlers.AddRange(Parent.m_handlers);
    }

    private Dictionary<Type, HashSet<Type>> m_childDefinitionMap = new();
    private readonly Dictionary<System.Type, System.Type> m_definitionGroupMap = new();
    private readonly Dictionary<System.Type, MyDefinitionHandler> m_handlersByOb = new();
    private readonly List<MyDefinitionHandler> m_handlers = new();

    /// <summary>
    /// Adds the type to the set of every ancestor up to and including MyDefinitionBase. Each new
    /// set also holds its own key. Example: for C deriving from B, which derives from
    /// MyDefinitionBase, this gives B -&gt; {B, C} and MyDefinitionBase -&gt; {MyDefinitionBase,
    /// C}.
    /// </summary>
    private void MapHierarchy(Type type)
    {
        Type current = type;
        while (current != typeof(MyDefinitionBase))
        {
            current = current.BaseType;
            if (!m_childDefinitionMap.TryGetValue(current, out var anc))
            {
                anc = new();
                m_childDefinitionMap[current] = anc;
                anc.Add(current);
            }
            anc.Add(type);
        }
    }

    private void RegisterDefinitionHandler(MyDefinitionTypeAttribute descriptor, Type annotatedType)
    {
        // The handler type comes from the descriptor and is built through its parameterless
        // constructor. Attribute and DeclaredDependencies are set before Init runs.
        var handler = (MyDefinitionHandler)System.Activator.CreateInstance(descriptor.GetHandler(annotatedType));
        handler.Attribute = descriptor;
        handler.DeclaredDependencies = GetDependencies(annotatedType);
        handler.Init();
        m_handlers.Add(handler);
        // Dictionary.Add throws if another descriptor already registered this object-builder type.
        m_handlersByOb.Add(descriptor.ObjectBuilderType, handler);
    }

    /// <summary>
    /// A scratch list shared by all factories. GetDependencies always leaves it empty on return,
    /// which keeps the Capacity assignments below valid.
    /// </summary>
    private static readonly List<MyDefinitionDependency> m_tmpDeps = new();

    private MyDefinitionDependency[] GetDependencies(Type defType)
    {
        var deps = (MyDependencyAttribute[])System.Attribute.GetCustomAttributes(defType, typeof(MyDependencyAttribute));
        var res = m_tmpDeps;
        // The base type counts as an implicit dependency unless it is MyDefinitionBase or is not a
        // valid definition type. Example: D derives from C and declares a dependency on X, which
        // yields [C, X].
        if (defType.BaseType != typeof(MyDefinitionBase) && IsDependencyValid(defType.BaseType))
        {
            res.Capacity = deps.Length + 1;
            res.Add(new MyDefinitionDependency(defType.BaseType));
        }
        else
        {
            res.Capacity = deps.Length;
        }
        for (int i = 0; i < deps.Length; i++)
        {
            if (IsDependencyValid(deps[i].Dependency))
            {
                res.Add(new MyDefinitionDependency(deps[i]));
            }
            else
            {
                MyLog.Default.Error("Dependency {0} of definition {1} is not a known definition type.", deps[i].Dependency, defType);
            }
        }
        // Returns null rather than an empty array when there are no dependencies. SortHandlers and
        // the cycle log both test for null.
        if (res.Count == 0)
        {
            return null;
        }
        else
        {
            var arr = res.ToArray();
            res.Clear();
            return arr;
        }
    }

    private bool IsDependencyValid(System.Type dep)
    {
        // Accepts a type already registered here, or any MyDefinitionBase subtype that carries
        // MyDefinitionTypeAttribute. A dependency on a type that is registered later therefore
        // still passes.
        if (GetAttribute(dep) != null)
        {
            return true;
        }
        if (!typeof(MyDefinitionBase).IsAssignableFrom(dep))
        {
            return false;
        }
        if (!dep.HasAttribute<MyDefinitionTypeAttribute>())
        {
            return false;
        }
        return true;
    }

    private void RegisterDefinitionGroup(Type type)
    {
        Type current = type;
        // The type itself is checked first, so a type carrying MyDefinitionGroupAttribute is its
        // own group. If no ancestor carries the attribute, the walk stops at MyDefinitionBase, and
        // that becomes the group.
        while (current != typeof(MyDefinitionBase))
        {
            if (current.HasAttribute<MyDefinitionGroupAttribute>())
            {
                break;
            }
            current = current.BaseType;
        }
        if (current == null)
        {
            m_definitionGroupMap[type] = typeof(MyDefinitionBase);
        }
        else
        {
            m_definitionGroupMap[type] = current;
        }
    }

    public MyDefinitionHandler GetHandler(Type obType)
    {
        if (m_handlersByOb.TryGetValue(obType, out var res))
        {
            return res;
        }
        if (Parent != null)
        {
            return Parent.GetHandler(obType);
        }
        // this is not an error, this is a definition the loader does not read, example: MyObjectBuilder_ToolbarItem*, it depends on the game which definitions depend on what, so, we support it with no code changes
        return null;
    }

    public List<MyDefinitionHandler> DefinitionHandlers
    {
        get
        {
            // SortHandlers reorders m_handlers in place, so the returned list is the same
            // instance, now in dependency order.
            if (!m_postprocessorsSorted)
            {
                SortHandlers(m_handlers);
            }
            return m_handlers;
        }
    }

    internal void SortHandlers(List<MyDefinitionHandler> handlers)
    {
        Dictionary<Type, int> handlerMap = new Dictionary<Type, int>();
        // Maps each ProducedType to its handler's index. If two handlers produce the same type,
        // the later index wins.
        for (int i = 0; i < handlers.Count; i++)
        {
            handlerMap[handlers[i].Attribute.ProducedType] = i;
        }

        // expand all recursive dependencies
        HashSet<Type> deps = new HashSet<Type>();
        for (int i = 0; i < handlers.Count; i++)
        {
            var handler = handlers[i];
            var dependencies = handler.DeclaredDependencies;
            if (dependencies != null)
            {
                for (int j = 0; j < dependencies.Length; j++)
                {
                    MyDefinitionDependency curDep = dependencies[j];
                    deps.Add(curDep.Type);
                    // A recursive dependency on B also pulls in every registered type that derives
                    // from B. For example, the map entry B -> {B, C, E} gives B, C and E, in
                    // HashSet order. A handler with no declared dependencies keeps whatever
                    // Dependencies it already had.
                    if (curDep.Recursive && m_childDefinitionMap.TryGetValue(curDep.Type, out var children))
                    {
                        foreach (var child in children)
                        {
                            if (child != curDep.Type)
                            {
                                deps.Add(child);
                            }
                        }
                    }
                }
                handler.Dependencies = deps.ToArray();
                deps.Clear();
            }
        }

        // resolve dependency order for pre and post processors
        var list = handlers;
        // The handlers are copied and the caller's list is cleared, then refilled below in
        // dependency order.
        handlers = new(list);
        list.Clear();
        // Marks mean 0 for unvisited, 1 for emitted and 2 for on the current path. Each stack
        // entry holds a handler index and the dependency index to resume from.
        var marks = new int[handlers.Count];
        List<MyTuple<int, int>> stack = new(10);
        for (int i = 0; i < marks.Length; i++)
        {
            // This is an iterative depth-first walk. Example: with handlers [A depends on B, B
            // with none], A is marked 2 and (A, 1) is pushed. B is emitted, the pop resumes A with
            // next 1, and A is emitted, giving [B, A].
            int root = i; // track the root index
            int next = 0; // track the index of the next unvisited dependency
            if (marks[root] == 1) // check we haven't processed this root already
            {
                continue;
            }
            if (handlers[root].Dependencies == null) // there is no way this is a dependency or has dependencies
            {
                list.Add(handlers[root]);
                marks[root] = 1; // mark the root as processed, we may re-encounter it again later
                continue;
            }
            while (true)
            {
                var cur = handlers[root];
                if (cur.Dependencies == null || next == cur.Dependencies.Length)
                {
                    if (marks[root] != 1) // all dependencies are done, add the handler once
                    {
                        marks[root] = 1;
                        list.Add(cur);
                    }
                }
                else if (marks[root] == 2 && next == 0) // reached a handler that is still being visited
                {
                    MyLog.Default.Error("Circular reference detected for definition postprocessing!");
                    MyLog.Default.Error($"Types involved:");
                    for (int k = 0; k < stack.Count; k++)
                    {
                        var call = handlers[stack[k].Item1];
                        MyLog.Default.Error("  {0} : {1}", call.Attribute.ProducedType.Name, call.Dependencies != null ? string.Join(", ", call.Dependencies.Select(x => x.Name)) : "none");
                    }
                    MyLog.Default.Error($"The dependency will be ignored.");
                }
                else if (marks[root] != 1) // descend into the next dependency, the stack keeps track of the chain
                {
                    marks[root] = 2; // mark as being visited
                    var children = cur.Dependencies;
                    if (children != null && children.Length != 0)
                    {
                        stack.Add(new(root, next + 1));
                        // Each dependency type must be the ProducedType of a handler in this list;
                        // otherwise this lookup throws KeyNotFoundException.
                        root = handlerMap[children[next]];
                        next = 0;
                        continue;
                    }
                }
                if (stack.Count == 0) // no dependencies, exit the loop
                {
                    break;
                }
                // Returns to the handler that depends on root, at the dependency index saved when
                // it descended.
                var prev = stack.Pop(); // revisit the item who depends on root
                root = prev.Item1;
                next = prev.Item2;
            }
        }
    }
}

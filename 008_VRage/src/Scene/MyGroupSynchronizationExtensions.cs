/*
 * Network events that replay group edits on clients, plus a reflection-built dispatch from untyped
 * calls to typed scene operations. Each *Client event resolves its object identifiers in the
 * group's scene and returns without any change if one cannot be resolved. It then calls a delegate
 * obtained from GetMethod; the entity, link, data-link, and merge events wrap that call in
 * BeginGroupOperation and EndGroupOperationAndCheck. GetMethod closes one of the private Template_
 * methods over the runtime group type, the concrete type the factory maps the event's interface
 * type to, and, for data and multi links, the link type read from the group's generic interface.
 * It caches the resulting delegate per operation name and per group/interface pair, using tables
 * that the static constructor fills once.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using VRage.Collections;
using VRage.Game.Entity;
using VRage.Network;
using VRage.Serialization;

namespace VRage.Scene
{
    [StaticEventOwner]
    internal static class MyGroupSynchronizationExtensions
    {
        /// <summary>
        /// Cache key pairing the runtime group type with the interface type sent in the event.
        /// Types are compared by reference, so two group classes using the same interface get
        /// separate cached delegates.
        /// </summary>
        private struct GroupInterfaceKey
        {
            public readonly Type Group;
            public readonly Type Interface;

            public GroupInterfaceKey(MyGroup group, Type iface)
            : this(group.GetType(), iface)
            {
            }

            public GroupInterfaceKey(Type group, Type @interface)
            {
                Group = group;
                Interface = @interface;
            }

            [DefaultComparer]
            public static readonly IEqualityComparer<GroupInterfaceKey>
                Comparer = new GroupInterfaceEqualityComparer();

            private sealed class GroupInterfaceEqualityComparer : IEqualityComparer<GroupInterfaceKey>
            {
                public bool Equals(GroupInterfaceKey x, GroupInterfaceKey y)
                {
                    return x.Group == y.Group
                           && x.Interface == y.Interface;
                }

                /// <summary>
                /// Computes (group hash * 397) ^ interface hash, with a null type contributing 0;
                /// unchecked lets the multiplication wrap instead of throwing on overflow.
                /// </summary>
                public int GetHashCode(GroupInterfaceKey obj)
                {
                    unchecked
                    {
                        return ((obj.Group != null
                                    ? obj.Group.GetHashCode()
                                    : 0) * 397)
                               ^ (obj.Interface != null
                                    ? obj.Interface.GetHashCode()
                                    : 0);
                    }
                }
            }
        }

        /// <summary>
        /// Each name serves both as a cache key and, with the "Template_" prefix, as the name of a
        /// private generic method below; the static constructor joins the two, so both sides must
        /// be renamed together.
        /// </summary>
        private const string AddEntityMethod = "AddEntity";
        private const string RemoveEntityMethod = "RemoveEntity";
        private const string AddLinkMethod = "AddLink";
        private const string RemoveLinkMethod = "RemoveLink";
        private const string AddDataLinkMethod = "AddDataLink";
        private const string AddMultiLinkMethod = "AddMultiLink";
        private const string RemoveMultiLinkMethod = "RemoveMultiLink";
        /// <summary>
        /// Holds the open generic method for each operation name; GetMethod closes it over concrete
        /// types on a cache miss.
        /// </summary>
        private static readonly Dictionary<string, MethodInfo> Methods = new Dictionary<string, MethodInfo>();

        /// <summary>
        /// One delegate cache per operation name. The outer dictionary is written only in the
        /// static constructor; afterwards, only the inner caches grow.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<GroupInterfaceKey, Delegate>> CachedMethods =
            new Dictionary<string, Dictionary<GroupInterfaceKey, Delegate>>();

        static MyGroupSynchronizationExtensions()
        {
            var methods = new[]
                {AddEntityMethod, RemoveEntityMethod, AddLinkMethod, RemoveLinkMethod, AddDataLinkMethod, AddMultiLinkMethod, RemoveMultiLinkMethod};

            foreach (var m in methods)
            {
                MethodInfo method = typeof(MyGroupSynchronizationExtensions)
                    .GetMethod("Template_" + m, BindingFlags.Static | BindingFlags.NonPublic);
                Methods[m] = method;
                CachedMethods[m] = new Dictionary<GroupInterfaceKey, Delegate>(GroupInterfaceKey.Comparer);
            }
        }

        [Event, Reliable, Broadcast, Blocking]
        public static void AddEntityClient(this MyGroup self, TypeId interfaceType,
            [DynamicNullable] IMyObjectIdentifier entityId)
        {
            var scene = self.Scene;
            object entity;
            // An identifier that does not resolve in this scene makes the event a no-op, so group
            // state is left as it was.
            if (!entityId.TryGetObject(scene, out entity))
                return;
            scene.BeginGroupOperation();
            // The interface type sent over the wire, mapped to its concrete type by the factory,
            // selects which typed AddEntity instantiation runs.
            GetAddEntityMethod(self, (Type)interfaceType).Invoke(self, entity);
            scene.EndGroupOperationAndCheck(self);
        }

        [Event, Reliable, Broadcast]
        public static void RemoveEntityClient(this MyGroup self, TypeId interfaceType,
            [DynamicNullable] IMyObjectIdentifier entityId)
        {
            var scene = self.Scene;
            object entity;
            if (!entityId.TryGetObject(scene, out entity))
                return;
            scene.BeginGroupOperation();
            GetRemoveEntityMethod(self, (Type)interfaceType)(self, entity);
            scene.EndGroupOperationAndCheck(self);
        }

        [Event, Reliable, Broadcast]
        public static void AddLinkClient(this MyGroup self, TypeId interfaceType, [DynamicNullable] IMyObjectIdentifier leftId,
            [DynamicNullable] IMyObjectIdentifier rightId)
        {
            var scene = self.Scene;
            object left, right;
            // Both ends must resolve; because || short-circuits, rightId is not looked up when
            // leftId fails.
            if (!leftId.TryGetObject(scene, out left) || !rightId.TryGetObject(scene, out right))
                return;
            scene.BeginGroupOperation();
            GetAddLinkMethod(self, (Type)interfaceType)(self, left, right);
            scene.EndGroupOperationAndCheck(self);
        }

        [Event, Reliable, Broadcast]
        public static void RemoveLinkClient(this MyGroup self, TypeId interfaceType,
            [DynamicNullable] IMyObjectIdentifier leftId, [DynamicNullable] IMyObjectIdentifier rightId)
        {
            var scene = self.Scene;
            object left, right;
            if (!leftId.TryGetObject(scene, out left) || !rightId.TryGetObject(scene, out right))
                return;
            scene.BeginGroupOperation();
            GetRemoveLinkMethod(self, (Type)interfaceType)(self, left, right);
            scene.EndGroupOperationAndCheck(self);
        }

        [Event, Reliable, Broadcast]
        public static void AddDataLinkClient(this MyGroup self, TypeId interfaceType,
            [DynamicNullable] IMyObjectIdentifier leftId, [DynamicNullable] IMyObjectIdentifier rightId,
            [DynamicNullable] object link)
        {
            var scene = self.Scene;
            object left, right;
            if (!leftId.TryGetObject(scene, out left) || !rightId.TryGetObject(scene, out right))
                return;
            scene.BeginGroupOperation();
            // The link arrives as object and is cast to the group's link type inside
            // Template_AddDataLink, so a value of another type throws InvalidCastException there.
            GetAddDataLinkMethod(self, (Type)interfaceType)(self, left, right, link);
            scene.EndGroupOperationAndCheck(self);
        }

        [Event, Reliable, Broadcast]
        public static void AddMultiLinkClient(this MyGroup self, TypeId interfaceType,
            [DynamicNullable] IMyObjectIdentifier leftId, [DynamicNullable] IMyObjectIdentifier rightId,
            [DynamicNullable] object link)
        {
            object left, right;
            if (!leftId.TryGetObject(self.Scene, out left) || !rightId.TryGetObject(self.Scene, out right))
                return;
            GetAddMultiLinkMethod(self, (Type)interfaceType)(self, left, right, link);
        }

        [Event, Reliable, Broadcast]
        public static void RemoveMultiLinkClient(this MyGroup self, TypeId interfaceType,
            [DynamicNullable] IMyObjectIdentifier leftId, [DynamicNullable] IMyObjectIdentifier rightId,
            [DynamicNullable] object link)
        {
            object left, right;
            if (!leftId.TryGetObject(self.Scene, out left) || !rightId.TryGetObject(self.Scene, out right))
                return;
            GetRemoveMultiLinkMethod(self, (Type)interfaceType)(self, left, right, link);
        }

        [Event, Reliable, Broadcast, Blocking]
        public static void MergeClient(this MyGroup self, GroupId mergeFromId)
        {
            var scene = self.Scene;
            scene.BeginGroupOperation();
            MyGroup mergeFrom;
            // If mergeFromId names no known group, the operation is still opened and closed, but
            // nothing is merged.
            if (scene.TryGetGroup(mergeFromId, out mergeFrom))
                scene.MergeGroupsInternal(self, mergeFrom);
            scene.EndGroupOperationAndCheck(self);
        }

        public static Action<MyGroup, object> GetAddEntityMethod(MyGroup group, Type interfaceType)
        {
            return GetMethod<Action<MyGroup, object>>(group, interfaceType, AddEntityMethod);
        }

        public static Action<MyGroup, object> GetRemoveEntityMethod(MyGroup group, Type interfaceType)
        {
            return GetMethod<Action<MyGroup, object>>(group, interfaceType, RemoveEntityMethod);
        }

        public static Action<MyGroup, object, object> GetAddLinkMethod(MyGroup group, Type interfaceType)
        {
            return GetMethod<Action<MyGroup, object, object>>(group, interfaceType, AddLinkMethod);
        }

        public static Action<MyGroup, object, object> GetRemoveLinkMethod(MyGroup group, Type interfaceType)
        {
            return GetMethod<Action<MyGroup, object, object>>(group, interfaceType, RemoveLinkMethod);
        }

        public static Action<MyGroup, object, object, object> GetAddDataLinkMethod(MyGroup group, Type interfaceType)
        {
            // GenericTypeArguments[1] is TLink in IMyGroup<TObject, TLink>; for a group
            // implementing IMyGroup<MyEntity, float>, linkType is float. This lookup runs on every
            // call, before the cache is checked.
            var linkType = group.GetType().GetGenericInterfaceImplementation(typeof(IMyGroup<,>)).GenericTypeArguments[1];
            return GetMethod<Action<MyGroup, object, object, object>>(group, interfaceType, AddDataLinkMethod, linkType);
        }

        public static Action<MyGroup, object, object, object> GetAddMultiLinkMethod(MyGroup group, Type interfaceType)
        {
            // Same as the data-link case, but TLink is read from IMyGroupMultiLink<TObject,
            // TLink>; the removal getter below does the same.
            var linkType = group.GetType().GetGenericInterfaceImplementation(typeof(IMyGroupMultiLink<,>)).GenericTypeArguments[1];
            return GetMethod<Action<MyGroup, object, object, object>>(group, interfaceType, AddMultiLinkMethod, linkType);
        }

        public static Action<MyGroup, object, object, object> GetRemoveMultiLinkMethod(MyGroup group, Type interfaceType)
        {
            var linkType = group.GetType().GetGenericInterfaceImplementation(typeof(IMyGroupMultiLink<,>)).GenericTypeArguments[1];
            return GetMethod<Action<MyGroup, object, object, object>>(group, interfaceType, RemoveMultiLinkMethod, linkType);
        }

        /// <summary>
        /// The cache key is built from the group's runtime type and the interface type. linkType is
        /// not part of the key because it follows from the group type. On a hit, the stored
        /// delegate is returned; on a miss, the template is closed, bound, and stored.
        /// </summary>
        private static TDelegate GetMethod<TDelegate>(MyGroup group, Type interfaceType, string name, Type linkType = null) where TDelegate : class
        {
            var cache = CachedMethods[name];
            var concreteType = MyGroupFactory.GetObjectType(interfaceType);
            var key = new GroupInterfaceKey(group, interfaceType);
            Delegate method;
            if (!cache.TryGetValue(key, out method))
            {
                MethodInfo specializedMethod;
                if (linkType == null)
                {
                    // For group G and an interface mapped to concrete type C, Template_AddEntity
                    // becomes Template_AddEntity<G, C>. MakeGenericMethod throws ArgumentException
                    // if G or C violates the template's where constraints.
                    specializedMethod = Methods[name].MakeGenericMethod(group.GetType(), concreteType);
                }
                else
                {
                    specializedMethod = Methods[name].MakeGenericMethod(group.GetType(), concreteType, linkType);
                }
                // Binds the static method without a target, so TDelegate's parameters must match
                // the template's (MyGroup, object, ...) signature exactly.
                method = Delegate.CreateDelegate(typeof(TDelegate), specializedMethod);
                cache[key] = method;
            }
            // Each name's cache only ever receives delegates of the type that name's getter asks
            // for, so this cast yields the stored delegate.
            return method as TDelegate;
        }

        /// <summary>
        /// The templates cast their untyped arguments to the closed generic types; a wrong object
        /// type throws InvalidCastException before the scene is called.
        /// </summary>
        private static void Template_AddEntity<TGroup, TObject>(MyGroup self, object entity)
            where TGroup : MyGroup, IMyGroup<TObject>, new() where TObject : VRage.Core.IMyObject
        {
            self.Scene.GroupAddEntityInternal((TGroup)self, (TObject)entity);
        }

        private static void Template_RemoveEntity<TGroup, TObject>(MyGroup self, object entity)
            where TGroup : MyGroup, IMyGroup<TObject>, new() where TObject : VRage.Core.IMyObject
        {
            self.Scene.GroupRemoveEntityInternal((TGroup)self, (TObject)entity);
        }

        private static void Template_AddLink<TGroup, TObject>(MyGroup self, object left, object right)
            where TGroup : MyGroup, IMyGroup<TObject> where TObject : VRage.Core.IMyObject
        {
            self.Scene.GroupAddLinkInternal((TGroup)self, (TObject)left, (TObject)right);
        }

        private static void Template_RemoveLink<TGroup, TObject>(MyGroup self, object left, object right)
            where TGroup : MyGroup, IMyGroup<TObject> where TObject : VRage.Core.IMyObject
        {
            self.Scene.GroupRemoveLinkInternal((TGroup)self, (TObject)left, (TObject)right);
        }

        private static void Template_AddDataLink<TGroup, TObject, TLink>(MyGroup self, object left, object right, object data)
            where TGroup : MyGroup, IMyGroup<TObject, TLink>, new() where TObject : VRage.Core.IMyObject
        {
            self.Scene.GroupAddDataLinkInternal((TGroup)self, (TObject)left, (TObject)right, (TLink)data);
        }

        /// <summary>
        /// The multi-link templates require TGroup to implement IMyGroupMultiLink&lt;TObject,
        /// TLink&gt;, matching the interface that GetAddMultiLinkMethod reads the link type from.
        /// </summary>
        private static void Template_AddMultiLink<TGroup, TObject, TLink>(MyGroup self, object left, object right, object data)
            where TGroup : MyGroup, IMyGroupMultiLink<TObject, TLink>, new() where TObject : VRage.Core.IMyObject
        {
            self.Scene.GroupAddMultiLinkInternal((TGroup)self, (TObject)left, (TObject)right, (TLink)data);
        }

        private static void Template_RemoveMultiLink<TGroup, TObject, TLink>(MyGroup self, object left, object right, object data)
            where TGroup : MyGroup, IMyGroupMultiLink<TObject, TLink>, new() where TObject : VRage.Core.IMyObject
        {
            self.Scene.GroupRemoveMultiLinkInternal((TGroup)self, (TObject)left, (TObject)right, (TLink)data);
        }
    }
}

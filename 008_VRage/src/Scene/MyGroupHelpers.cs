/*
 * Moves per-edge or per-entity data between dictionaries when groups merge or split, and converts
 * multi-link group data to and from object builders. Each Merge and Split overload walks the keys
 * that a group or plain sequence supplies. For each key found in the source dictionary, it copies
 * the value into the destination and removes it from the source, so a moved entry is held by the
 * destination alone. Merge and Split of the same shape have identical bodies and differ only in
 * which dictionary parameter comes first. The two serialization helpers treat groupData.Edges and
 * groupData.EdgeData as parallel lists: index i of one describes index i of the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VRage.Network;
using VRage.ObjectBuilders.Scene;
using VRage.Serialization;

namespace VRage.Scene
{
    #region Helpers

    public static class MyGroupHelpers
    {
        #region Generic utility functions

        /// <summary>
        /// Moves data for each of mergeFrom's edges from source into destination. Edges absent from
        /// source are skipped, and an entry already in destination for the same edge is
        /// overwritten. With includeSelfEdges, a second pass also builds an Edge(id, id) for every
        /// entity and moves any data stored under that key.
        /// </summary>
        public static void Merge<TValue, TEntity>(IMyGroup<TEntity> mergeFrom, IDictionary<MyGroup.Edge, TValue> destination, IDictionary<MyGroup.Edge, TValue> source, bool includeSelfEdges = false) where TEntity : VRage.Core.IMyObject
        {
            foreach (var edge in mergeFrom.Edges)
            {
                if (source.TryGetValue(edge, out TValue edgeData))
                {
                    destination[edge] = edgeData;
                    // Only keys that mergeFrom supplies are removed, so source keeps data for all
                    // other edges untouched.
                    source.Remove(edge);
                }
            }
            if (includeSelfEdges)
            {
                foreach (var node in mergeFrom.Entities)
                {
                    // An entity whose id is 7 gives Edge(7, 7); it moves only if source has data
                    // under exactly that self edge.
                    var edge = new MyGroup.Edge(mergeFrom.GetEntityId(node), mergeFrom.GetEntityId(node));
                    if (source.TryGetValue(edge, out TValue edgeData))
                    {
                        destination[edge] = edgeData;
                        source.Remove(edge);
                    }
                }
            }
        }

        /// <summary>
        /// Same transfer as the edge overload of Merge with source named first: the keys come from
        /// split's edges, plus self edges when includeSelfEdges is set.
        /// </summary>
        public static void Split<TValue, TEntity>(IMyGroup<TEntity> split, IDictionary<MyGroup.Edge, TValue> source, IDictionary<MyGroup.Edge, TValue> destination, bool includeSelfEdges = false) where TEntity : VRage.Core.IMyObject
        {
            foreach (var edge in split.Edges)
            {
                if (source.TryGetValue(edge, out TValue edgeData))
                {
                    destination[edge] = edgeData;
                    source.Remove(edge);
                }
            }
            if (includeSelfEdges)
            {
                foreach (var node in split.Entities)
                {
                    var edge = new MyGroup.Edge(split.GetEntityId(node), split.GetEntityId(node));
                    if (source.TryGetValue(edge, out TValue edgeData))
                    {
                        destination[edge] = edgeData;
                        source.Remove(edge);
                    }
                }
            }
        }

        /// <summary>
        /// With entities [a, b] and source {a:1, c:3}, destination gains a:1, source is left as
        /// {c:3}, and b is skipped because source has nothing for it.
        /// </summary>
        public static void Merge<TValue, TEntity>(IEnumerable<TEntity> mergeFrom, IDictionary<TEntity, TValue> destination, IDictionary<TEntity, TValue> source)
        {
            foreach (var entity in mergeFrom)
            {
                if (source.TryGetValue(entity, out TValue entityData))
                {
                    destination[entity] = entityData;
                    source.Remove(entity);
                }
            }
        }

        public static void Split<TValue, TEntity>(IEnumerable<TEntity> split, IDictionary<TEntity, TValue> source, IDictionary<TEntity, TValue> destination)
        {
            foreach (var entity in split)
            {
                if (source.TryGetValue(entity, out TValue entityData))
                {
                    destination[entity] = entityData;
                    source.Remove(entity);
                }
            }
        }

        /// <summary>
        /// Same per-entity move as the sequence overload, with the keys taken from the group's
        /// Entities.
        /// </summary>
        public static void Merge<TValue, TEntity>(IMyGroup<TEntity> mergeFrom, IDictionary<TEntity, TValue> destination, IDictionary<TEntity, TValue> source) where TEntity : VRage.Core.IMyObject
        {
            foreach (var entity in mergeFrom.Entities)
            {
                if (source.TryGetValue(entity, out TValue entityData))
                {
                    destination[entity] = entityData;
                    source.Remove(entity);
                }
            }
        }

        public static void Split<TValue, TEntity>(IMyGroup<TEntity> split, IDictionary<TEntity, TValue> source, IDictionary<TEntity, TValue> destination) where TEntity : VRage.Core.IMyObject
        {
            foreach (var entity in split.Entities)
            {
                if (source.TryGetValue(entity, out TValue entityData))
                {
                    destination[entity] = entityData;
                    source.Remove(entity);
                }
            }
        }

        #endregion

        #region Multilink utility

        /// <summary>
        /// Reads Edges[i] and EdgeData[i] together, so EdgeData must have at least as many entries
        /// as Edges. If either endpoint id does not resolve to an entity in the group's scene, that
        /// edge's stored links are skipped. Otherwise each stored value is converted and added
        /// through AddLink, which also calls the group's plain AddLink for the pair.
        /// </summary>
        public static void DeserializeMultiLinkData<TLink, TSerializedLink>(MyGroupMultiLink<TLink> group, MyObjectBuilder_GroupMultiLink<TSerializedLink> groupData, Func<TSerializedLink, TLink> convert)
        {
            for (var i = 0; i < groupData.Edges.Count; i++)
            {
                var edge = groupData.Edges[i];
                var edgeData = groupData.EdgeData[i];
                if (group.Scene.TryGetEntity((EntityId)edge.Left, out VRage.Game.Entity.MyEntity left) && group.Scene.TryGetEntity((EntityId)edge.Right, out VRage.Game.Entity.MyEntity right))
                {
                    for (var j = 0; j < edgeData.Length; j++)
                    {
                        group.AddLink(left, right, convert(edgeData[j]));
                    }
                }
            }
        }

        /// <summary>
        /// Replaces any existing EdgeData with a new list presized to the edge count, producing
        /// exactly one array per entry in Edges; groupData.Edges must already be filled before this
        /// runs.
        /// </summary>
        public static void SerializeMultiLinkData<TLink, TSerializedLink>(MyGroupMultiLink<TLink> group, MyObjectBuilder_GroupMultiLink<TSerializedLink> groupData, Func<TLink, TSerializedLink> convert)
        {
            groupData.EdgeData = new List<TSerializedLink[]>(groupData.Edges.Count);
            for (var i = 0; i < groupData.Edges.Count; i++)
            {
                var edge = groupData.Edges[i];
                // An edge with a missing entity adds an empty EdgeData entry, so the later
                // entries keep the same index as Edges.
                if (group.Scene.TryGetEntity((EntityId)edge.Left, out VRage.Game.Entity.MyEntity left) && group.Scene.TryGetEntity((EntityId)edge.Right, out VRage.Game.Entity.MyEntity right))
                {
                    // GetLinks returns an empty sequence for a pair with no stored links, which
                    // yields a zero-length array below.
                    var links = group.GetLinks(left, right);
                    TSerializedLink[] serializedLinks;
                    // When the links are an ICollection, such as the HashSet that GetLinks
                    // returns, the array is sized from Count and filled directly; any other
                    // sequence falls back to Select and ToArray.
                    if (links is ICollection<TLink> linkCollection)
                    {
                        serializedLinks = new TSerializedLink[linkCollection.Count];
                        var index = 0;
                        foreach (var link in linkCollection)
                        {
                            serializedLinks[index++] = convert(link);
                        }
                    }
                    else
                    {
                        serializedLinks = links.Select(convert).ToArray();
                    }
                    groupData.EdgeData.Add(serializedLinks);
                }
                else
                {
                    groupData.EdgeData.Add(Array.Empty<TSerializedLink>());
                }
            }
        }

        #endregion
    }
    #endregion
}

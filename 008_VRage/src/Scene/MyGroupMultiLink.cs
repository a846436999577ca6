/*
 * Group base that can hold several distinct link values on one edge between two entities. LinkData
 * maps each edge to a set of values. AddLink registers the edge with the base group and then adds
 * the value. RemoveLink with a value drops it and removes the edge from the base group once its
 * set is empty, while the two-argument RemoveLink removes the edge and all its values together.
 * Serialize and Deserialize extend the base versions through MyGroupHelpers, and merge and split
 * carry link sets along with the edges.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VRage.Collections;
using VRage.Game.Entity;
using VRage.Library.Collections;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Scene;
using VRage.Serialization;
using VRage.Utils;

namespace VRage.Scene
{
    public abstract class MyGroupMultiLink<TLink> : MyGroup, IMyGroupMultiLink<MyEntity, TLink>
    {
        #region Link data

        /// <summary>
        /// Keyed with Edge.Comparer; the comparer given to the constructor decides which link
        /// values count as duplicates on one edge.
        /// </summary>
        protected readonly MyHashSetDictionary<Edge, TLink> LinkData;

        #endregion

        #region Link utility

        protected virtual void OnLinkAdded(MyEntity left, MyEntity right, TLink link) { }

        protected virtual void OnLinkRemoved(MyEntity left, MyEntity right, TLink link) { }

        #endregion

        #region Constructors

        protected MyGroupMultiLink(IEqualityComparer<TLink> linkComparer = null)
        {
            LinkData = new MyHashSetDictionary<Edge, TLink>(Edge.Comparer, linkComparer);
        }

        #endregion

        #region Hierarchy interface

        public override bool AddLink(MyEntity left, MyEntity right)
        {
            // A plain link stores default(TLink) as its value, so it occupies one entry in the
            // edge's set like any other value.
            return AddLink(left, right, default(TLink));
        }

        public override bool RemoveLink(MyEntity left, MyEntity right)
        {
            if (base.RemoveLink(left, right))
            {
                // Link data is cleared only when the base group reports that the edge was actually
                // removed.
                LinkData.Remove(new Edge(left, right));
                return true;
            }
            return false;
        }

        protected virtual void SerializeLinkData(MyObjectBuilder_Group groupData)
        {
            var groupDataCasted = (MyObjectBuilder_GroupMultiLink<TLink>)groupData;
            // The identity conversion writes links unchanged, so groupData must be a
            // MyObjectBuilder_GroupMultiLink<TLink>; overrides can convert links to a different
            // stored type.
            MyGroupHelpers.SerializeMultiLinkData(this, groupDataCasted, x => x);
        }

        protected virtual void DeserializeLinkData(MyObjectBuilder_Group groupData)
        {
            var groupDataCasted = (MyObjectBuilder_GroupMultiLink<TLink>)groupData;
            MyGroupHelpers.DeserializeMultiLinkData(this, groupDataCasted, x => x);
        }

        public override MyObjectBuilder_Group Serialize()
        {
            var data = base.Serialize();
            // The helper reads data.Edges, so this call comes after base.Serialize has produced
            // the builder.
            SerializeLinkData(data);
            return data;
        }

        public override void Deserialize(MyObjectBuilder_Group groupData)
        {
            base.Deserialize(groupData);
            DeserializeLinkData(groupData);
        }

        protected override void OnMerge(MyGroup mergeFrom)
        {
            base.OnMerge(mergeFrom);
            foreach (var entry in ((MyGroupMultiLink<TLink>)mergeFrom).LinkData)
            {
                // Assignment replaces any set this group already holds for the same edge with
                // mergeFrom's set.
                LinkData[entry.Key] = entry.Value;
            }
        }

        protected override void OnSplit(MyGroup split)
        {
            base.OnSplit(split);
            var split2 = (MyGroupMultiLink<TLink>)split;
            foreach (var e in split2.Edges)
            {
                // For each edge that split now owns, the link set is moved from this group to
                // split and removed here.
                split2.LinkData[e] = LinkData[e];
                LinkData.Remove(e);
            }
        }

        public bool AddLink(MyEntity left, MyEntity right, TLink link)
        {
            base.AddLink(left, right);
            // The result of base.AddLink is ignored. The return value only says whether the value
            // was new on this edge, so repeating an existing value returns false and does not call
            // OnLinkAdded.
            if (LinkData.GetOrAdd(new Edge(left, right)).Add(link))
            {
                OnLinkAdded(left, right, link);
                return true;
            }
            return false;
        }

        public bool RemoveLink(MyEntity left, MyEntity right, TLink link)
        {
            var edge = new Edge(left, right);
            if (LinkData.TryGet(edge, out HashSet<TLink> links) && links.Remove(link))
            {
                OnLinkRemoved(left, right, link);
                if (links.Count == 0)
                    base.RemoveLink(left, right); // Completely removes last remaining link.
                return true;
            }
            return false;
        }

        public bool ContainsLink(MyEntity left, MyEntity right, TLink link)
        {
            return LinkData.TryGet(new Edge(left, right), out HashSet<TLink> links) && links.Contains(link);
        }

        public IEnumerable<TLink> GetLinks(MyEntity left, MyEntity right)
        {
            if (LinkData.TryGet(new Edge(left, right), out HashSet<TLink> links))
            {
                // Returns the stored set itself, so it reflects later additions and removals on
                // this edge.
                return links;
            }
            return Enumerable.Empty<TLink>();
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ProtoBuf;
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders
{
    /// <summary>
    /// A node of a state's animation tree, with its position in the editor.
    /// </summary>
    [ProtoContract]
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public abstract class MyObjectBuilder_AnimationTreeNode : MyObjectBuilder_Base
    {
        [ProtoMember(1)]
        public SerializableVector2I? EdPos;

        /// <summary>
        /// The connected child nodes, without empty slots; null when there are none.
        /// </summary>
        public virtual MyObjectBuilder_AnimationTreeNode[] GetChildren()
        {
            return null;
        }

        /// <summary>
        /// Copies the selected nodes of this subtree, each with its selected descendants still
        /// linked; a selected node whose parent is left out goes to orphans. Returns the copy of this
        /// node, or null when it is not selected.
        /// </summary>
        public virtual MyObjectBuilder_AnimationTreeNode DeepCopyWithMask(HashSet<MyObjectBuilder_AnimationTreeNode> selectedNodes, List<MyObjectBuilder_AnimationTreeNode> orphans = null)
        {
            bool selected = selectedNodes.Contains(this);
            var copy = (MyObjectBuilder_AnimationTreeNode)MemberwiseClone();
            copy.CopyChildren(child =>
            {
                var childCopy = child == null ? null : child.DeepCopyWithMask(selectedNodes, orphans);
                if (childCopy == null || selected)
                    return childCopy;
                orphans.Add(childCopy);
                return null;
            });
            return selected ? copy : null;
        }

        /// <summary>
        /// Replaces each child slot of this (memberwise) copy with copy(child).
        /// </summary>
        protected virtual void CopyChildren(Func<MyObjectBuilder_AnimationTreeNode, MyObjectBuilder_AnimationTreeNode> copy)
        {
        }
    }

    /// <summary>
    /// Root of a state's animation tree: its one child, and the nodes not connected to it.
    /// </summary>
    [ProtoContract]
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_AnimationTree : MyObjectBuilder_AnimationTreeNode
    {
        [ProtoMember(1)]
        public MyObjectBuilder_AnimationTreeNode Child;

        [ProtoMember(2)]
        [XmlArrayItem("Node")]
        public MyObjectBuilder_AnimationTreeNode[] Orphans;

        public override MyObjectBuilder_AnimationTreeNode[] GetChildren()
        {
            return Child != null ? new[] { Child } : null;
        }

        /// <summary>
        /// The root is always copied; selected nodes cut from their parents become its orphans.
        /// </summary>
        public override MyObjectBuilder_AnimationTreeNode DeepCopyWithMask(HashSet<MyObjectBuilder_AnimationTreeNode> selectedNodes, List<MyObjectBuilder_AnimationTreeNode> orphans = null)
        {
            var newOrphans = new List<MyObjectBuilder_AnimationTreeNode>();
            var copy = (MyObjectBuilder_AnimationTree)MemberwiseClone();
            copy.Child = Child == null ? null : Child.DeepCopyWithMask(selectedNodes, newOrphans);
            if (Orphans != null)
            {
                foreach (var orphan in Orphans)
                {
                    var orphanCopy = orphan.DeepCopyWithMask(selectedNodes, newOrphans);
                    if (orphanCopy != null)
                        newOrphans.Add(orphanCopy);
                }
            }
            copy.Orphans = newOrphans.Count > 0 ? newOrphans.ToArray() : null;
            return copy;
        }
    }

    /// <summary>
    /// Plays one clip of a model, the model given relative to the content folder.
    /// </summary>
    [ProtoContract]
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_AnimationTreeNodeTrack : MyObjectBuilder_AnimationTreeNode
    {
        [ProtoMember(1)]
        public string PathToModel;

        [ProtoMember(2)]
        public string AnimationName;

        [ProtoMember(3), DefaultValue(true)]
        public bool Loop = true;

        [ProtoMember(4), DefaultValue(1.0)]
        public double Speed = 1;

        [ProtoMember(5)]
        public string SynchronizeWithLayer;
    }

    /// <summary>
    /// A track whose clip an action sets at run time; DefaultAnimation plays until then.
    /// </summary>
    [ProtoContract]
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_AnimationTreeNodeDynamicTrack : MyObjectBuilder_AnimationTreeNodeTrack
    {
        [ProtoMember(1)]
        public string DefaultAnimation;
    }

    /// <summary>
    /// A child slot tagged with the parameter value at which it plays.
    /// </summary>
    [ProtoContract]
    public struct MyParameterAnimTreeNodeMapping
    {
        [ProtoMember(1), XmlAttribute]
        public float Param;

        [ProtoMember(2)]
        public MyObjectBuilder_AnimationTreeNode Node;
    }

    /// <summary>
    /// Blends the two children whose parameter values enclose the current value of the parameter.
    /// </summary>
    [ProtoContract]
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_AnimationTreeNodeMix1D : MyObjectBuilder_AnimationTreeNode
    {
        [ProtoMember(1)]
        public string ParameterName;

        [ProtoMember(2)]
        [XmlArrayItem("Child")]
        public MyParameterAnimTreeNodeMapping[] Children;

        [ProtoMember(3), DefaultValue(false)]
        public bool Circular;

        [ProtoMember(4), DefaultValue(1.0f)]
        public float Sensitivity = 1;

        [ProtoMember(5)]
        public float? MaxChange;

        public override MyObjectBuilder_AnimationTreeNode[] GetChildren()
        {
            var nodes = Children == null ? null : Children.Where(x => x.Node != null).Select(x => x.Node).ToArray();
            return nodes != null && nodes.Length > 0 ? nodes : null;
        }

        protected override void CopyChildren(Func<MyObjectBuilder_AnimationTreeNode, MyObjectBuilder_AnimationTreeNode> copy)
        {
            if (Children != null)
                Children = Children.Select(x => new MyParameterAnimTreeNodeMapping { Param = x.Param, Node = copy(x.Node) }).ToArray();
        }
    }

    /// <summary>
    /// Adds the animation of AddNode on top of BaseNode's.
    /// </summary>
    [ProtoContract]
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_AnimationTreeNodeAdd : MyObjectBuilder_AnimationTreeNode
    {
        [ProtoMember(1)]
        public MyParameterAnimTreeNodeMapping BaseNode;

        [ProtoMember(2)]
        public MyParameterAnimTreeNodeMapping AddNode;

        public override MyObjectBuilder_AnimationTreeNode[] GetChildren()
        {
            var nodes = new[] { BaseNode.Node, AddNode.Node }.Where(x => x != null).ToArray();
            return nodes.Length > 0 ? nodes : null;
        }

        protected override void CopyChildren(Func<MyObjectBuilder_AnimationTreeNode, MyObjectBuilder_AnimationTreeNode> copy)
        {
            BaseNode.Node = copy(BaseNode.Node);
            AddNode.Node = copy(AddNode.Node);
        }
    }

    /// <summary>
    /// Marks where inverse kinematics sets the bones in the tree; it has no children.
    /// </summary>
    [ProtoContract]
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_AnimationTreeNodeIkTarget : MyObjectBuilder_AnimationTreeNode
    {
    }
}

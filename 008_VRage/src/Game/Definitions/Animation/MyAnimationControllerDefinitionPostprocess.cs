/*
 * After definitions load, this rewrites track model paths in animation controller definitions from
 * non-main packages to package-relative paths, but only when that file exists, recursing through
 * track, 1D mix and additive tree nodes. HandleOverride merges an overriding controller definition
 * into an earlier one, matching state machines and layers by name: matched ones take the
 * overriding contents, unmatched ones are appended, and a disabled override yields null.
 */
using System.Collections.Generic;
using System.IO;
using VRage.Engine;
using VRage.FileSystem;
using VRage.Game.ObjectBuilders;

namespace VRage.Game.Definitions.Animation
{
    internal class MyAnimationControllerDefinitionPostprocess : MyDefinitionHandler
    {
        public override void AfterLoad(MyDefinitionSet @set, List<MyDefinitionBase> definitions)
        {
            foreach (var definition in definitions)
            {
                var controllerDef = definition as MyAnimationControllerDefinition;

                // Main-package definitions keep their paths as written, and the ContentPath check
                // keeps a null base out of Path.Combine.
                if (controllerDef != null && 
                    controllerDef.StateMachines != null && 
                    definition.Package != null && !definition.Package.IsMain && 
                    definition.Package.ContentPath != null)
                {
                    foreach (var stateMachine in controllerDef.StateMachines)
                    {
                        if (stateMachine.Nodes != null)
                        {
                            foreach (var smNode in stateMachine.Nodes)
                            {
                                if (smNode.AnimationTree != null && smNode.AnimationTree.Child != null)
                                {
                                    ResolveMwmPaths(definition.Package, smNode.AnimationTree.Child);
                                }
                            }
                        }
                    }
                }
            }
        }

        void ResolveMwmPaths(IApplicationPackage modContext, MyObjectBuilder_AnimationTreeNode objBuilderNode)
        {
            // Each of the three type tests acts only when the node is that builder type, so any
            // other node type ends the descent.
            var animNode = objBuilderNode as MyObjectBuilder_AnimationTreeNodeTrack;

            if (animNode != null && animNode.PathToModel != null)
            {
                // For example, ContentPath "Mods/Pack" and "Models/Walk.mwm" give
                // "Mods/Pack/Models/Walk.mwm". The path is swapped only when that file exists, and
                // a rooted PathToModel comes back from Path.Combine unchanged.
                string modelPath = Path.Combine(modContext.ContentPath, animNode.PathToModel);

                if (MyFileSystem.FileExists(modelPath))
                    animNode.PathToModel = modelPath;
            }

            var mix1DNode = objBuilderNode as MyObjectBuilder_AnimationTreeNodeMix1D;

            if (mix1DNode != null && mix1DNode.Children != null)
            {
                foreach (var child in mix1DNode.Children)
                {
                    if (child.Node != null)
                        ResolveMwmPaths(modContext, child.Node);
                }
            }

            var addNode = objBuilderNode as MyObjectBuilder_AnimationTreeNodeAdd;

            if (addNode != null)
            {
                if (addNode.BaseNode.Node != null)
                    ResolveMwmPaths(modContext, addNode.BaseNode.Node);

                if (addNode.AddNode.Node != null) 
                    ResolveMwmPaths(modContext, addNode.AddNode.Node);
            }
        }

        public override MyObjectBuilder_DefinitionBase HandleOverride(MyObjectBuilder_DefinitionBase left, MyObjectBuilder_DefinitionBase right)
        {
			if (!right.Enabled)
                return null;

			// Working on a clone keeps the builder passed as left from being edited in place,
			// while right's state machines and layers are added to it by reference.
			var leftDef  = (MyObjectBuilder_AnimationControllerDefinition)left.Clone();
            var rightDef = (MyObjectBuilder_AnimationControllerDefinition)right;

            foreach (var rightSm in rightDef.StateMachines)
            {
                bool overriden = false;

                foreach (var leftSm in leftDef.StateMachines)
                {
                    // A name match replaces nodes and transitions wholesale, and the break means
                    // only the first left state machine with that name changes.
                    if (rightSm.Name == leftSm.Name)
                    {
                        leftSm.Nodes = rightSm.Nodes;
                        leftSm.Transitions = rightSm.Transitions;

                        overriden = true;
                        break;
                    }
                }

                if (!overriden)
                    leftDef.StateMachines.Add(rightSm);
            }

            foreach (var rightLayer in rightDef.Layers)
            {
                bool overriden = false;

                // With no break here, every left layer with the name takes right's settings. For
                // example, left Body, Head and right Head, Legs give Body, Head (overwritten),
                // Legs (appended).
                foreach (var leftLayer in leftDef.Layers)
                {
                    if (rightLayer.Name == leftLayer.Name)
                    {
                        leftLayer.Name = rightLayer.Name;
                        leftLayer.BoneMask = rightLayer.BoneMask;
                        leftLayer.InitialSMNode = rightLayer.InitialSMNode;
                        leftLayer.StateMachine = rightLayer.StateMachine;
                        leftLayer.Mode = rightLayer.Mode;

                        overriden = true;
                    }
                }

                if (!overriden)
                    leftDef.Layers.Add(rightLayer);
            }

            return leftDef;
        }
    }
}

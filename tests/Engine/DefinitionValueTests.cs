/*
 * Checks the value conversions of definition types: time text to and from TimeSpan, tag and
 * item-stack names, and voxel submersion limits.
 */
using System;
using VRage.Game;
using VRage.ObjectBuilders.Definitions;
using VRage.ObjectBuilders.Definitions.Grid;
using VRage.ObjectBuilders.Definitions.Inventory;
using Xunit;

namespace VRage.Tests.Engine
{
    public class DefinitionValueTests
    {
        [Fact]
        public void TimeDefinitionConvertsToAndFromItsText()
        {
            var time = new TimeDefinition { Hours = 1.5f };
            // 1.5 hours gives 90 minutes.
            Assert.Equal(TimeSpan.FromMinutes(90), (TimeSpan)time);
            // Text that does not parse leaves the time as it was, which reads back as 01:30:00.
            time.Value = "not a time";
            Assert.Equal("01:30:00", time.Value);
            // In days.hours:minutes:seconds form this is 2 days, 3 h, 4 min and 5 s.
            time.Value = "2.03:04:05";
            Assert.Equal(new TimeSpan(2, 3, 4, 5), (TimeSpan)time);
        }

        [Fact]
        public void TagsAndStacksNameTheirDefinitions()
        {
            var tag = new DefinitionTagId { Type = "VoxelMiningDefinition", Subtype = "Drill" };
            Assert.Equal("VoxelMiningDefinition/Drill", tag.ToString());
            // The implicit conversion maps the short type name to the MyObjectBuilder_ type.
            MyDefinitionId id = tag;
            Assert.Equal(typeof(MyObjectBuilder_VoxelMiningDefinition), (Type)id.TypeId);
            Assert.Equal("Drill", id.SubtypeName);
            // Once Tag is set, the text is the tag alone.
            tag.Tag = "Metal";
            Assert.Equal("Metal", tag.ToString());

            var stack = new ItemStackDefinition { Type = "VoxelMiningDefinition", Subtype = "Drill", Amount = 2 };
            // Unlike the tag, the stack's text uses the full builder type name and starts with the
            // amount.
            Assert.Equal("2x MyObjectBuilder_VoxelMiningDefinition/Drill", stack.ToString());
            stack.Tag = "Metal";
            Assert.Equal("Metal", stack.ToString());
            Assert.True(stack.IsValid());
        }

        [Fact]
        public void VoxelSubmersionOrdersItsLimits()
        {
            // The limits are given larger first, yet MinAllowed still comes out as 0.
            var submersion = new BlockVoxelSubmersion(1, 0, false, false, false);
            Assert.Equal(0, submersion.MinAllowed);
            Assert.True(submersion.IsValid);
            Assert.True(submersion.BothInsideOutside);
        }
    }
}

/*
 * Checks MyObjectBuilderSerializer and MyObjectBuilderType. Definitions written to an XML file,
 * plain or compressed, load back intact. Foreign XML, non-XML text and a missing file make loading
 * return false without throwing. Builder type names parse with or without their prefix, and a
 * builder round-trips through protobuf. CreateDefinitions builds the one voxel-mining definition
 * that the file test writes and then checks field by field.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using VRage.Game;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions;
using Xunit;

namespace VRage.Tests.Engine
{
    public class ObjectBuilderSerializerTests
    {
        /// <summary>
        /// Builds one Drill mining definition with a single Stone entry of volume 32 that yields 5
        /// Stone ore.
        /// </summary>
        private static MyObjectBuilder_Definitions CreateDefinitions()
        {
            var mining = new MyObjectBuilder_VoxelMiningDefinition
            {
                Id = new SerializableDefinitionId(typeof(MyObjectBuilder_VoxelMiningDefinition), "Drill"),
            };
            var entry = new MyObjectBuilder_VoxelMiningDefinition.MiningDef { VoxelMaterial = "Stone", Volume = 32 };
            entry.MinedItems.Add(new MyObjectBuilder_VoxelMiningDefinition.MinedItem { Type = "Ore", Subtype = "Stone", Amount = 5 });
            mining.Entries.Add(entry);
            var definitions = new MyObjectBuilder_Definitions();
            definitions.Definitions.Add(mining);
            return definitions;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DefinitionsSurviveAnXmlFileRoundTrip(bool compress)
        {
            // GetTempFileName creates an empty file, and the finally block deletes it whether or
            // not an assertion fails.
            var path = Path.GetTempFileName();
            try
            {
                // Both calls report success through their bool result.
                Assert.True(MyObjectBuilderSerializer.SerializeXML(path, compress, CreateDefinitions()));
                Assert.True(MyObjectBuilderSerializer.DeserializeXML(path, out MyObjectBuilder_Definitions loaded));

                var mining = Assert.IsType<MyObjectBuilder_VoxelMiningDefinition>(loaded.Definitions.Single());
                // The type id prints as the full builder type name.
                Assert.Equal("MyObjectBuilder_VoxelMiningDefinition", mining.Id.TypeId.ToString());
                Assert.Equal("Drill", mining.Id.SubtypeName);
                var entry = mining.Entries.Single();
                Assert.Equal(32, entry.Volume);
                Assert.Equal(5, entry.MinedItems.Single().Amount);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ForeignTextIsRefusedWithoutThrowing()
        {
            // This is well-formed XML with a foreign root element.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes("<Something><Else /></Something>")))
                Assert.False(MyObjectBuilderSerializer.DeserializeXML(stream, out MyObjectBuilder_Definitions _));
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes("not xml at all")))
                Assert.False(MyObjectBuilderSerializer.DeserializeXML(stream, out MyObjectBuilder_Definitions _));
            // A file of this name is expected to be absent from the temp folder.
            Assert.False(MyObjectBuilderSerializer.DeserializeXML(Path.Combine(Path.GetTempPath(), "missing.sbc"), out MyObjectBuilder_Definitions _));
        }

        [Fact]
        public void TypeNamesParseBackToTheirBuilderTypes()
        {
            Assert.Equal(typeof(MyObjectBuilder_Definitions), (Type)MyObjectBuilderType.Parse("Definitions"));
            // The short name and the full MyObjectBuilder_ name parse to the same type.
            Assert.Equal(typeof(MyObjectBuilder_Definitions), (Type)MyObjectBuilderType.Parse("MyObjectBuilder_Definitions"));
            // TryParse reports an unknown name through its result.
            Assert.False(MyObjectBuilderType.TryParse("NoSuchBuilder", out _));
        }

        [Fact]
        public void ObjectBuilderSurvivesAProtobufRoundTrip()
        {
            var builder = new MyObjectBuilder_BotSafeDistanceSteering { ForwardDistance = 3, HeightOffset = 1 };
            using (var stream = new MemoryStream())
            {
                ProtoBuf.Serializer.Serialize(stream, builder);
                // The stream is rewound so the read starts at what was just written.
                stream.Position = 0;
                var copy = ProtoBuf.Serializer.Deserialize<MyObjectBuilder_BotSafeDistanceSteering>(stream);
                Assert.Equal(3, copy.ForwardDistance);
                Assert.Equal(1, copy.HeightOffset);
                // LateralDistance is never set, yet the copy holds 0.85.
                Assert.Equal(0.85f, copy.LateralDistance);
            }
        }
    }
}

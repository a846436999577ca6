/*
 * Holds a particle effect's settings in runtime form and converts them to and from the serialized
 * object builder in both directions. Init copies the scalar settings and turns each builder
 * emitter and light into a ParticleEmitter or ParticleLight through implicit operators, and
 * GetObjectBuilder runs the reverse operators. Those operators rely on AnimatedProperty and
 * Animated2DProperty. These store keyframes in dictionaries keyed by time and rebuild the
 * builder's keyframe lists, turning material names into MyTransparentMaterial objects on the way
 * in and back into Id strings on the way out. After a definition set loads, the nested Handler
 * closes MyParticlesLibrary and then registers every loaded effect in it.
 */
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRage.Definitions.Render;
using VRageMath;
using VRageRender;
using System.Collections.Generic;
using VRage.Components;
using VRage.Utils;

namespace VRage.Definitions.Effects
{
    /// <summary>
    /// Binds this definition to its object builder type and to the nested Handler. It also declares
    /// a recursive dependency on transparent material definitions, because the emitter conversions
    /// look those materials up by name through MyTransparentMaterials.
    /// </summary>
    [MyDefinitionType(typeof(MyObjectBuilder_ParticleEffectDefinition), typeof(Handler))]
    [MyDependency(typeof(MyTransparentMaterialDefinition), Recursive = true)]
    public class MyParticleEffectDefinition : MyDefinitionBase
    {
        public bool Loop;
        /// <summary>
        /// The 10.0f initializer only holds until Init runs, because Init always overwrites Length
        /// with the builder's value.
        /// </summary>
        public float Length = 10.0f;
        /// <summary>
        /// DurationMin and DurationMax are the two ends of the builder's Duration range. They are
        /// kept here as separate floats, and GetObjectBuilder recombines them into one
        /// SerializableRange.
        /// </summary>
        public float DurationMin;
        public float DurationMax;

        /// <summary>
        /// Init creates this list only when the builder has at least one emitter, so the list is
        /// never created empty. GetObjectBuilder treats null and empty alike and then does not
        /// assign the builder's list at all.
        /// </summary>
        public List<ParticleEmitter> Emitters;
        /// <summary>
        /// Follows the same rule as Emitters: it is created only for a non-empty builder list, and
        /// when null or empty it is not written back.
        /// </summary>
        public List<ParticleLight> Lights;

        /// <summary>
        /// Expects builder to be a MyObjectBuilder_ParticleEffectDefinition, since the result of
        /// the as-cast is read straight away. base.Init runs first so the shared definition fields
        /// are set before the effect-specific ones.
        /// </summary>
        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var _builder = builder as MyObjectBuilder_ParticleEffectDefinition;
            Loop = _builder.Loop;
            Length = _builder.Length;
            // Splits the builder's single Duration range into two floats; a Duration with Min 2
            // and Max 5 gives DurationMin 2 and DurationMax 5.
            DurationMin = _builder.Duration.Min;
            DurationMax = _builder.Duration.Max;
            // With no emitters, or a null list, Emitters keeps its current value, which is null on
            // a fresh definition, rather than becoming an empty list.
            if (_builder.Emitters != null && _builder.Emitters.Count > 0)
            {
                // The list is sized to the builder's count up front because exactly one runtime
                // emitter is added per builder entry.
                Emitters = new List<ParticleEmitter>(_builder.Emitters.Count);
                foreach (MyObjectBuilder_ParticleEffectDefinition.ParticleEmitterDef emitter in _builder.Emitters)
                {
                    // Adding a ParticleEmitterDef to a List<ParticleEmitter> invokes
                    // ParticleEmitter's implicit operator. Each emitter is therefore a new object
                    // whose keyframe dictionaries are built here and whose material names are
                    // resolved at this point.
                    Emitters.Add(emitter);
                }
            }
            if (_builder.Lights != null && _builder.Lights.Count > 0)
            {
                Lights = new List<ParticleLight>(_builder.Lights.Count);
                foreach (MyObjectBuilder_ParticleEffectDefinition.ParticleLightDef light in _builder.Lights)
                {
                    // Lights take the same path through ParticleLight's implicit operator, one new
                    // runtime light per builder entry.
                    Lights.Add(light);
                }
            }
        }

        /// <summary>
        /// Starts from the base builder so the common definition fields are already filled, then
        /// writes the effect fields back. It relies on base.GetObjectBuilder returning a
        /// MyObjectBuilder_ParticleEffectDefinition, since the cast result is used directly.
        /// </summary>
        public override MyObjectBuilder_DefinitionBase GetObjectBuilder()
        {
            var _builder = base.GetObjectBuilder() as MyObjectBuilder_ParticleEffectDefinition;
            _builder.Loop = Loop;
            // Rebuilds the single range from the two floats Init split it into, so DurationMin 2
            // and DurationMax 5 come back as SerializableRange(2, 5).
            _builder.Duration = new SerializableRange(DurationMin, DurationMax);
            _builder.Length = Length;
            // Only a non-empty list is written. When Emitters is null or empty, the builder's
            // Emitters keeps whatever base.GetObjectBuilder gave it.
            if (Emitters != null && Emitters.Count > 0)
            {
                _builder.Emitters = new List<MyObjectBuilder_ParticleEffectDefinition.ParticleEmitterDef>(Emitters.Count);
                foreach (ParticleEmitter emitter in Emitters)
                {
                    // Each add goes through ParticleEmitter's implicit operator to
                    // ParticleEmitterDef. That operator produces new keyframe lists and writes
                    // materials back as name strings.
                    _builder.Emitters.Add(emitter);
                }
            }
            if (Lights != null && Lights.Count > 0)
            {
                _builder.Lights = new List<MyObjectBuilder_ParticleEffectDefinition.ParticleLightDef>(Lights.Count);
                foreach (ParticleLight light in Lights)
                {
                    // Lights are written back the same way, through ParticleLight's implicit
                    // operator to ParticleLightDef.
                    _builder.Lights.Add(light);
                }
            }
            return _builder;
        }

        /// <summary>
        /// Runtime copy of one emitter's settings. Single values are copied as they are.
        /// AnimatedProperty fields hold one keyframe curve keyed by time, while Animated2DProperty
        /// fields hold a whole curve for each outer time key. Materials are held as
        /// MyTransparentMaterial objects, whereas the builder holds them as names.
        /// </summary>
        public class ParticleEmitter
        {
            public bool Enabled;
            public string Name;
            public MyParticleGenerationType Generation;
            public MyParticleEmitterType Type;

            /// <summary>
            /// Assigning from the builder's float curve goes through AnimatedProperty's generic
            /// implicit operator, because the builder and runtime element types are the same here.
            /// </summary>
            public AnimatedProperty<float> Birth;
            public float BirthVar;
            public AnimatedProperty<float> BirthPerFrame;
            public AnimatedProperty<float> Life;
            public float LifeVar;
            /// <summary>
            /// The builder stores this curve as SerializableVector3, so the operators convert it
            /// with FromSerializableVector3 and ToSerializableVector3 rather than the generic
            /// operator.
            /// </summary>
            public AnimatedProperty<Vector3> Velocity;
            public MyVelocityDirEnum VelocityDir;
            public AnimatedProperty<float> VelocityVar;
            public AnimatedProperty<Vector3> Angle;
            public Vector3 AngleVar;
            public Animated2DProperty<Vector3> RotationSpeed;
            public Vector3 RotationSpeedVar;
            public Animated2DProperty<float> Radius;
            public AnimatedProperty<float> RadiusVar;
            public float RadiusBySpeed;
            /// <summary>
            /// Held as Vector4 while the builder holds Color; the operators convert it through
            /// Animated2DProperty's FromColor and ToColor.
            /// </summary>
            public Animated2DProperty<Vector4> Color;
            public AnimatedProperty<float> ColorVar;
            public AnimatedProperty<float> ColorIntensity;
            /// <summary>
            /// Each outer key maps to a curve of resolved materials. The builder side stores the
            /// same structure with material name strings.
            /// </summary>
            public Animated2DProperty<MyTransparentMaterial> Material;
            public MyParticleTypeEnum ParticleType;
            public AnimatedProperty<float> Thickness;
            public bool BlendTextures;
            public bool EnableCustomRadius;
            public bool EnableCustomBirth;
            public int OnDie;
            public int OnLife;
            public AnimatedProperty<float> LODBirth;
            public AnimatedProperty<float> LODRadius;
            public AnimatedProperty<float> MotionInheritance;
            public bool UseLayerSorting;
            public int SortLayer;
            public bool AlphaAnisotropic;
            public float Gravity;
            public Animated2DProperty<Vector3> PivotRotation;
            public Animated2DProperty<Vector3> Acceleration;
            public float AccelerationVar;
            public Animated2DProperty<float> AlphaCutout;
            public float SoftParticleDistanceScale;
            public Animated2DProperty<Vector3> Pivot;
            public Vector3 PivotVar;
            public Vector3 PivorRotationVar;
            public MyRotationReference RotationReference;
            public Vector3 ArraySize;
            public Animated2DProperty<int> ArrayIndex;
            public int ArrayOffset;
            public int ArrayModulo;
            public MyAccelerationReference AccelerationReference;

            public AnimatedProperty<Vector3> Offset;
            public AnimatedProperty<Vector3> Rotation;
            public Vector3 AxisScale;
            public AnimatedProperty<float> Size;
            public float RadiusMin;
            public float RadiusMax;
            public bool DirToCamera;
            public AnimatedProperty<float> LimitAngle;

            /// <summary>
            /// Each GPU_ field is copied one to one between this class and the builder's emitter
            /// def. Apart from GPU_Material, these fields go through plain assignment or through
            /// the generic AnimatedProperty and Animated2DProperty implicit operators.
            /// </summary>
            public Animated2DProperty<float> GPU_ColorIntensity;
            public float GPU_HueVar;
            public float GPU_Bounciness;
            public float GPU_RotationVelocityCollisionMultiplier;
            public float GPU_DistanceScalingFactor;
            public int GPU_CollisionCountToKill;
            public AnimatedProperty<Vector3> GPU_EmitterSize;
            public AnimatedProperty<float> GPU_EmitterSizeMin;
            public Vector3 GPU_Offset;
            public Vector3 GPU_Direction;
            public AnimatedProperty<float> GPU_Velocity;
            public AnimatedProperty<float> GPU_VelocityVar;
            public AnimatedProperty<float> GPU_DirectionInnerCone;
            public AnimatedProperty<float> GPU_DirectionConeVar;
            public Vector3 GPU_Acceleration;
            public Animated2DProperty<float> GPU_AccelerationFactor;
            public float GPU_RotationVelocity;
            public float GPU_RotationVelocityVar;
            public bool GPU_RotationEnabled;
            public Animated2DProperty<float> GPU_Radius;
            public float GPU_RadiusVar;
            public float GPU_Life;
            public float GPU_LifeVar;
            public float GPU_StreakMultiplier;
            public float GPU_AnimationFrameTime;
            public AnimatedProperty<float> GPU_ParticlesPerFrame;
            public AnimatedProperty<float> GPU_ParticlesPerSecond;
            /// <summary>
            /// A single resolved material rather than a curve. It is looked up from its name on the
            /// way in and written back as its Id string on the way out.
            /// </summary>
            public MyTransparentMaterial GPU_Material;
            public float GPU_OITWeightFactor;
            public float GPU_TargetCoverage;
            public bool GPU_Streaks;
            public bool GPU_Collide;
            public bool GPU_UseEmissivityChannel;
            public bool GPU_UseAlphaAnisotropy;
            public bool GPU_SleepState;
            public bool GPU_Light;
            public bool GPU_VolumetricLight;
            public Animated2DProperty<float> GPU_Thickness;
            public float GPU_CameraBias;
            public Animated2DProperty<float> GPU_Emissivity;
            public float GPU_ShadowAlphaMultiplier;
            public float GPU_AmbientFactor;

            /// <summary>
            /// Builds a new emitter from its serialized form. Fields whose types already match use
            /// direct assignment or the generic implicit operators. Vector3 keyframes, colors and
            /// materials need the explicit From helpers, because the generic operator would produce
            /// a curve of SerializableVector3, Color or string instead of the runtime element type.
            /// </summary>
            public static implicit operator ParticleEmitter(MyObjectBuilder_ParticleEffectDefinition.ParticleEmitterDef emitter)
            {
                // Every field set in this initializer needs a matching entry in the reverse
                // operator below; otherwise its value is lost on a load and save round trip.
                return new ParticleEmitter()
                {
                    Enabled             = emitter.Enabled,
                    Name                = emitter.Name,
                    Generation          = emitter.Generation,
                    Type                = emitter.Type,
                    Birth               = emitter.Birth,
                    BirthVar            = emitter.BirthVar,
                    BirthPerFrame       = emitter.BirthPerFrame,
                    Life                = emitter.Life,
                    LifeVar             = emitter.LifeVar,
                    Velocity            = AnimatedProperty<Vector3>.FromSerializableVector3(emitter.Velocity),
                    VelocityDir         = emitter.VelocityDir,
                    VelocityVar         = emitter.VelocityVar,
                    Angle               = AnimatedProperty<Vector3>.FromSerializableVector3(emitter.Angle),
                    AngleVar            = emitter.AngleVar,
                    RotationSpeed       = Animated2DProperty<Vector3>.FromSerializableVector3(emitter.RotationSpeed),
                    RotationSpeedVar    = emitter.RotationSpeedVar,
                    Radius              = emitter.Radius,
                    RadiusVar           = emitter.RadiusVar,
                    RadiusBySpeed       = emitter.RadiusBySpeed,
                    Color               = Animated2DProperty<Vector4>.FromColor(emitter.Color),
                    ColorVar            = emitter.ColorVar,
                    ColorIntensity      = emitter.ColorIntensity,
                    Material            = Animated2DProperty<MyTransparentMaterial>.FromString(emitter.Material),
                    ParticleType        = emitter.ParticleType,
                    Thickness           = emitter.Thickness,
                    BlendTextures       = emitter.BlendTextures,
                    EnableCustomRadius  = emitter.EnableCustomRadius,
                    EnableCustomBirth   = emitter.EnableCustomBirth,
                    OnDie               = emitter.OnDie,
                    OnLife              = emitter.OnLife,
                    LODBirth            = emitter.LODBirth,
                    LODRadius           = emitter.LODRadius,
                    MotionInheritance   = emitter.MotionInheritance,
                    UseLayerSorting     = emitter.UseLayerSorting,
                    SortLayer           = emitter.SortLayer,
                    AlphaAnisotropic    = emitter.AlphaAnisotropic,
                    Gravity             = emitter.Gravity,
                    PivotRotation       = Animated2DProperty<Vector3>.FromSerializableVector3(emitter.PivotRotation),
                    Acceleration        = Animated2DProperty<Vector3>.FromSerializableVector3(emitter.Acceleration),
                    AccelerationVar     = emitter.AccelerationVar,
                    AlphaCutout         = emitter.AlphaCutout,
                    SoftParticleDistanceScale = emitter.SoftParticleDistanceScale,
                    Pivot               = Animated2DProperty<Vector3>.FromSerializableVector3(emitter.Pivot),
                    PivotVar            = emitter.PivotVar,
                    PivorRotationVar    = emitter.PivorRotationVar,
                    RotationReference   = emitter.RotationReference,
                    ArraySize           = emitter.ArraySize,
                    ArrayIndex          = emitter.ArrayIndex,
                    ArrayOffset         = emitter.ArrayOffset,
                    ArrayModulo         = emitter.ArrayModulo,
                    AccelerationReference = emitter.AccelerationReference,
                    Offset              = AnimatedProperty<Vector3>.FromSerializableVector3(emitter.Offset),
                    Rotation            = AnimatedProperty<Vector3>.FromSerializableVector3(emitter.Rotation),
                    AxisScale           = emitter.AxisScale,
                    Size                = emitter.Size,
                    RadiusMin           = emitter.RadiusMin,
                    RadiusMax           = emitter.RadiusMax,
                    DirToCamera         = emitter.DirToCamera,
                    LimitAngle          = emitter.LimitAngle,

                    GPU_ColorIntensity = emitter.GPU_ColorIntensity,
                    GPU_HueVar = emitter.GPU_HueVar,
                    GPU_Bounciness = emitter.GPU_Bounciness,
                    GPU_RotationVelocityCollisionMultiplier = emitter.GPU_RotationVelocityCollisionMultiplier,
                    GPU_DistanceScalingFactor = emitter.GPU_DistanceScalingFactor,
                    GPU_CollisionCountToKill = emitter.GPU_CollisionCountToKill,
                    GPU_EmitterSize = emitter.GPU_EmitterSize,
                    GPU_EmitterSizeMin = emitter.GPU_EmitterSizeMin,
                    GPU_Offset = emitter.GPU_Offset,
                    GPU_Direction = emitter.GPU_Direction,
                    GPU_Velocity = emitter.GPU_Velocity,
                    GPU_VelocityVar = emitter.GPU_VelocityVar,
                    GPU_DirectionInnerCone = emitter.GPU_DirectionInnerCone,
                    GPU_DirectionConeVar = emitter.GPU_DirectionConeVar,
                    GPU_Acceleration = emitter.GPU_Acceleration,
                    GPU_AccelerationFactor = emitter.GPU_AccelerationFactor,
                    GPU_RotationVelocity = emitter.GPU_RotationVelocity,
                    GPU_RotationVelocityVar = emitter.GPU_RotationVelocityVar,
                    GPU_RotationEnabled = emitter.GPU_RotationEnabled,
                    GPU_Radius = emitter.GPU_Radius,
                    GPU_RadiusVar = emitter.GPU_RadiusVar,
                    GPU_Life = emitter.GPU_Life,
                    GPU_LifeVar = emitter.GPU_LifeVar,
                    GPU_StreakMultiplier = emitter.GPU_StreakMultiplier,
                    GPU_AnimationFrameTime = emitter.GPU_AnimationFrameTime,
                    GPU_ParticlesPerFrame = emitter.GPU_ParticlesPerFrame,
                    GPU_ParticlesPerSecond = emitter.GPU_ParticlesPerSecond,
                    GPU_Material = MyTransparentMaterials.GetMaterial(MyStringId.GetOrCompute(emitter.GPU_Material)),
                    GPU_OITWeightFactor = emitter.GPU_OITWeightFactor,
                    GPU_TargetCoverage = emitter.GPU_TargetCoverage,
                    GPU_Streaks = emitter.GPU_Streaks,
                    GPU_Collide = emitter.GPU_Collide,
                    GPU_UseEmissivityChannel = emitter.GPU_UseEmissivityChannel,
                    GPU_UseAlphaAnisotropy = emitter.GPU_UseAlphaAnisotropy,
                    GPU_SleepState = emitter.GPU_SleepState,
                    GPU_Light = emitter.GPU_Light,
                    GPU_VolumetricLight = emitter.GPU_VolumetricLight,
                    GPU_Thickness = emitter.GPU_Thickness,
                    GPU_CameraBias = emitter.GPU_CameraBias,
                    GPU_Emissivity = emitter.GPU_Emissivity,
                    GPU_ShadowAlphaMultiplier = emitter.GPU_ShadowAlphaMultiplier,
                    GPU_AmbientFactor = emitter.GPU_AmbientFactor,
                };
            }

            /// <summary>
            /// Reverses the operator above by writing each field into a new ParticleEmitterDef. It
            /// uses the To helpers for Vector3, color and material keyframes so the output holds
            /// the builder's serialized types.
            /// </summary>
            public static implicit operator MyObjectBuilder_ParticleEffectDefinition.ParticleEmitterDef(ParticleEmitter emitter)
            {
                // GPU_Material is written as its Id string. The null-conditional in that entry
                // turns a null material into a null name instead of dereferencing it.
                var emitterDef = new MyObjectBuilder_ParticleEffectDefinition.ParticleEmitterDef()
                {
                    Enabled             = emitter.Enabled,
                    Name                = emitter.Name,
                    Generation          = emitter.Generation,
                    Type                = emitter.Type,
                    Birth               = emitter.Birth,
                    BirthVar            = emitter.BirthVar,
                    BirthPerFrame       = emitter.BirthPerFrame,
                    Life                = emitter.Life,
                    LifeVar             = emitter.LifeVar,
                    Velocity            = AnimatedProperty<Vector3>.ToSerializableVector3(emitter.Velocity),
                    VelocityDir         = emitter.VelocityDir,
                    VelocityVar         = emitter.VelocityVar,
                    Angle               = AnimatedProperty<Vector3>.ToSerializableVector3(emitter.Angle),
                    AngleVar            = emitter.AngleVar,
                    RotationSpeed       = Animated2DProperty<Vector3>.ToSerializableVector3(emitter.RotationSpeed),
                    RotationSpeedVar    = emitter.RotationSpeedVar,
                    Radius              = emitter.Radius,
                    RadiusVar           = emitter.RadiusVar,
                    RadiusBySpeed       = emitter.RadiusBySpeed,
                    Color               = Animated2DProperty<Vector4>.ToColor(emitter.Color),
                    ColorVar            = emitter.ColorVar,
                    ColorIntensity      = emitter.ColorIntensity,
                    Material            = Animated2DProperty<MyTransparentMaterial>.ToString(emitter.Material),
                    ParticleType        = emitter.ParticleType,
                    Thickness           = emitter.Thickness,
                    BlendTextures       = emitter.BlendTextures,
                    EnableCustomRadius  = emitter.EnableCustomRadius,
                    EnableCustomBirth   = emitter.EnableCustomBirth,
                    OnDie               = emitter.OnDie,
                    OnLife              = emitter.OnLife,
                    LODBirth            = emitter.LODBirth,
                    LODRadius           = emitter.LODRadius,
                    MotionInheritance   = emitter.MotionInheritance,
                    UseLayerSorting     = emitter.UseLayerSorting,
                    SortLayer           = emitter.SortLayer,
                    AlphaAnisotropic    = emitter.AlphaAnisotropic,
                    Gravity             = emitter.Gravity,
                    PivotRotation       = Animated2DProperty<Vector3>.ToSerializableVector3(emitter.PivotRotation),
                    Acceleration        = Animated2DProperty<Vector3>.ToSerializableVector3(emitter.Acceleration),
                    AccelerationVar     = emitter.AccelerationVar,
                    AlphaCutout         = emitter.AlphaCutout,
                    SoftParticleDistanceScale = emitter.SoftParticleDistanceScale,
                    Pivot               = Animated2DProperty<Vector3>.ToSerializableVector3(emitter.Pivot),
                    PivotVar            = emitter.PivotVar,
                    PivorRotationVar    = emitter.PivorRotationVar,
                    RotationReference   = emitter.RotationReference,
                    ArraySize           = emitter.ArraySize,
                    ArrayIndex          = emitter.ArrayIndex,
                    ArrayOffset         = emitter.ArrayOffset,
                    ArrayModulo         = emitter.ArrayModulo,
                    AccelerationReference = emitter.AccelerationReference,
                    Offset              = AnimatedProperty<Vector3>.ToSerializableVector3(emitter.Offset),
                    Rotation            = AnimatedProperty<Vector3>.ToSerializableVector3(emitter.Rotation),
                    AxisScale           = emitter.AxisScale,
                    Size                = emitter.Size,
                    RadiusMin           = emitter.RadiusMin,
                    RadiusMax           = emitter.RadiusMax,
                    DirToCamera         = emitter.DirToCamera,
                    LimitAngle          = emitter.LimitAngle,

                    GPU_ColorIntensity = emitter.GPU_ColorIntensity,
                    GPU_HueVar = emitter.GPU_HueVar,
                    GPU_Bounciness = emitter.GPU_Bounciness,
                    GPU_RotationVelocityCollisionMultiplier = emitter.GPU_RotationVelocityCollisionMultiplier,
                    GPU_DistanceScalingFactor = emitter.GPU_DistanceScalingFactor,
                    GPU_CollisionCountToKill = emitter.GPU_CollisionCountToKill,
                    GPU_EmitterSize = emitter.GPU_EmitterSize,
                    GPU_EmitterSizeMin = emitter.GPU_EmitterSizeMin,
                    GPU_Offset = emitter.GPU_Offset,
                    GPU_Direction = emitter.GPU_Direction,
                    GPU_Velocity = emitter.GPU_Velocity,
                    GPU_VelocityVar = emitter.GPU_VelocityVar,
                    GPU_DirectionInnerCone = emitter.GPU_DirectionInnerCone,
                    GPU_DirectionConeVar = emitter.GPU_DirectionConeVar,
                    GPU_Acceleration = emitter.GPU_Acceleration,
                    GPU_AccelerationFactor = emitter.GPU_AccelerationFactor,
                    GPU_RotationVelocity = emitter.GPU_RotationVelocity,
                    GPU_RotationVelocityVar = emitter.GPU_RotationVelocityVar,
                    GPU_RotationEnabled = emitter.GPU_RotationEnabled,
                    GPU_Radius = emitter.GPU_Radius,
                    GPU_RadiusVar = emitter.GPU_RadiusVar,
                    GPU_Life = emitter.GPU_Life,
                    GPU_LifeVar = emitter.GPU_LifeVar,
                    GPU_StreakMultiplier = emitter.GPU_StreakMultiplier,
                    GPU_AnimationFrameTime = emitter.GPU_AnimationFrameTime,
                    GPU_ParticlesPerFrame = emitter.GPU_ParticlesPerFrame,
                    GPU_ParticlesPerSecond = emitter.GPU_ParticlesPerSecond,
                    GPU_Material = emitter.GPU_Material?.Id.String,
                    GPU_OITWeightFactor = emitter.GPU_OITWeightFactor,
                    GPU_TargetCoverage = emitter.GPU_TargetCoverage,
                    GPU_Streaks = emitter.GPU_Streaks,
                    GPU_Collide = emitter.GPU_Collide,
                    GPU_UseEmissivityChannel = emitter.GPU_UseEmissivityChannel,
                    GPU_UseAlphaAnisotropy = emitter.GPU_UseAlphaAnisotropy,
                    GPU_SleepState = emitter.GPU_SleepState,
                    GPU_Light = emitter.GPU_Light,
                    GPU_VolumetricLight = emitter.GPU_VolumetricLight,
                    GPU_Thickness = emitter.GPU_Thickness,
                    GPU_CameraBias = emitter.GPU_CameraBias,
                    GPU_Emissivity = emitter.GPU_Emissivity,
                    GPU_ShadowAlphaMultiplier = emitter.GPU_ShadowAlphaMultiplier,
                    GPU_AmbientFactor = emitter.GPU_AmbientFactor,
                };
                return emitterDef;
            }

            /// <summary>
            /// Returns Name, or the fixed text Emitter when Name is null; an empty Name is returned
            /// as it is.
            /// </summary>
            public override string ToString()
            {
                return Name ?? "Emitter";
            }
        }

        /// <summary>
        /// Runtime copy of one light's settings. Every setting except Enabled and Name is a
        /// keyframed AnimatedProperty.
        /// </summary>
        public class ParticleLight
        {
            public bool Enabled;
            public string Name;
            public AnimatedProperty<Vector3> Position;
            public AnimatedProperty<Vector3> PositionVar;
            public AnimatedProperty<Vector4> Color;
            public AnimatedProperty<float> ColorVar;
            public AnimatedProperty<float> Range;
            public AnimatedProperty<float> RangeVar;
            public AnimatedProperty<float> Intensity;
            public AnimatedProperty<float> IntensityVar;

            /// <summary>
            /// Position and PositionVar go through FromSerializableVector3, and Color through
            /// FromColor, to change the element type. The float curves (ColorVar, Intensity,
            /// IntensityVar, Range and RangeVar) use the generic implicit operator on assignment.
            /// </summary>
            public static implicit operator ParticleLight(MyObjectBuilder_ParticleEffectDefinition.ParticleLightDef light)
            {
                return new ParticleLight()
                {
                    Enabled = light.Enabled,
                    Name = light.Name,
                    Position = AnimatedProperty<Vector3>.FromSerializableVector3(light.Position),
                    PositionVar = AnimatedProperty<Vector3>.FromSerializableVector3(light.PositionVar),
                    Color = AnimatedProperty<Vector4>.FromColor(light.Color),
                    ColorVar = light.ColorVar,
                    Intensity = light.Intensity,
                    IntensityVar = light.IntensityVar,
                    Range = light.Range,
                    RangeVar = light.RangeVar
                };
            }

            /// <summary>
            /// Reverses the operator above: the Vector3 curves go back through
            /// ToSerializableVector3, Color through ToColor, and the float curves through the
            /// generic operator.
            /// </summary>
            public static implicit operator MyObjectBuilder_ParticleEffectDefinition.ParticleLightDef(ParticleLight light)
            {
                return new MyObjectBuilder_ParticleEffectDefinition.ParticleLightDef()
                {
                    Enabled = light.Enabled,
                    Name = light.Name,
                    Position = AnimatedProperty<Vector3>.ToSerializableVector3(light.Position),
                    PositionVar = AnimatedProperty<Vector3>.ToSerializableVector3(light.PositionVar),
                    Color = AnimatedProperty<Vector4>.ToColor(light.Color),
                    ColorVar = light.ColorVar,
                    Intensity = light.Intensity,
                    IntensityVar = light.IntensityVar,
                    Range = light.Range,
                    RangeVar = light.RangeVar
                };
            }

            /// <summary>
            /// Returns Name, or the fixed text Light when Name is null.
            /// </summary>
            public override string ToString()
            {
                return Name ?? "Light";
            }
        }

        /// <summary>
        /// Two-level keyframe container in which Values maps an outer time to a whole
        /// AnimatedProperty, so each outer key carries its own inner curve. Every From method and
        /// the implicit operator build a non-null Values even for empty input. Every To method and
        /// the reverse operator leave the builder's Keys unassigned when there is nothing to write.
        /// </summary>
        public class Animated2DProperty<TProperty>
        {
            /// <summary>
            /// The From methods and the implicit operator always create this dictionary, even for
            /// empty input. The To methods and ToString also accept it being null.
            /// </summary>
            public Dictionary<float, AnimatedProperty<TProperty>> Values;
            public override string ToString()
            {
                // Reports only the number of outer keys, for example Keys: 3, or 0 when Values is
                // null; the inner curves are not counted.
                return string.Format("Keys: {0}", Values != null ? Values.Count : 0);
            }

            /// <summary>
            /// Converts a builder 2D property of SerializableVector3 into Vector3 form. Each
            /// keyframe's inner definition is passed through
            /// AnimatedProperty&lt;Vector3&gt;.FromSerializableVector3. Only definition.Keys is
            /// tested for null or empty.
            /// </summary>
            public static Animated2DProperty<Vector3> FromSerializableVector3(MyObjectBuilder_ParticleEffectDefinition.Animated2DPropertyDef<SerializableVector3> definition)
            {
                var result = new Animated2DProperty<Vector3>();
                result.Values = new Dictionary<float, AnimatedProperty<Vector3>>();
                if (definition.Keys == null || definition.Keys.Count == 0)
                    return result;
                foreach (MyObjectBuilder_ParticleEffectDefinition.Animated2DPropertyDef<SerializableVector3>.Property2DKeyframeEntry<SerializableVector3> value in definition.Keys)
                {
                    // This uses indexer assignment, not Add, so two entries with Time 0.5 do not
                    // throw; the second one replaces the first.
                    result.Values[value.Time] = AnimatedProperty<Vector3>.FromSerializableVector3(value.Value);
                }
                return result;
            }

            /// <summary>
            /// Writes one Property2DKeyframeEntry per outer key and converts each inner curve back
            /// with AnimatedProperty&lt;Vector3&gt;.ToSerializableVector3. Entries follow the
            /// dictionary's enumeration order; nothing here sorts them by Time.
            /// </summary>
            public static MyObjectBuilder_ParticleEffectDefinition.Animated2DPropertyDef<SerializableVector3> ToSerializableVector3(Animated2DProperty<Vector3> definition)
            {
                MyObjectBuilder_ParticleEffectDefinition.Animated2DPropertyDef<SerializableVector3> result = new MyObjectBuilder_ParticleEffectDefinition.Animated2DPropertyDef<SerializableVector3>();
                // A null property, a null Values or an empty Values returns a def whose Keys this
                // method leaves at the def's default.
                if (definition == null || definition.Values == null || definition.Values.Count == 0)
                    return result;
                // Keys is allocated only once there is at least one entry to write.
                result.Keys = new List<MyObjectBuilder_ParticleEffectDefinition.Animated2DPropertyDef<SerializableVector3>.Property2DKeyframeEntry<SerializableVector3>>();
                foreach (KeyValuePair<float, AnimatedProperty<Vector3>> value in definition.Values)
                {
                    MyObjectBuilder_ParticleEffectDefinition.Animated2DPropertyDef<SerializableVector3>.Property2DKeyframeEntry<SerializableVector3> field =
                        new MyObjectBuilder_ParticleEffectDefinition.Animated2DPropertyDef<SerializableVector3>.Property2DKeyframeEntry<SerializableVector3>()
                        {
                            Time = value.Key,
                            Value = AnimatedProperty<Vector3>.ToSerializableVector3(value.Value),
                        };
                    result.Keys.Add(field);
                }
                return result;
            }

            /// <summary>
            /// Takes the same path as FromSerializableVector3, except that each inner curve is
            /// converted from Color keyframes to Vector4 by
            /// AnimatedProperty&lt;Vector4&gt;.FromColor.
            /// </summary>
            public static Animated2DProperty<Vector4> FromColor(MyObjectBuilder_ParticleEffectDefinition.Animated2DPropertyDef<Color> definition)
            {
                var result = new Animated2DProperty<Vector4>();
                result.Values = new Dictionary<float, AnimatedProperty<Vector4>>();
                if (definition.Keys == null || definition.Keys.Count == 0)
                    return result;
                foreach (MyObjectBuilder_ParticleEffectDefinition.Animated2DPropertyDef<Color>.Property2DKeyframeEntry<Color> value in definition.Keys)
                {
                    result.Values[value.Time] = AnimatedProperty<Vector4>.FromColor(value.Value);
                }
                return result;
            }

            /// <summary>
            /// Inverse of FromColor. The inner call is made through AnimatedProperty&lt;Color&gt;,
            /// but ToColor is static, takes an AnimatedProperty&lt;Vector4&gt; and does not use the
            /// type argument. The closed type named in the call therefore does not change which
            /// conversion runs.
            /// </summary>
            public static MyObjectBuilder_ParticleEffectDefinition.Animated2DPropertyDef<Color> ToColor(Animated2DProperty<Vector4> definition)
            {
                MyObjectBuilder_ParticleEffectDefinition.Animated2DPropertyDef<Color> result = new MyObjectBuilder_ParticleEffectDefinition.Animated2DPropertyDef<Color>();
                if (definition == null || definition.Values == null || definition.Values.Count == 0)
                    return result;
                result.Keys = new List<MyObjectBuilder_ParticleEffectDefinition.Animated2DPropertyDef<Color>.Property2DKeyframeEntry<Color>>();
                foreach (KeyValuePair<float, AnimatedProperty<Vector4>> value in definition.Values)
                {
                    MyObjectBuilder_ParticleEffectDefinition.Animated2DPropertyDef<Color>.Property2DKeyframeEntry<Color> field =
                        new MyObjectBuilder_ParticleEffectDefinition.Animated2DPropertyDef<Color>.Property2DKeyframeEntry<Color>()
                        {
                            Time = value.Key,
                            Value = AnimatedProperty<Color>.ToColor(value.Value),
                        };
                    result.Keys.Add(field);
                }
                return result;
            }

            /// <summary>
            /// Materials arrive as name strings. Each inner curve has its names resolved to
            /// MyTransparentMaterial objects by
            /// AnimatedProperty&lt;MyTransparentMaterial&gt;.FromString.
            /// </summary>
            public static Animated2DProperty<MyTransparentMaterial> FromString(MyObjectBuilder_ParticleEffectDefinition.Animated2DPropertyDef<string> definition)
            {
                var result = new Animated2DProperty<MyTransparentMaterial>();
                result.Values = new Dictionary<float, AnimatedProperty<MyTransparentMaterial>>();
                if (definition.Keys == null || definition.Keys.Count == 0)
                    return result;
                foreach (MyObjectBuilder_ParticleEffectDefinition.Animated2DPropertyDef<string>.Property2DKeyframeEntry<string> value in definition.Keys)
                {
                    result.Values[value.Time] = AnimatedProperty<MyTransparentMaterial>.FromString(value.Value);
                }
                return result;
            }

            /// <summary>
            /// A static one-argument overload, separate from the parameterless ToString override,
            /// that writes each inner material curve back as names. As with ToColor, the
            /// AnimatedProperty&lt;string&gt; used for the inner call does not affect the result.
            /// </summary>
            public static MyObjectBuilder_ParticleEffectDefinition.Animated2DPropertyDef<string> ToString(Animated2DProperty<MyTransparentMaterial> definition)
            {
                MyObjectBuilder_ParticleEffectDefinition.Animated2DPropertyDef<string> result = new MyObjectBuilder_ParticleEffectDefinition.Animated2DPropertyDef<string>();
                if (definition == null || definition.Values == null || definition.Values.Count == 0)
                    return result;
                result.Keys = new List<MyObjectBuilder_ParticleEffectDefinition.Animated2DPropertyDef<string>.Property2DKeyframeEntry<string>>();
                foreach (KeyValuePair<float, AnimatedProperty<MyTransparentMaterial>> value in definition.Values)
                {
                    MyObjectBuilder_ParticleEffectDefinition.Animated2DPropertyDef<string>.Property2DKeyframeEntry<string> field =
                        new MyObjectBuilder_ParticleEffectDefinition.Animated2DPropertyDef<string>.Property2DKeyframeEntry<string>()
                        {
                            Time = value.Key,
                            Value = AnimatedProperty<string>.ToString(value.Value),
                        };
                    result.Keys.Add(field);
                }
                return result;
            }

            /// <summary>
            /// Used when the builder and runtime element types match, as for the float and int 2D
            /// fields that ParticleEmitter's operators assign directly. Like the typed From
            /// methods, it returns an empty but non-null Values when Keys is null or empty.
            /// </summary>
            public static implicit operator Animated2DProperty<TProperty>(MyObjectBuilder_ParticleEffectDefinition.Animated2DPropertyDef<TProperty> definition)
            {
                var result = new Animated2DProperty<TProperty>();
                result.Values = new Dictionary<float, AnimatedProperty<TProperty>>();
                if (definition.Keys == null || definition.Keys.Count == 0)
                    return result;
                foreach (MyObjectBuilder_ParticleEffectDefinition.Animated2DPropertyDef<TProperty>.Property2DKeyframeEntry<TProperty> value in definition.Keys)
                {
                    // value.Value is an inner keyframe definition. Storing it in the dictionary
                    // invokes AnimatedProperty<TProperty>'s implicit operator, which builds that
                    // inner curve's Values.
                    result.Values[value.Time] = value.Value;
                }
                return result;
            }

            /// <summary>
            /// Reverses the operator above. A null property or an empty Values returns a def whose
            /// Keys stays at its default.
            /// </summary>
            public static implicit operator MyObjectBuilder_ParticleEffectDefinition.Animated2DPropertyDef<TProperty>(Animated2DProperty<TProperty> definition)
            {
                MyObjectBuilder_ParticleEffectDefinition.Animated2DPropertyDef<TProperty> result = new MyObjectBuilder_ParticleEffectDefinition.Animated2DPropertyDef<TProperty>();
                if (definition == null || definition.Values == null || definition.Values.Count == 0)
                    return result;
                result.Keys = new List<MyObjectBuilder_ParticleEffectDefinition.Animated2DPropertyDef<TProperty>.Property2DKeyframeEntry<TProperty>>();
                foreach (KeyValuePair<float, AnimatedProperty<TProperty>> value in definition.Values)
                {
                    // Assigning the inner AnimatedProperty to Value runs AnimatedProperty's
                    // reverse implicit operator, which turns it back into an inner keyframe
                    // definition.
                    MyObjectBuilder_ParticleEffectDefinition.Animated2DPropertyDef<TProperty>.Property2DKeyframeEntry<TProperty> field =
                        new MyObjectBuilder_ParticleEffectDefinition.Animated2DPropertyDef<TProperty>.Property2DKeyframeEntry<TProperty>()
                        {
                            Time = value.Key,
                            Value = value.Value,
                        };
                    result.Keys.Add(field);
                }
                return result;
            }
        }

        /// <summary>
        /// One-level keyframe curve in which Values maps a float time to a TProperty value. Its
        /// From methods and its implicit operator always return a non-null, possibly empty Values.
        /// Its To methods and reverse operator leave Keys unassigned when the curve is null or
        /// empty.
        /// </summary>
        public class AnimatedProperty<TProperty>
        {
            public Dictionary<float, TProperty> Values;
            public override string ToString()
            {
                // Reports the number of stored times, or 0 when Values is null.
                return string.Format("Keys: {0}", Values != null ? Values.Count : 0);
            }

            /// <summary>
            /// Copies each keyframe's SerializableVector3 into a Vector3 through the conversion
            /// between those two types. A repeated Time keeps the last value.
            /// </summary>
            public static AnimatedProperty<Vector3> FromSerializableVector3(MyObjectBuilder_ParticleEffectDefinition.AnimatedPropertyDef<SerializableVector3> definition)
            {
                var result = new AnimatedProperty<Vector3>();
                result.Values = new Dictionary<float, Vector3>();
                if (definition.Keys == null || definition.Keys.Count == 0)
                    return result;
                foreach (MyObjectBuilder_ParticleEffectDefinition.AnimatedPropertyDef<SerializableVector3>.PropertyKeyframeEntry<SerializableVector3> value in definition.Keys)
                {
                    // For Keys at times 0, 1 and 1, the result holds two entries, with time 1
                    // bound to the later value.
                    result.Values[value.Time] = value.Value;
                }
                return result;
            }

            /// <summary>
            /// Writes one entry per stored time, converting Vector3 back to SerializableVector3 on
            /// assignment. With no keys, Keys is left at the def's default.
            /// </summary>
            public static MyObjectBuilder_ParticleEffectDefinition.AnimatedPropertyDef<SerializableVector3> ToSerializableVector3(AnimatedProperty<Vector3> definition)
            {
                MyObjectBuilder_ParticleEffectDefinition.AnimatedPropertyDef<SerializableVector3> result = new MyObjectBuilder_ParticleEffectDefinition.AnimatedPropertyDef<SerializableVector3>();
                if (definition == null || definition.Values == null || definition.Values.Count == 0)
                    return result;
                result.Keys = new List<MyObjectBuilder_ParticleEffectDefinition.AnimatedPropertyDef<SerializableVector3>.PropertyKeyframeEntry<SerializableVector3>>();
                foreach (KeyValuePair<float, Vector3> value in definition.Values)
                {
                    MyObjectBuilder_ParticleEffectDefinition.AnimatedPropertyDef<SerializableVector3>.PropertyKeyframeEntry<SerializableVector3> field =
                        new MyObjectBuilder_ParticleEffectDefinition.AnimatedPropertyDef<SerializableVector3>.PropertyKeyframeEntry<SerializableVector3>()
                        {
                            Time = value.Key,
                            Value = value.Value,
                        };
                    result.Keys.Add(field);
                }
                return result;
            }

            /// <summary>
            /// Turns Color keyframes into Vector4 values through the Color to Vector4 conversion on
            /// assignment. The Vector4 form is what ParticleLight.Color and the emitter's inner
            /// color curves hold.
            /// </summary>
            public static AnimatedProperty<Vector4> FromColor(MyObjectBuilder_ParticleEffectDefinition.AnimatedPropertyDef<Color> definition)
            {
                var result = new AnimatedProperty<Vector4>();
                result.Values = new Dictionary<float, Vector4>();
                if (definition.Keys == null || definition.Keys.Count == 0)
                    return result;
                foreach (MyObjectBuilder_ParticleEffectDefinition.AnimatedPropertyDef<Color>.PropertyKeyframeEntry<Color> value in definition.Keys)
                {
                    result.Values[value.Time] = value.Value;
                }
                return result;
            }

            /// <summary>
            /// Converts each stored Vector4 back to Color on assignment, writing one entry per
            /// time.
            /// </summary>
            public static MyObjectBuilder_ParticleEffectDefinition.AnimatedPropertyDef<Color> ToColor(AnimatedProperty<Vector4> definition)
            {
                MyObjectBuilder_ParticleEffectDefinition.AnimatedPropertyDef<Color> result = new MyObjectBuilder_ParticleEffectDefinition.AnimatedPropertyDef<Color>();
                if (definition == null || definition.Values == null || definition.Values.Count == 0)
                    return result;
                result.Keys = new List<MyObjectBuilder_ParticleEffectDefinition.AnimatedPropertyDef<Color>.PropertyKeyframeEntry<Color>>();
                foreach (KeyValuePair<float, Vector4> value in definition.Values)
                {
                    MyObjectBuilder_ParticleEffectDefinition.AnimatedPropertyDef<Color>.PropertyKeyframeEntry<Color> field =
                        new MyObjectBuilder_ParticleEffectDefinition.AnimatedPropertyDef<Color>.PropertyKeyframeEntry<Color>()
                        {
                            Time = value.Key,
                            Value = value.Value,
                        };
                    result.Keys.Add(field);
                }
                return result;
            }

            /// <summary>
            /// Resolves each name through MyStringId.GetOrCompute and
            /// MyTransparentMaterials.GetMaterial. The result therefore depends on what
            /// MyTransparentMaterials holds when this runs, which links this class to the
            /// MyDependency on MyTransparentMaterialDefinition above.
            /// </summary>
            public static AnimatedProperty<MyTransparentMaterial> FromString(MyObjectBuilder_ParticleEffectDefinition.AnimatedPropertyDef<string> definition)
            {
                var result = new AnimatedProperty<MyTransparentMaterial>();
                result.Values = new Dictionary<float, MyTransparentMaterial>();
                if (definition.Keys == null || definition.Keys.Count == 0)
                    return result;
                foreach (MyObjectBuilder_ParticleEffectDefinition.AnimatedPropertyDef<string>.PropertyKeyframeEntry<string> value in definition.Keys)
                {
                    result.Values[value.Time] = MyTransparentMaterials.GetMaterial(MyStringId.GetOrCompute(value.Value));
                }
                return result;
            }

            /// <summary>
            /// Writes each material back as its Id string, the same kind of name that FromString
            /// resolves, with one entry per stored time.
            /// </summary>
            public static MyObjectBuilder_ParticleEffectDefinition.AnimatedPropertyDef<string> ToString(AnimatedProperty<MyTransparentMaterial> definition)
            {
                MyObjectBuilder_ParticleEffectDefinition.AnimatedPropertyDef<string> result = new MyObjectBuilder_ParticleEffectDefinition.AnimatedPropertyDef<string>();
                if (definition == null || definition.Values == null || definition.Values.Count == 0)
                    return result;
                result.Keys = new List<MyObjectBuilder_ParticleEffectDefinition.AnimatedPropertyDef<string>.PropertyKeyframeEntry<string>>();
                foreach (KeyValuePair<float, MyTransparentMaterial> value in definition.Values)
                {
                    MyObjectBuilder_ParticleEffectDefinition.AnimatedPropertyDef<string>.PropertyKeyframeEntry<string> field =
                        new MyObjectBuilder_ParticleEffectDefinition.AnimatedPropertyDef<string>.PropertyKeyframeEntry<string>()
                        {
                            Time = value.Key,
                            Value = value.Value.Id.String
                        };
                    result.Keys.Add(field);
                }
                return result;
            }

            /// <summary>
            /// Element-for-element copy used when the builder and runtime types match, as for float
            /// curves such as Birth and Life. A repeated Time keeps the last value.
            /// </summary>
            public static implicit operator AnimatedProperty<TProperty>(MyObjectBuilder_ParticleEffectDefinition.AnimatedPropertyDef<TProperty> definition)
            {
                var result = new AnimatedProperty<TProperty>();
                result.Values = new Dictionary<float, TProperty>();
                if (definition.Keys == null || definition.Keys.Count == 0)
                    return result;
                foreach (MyObjectBuilder_ParticleEffectDefinition.AnimatedPropertyDef<TProperty>.PropertyKeyframeEntry<TProperty> value in definition.Keys)
                {
                    result.Values[value.Time] = value.Value;
                }
                return result;
            }

            /// <summary>
            /// Reverse copy for matching types. A null curve or an empty Values returns a def whose
            /// Keys stays at its default.
            /// </summary>
            public static implicit operator MyObjectBuilder_ParticleEffectDefinition.AnimatedPropertyDef<TProperty>(AnimatedProperty<TProperty> definition)
            {
                MyObjectBuilder_ParticleEffectDefinition.AnimatedPropertyDef<TProperty> result = new MyObjectBuilder_ParticleEffectDefinition.AnimatedPropertyDef<TProperty>();
                if (definition == null || definition.Values == null || definition.Values.Count == 0)
                    return result;
                result.Keys = new List<MyObjectBuilder_ParticleEffectDefinition.AnimatedPropertyDef<TProperty>.PropertyKeyframeEntry<TProperty>>();
                foreach (KeyValuePair<float, TProperty> value in definition.Values)
                {
                    MyObjectBuilder_ParticleEffectDefinition.AnimatedPropertyDef<TProperty>.PropertyKeyframeEntry<TProperty> field =
                        new MyObjectBuilder_ParticleEffectDefinition.AnimatedPropertyDef<TProperty>.PropertyKeyframeEntry<TProperty>()
                        {
                            Time = value.Key,
                            Value = value.Value,
                        };
                    result.Keys.Add(field);
                }
                return result;
            }
        }

        /// <summary>
        /// Bound to this definition type by the MyDefinitionType attribute above. AfterLoad
        /// receives the set's loaded particle effect definitions.
        /// </summary>
        private class Handler : MyDefinitionHandler
        {
            public override void AfterLoad(MyDefinitionSet set, List<MyDefinitionBase> definitions)
            {
                base.AfterLoad(set, definitions);
                // Close runs before any effect is added, so each AfterLoad call registers its
                // list's effects after whatever Close does to the library.
                MyParticlesLibrary.Close();
                foreach (MyDefinitionBase definition in definitions)
                {                   
                    // Each element is cast directly, so a definition of any other type in the list
                    // throws InvalidCastException.
                    MyParticlesLibrary.AddParticleEffect((MyParticleEffectDefinition)definition);
                }
            }
        }
    }
}

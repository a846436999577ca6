/*
 * Animates a thruster's flames and its attached light in the render scene. Update receives either
 * a strength value or a full flame description. The flame description stores the flame and colour
 * settings, creates and parents a light actor if needed, and pushes the light's layout. Both paths
 * end in OnDataChanged, which turns per-frame work and the light's point light and glare on or
 * off. While enabled, OnUpdateBeforeDraw rerolls random flicker factors at a fixed interval,
 * drives the light from the first flame, and emits billboards for every flame.
 */
using VRage.Library.Utils;
using VRage.Utils;
using VRageMath;
using VRageRender;
using VRageRender.Messages;
using VRage.Collections;
using VRage.Game;
using VRage.Render.Scene;
using VRage.Render.Scene.Components;

namespace Sandbox.RenderDirect.ActorComponents
{
    public class MyThrustFlameAnimator : MyRenderDirectComponent 
    {
        /// <summary>
        /// Tuning factors shared by all instances. Light and glare values are a BASE plus LENGTH
        /// times the flame's length-to-radius ratio, or RADIUS times the scaled radius plus LENGTH
        /// times the scaled length.
        /// </summary>
        public static float LIGHT_INTENSITY_BASE = 14.0f;
        public static float LIGHT_INTENSITY_LENGTH = 4.5f;
        
        public static float LIGHT_RANGE_RADIUS = 2f;
        public static float LIGHT_RANGE_LENGTH = 1f;

        public static float GLARE_INTENSITY_BASE = 0f;
        public static float GLARE_INTENSITY_LENGTH = 1f;
        public static float GLARE_SIZE_RADIUS = 1.622f;
        public static float GLARE_SIZE_LENGTH = 0.0f;

        public static float THRUST_INTENSITY = 10.0f;
        public static float THRUST_LENGTH_INTENSITY = 0.8f;
        public static float THRUST_THICKNESS = 1f;
        /// <summary>
        /// Interval between flicker rerolls. The random factors and the light data change only this
        /// often, while billboards are still emitted every frame.
        /// </summary>
        public static int THRUST_BLINK_UPDATE_TIME_MS = 25;

        /// <summary>
        /// One flame nozzle in the owner's local space. Direction and Position are transformed by
        /// the owner's world matrix each frame, and Radius scales the flame's size, length and
        /// thickness.
        /// </summary>
        public struct FlameInfo
        {
            public float Radius;
            public Vector3 Direction;
            public Vector3 Position;
            public bool HasDamage;
        }

        float m_gridScale;
        Vector4 m_idleColor;
        Vector4 m_fullColor;
        Vector2 m_flareSize;
        float m_flareIntensity;
        float m_flameLengthScale;
        MyStringId m_flamePointMaterial;
        MyStringId m_flameLengthMaterial;
        ListReader<FlameInfo> m_flames;
        MyLightComponent m_light;
        /// <summary>
        /// Thrust strength from FloatData. It starts at -1, so nothing is drawn until a strength
        /// has arrived.
        /// </summary>
        float m_strength;
        Vector4 m_currentColor;
        /// <summary>
        /// Frame time after which the next flicker reroll happens. It is zeroed whenever data
        /// changes, so the next drawn frame rerolls at once.
        /// </summary>
        public MyTimeSpan m_nextUpdateTime;
        /// <summary>
        /// Flicker factors kept between rerolls. The radius factor lies in [0.9, 1.1] and thickness
        /// lies within 90–100% of it. The length factor is an absolute multiplier already scaled by
        /// strength.
        /// </summary>
        float m_thrustRadiusRand;
        float m_thrustLengthRand;
        float m_thrustThicknessRand;

        MyLightComponent Light
        {
            get { return m_light; }
            // Moves the OnDestruct subscription from the old light actor to the new one, so only
            // the current light can call OnLightDestroyed.
            set
            {
                if (m_light != null)
                {
                    m_light.Owner.OnDestruct -= OnLightDestroyed;
                }
                m_light = value;
                if (m_light != null)
                {
                    m_light.Owner.OnDestruct += OnLightDestroyed;
                }
            }
        }

        public override void Construct()
        {
            base.Construct();
            m_strength = -1;
            AllowsParallelUpdate = true;
            m_flames = new ListReader<FlameInfo>(null);
        }

        public override void Destruct()
        {
            // Clearing Light first unsubscribes OnLightDestroyed, so destroying the light actor
            // here is not logged as an unexpected loss.
            if (Light != null)
            {
                IMyActor light = Light.Owner;
                Light = null;
                Owner.Scene.ActorFactory.Destroy(light);
            }
            base.Destruct();
        }

        public override void Update(UpdateData data)
        {
            {
                // Strength-only update: it changes flame size and colour without resending the
                // light's layout.
                var strengthData = data as FloatData;
                if (strengthData != null)
                {
                    m_strength = (float)strengthData;
                    OnDataChanged();
                    return;
                }
            }
            {
                // Full flame description: it replaces every flame setting, then reuses the
                // existing light actor or creates one on first use.
                var flameData = data as FlameData;
                if (flameData != null)
                {
                    m_flames = flameData.Flames;
                    m_gridScale = flameData.GridScale;
                    m_idleColor = flameData.IdleColor;
                    m_fullColor = flameData.FullColor;
                    m_flareSize = flameData.FlareSize;
                    m_flareIntensity = flameData.FlareIntensity;
                    m_flameLengthScale = flameData.FlameLengthScale;
                    m_flameLengthMaterial = flameData.FlameLengthMaterial;
                    m_flamePointMaterial = flameData.FlamePointMaterial;
                    UpdateRenderLightData lightData = ConstructLightData(flameData);
                    if (Light == null)
                    {
                        Light = Owner.Scene.ActorFactory.CreateLight(Owner.DebugName + "_Light");
                    }
                    // Parents the light to this actor's own parent, offset by LightPosition, so
                    // the light becomes a sibling of this actor rather than its child.
                    Owner.Scene.SetActorParent(Owner.Parent, Light.Owner, MatrixD.CreateTranslation(flameData.LightPosition));
                    Light.UpdateData(ref lightData);
                    OnDataChanged();
                }
            }
        }

        private void OnDataChanged()
        {
            m_nextUpdateTime = MyTimeSpan.Zero;
            // OnDataChanged is reached only from Update, and the strength path may get here before
            // any FlameData; without a light, per-frame work stays off and nothing is updated.
            NeedsPerFrameUpdate = Light != null && m_flames.Count > 0 && m_strength >= 0.0f;
            if (Light == null)
                return;
            var lightData = Light.Data;
            bool updateLight = false;
            if (NeedsPerFrameUpdate)
            {
                // Strength is normalised by MAX_THRUST to blend from idle to full colour, so half
                // of MAX_THRUST gives the midway colour. The result is converted to linear RGB for
                // the billboards and the light.
                m_currentColor = Vector4.Lerp(m_idleColor, m_fullColor, m_strength / MyConstants.MAX_THRUST).ToLinearRGB();
                if (!lightData.PointLightOn)
                {
                    updateLight = true;
                    lightData.PointLightOn = true;
                }
                if (!lightData.Glare.Enabled)
                {
                    updateLight = true;
                    lightData.Glare.Enabled = true;
                }
                // With no glare array, an error is logged and a one-element sub-glare array is put
                // in place before the light is updated.
                if (lightData.Glare.Glares == null)
                {
                    MyLog.Default.Error("Animator {0} initialized before light {1}", Owner.ID.ToString(), Light.Owner.ID.ToString());
                    lightData.Glare.Glares = new MySubGlare[1];
                    updateLight = true;
                }
            }
            else
            {
                // The disabled state always resends the light, so the point light and glare end up
                // off whatever their previous state was.
                updateLight = true;
                lightData.PointLightOn = false;
                lightData.Glare.Enabled = false;
            }
            if (updateLight)
            {
                Light.UpdateData(ref lightData);
            }
        }

        public override void OnUpdateBeforeDraw()
        {
            if (!NeedsPerFrameUpdate)
                return;

            // Skips all work, including flicker rerolls and billboards, while the first entry of
            // OccludedState is set on this actor or its parent.
            if (Owner.OccludedState[0] || Owner.Parent != null && Owner.Parent.OccludedState[0])
                return;
            MyTimeSpan frameTime = Owner.Scene.Environment.FrameTime;

            // blink is true on the first frame after OnDataChanged, since the time was reset to
            // zero, and then once every THRUST_BLINK_UPDATE_TIME_MS.
            bool blink = m_nextUpdateTime < frameTime;
            if (blink)
            {
                m_nextUpdateTime = frameTime+MyTimeSpan.FromMilliseconds(THRUST_BLINK_UPDATE_TIME_MS);
                m_thrustRadiusRand = MyUtils.GetRandomFloat(0.9f, 1.1f);
                m_thrustThicknessRand = MyUtils.GetRandomFloat(m_thrustRadiusRand * 0.9f, m_thrustRadiusRand);
                // Length factor is strength times 10 times a random 0.6–1.0 times the length
                // scale. For example, strength 0.5, a roll of 0.8 and scale 1 give 4.
                m_thrustLengthRand = m_strength * 10f * MyUtils.GetRandomFloat(0.6f, 1.0f) * m_flameLengthScale;
            }

            // Only the first flame drives the light. NeedsPerFrameUpdate is set only when the
            // flame list is non-empty.
            var flame = m_flames[0];
            
            float radiusScaled = m_thrustRadiusRand * flame.Radius * m_gridScale;
            float thrustLength = m_thrustLengthRand * flame.Radius * m_gridScale;
            // thrustLength / flame.Radius reduces to m_thrustLengthRand * m_gridScale. With 4 and
            // 1, the intensity is 14 + 4 * 4.5 = 32.
            float lightIntensity = LIGHT_INTENSITY_BASE + (thrustLength / flame.Radius) * LIGHT_INTENSITY_LENGTH;

            if (blink)
            {
                var lightData = Light.Data;
                // An inconsistent light state is only logged. The update below still runs and
                // re-enables the point light and glare.
                if(!Light.IsVisible || !lightData.Glare.Enabled || lightData.Glare.Glares == null)
                {
                    if(!Light.IsVisible)
                        MyLog.Default.Error("Visibility update from parallel task for animator {0}, light {1}", Owner.ID.ToString(), Light.Owner.ID.ToString());
                    if(!lightData.Glare.Enabled)
                        MyLog.Default.Log(MyLogSeverity.Error, "Glare not initialized for animator {0}, light {1}", Owner.ID.ToString(), Light.Owner.ID.ToString());
                    if(lightData.Glare.Glares == null)
                        MyLog.Default.Log(MyLogSeverity.Error, "Glare props not initialized for animator {0}, light {1}", Owner.ID.ToString(), Light.Owner.ID.ToString());
                }
                // Position and bounds are left unflagged, so this update changes only brightness,
                // colour, range and glare, not where the light sits.
                lightData.AabbChanged = false;
                lightData.PositionChanged = false;
                lightData.PointLightOn = true;
                lightData.PointIntensity = lightIntensity;
                lightData.PointLight.Color = new Vector3(m_currentColor) * lightIntensity;
                // Range grows with flame width and length. With radius 1, grid scale 1 and factors
                // 1 and 4, the range is 1 * 2 + 4 * 1 = 6.
                lightData.PointLight.Range = radiusScaled*LIGHT_RANGE_RADIUS + thrustLength*LIGHT_RANGE_LENGTH;
                lightData.Glare.Enabled = true;
                lightData.Glare.Intensity = m_flareIntensity * (GLARE_INTENSITY_BASE + (thrustLength / flame.Radius) * GLARE_INTENSITY_LENGTH);
                // Glare size follows only the scaled radius while GLARE_SIZE_LENGTH stays 0.
                lightData.Glare.SizeMultiplier = m_flareSize * (radiusScaled * GLARE_SIZE_RADIUS + thrustLength * GLARE_SIZE_LENGTH);
                Light.UpdateData(ref lightData);
            }

            var worldMatrix = Owner.WorldMatrix;
            foreach (var flameInfo in m_flames)
            {
                // Direction is only rotated. Position is rotated as a normal and then offset by
                // the world translation, giving the nozzle's world position.
                var direction = Vector3.TransformNormal(flameInfo.Direction, worldMatrix);
                var position = Vector3D.TransformNormal(flameInfo.Position, worldMatrix) + worldMatrix.Translation;

                // These values are recomputed per flame, so each flame's billboards use its own
                // radius, while the light above used the first flame's.
                radiusScaled = m_thrustRadiusRand * flameInfo.Radius * m_gridScale;
                thrustLength = m_thrustLengthRand * flameInfo.Radius * m_gridScale;
                float thrustThickness = m_thrustThicknessRand * flameInfo.Radius * m_gridScale;

                // The billboard intensity multiplier is never below 1. A length factor of 4 gives
                // 4 * 0.8 = 3.2.
                float lengthIntensityMultiplier = System.Math.Max(m_thrustLengthRand * THRUST_LENGTH_INTENSITY, 1);
                if (m_strength > 0 && thrustLength > 0)
                {
                    // The line starts a quarter of its length behind the nozzle, against the flame
                    // direction, and extends thrustLength along it.
                    Owner.Scene.BillboardsHelper.AddLineBillboard(m_flameLengthMaterial, m_currentColor, position - (Vector3D)direction * thrustLength * 0.25, direction, thrustLength, thrustThickness* THRUST_THICKNESS, MyBillboard.BlendTypeEnum.Standard, -1, THRUST_INTENSITY * lengthIntensityMultiplier);
                }

                if (radiusScaled > 0)
                {
                    Owner.Scene.BillboardsHelper.AddPointBillboard(m_flamePointMaterial, m_currentColor, position, radiusScaled * THRUST_THICKNESS, 0f, MyBillboard.BlendTypeEnum.Standard, -1, THRUST_INTENSITY * lengthIntensityMultiplier);
                }
            }
        }

        /// <summary>
        /// Called by the light actor's OnDestruct. It drops the reference and stops per-frame
        /// updates until a new FlameData creates another light.
        /// </summary>
        private void OnLightDestroyed(MyActor obj)
        {
            MyLog.Default.Error("Light {0} of animator {1} destroyed", obj.ID.ToString(), Owner.ID.ToString());
            Light = null;
            NeedsPerFrameUpdate = false;
        }

        /// <summary>
        /// Initial light description sent with each FlameData: bounds are marked changed, shadows
        /// are on, and glares and query size come from the message. Range, intensity and colour set
        /// here are replaced at the next flicker reroll.
        /// </summary>
        private UpdateRenderLightData ConstructLightData(FlameData flameData)
        {
            return new UpdateRenderLightData
            {
                AabbChanged = true,
                PositionChanged = false,
                CastShadows = true,
                PointLightOn = true,
                SpotLightOn = false,
                PointIntensity = 1.0f,
                Glare = new MyFlareDesc
                {
                    Enabled = true,
                    MaxDistance = 100,
                    QueryFreqMinMs = 150,
                    QueryFreqRndMs = 100,
                    Glares = flameData.Glares,
                    Type = VRageRender.Lights.MyGlareTypeEnum.Normal,
                    QuerySize = flameData.GlareQuerySize
                },
                PointLight = new MyLightLayout { Range = 0.5f, Falloff = 0.5f, GlossFactor = 1.0f, DiffuseFactor = 3.14f },
                Position = flameData.LightPosition,
                SpotLight = new MySpotLightLayout { Direction = Vector3.Forward, Up = Vector3.Up }
            };
        }
    }
}

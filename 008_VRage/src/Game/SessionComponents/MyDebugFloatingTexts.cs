/*
 * A session component that draws short-lived debug text labels in the 3D world. The static AddText
 * calls look up the component in the current session and queue a label with its spawn time. Once
 * loaded, the component registers DrawTexts as a fixed update. On each update, DrawTexts moves
 * every label along its direction, fades it, and drops it after two seconds. Unloading removes
 * that update, so queued labels stop being drawn.
 */
using System;
using System.Collections.Generic;
using VRage.Components;
using VRage.Engine;
using VRage.Game.Components;
using VRage.Session;
using VRageMath;
using VRageRender;

namespace VRage.Game.SessionComponents
{
    [MySessionComponentDescriptor(MyUpdateOrder.NoUpdate, AlwaysOn = true)]
    public class MyDebugFloatingTexts : MySessionComponent
    {
        private class FloatingText
        {
            public Vector3D WorldPos;
            public Vector3D Direction;
            public TimeSpan SpawnTime;
            public string Text;
            public Color TextColor;

            public float Scale;
            public float Speed;
        }

        /// <summary>
        /// The component is not cached. Each AddText call looks it up again through the current
        /// session's component set.
        /// </summary>
        private static MyDebugFloatingTexts Instance { get { return MySession.Static.Components.Get<MyDebugFloatingTexts>(); } }

        private List<FloatingText> m_texts = new List<FloatingText>();

        public static void AddText(Vector3D position, Vector3D direction, string text, Color color, float scale = 1, float speed = 1)
        {
            var newText = new FloatingText();
            newText.WorldPos = position;
            newText.Direction = Vector3D.Up;
            newText.Text = text;
            newText.TextColor = color;
            newText.Scale = scale;
            newText.Speed = speed;
            // The spawn time is game time, so the fade and the two-second life follow
            // ElapsedGameTime rather than wall-clock time.
            newText.SpawnTime = MySession.Static.ElapsedGameTime;
            newText.Direction = direction;
            Instance.m_texts.Add(newText);
        }

        public static void AddText(Vector3D position, string text, Color color, float scale = 1, float speed = 1)
        {
            // This overload makes the label rise straight up.
            AddText(position, Vector3D.Up, text, color, scale, speed);
        }

        /// <summary>
        /// Object has been loaded in the supplied session
        /// </summary>
        protected override void OnLoad()
        {
            base.OnLoad();
            AddFixedUpdate(DrawTexts);
        }

        /// <summary>
        /// Object has been removed from the session
        /// </summary>
        protected override void OnUnload()
        {
            RemoveFixedUpdate(DrawTexts);
            base.OnUnload();
        }

        [FixedUpdate(false)]
        void DrawTexts()
        {
            for (int i = m_texts.Count - 1; i >= 0; i--) //we are removing so count backwards
            {
                var text = m_texts[i];
                // time is the number of seconds since the label was queued, and it drives the
                // movement, the fade and the removal below.
                var time = (float)(MySession.Static.ElapsedGameTime - text.SpawnTime).TotalSeconds;
                var alpha = 1.0f;
                if (time > 1) // Start fade out after one second
                {
                    // Alpha stays at 1 for the first second. After that it is 1 minus the square
                    // of the extra seconds: 0.75 at 1.5 s and 0 at 2 s.
                    alpha = 1 - ((time - 1) * (time - 1));
                }
                // Movement is linear. For example, with a unit Direction and Speed 2, the label is
                // 1 unit from WorldPos after 0.5 s.
                var position = text.WorldPos + ((double)time) * text.Direction * text.Speed;
                Color color = new Color(text.TextColor, alpha);
                MyRenderProxy.DebugDrawText3D(position, text.Text, color, text.Scale, true);
                // A label is still drawn on the update in which it passes two seconds, and is
                // removed right after that draw.
                if (time > 2) // Remove text after 2 seconds
                {
                    m_texts.RemoveAt(i);
                }
            }
        }
    }
}

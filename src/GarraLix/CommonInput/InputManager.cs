/*
 * Wraps Unity's legacy Input buttons and axes in per-frame buffers, so game code can ask whether a
 * pad button was just pressed, held for a given time or just released, and how far each of three
 * sticks is pushed. Start builds one ButtonBuffer per ButtonType from the serialized KeySet names,
 * plus three StickBuffers. Update then refreshes every buffer each frame, which keeps hold times
 * and previous stick samples current. ZL and ZR are answered from the horizontal axis of stick 2,
 * not from their button buffers. While the lock flag is set every query reports nothing, and while
 * a Fade plays every button query does too.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarraLix.CommonInput {
    public class InputManager : SingletonMonoBehaviour<InputManager>
    {
        //押されていない状態
        private static readonly float STICK_NO = 0f;

        //入力方向
        private static readonly float STICK_RIGHT = 1f;
        /// <summary>
        /// Left and down share -1, and right and up share 1, so a direction result only has meaning
        /// together with the axis it came from.
        /// </summary>
        private static readonly float STICK_LEFT = -1f;
        private static readonly float STICK_UP = 1f;
        private static readonly float STICK_DOWN = -1f;

        //デッドゾーンの幅
        private static readonly float STICK_JUST = 0.8f;
    
        //Setting
    
        [System.Serializable]
        public struct KeySet {
            /// <summary>
            /// Name of a button or axis in Unity's Input Manager settings, passed to
            /// Input.GetButton and the related calls. A value serialized in the inspector replaces
            /// the default given in the field initializer.
            /// </summary>
            public string m_inputName;
            public KeySet(string inputName) 
            {
                this.m_inputName = inputName;
            }
        }

        [SerializeField]
        private KeySet A = new KeySet("Submit");

        [SerializeField]
        private KeySet B = new KeySet("Cancel");

        [SerializeField]
        private KeySet X = new KeySet("DpadX");

        [SerializeField]
        private KeySet Y = new KeySet("DpadY");

        [SerializeField]
        private KeySet L = new KeySet("L");

        [SerializeField]
        private KeySet R = new KeySet("R");

        /// <summary>
        /// ZL and ZR default to the same input name, and their queries read stick 2, whose two axes
        /// both use that name.
        /// </summary>
        [SerializeField]
        private KeySet ZL = new KeySet("ZTriger");

        [SerializeField]
        private KeySet ZR = new KeySet("ZTriger");

        [SerializeField]
        private KeySet PLUS = new KeySet("Start");

        [SerializeField]
        private KeySet MINUS = new KeySet("Select");

        //Buffer
        private List<BaseButtonBuffer> m_input_buffer = new List<BaseButtonBuffer>();
        /// <summary>
        /// Index 0 reads the Vertical and Horizontal axes, index 1 reads RightAnalogY and
        /// RightAnalogX, and index 2 reads ZTriger on both axes. The field is null until
        /// InitialSetting runs, so stick queries return 0 before Start.
        /// </summary>
        private BaseStickBuffer[] m_stick_buffer;
        /// <summary>
        /// When true, every Just, Keep and JustUp query and every stick query returns false or 0.
        /// The Debug methods ignore this flag.
        /// </summary>
        private bool m_lock = false;
    
        private void Start() 
        {
    
            InitialSetting();
        }
    
        /// <summary>
        /// Adds to hold timers and shifts each stick's current sample into its previous one, once
        /// per frame. The edge queries compare those two samples, so a change is visible only on
        /// the frame this runs.
        /// </summary>
        private void Update() {
            if(m_input_buffer != null)
            {
                for (int i = 0; i < m_input_buffer.Count; i++)
                {
                    m_input_buffer[i].Update();
                }
            }
                
            if(m_stick_buffer != null)
            {
                for (int i = 0; i < m_stick_buffer.Length; i++)
                {
                    m_stick_buffer[i].Update();
                }
            }
        }
    
        /// <summary>
        /// Returns false when locked, while a fade plays, or when no buffer exists for the type.
        /// Other buttons defer to GetButtonDown.
        /// </summary>
        public bool Just(ButtonType input_type)
        {
            if (m_lock == true)
            {
                return false;
            }
            BaseButtonBuffer buffer = CheckBuffer(input_type);
            if (buffer == null)
            {
                return false;
            }
            // The trigger axis must cross past 0.8 this frame: a reading of 0.5 last frame and
            // -0.9 now gives STICK_LEFT, so ZL is just pressed and ZR stays false. A buffer for
            // the type must still exist, even though it is not consulted here.
            if(input_type == ButtonType.ZL)
            {
                return (HorizontalAxisJust(2) == STICK_LEFT);
            }
            else if (input_type == ButtonType.ZR)
            {
                return (HorizontalAxisJust(2) == STICK_RIGHT);
            }
            return buffer.Just();
        }

        /// <summary>
        /// t is the minimum hold time in seconds, compared with the time that ButtonBuffer.Update
        /// accumulates. With the default of 0, any held button counts. ZL and ZR ignore t and only
        /// test whether the trigger axis is at least 0.8 from centre in their direction.
        /// </summary>
        public bool Keep(ButtonType input_type, float t = 0f)
        {
            if (m_lock == true)
            {
                return false;
            }
            BaseButtonBuffer buffer = CheckBuffer(input_type);
            if(buffer == null)
            {
                return false;
            }

            if(input_type == ButtonType.ZL)
            {
                return (GetHorizontalPow(2) <= -STICK_JUST);
            }
            else if(input_type == ButtonType.ZR)
            {
                return (GetHorizontalPow(2) >= STICK_JUST);
            }
            return buffer.Keep(t);
        }
        /// <summary>
        /// ZL and ZR count as released only on the frame the trigger axis goes from at least 0.8 in
        /// their direction to exactly 0.
        /// </summary>
        public bool JustUp(ButtonType input_type)
        {
            if (m_lock == true)
            {
                return false;
            }
            BaseButtonBuffer buffer = CheckBuffer(input_type);
            if (buffer == null)
            {
                return false;
            }
            if (input_type == ButtonType.ZL)
            {
                return HorizontalAxisJustUp(2) == STICK_LEFT;
            }
            else if (input_type == ButtonType.ZR)
            {
                return HorizontalAxisJustUp(2) == STICK_RIGHT;
            }
            return buffer.JustUp();
        }

        /// <summary>
        /// Returns the chosen stick's raw horizontal value, as Input.GetAxisRaw gives it, or its
        /// magnitude when isAbs is set. stickNum must be 0, 1 or 2, the buffers InitialSetting
        /// creates. Unlike the button queries, this does not check the fade.
        /// </summary>
        public float GetHorizontalPow(int stickNum = 0, bool isAbs = false)
        {
            if (m_lock == true)
            {
                return STICK_NO;
            }

            if (m_stick_buffer == null)
            {
                return STICK_NO;
            }

            var a = STICK_NO;
            a = m_stick_buffer[stickNum].GetHorizontalAxis();

            return isAbs ? Mathf.Abs(a) : a;
        }

        /// <summary>
        /// Vertical counterpart of GetHorizontalPow, with the same lock, null and index rules.
        /// </summary>
        public float GetVerticalPow(int stickNum = 0, bool isAbs = false)
        {
            if (m_lock == true)
            {
                return STICK_NO;
            }
            if(m_stick_buffer == null)
            {
                return STICK_NO;
            }

            var a = STICK_NO;
            a = m_stick_buffer[stickNum].GetVerticalAxis();

            return isAbs ? Mathf.Abs(a) : a;
        }

        /// <summary>
        /// Returns 1 or -1 only on the frame the horizontal value crosses past 0.8 in that
        /// direction, and 0 otherwise. With isAbs set, either direction gives 1.
        /// </summary>
        public float HorizontalAxisJust(int stickNum = 0, bool isAbs = false)
        {
            if (m_lock == true)
            {
                return STICK_NO;
            }
            if (m_stick_buffer == null)
            {
                return STICK_NO;
            }
            var a = STICK_NO;
            a = m_stick_buffer[stickNum].HorizontalAxisJust();

            return isAbs ? Mathf.Abs(a) : a;
        }
        /// <summary>
        /// Vertical form of HorizontalAxisJust: 1 when the value crosses above 0.8, and -1 when it
        /// crosses below -0.8.
        /// </summary>
        public float VerticalAxisJust(int stickNum = 0, bool isAbs = false)
        {
            if (m_lock == true)
            {
                return STICK_NO;
            }
            if (m_stick_buffer == null)
            {
                return STICK_NO;
            }
            var a = STICK_NO;
            a = m_stick_buffer[stickNum].VerticalAxisJust();
            return isAbs ? Mathf.Abs(a) : a;
        }

        /// <summary>
        /// Returns the direction the stick was held in, on the frame its value drops to exactly 0
        /// from at least 0.8 in that direction.
        /// </summary>
        public float HorizontalAxisJustUp(int stickNum = 0, bool isAbs = false)
        {
            if (m_lock == true)
            {
                return STICK_NO;
            }
            if (m_stick_buffer == null)
            {
                return STICK_NO;
            }
            var a = STICK_NO;
            a = m_stick_buffer[stickNum].HorizontalAxisJustUp();
            return isAbs ? Mathf.Abs(a) : a;
        }

        /// <summary>
        /// Vertical form of HorizontalAxisJustUp, with the same exact-zero release rule.
        /// </summary>
        public float VerticalAxisJustUp(int stickNum = 0, bool isAbs = false)
        {
            if (m_lock == true)
            {
                return STICK_NO;
            }
            if (m_stick_buffer == null)
            {
                return STICK_NO;
            }
            var a = STICK_NO;
            a = m_stick_buffer[stickNum].VerticalAxisJustUp();
            return isAbs ? Mathf.Abs(a) : a;
        }

        /// <summary>
        /// The Debug methods read a keyboard key directly through Input and bypass the lock, the
        /// fade check and the buffers.
        /// </summary>
        public bool DebugJust(KeyCode keycode)
        {
            if (Input.GetKeyDown(keycode))
            {
                return true;
            }
            return false;
        }
        public bool DebugKeep(KeyCode keycode)
        {
            if (Input.GetKey(keycode))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Unlike DebugJustUp, this is true on every frame the key is not held, not only on the
        /// release frame.
        /// </summary>
        public bool DebugUp(KeyCode keycode)
        {
            if (!Input.GetKey(keycode))
            {
                return true;
            }
            return false;
        }
        public bool DebugJustUp(KeyCode keycode)
        {
            if (Input.GetKeyUp(keycode))
            {
                return true;
            }
            return false;
        }
    
        /// <summary>
        /// Adds at most one buffer per ButtonType; a type already present keeps its first input
        /// name.
        /// </summary>
        private void AddBuffer(ButtonType type, string inputName)
        {
            if (CheckBuffer(type) == null)
            {
                m_input_buffer.Add(new ButtonBuffer(type, inputName));
            }
        }

        /// <summary>
        /// Clears the buffers first, so a repeated call rebuilds them from the current KeySet names
        /// instead of keeping stale ones.
        /// </summary>
        private void InitialSetting()
        {
            m_input_buffer.Clear();
            m_stick_buffer = null;
    
            AddBuffer(ButtonType.A, A.m_inputName);
            AddBuffer(ButtonType.B, B.m_inputName);
            AddBuffer(ButtonType.X, X.m_inputName);
            AddBuffer(ButtonType.Y, Y.m_inputName);
            AddBuffer(ButtonType.L, L.m_inputName);
            AddBuffer(ButtonType.R, R.m_inputName);
            AddBuffer(ButtonType.ZL, ZL.m_inputName);
            AddBuffer(ButtonType.ZR, ZR.m_inputName);
            AddBuffer(ButtonType.PLUS, PLUS.m_inputName);
            AddBuffer(ButtonType.MINUS, MINUS.m_inputName);
    
    
            // The list order sets each stickNum. The trigger buffer must stay at index 2, because
            // the ZL and ZR queries hard-code that index.
            List<StickBuffer> list = new List<StickBuffer>();
            StickBuffer buffer;
            buffer = new StickBuffer("Vertical", false, "Horizontal", false);
            list.Add(buffer);
            buffer = new StickBuffer("RightAnalogY", false, "RightAnalogX", false);
            list.Add(buffer);
            buffer = new StickBuffer("ZTriger", false, "ZTriger", false);
            list.Add(buffer);
            m_stick_buffer = list.ToArray();
        }
    
        /// <summary>
        /// Returns null while a Fade plays, which makes every button query report false for its
        /// duration. Otherwise it does a linear search by type and returns null for a type that was
        /// never added.
        /// </summary>
        private BaseButtonBuffer CheckBuffer(ButtonType type)
        {
            if(Fade.Instance != null)
            {
                if( Fade.Instance.IsPlay())
                {
                    return null;
                }
            }
            for (int i = 0; i < m_input_buffer.Count; i++)
            {
                if (m_input_buffer[i].m_type == type)
                {
                    return m_input_buffer[i];
                }
            }
            return null;
        }

        /// <summary>
        /// 入力ロック
        /// </summary>
        /// <param name="mode"></param>
        public void SetLoackMode(bool mode)
        {
            // The stick queries check this flag too, while the fade check applies to button
            // queries only.
            m_lock = mode;
        }
    
        /// <summary>
        /// Base type whose methods do nothing or return false, so a subclass overrides only what it
        /// supports.
        /// </summary>
        private class BaseButtonBuffer
        {
            public ButtonType m_type;
            /// <summary>
            /// Seconds the button has been held without a break; it resets to 0 on any frame the
            /// button is up.
            /// </summary>
            public float m_pushTime;
    
            public BaseButtonBuffer()
            {
    
            }
            public virtual void Update() 
            {
    
            }
            public virtual bool Just() { return false; }
            public virtual bool Keep(float t = 0f) { return false; }
            public virtual bool Up() { return false; }
            public virtual bool JustUp() { return false; }
        }
    
        private class ButtonBuffer : BaseButtonBuffer
        {
            public string m_inputName;
    
            public ButtonBuffer(ButtonType type, string inputName)
            {
                m_type = type;
                m_inputName = inputName;
                m_pushTime = 0f;
            }
            /// <summary>
            /// Called by InputManager.Update each frame. It adds that frame's deltaTime while the
            /// button is held, so after 30 frames at 1/60 s the time is about 0.5 and Keep(0.5f)
            /// becomes true.
            /// </summary>
            public override void Update()
            {
                var flag = false;
                if (Input.GetButton(m_inputName))
                {
                    m_pushTime += Time.deltaTime;
                    flag = true;
                }

                if (!flag)
                {
                    m_pushTime = 0f;
                }
            }

            public override bool Just()
            {
                if (Input.GetButtonDown(m_inputName))
                {
                    return true;
                }
                return false;
            }
            /// <summary>
            /// Reads the live button state as well as m_pushTime, so a release this frame returns
            /// false even before Update resets the timer.
            /// </summary>
            public override bool Keep(float t = 0f)
            {
                if (Input.GetButton(m_inputName) && m_pushTime >= t)
                {
                    return true;
                }
                return false;
            }
            /// <summary>
            /// True on every frame the button is not held, not only on the release frame.
            /// </summary>
            public override bool Up()
            {
                if (!Input.GetButton(m_inputName))
                {
                    return true;
                }
                return false;
            }
            public override bool JustUp()
            {
                if (Input.GetButtonUp(m_inputName))
                {
                    return true;
                }
                return false;
            }
        }
    
        /// <summary>
        /// Base type whose methods return 0, so a stick without input reads as centred.
        /// </summary>
        private class BaseStickBuffer
        {
            public BaseStickBuffer()
            {
    
            }
            public virtual void Update() { }
            public virtual float GetVerticalAxis() { return 0f; }
            public virtual float GetHorizontalAxis() { return 0f; }
            public virtual float VerticalAxisJust() { return 0f; }
            public virtual float HorizontalAxisJust() { return 0f; }
            public virtual float VerticalAxisJustUp() { return 0f; }
            public virtual float HorizontalAxisJustUp() { return 0f; }
        }
    
        private class StickBuffer : BaseStickBuffer
        {
            private string m_verticalName = string.Empty;
            private string m_horizontalName = string.Empty;
    
            private float m_prevV = 0f;
            private float m_nowV = 0f;
            private float m_prevH = 0f;
            private float m_nowH = 0f;
            /// <summary>
            /// When set, the axis reading is multiplied by -1 before it is stored; InitialSetting
            /// builds all three sticks with false.
            /// </summary>
            private bool m_verticalInverted;
            private bool m_horizontalInverted;
    
            public StickBuffer(string verticalName, bool verticalInverted,
             string horizontalName, bool horizontalInverted)
            {
                m_verticalName = verticalName;
                m_verticalInverted = verticalInverted;
                m_horizontalName = horizontalName;
                m_horizontalInverted = horizontalInverted;
            }
    
            /// <summary>
            /// Samples the raw axes once per frame and keeps the previous sample, which gives the
            /// edge tests their before and after values. GetAxisRaw applies no smoothing, so a
            /// digital input moves straight between -1, 0 and 1.
            /// </summary>
            public override void Update()
            {
                var nowV = Input.GetAxisRaw(m_verticalName) * (m_verticalInverted ? -1f : 1f);
                var nowH = Input.GetAxisRaw(m_horizontalName) * (m_horizontalInverted ? -1f : 1f);
                m_prevV = m_nowV;
                m_prevH = m_nowH;
            
                m_nowV = nowV;
                m_nowH = nowH;
            }
    
            /// <summary>
            /// Returns the latest sample, or 0 before the first Update.
            /// </summary>
            public override float GetVerticalAxis()
            {
                var v = m_nowV;
                if (v != STICK_NO)
                {
                    return v;
                }
                return STICK_NO;
            }
            public override float GetHorizontalAxis()
            {
                var h = m_nowH;
                if (h != STICK_NO)
                {
                    return h;
                }
                return STICK_NO;
            }
            /// <summary>
            /// An edge fires once per crossing. With the stick held at 1, both samples exceed 0.8
            /// and later frames return 0. Previous 0.7 and current 0.85 gives STICK_UP.
            /// </summary>
            public override float VerticalAxisJust()
            {
                if (m_prevV <= STICK_JUST && m_nowV > STICK_JUST)
                {
                    return STICK_UP;
                }
                else if (m_prevV >= -STICK_JUST && m_nowV < -STICK_JUST)
                {
                    return STICK_DOWN;
                }
                return STICK_NO;
            }
            public override float HorizontalAxisJust()
            {
                if (m_prevH <= STICK_JUST && m_nowH > STICK_JUST)
                {
                    return STICK_RIGHT;
                }
                else if (m_prevH >= -STICK_JUST && m_nowH < -STICK_JUST)
                {
                    return STICK_LEFT;
                }
                return STICK_NO;
            }
    
            /// <summary>
            /// A release counts only when the new sample is exactly 0 and the previous one is at
            /// least 0.8 in magnitude. Easing back through 0.4 first gives 0 on both frames.
            /// </summary>
            public override float VerticalAxisJustUp()
            {
                if (m_prevV >= STICK_JUST && m_nowV == STICK_NO)
                {
                    return STICK_UP;
                }
                else if (m_prevV <= -STICK_JUST && m_nowV == STICK_NO)
                {
                    return STICK_DOWN;
                }
                return STICK_NO;
            }
            public override float HorizontalAxisJustUp()
            {
                if (m_prevH >= STICK_JUST && m_nowH == STICK_NO)
                {
                    return STICK_RIGHT;
                }
                else if (m_prevH <= -STICK_JUST && m_nowH == STICK_NO)
                {
                    return STICK_LEFT;
                }
                return STICK_NO;
            }
        }
    }
}

// Stand-in for the Unity engine (UnityEngine 4.6 API): Input (keys, the Horizontal/Vertical axes, acceleration, touches), KeyCode, Touch.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public enum KeyCode {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5, JoystickButton6,
        JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11, JoystickButton12, JoystickButton13,
        JoystickButton14, JoystickButton15, JoystickButton16, JoystickButton17, JoystickButton18, JoystickButton19
    }

    /// <summary>
    /// Only position and deltaPosition exist in this stub; Unity's Touch also carries fingerId,
    /// phase, tapCount and deltaTime.
    /// </summary>
    public struct Touch {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
    }

    public sealed class Input {
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), pendingDown = new HashSet<KeyCode>(), pendingUp = new HashSet<KeyCode>();
        static HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static float horizontal, vertical;
        internal static Touch[] touches = new Touch[0];

        public static bool GetKey(KeyCode key) { return held.Contains(key) || down.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static Vector3 acceleration { get { return Host.acceleration; } }
        public static int touchCount { get { return touches.Length; } }
        public static Touch GetTouch(int index) { return touches[index]; }
        /// <summary>
        /// An axis name other than Horizontal or Vertical gives 0 in this stub, unlike Unity, which
        /// throws an ArgumentException for an axis that is not set up. Both axes here come from
        /// keys alone, with no joystick input.
        /// </summary>
        public static float GetAxis(string axisName) { return axisName == "Horizontal" ? horizontal : axisName == "Vertical" ? vertical : 0f; }

        internal static void SetKey(KeyCode key, bool isDown) {
            if (isDown && held.Add(key)) pendingDown.Add(key);
            if (!isDown && held.Remove(key)) pendingUp.Add(key);
        }
        internal static void BeginFrame() {
            down = pendingDown; up = pendingUp;
            pendingDown = new HashSet<KeyCode>(); pendingUp = new HashSet<KeyCode>();
            horizontal = Axis(horizontal, KeyCode.RightArrow, KeyCode.D, KeyCode.LeftArrow, KeyCode.A);
            vertical = Axis(vertical, KeyCode.UpArrow, KeyCode.W, KeyCode.DownArrow, KeyCode.S);
        }
        // Input Manager defaults for keyboard axes: sensitivity 3, gravity 3, snap on.
        static float Axis(float v, KeyCode pos, KeyCode altPos, KeyCode neg, KeyCode altNeg) {
            float target = (GetKey(pos) || GetKey(altPos) ? 1f : 0f) - (GetKey(neg) || GetKey(altNeg) ? 1f : 0f);
            float dt = Time.unscaledDeltaTime;
            if (target == 0f) return Mathf.MoveTowards(v, 0f, 3f * dt);
            if (v * target < 0f) v = 0f;
            return Mathf.MoveTowards(v, target, 3f * dt);
        }
        internal static void Reset() {
            held.Clear(); pendingDown.Clear(); pendingUp.Clear(); down.Clear(); up.Clear();
            horizontal = vertical = 0f; touches = new Touch[0];
        }
    }
}

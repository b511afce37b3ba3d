// Stand-in for the game engine's Input System: a keyboard and a mouse whose presses last one frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash,
        LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl,
        Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public abstract class InputControl<TValue> where TValue : struct
    {
        public abstract TValue ReadValue();
    }

    public class ButtonControl : InputControl<float>
    {
        internal int pressedFrame = -1;
        internal float releaseAt = -1f;

        public bool isPressed { get; internal set; }
        /// <summary>True only in the frame the button went down.</summary>
        public bool wasPressedThisFrame => isPressed && pressedFrame == Time.frameCount;
        public override float ReadValue() => isPressed ? 1f : 0f;
    }

    public sealed class KeyControl : ButtonControl
    {
        public Key keyCode { get; internal set; }
    }

    public sealed class Vector2Control : InputControl<Vector2>
    {
        internal Vector2 value;
        public override Vector2 ReadValue() => value;
    }

    public sealed class Keyboard
    {
        private readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();

        /// <summary>
        /// A keyboard is always present here, unlike the Input System, where Keyboard.current is
        /// null when no keyboard is attached; Mouse.current likewise.
        /// </summary>
        public static Keyboard current { get; internal set; } = new Keyboard();

        public KeyControl this[Key key]
        {
            get
            {
                if (!keys.TryGetValue(key, out KeyControl control))
                    keys[key] = control = new KeyControl { keyCode = key };
                return control;
            }
        }

        internal IEnumerable<KeyControl> All => keys.Values;

        public KeyControl aKey => this[Key.A];
        public KeyControl dKey => this[Key.D];
        public KeyControl eKey => this[Key.E];
        public KeyControl qKey => this[Key.Q];
        public KeyControl sKey => this[Key.S];
        public KeyControl wKey => this[Key.W];
        public KeyControl spaceKey => this[Key.Space];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl backspaceKey => this[Key.Backspace];
        public KeyControl digit1Key => this[Key.Digit1];
        public KeyControl digit2Key => this[Key.Digit2];
        public KeyControl digit3Key => this[Key.Digit3];
        public KeyControl digit4Key => this[Key.Digit4];
        public KeyControl numpad1Key => this[Key.Numpad1];
        public KeyControl numpad2Key => this[Key.Numpad2];
        public KeyControl numpad3Key => this[Key.Numpad3];
        public KeyControl numpad4Key => this[Key.Numpad4];
        public KeyControl numpadEnterKey => this[Key.NumpadEnter];
    }

    public sealed class Mouse
    {
        public static Mouse current { get; internal set; } = new Mouse();
        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();
        public Vector2Control delta { get; } = new Vector2Control();
        public Vector2Control scroll { get; } = new Vector2Control();
    }

    /// <summary>What the host player drives: presses and holds, mouse movement and the wheel.</summary>
    public static class InputState
    {
        /// <summary>Presses the button for the next frame; held for the given seconds, or that one frame.</summary>
        public static void Press(ButtonControl button, float holdSeconds = 0f)
        {
            button.isPressed = true;
            button.pressedFrame = Time.frameCount + 1;
            button.releaseAt = Time.time + Mathf.Max(holdSeconds, Scene.FixedStep * 0.5f);
        }

        public static void Press(Key key, float holdSeconds = 0f) => Press(Keyboard.current[key], holdSeconds);

        /// <summary>Adds mouse movement and wheel steps for the next frame.</summary>
        public static void MoveMouse(Vector2 delta) => Mouse.current.delta.value += delta;

        public static void Scroll(float steps) => Mouse.current.scroll.value += new Vector2(0f, steps * 120f);

        internal static void EndFrame()
        {
            foreach (ButtonControl b in Buttons())
                if (b.isPressed && Time.time + 1e-5f >= b.releaseAt && b.pressedFrame <= Time.frameCount) b.isPressed = false;
            Mouse.current.delta.value = Vector2.zero;
            Mouse.current.scroll.value = Vector2.zero;
        }

        private static IEnumerable<ButtonControl> Buttons()
        {
            foreach (KeyControl k in Keyboard.current.All) yield return k;
            yield return Mouse.current.leftButton;
            yield return Mouse.current.rightButton;
        }

        internal static void Reset()
        {
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
        }
    }
}

// Stand-in for the Unity Input System: devices whose controls a host presses and releases
// (ButtonControl.Press/Release mark the frame, so wasPressedThisFrame holds in that frame only; a press
// made between HostLoop frames counts for the next frame, as real input is read at a frame's start).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None = 0,
        Space = 1,
        Enter = 2,
        Tab = 3,
        Backquote = 4,
        Quote = 5,
        Semicolon = 6,
        Comma = 7,
        Period = 8,
        Slash = 9,
        Backslash = 10,
        LeftBracket = 11,
        RightBracket = 12,
        Minus = 13,
        Equals = 14,
        A = 15,
        B = 16,
        C = 17,
        D = 18,
        E = 19,
        F = 20,
        G = 21,
        H = 22,
        I = 23,
        J = 24,
        K = 25,
        L = 26,
        M = 27,
        N = 28,
        O = 29,
        P = 30,
        Q = 31,
        R = 32,
        S = 33,
        T = 34,
        U = 35,
        V = 36,
        W = 37,
        X = 38,
        Y = 39,
        Z = 40,
        Digit1 = 41,
        Digit2 = 42,
        Digit3 = 43,
        Digit4 = 44,
        Digit5 = 45,
        Digit6 = 46,
        Digit7 = 47,
        Digit8 = 48,
        Digit9 = 49,
        Digit0 = 50,
        LeftShift = 51,
        RightShift = 52,
        LeftAlt = 53,
        RightAlt = 54,
        LeftCtrl = 55,
        RightCtrl = 56,
        LeftMeta = 57,
        RightMeta = 58,
        ContextMenu = 59,
        Escape = 60,
        LeftArrow = 61,
        RightArrow = 62,
        UpArrow = 63,
        DownArrow = 64,
        Backspace = 65,
        PageDown = 66,
        PageUp = 67,
        Home = 68,
        End = 69,
        Insert = 70,
        Delete = 71,
        CapsLock = 72,
        NumLock = 73,
        PrintScreen = 74,
        ScrollLock = 75,
        Pause = 76,
        NumpadEnter = 77,
        NumpadDivide = 78,
        NumpadMultiply = 79,
        NumpadPlus = 80,
        NumpadMinus = 81,
        NumpadPeriod = 82,
        NumpadEquals = 83,
        Numpad0 = 84,
        Numpad1 = 85,
        Numpad2 = 86,
        Numpad3 = 87,
        Numpad4 = 88,
        Numpad5 = 89,
        Numpad6 = 90,
        Numpad7 = 91,
        Numpad8 = 92,
        Numpad9 = 93,
        F1 = 94,
        F2 = 95,
        F3 = 96,
        F4 = 97,
        F5 = 98,
        F6 = 99,
        F7 = 100,
        F8 = 101,
        F9 = 102,
        F10 = 103,
        F11 = 104,
        F12 = 105,
        OEM1 = 106,
        OEM2 = 107,
        OEM3 = 108,
        OEM4 = 109,
        OEM5 = 110,
        IMESelected = 111,
        AltGr = 54, LeftWindows = 57, LeftApple = 57, LeftCommand = 57, RightWindows = 58, RightApple = 58, RightCommand = 58
    }

    public abstract class InputControl
    {
        public string name { get; internal set; } = "";
        public string displayName { get => m_Display ?? name; internal set => m_Display = value; }
        string m_Display;
        public string shortDisplayName => displayName;
        public string path => device != null ? "/" + device.name + "/" + name : "/" + name;
        public InputDevice device { get; internal set; }
        public InputControl parent { get; internal set; }
        public bool noisy { get; internal set; }
        public bool synthetic { get; internal set; }
        public abstract object ReadValueAsObject();
        public override string ToString() => GetType().Name + ":" + path;
    }
    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public abstract TValue ReadValue();
        public TValue value => ReadValue();
        public override object ReadValueAsObject() => ReadValue();
        public TValue ReadDefaultValue() => default;
    }

    public class InputDevice : InputControl
    {
        static int s_NextId = 1;
        internal readonly Dictionary<string, InputControl> m_Controls = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);
        public InputDevice() { deviceId = s_NextId++; device = this; }
        public int deviceId { get; }
        public bool added { get; internal set; } = true;
        public bool enabled { get; internal set; } = true;
        /// <summary>
        /// Always true, and lastUpdateTime is always the current clock, whereas Unity reports
        /// whether and when the device last got input.
        /// </summary>
        public bool wasUpdatedThisFrame => true;
        public double lastUpdateTime => Time.realtimeSinceStartupAsDouble;
        public string layout => GetType().Name;
        public IReadOnlyList<InputControl> allControls => m_Controls.Values.ToList();
        public InputControl this[string path] => m_Controls.TryGetValue(path, out var c) ? c : null;
        public override object ReadValueAsObject() => null;
        public virtual void MakeCurrent() { }
        internal T Add<T>(T c, string name) where T : InputControl { c.name = name; c.device = this; c.parent = this; m_Controls[name] = c; return c; }
    }

    public class Keyboard : InputDevice
    {
        public const int KeyCount = 112;
        static Keyboard s_Current;
        /// <summary>The keyboard in use; the stand-in has one unless a host sets this to null.</summary>
        public static Keyboard current { get => s_Current; set => s_Current = value; }
        /// <summary>
        /// A keyboard is made and registered the first time the type is touched, so current is not
        /// null unless a host sets it; in Unity current is read-only and null until a keyboard is
        /// present.
        /// </summary>
        static Keyboard() { s_Current = new Keyboard(); InputSystem.AddExisting(s_Current); }
        readonly KeyControl[] m_Keys = new KeyControl[KeyCount];
        public Keyboard()
        {
            name = "Keyboard";
            for (int i = 1; i < KeyCount; i++) { var k = (Key)i; m_Keys[i] = Add(new KeyControl { keyCode = k }, Enum.GetName(typeof(Key), k)); }
            anyKey = Add(new AnyKeyControl(this), "anyKey");
            // shift, ctrl and alt read the two keys' isPressed but never record a press frame, so
            // their wasPressedThisFrame and wasReleasedThisFrame stay false and Press on them
            // leaves isPressed unchanged; Unity tracks them like other buttons.
            shiftKey = Add(new ButtonControl(() => this[Key.LeftShift].isPressed || this[Key.RightShift].isPressed), "shift");
            ctrlKey = Add(new ButtonControl(() => this[Key.LeftCtrl].isPressed || this[Key.RightCtrl].isPressed), "ctrl");
            altKey = Add(new ButtonControl(() => this[Key.LeftAlt].isPressed || this[Key.RightAlt].isPressed), "alt");
        }
        public KeyControl this[Key key] => key > Key.None && (int)key < KeyCount ? m_Keys[(int)key] : throw new ArgumentOutOfRangeException(nameof(key));
        public IReadOnlyList<KeyControl> allKeys => m_Keys.Skip(1).ToList();
        public AnyKeyControl anyKey { get; }
        public ButtonControl shiftKey { get; }
        public ButtonControl ctrlKey { get; }
        public ButtonControl altKey { get; }
        public string keyboardLayout => "US";
#pragma warning disable CS0067
        /// <summary>
        /// Never raised: Press on a key produces no text, unlike Unity, which sends typed
        /// characters here.
        /// </summary>
        public event Action<char> onTextInput;
#pragma warning restore CS0067
        public void SetIMEEnabled(bool enabled) { }
        public override void MakeCurrent() => current = this;
        public KeyControl spaceKey => this[Key.Space];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl tabKey => this[Key.Tab];
        public KeyControl backquoteKey => this[Key.Backquote];
        public KeyControl quoteKey => this[Key.Quote];
        public KeyControl semicolonKey => this[Key.Semicolon];
        public KeyControl commaKey => this[Key.Comma];
        public KeyControl periodKey => this[Key.Period];
        public KeyControl slashKey => this[Key.Slash];
        public KeyControl backslashKey => this[Key.Backslash];
        public KeyControl leftBracketKey => this[Key.LeftBracket];
        public KeyControl rightBracketKey => this[Key.RightBracket];
        public KeyControl minusKey => this[Key.Minus];
        public KeyControl equalsKey => this[Key.Equals];
        public KeyControl aKey => this[Key.A];
        public KeyControl bKey => this[Key.B];
        public KeyControl cKey => this[Key.C];
        public KeyControl dKey => this[Key.D];
        public KeyControl eKey => this[Key.E];
        public KeyControl fKey => this[Key.F];
        public KeyControl gKey => this[Key.G];
        public KeyControl hKey => this[Key.H];
        public KeyControl iKey => this[Key.I];
        public KeyControl jKey => this[Key.J];
        public KeyControl kKey => this[Key.K];
        public KeyControl lKey => this[Key.L];
        public KeyControl mKey => this[Key.M];
        public KeyControl nKey => this[Key.N];
        public KeyControl oKey => this[Key.O];
        public KeyControl pKey => this[Key.P];
        public KeyControl qKey => this[Key.Q];
        public KeyControl rKey => this[Key.R];
        public KeyControl sKey => this[Key.S];
        public KeyControl tKey => this[Key.T];
        public KeyControl uKey => this[Key.U];
        public KeyControl vKey => this[Key.V];
        public KeyControl wKey => this[Key.W];
        public KeyControl xKey => this[Key.X];
        public KeyControl yKey => this[Key.Y];
        public KeyControl zKey => this[Key.Z];
        public KeyControl digit1Key => this[Key.Digit1];
        public KeyControl digit2Key => this[Key.Digit2];
        public KeyControl digit3Key => this[Key.Digit3];
        public KeyControl digit4Key => this[Key.Digit4];
        public KeyControl digit5Key => this[Key.Digit5];
        public KeyControl digit6Key => this[Key.Digit6];
        public KeyControl digit7Key => this[Key.Digit7];
        public KeyControl digit8Key => this[Key.Digit8];
        public KeyControl digit9Key => this[Key.Digit9];
        public KeyControl digit0Key => this[Key.Digit0];
        public KeyControl leftShiftKey => this[Key.LeftShift];
        public KeyControl rightShiftKey => this[Key.RightShift];
        public KeyControl leftAltKey => this[Key.LeftAlt];
        public KeyControl rightAltKey => this[Key.RightAlt];
        public KeyControl leftCtrlKey => this[Key.LeftCtrl];
        public KeyControl rightCtrlKey => this[Key.RightCtrl];
        public KeyControl leftMetaKey => this[Key.LeftMeta];
        public KeyControl rightMetaKey => this[Key.RightMeta];
        public KeyControl contextMenuKey => this[Key.ContextMenu];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl leftArrowKey => this[Key.LeftArrow];
        public KeyControl rightArrowKey => this[Key.RightArrow];
        public KeyControl upArrowKey => this[Key.UpArrow];
        public KeyControl downArrowKey => this[Key.DownArrow];
        public KeyControl backspaceKey => this[Key.Backspace];
        public KeyControl pageDownKey => this[Key.PageDown];
        public KeyControl pageUpKey => this[Key.PageUp];
        public KeyControl homeKey => this[Key.Home];
        public KeyControl endKey => this[Key.End];
        public KeyControl insertKey => this[Key.Insert];
        public KeyControl deleteKey => this[Key.Delete];
        public KeyControl capsLockKey => this[Key.CapsLock];
        public KeyControl numLockKey => this[Key.NumLock];
        public KeyControl printScreenKey => this[Key.PrintScreen];
        public KeyControl scrollLockKey => this[Key.ScrollLock];
        public KeyControl pauseKey => this[Key.Pause];
        public KeyControl numpadEnterKey => this[Key.NumpadEnter];
        public KeyControl numpadDivideKey => this[Key.NumpadDivide];
        public KeyControl numpadMultiplyKey => this[Key.NumpadMultiply];
        public KeyControl numpadPlusKey => this[Key.NumpadPlus];
        public KeyControl numpadMinusKey => this[Key.NumpadMinus];
        public KeyControl numpadPeriodKey => this[Key.NumpadPeriod];
        public KeyControl numpadEqualsKey => this[Key.NumpadEquals];
        public KeyControl numpad0Key => this[Key.Numpad0];
        public KeyControl numpad1Key => this[Key.Numpad1];
        public KeyControl numpad2Key => this[Key.Numpad2];
        public KeyControl numpad3Key => this[Key.Numpad3];
        public KeyControl numpad4Key => this[Key.Numpad4];
        public KeyControl numpad5Key => this[Key.Numpad5];
        public KeyControl numpad6Key => this[Key.Numpad6];
        public KeyControl numpad7Key => this[Key.Numpad7];
        public KeyControl numpad8Key => this[Key.Numpad8];
        public KeyControl numpad9Key => this[Key.Numpad9];
        public KeyControl f1Key => this[Key.F1];
        public KeyControl f2Key => this[Key.F2];
        public KeyControl f3Key => this[Key.F3];
        public KeyControl f4Key => this[Key.F4];
        public KeyControl f5Key => this[Key.F5];
        public KeyControl f6Key => this[Key.F6];
        public KeyControl f7Key => this[Key.F7];
        public KeyControl f8Key => this[Key.F8];
        public KeyControl f9Key => this[Key.F9];
        public KeyControl f10Key => this[Key.F10];
        public KeyControl f11Key => this[Key.F11];
        public KeyControl f12Key => this[Key.F12];
        public KeyControl oEM1Key => this[Key.OEM1];
        public KeyControl oEM2Key => this[Key.OEM2];
        public KeyControl oEM3Key => this[Key.OEM3];
        public KeyControl oEM4Key => this[Key.OEM4];
        public KeyControl oEM5Key => this[Key.OEM5];
        public KeyControl iMESelectedKey => this[Key.IMESelected];
        public KeyControl leftWindowsKey => this[Key.LeftMeta];
        public KeyControl rightWindowsKey => this[Key.RightMeta];
        public KeyControl leftAppleKey => this[Key.LeftMeta];
        public KeyControl rightAppleKey => this[Key.RightMeta];
        public KeyControl leftCommandKey => this[Key.LeftMeta];
        public KeyControl rightCommandKey => this[Key.RightMeta];
        public KeyControl altGrKey => this[Key.RightAlt];
    }

    public class Pointer : InputDevice
    {
        public Vector2Control position { get; }
        /// <summary>
        /// position, delta and scroll keep whatever Set last wrote; Unity resets delta and scroll
        /// to zero each frame.
        /// </summary>
        public Vector2Control delta { get; }
        public ButtonControl press { get; }
        public Pointer() { position = Add(new Vector2Control(), "position"); delta = Add(new Vector2Control(), "delta"); press = Add(new ButtonControl(), "press"); }
    }
    public class Mouse : Pointer
    {
        static Mouse s_Current;
        public static Mouse current { get => s_Current; set => s_Current = value; }
        static Mouse() { s_Current = new Mouse(); InputSystem.AddExisting(s_Current); }
        public Mouse()
        {
            name = "Mouse";
            leftButton = Add(new ButtonControl(), "leftButton"); rightButton = Add(new ButtonControl(), "rightButton"); middleButton = Add(new ButtonControl(), "middleButton");
            forwardButton = Add(new ButtonControl(), "forwardButton"); backButton = Add(new ButtonControl(), "backButton");
            scroll = Add(new Vector2Control(), "scroll");
        }
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }
        public ButtonControl forwardButton { get; }
        public ButtonControl backButton { get; }
        public Vector2Control scroll { get; }
        /// <summary>
        /// Only rewrites the position control; Unity also moves the system cursor.
        /// </summary>
        public void WarpCursorPosition(Vector2 position) => this.position.Set(position);
        public override void MakeCurrent() => current = this;
    }
    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; set; }
        public static IReadOnlyList<Gamepad> all => InputSystem.devices.OfType<Gamepad>().ToList();
        public Gamepad()
        {
            name = "Gamepad";
            foreach (var n in new[] { "buttonSouth", "buttonNorth", "buttonEast", "buttonWest", "leftShoulder", "rightShoulder", "leftTrigger", "rightTrigger", "startButton", "selectButton", "leftStickButton", "rightStickButton" }) Add(new ButtonControl(), n);
            leftStick = Add(new Vector2Control(), "leftStick"); rightStick = Add(new Vector2Control(), "rightStick"); dpad = Add(new Vector2Control(), "dpad");
        }
        ButtonControl B(string n) => (ButtonControl)m_Controls[n];
        public ButtonControl buttonSouth => B("buttonSouth");
        public ButtonControl buttonNorth => B("buttonNorth");
        public ButtonControl buttonEast => B("buttonEast");
        public ButtonControl buttonWest => B("buttonWest");
        public ButtonControl aButton => buttonSouth;
        public ButtonControl bButton => buttonEast;
        public ButtonControl xButton => buttonWest;
        public ButtonControl yButton => buttonNorth;
        public ButtonControl leftShoulder => B("leftShoulder");
        public ButtonControl rightShoulder => B("rightShoulder");
        public ButtonControl leftTrigger => B("leftTrigger");
        public ButtonControl rightTrigger => B("rightTrigger");
        public ButtonControl startButton => B("startButton");
        public ButtonControl selectButton => B("selectButton");
        public ButtonControl leftStickButton => B("leftStickButton");
        public ButtonControl rightStickButton => B("rightStickButton");
        public Vector2Control leftStick { get; }
        public Vector2Control rightStick { get; }
        public Vector2Control dpad { get; }
        public void SetMotorSpeeds(float low, float high) { }
        public override void MakeCurrent() => current = this;
    }

    public enum InputDeviceChange { Added = 0, Removed = 1, Disconnected = 2, Reconnected = 3, Enabled = 4, Disabled = 5, UsageChanged = 6, ConfigurationChanged = 7 }
    public static class InputSystem
    {
        static readonly List<InputDevice> s_Devices = new List<InputDevice>();
        public static IReadOnlyList<InputDevice> devices => s_Devices.ToList();
        public static string version => "1.7.0";
#pragma warning disable CS0067
        /// <summary>
        /// Only onDeviceChange is raised, by AddDevice and RemoveDevice; Unity raises the other
        /// three on each input update and passes an InputEventPtr and a device to onEvent.
        /// </summary>
        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;
        public static event Action onBeforeUpdate;
        public static event Action onAfterUpdate;
        public static event Action<object, object> onEvent;
#pragma warning restore CS0067
        internal static void AddExisting(InputDevice d) { if (!s_Devices.Contains(d)) s_Devices.Add(d); }
        public static TDevice AddDevice<TDevice>(string name = null) where TDevice : InputDevice, new() { var d = new TDevice(); if (name != null) d.name = name; AddExisting(d); onDeviceChange?.Invoke(d, InputDeviceChange.Added); return d; }
        /// <summary>
        /// Leaves Keyboard.current, Mouse.current and Gamepad.current as they were, so
        /// "&lt;Keyboard&gt;/e" still resolves to a removed keyboard; Unity clears current when
        /// that device is removed.
        /// </summary>
        public static void RemoveDevice(InputDevice d) { if (s_Devices.Remove(d)) onDeviceChange?.Invoke(d, InputDeviceChange.Removed); }
        public static void EnableDevice(InputDevice d) => d.enabled = true;
        public static void DisableDevice(InputDevice d) => d.enabled = false;
        public static InputDevice GetDevice(string nameOrLayout) => s_Devices.FirstOrDefault(d => d.name == nameOrLayout || d.layout == nameOrLayout);
        public static TDevice GetDevice<TDevice>() where TDevice : InputDevice => s_Devices.OfType<TDevice>().FirstOrDefault();
        public static InputDevice GetDeviceById(int id) => s_Devices.FirstOrDefault(d => d.deviceId == id);
        /// <summary>
        /// Both do nothing, where Unity processes queued events in Update and QueueStateEvent
        /// queues state for it; InputState.Change is what presses keys here.
        /// </summary>
        public static void Update() { }
        public static void QueueStateEvent<TState>(InputDevice device, TState state, double time = -1) where TState : struct { }
    }

    public enum InputActionType { Value = 0, Button = 1, PassThrough = 2 }
    public enum InputActionPhase { Disabled = 0, Waiting = 1, Started = 2, Performed = 3, Canceled = 4 }

    public struct InputBinding
    {
        public string name { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string interactions { get; set; }
        public string processors { get; set; }
        public string groups { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
        public string effectivePath => overridePath ?? path;
        public InputBinding(string path, string action = null, string groups = null, string processors = null, string interactions = null, string name = null) : this() { this.path = path; this.action = action; this.groups = groups; this.processors = processors; this.interactions = interactions; this.name = name; }
        public string ToDisplayString() => InputControlPath.ToHumanReadableString(effectivePath);
    }
    public static class InputControlPath
    {
        /// <summary>
        /// Only capitalises the last path segment: "&lt;Keyboard&gt;/e" gives "E" and
        /// "&lt;Keyboard&gt;/leftShift" gives "LeftShift", while Unity gives the control's display
        /// name.
        /// </summary>
        public static string ToHumanReadableString(string path) { if (string.IsNullOrEmpty(path)) return ""; var last = path.Substring(path.LastIndexOf('/') + 1); return last.Length > 0 ? char.ToUpperInvariant(last[0]) + last.Substring(1) : last; }
        /// <summary>
        /// A case-insensitive comparison after dropping "&lt;" and "&gt;", so
        /// "&lt;Keyboard&gt;/space" matches "/Keyboard/Space"; Unity's wildcards and usages are not
        /// understood.
        /// </summary>
        public static bool Matches(string expected, InputControl control) => control != null && string.Equals(expected?.TrimStart('<').Replace(">", ""), control.path.TrimStart('/'), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>An action bound to control paths like "&lt;Keyboard&gt;/e"; it reads the stand-in devices.</summary>
    public class InputAction
    {
        public struct CallbackContext
        {
            internal InputAction m_Action; internal InputActionPhase m_Phase;
            public InputAction action => m_Action;
            public InputActionPhase phase => m_Phase;
            public bool started => m_Phase == InputActionPhase.Started;
            public bool performed => m_Phase == InputActionPhase.Performed;
            public bool canceled => m_Phase == InputActionPhase.Canceled;
            public InputControl control => m_Action?.activeControl;
            public double time => Time.realtimeSinceStartupAsDouble;
            public double startTime => time;
            public double duration => 0;
            public TValue ReadValue<TValue>() where TValue : struct => m_Action != null ? m_Action.ReadValue<TValue>() : default;
            public object ReadValueAsObject() => m_Action?.ReadValueAsObject();
            public bool ReadValueAsButton() => m_Action != null && m_Action.IsPressed();
        }
        readonly List<InputBinding> m_Bindings = new List<InputBinding>();
        public InputAction() : this(null) { }
        /// <summary>
        /// interactions and processors are only stored in the binding and nothing reads them when
        /// pressed state or values are worked out, whereas Unity applies them.
        /// </summary>
        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null, string interactions = null, string processors = null, string expectedControlType = null)
        {
            this.name = name ?? ""; this.type = type; this.expectedControlType = expectedControlType;
            if (!string.IsNullOrEmpty(binding)) AddBinding(binding, interactions, processors);
        }
        public string name { get; }
        public InputActionType type { get; }
        public string expectedControlType { get; set; }
        public Guid id { get; } = Guid.NewGuid();
        public InputActionMap actionMap { get; internal set; }
        public bool enabled { get; private set; }
        public InputActionPhase phase => !enabled ? InputActionPhase.Disabled : IsPressed() ? InputActionPhase.Performed : InputActionPhase.Waiting;
        public bool triggered => WasPerformedThisFrame();
        public IReadOnlyList<InputBinding> bindings => m_Bindings;
        public IReadOnlyList<InputControl> controls => m_Bindings.Select(b => Resolve(b.effectivePath)).Where(c => c != null).ToList();
        public InputControl activeControl => controls.FirstOrDefault(c => c is ButtonControl b ? b.isPressed : true);
#pragma warning disable CS0067
        /// <summary>
        /// Only Raise invokes these: pressing a bound control fires none of them, and phase shows
        /// only Disabled, Waiting or Performed, whereas Unity calls them as an enabled action's
        /// controls change.
        /// </summary>
        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;
#pragma warning restore CS0067
        /// <summary>Stand-in: raises started/performed/canceled for a host simulating input.</summary>
        public void Raise(InputActionPhase p)
        {
            var ctx = new CallbackContext { m_Action = this, m_Phase = p };
            if (p == InputActionPhase.Started) started?.Invoke(ctx); else if (p == InputActionPhase.Performed) performed?.Invoke(ctx); else if (p == InputActionPhase.Canceled) canceled?.Invoke(ctx);
        }
        public void Enable() => enabled = true;
        public void Disable() => enabled = false;
        public void Dispose() { }
        public BindingSyntax AddBinding(string path, string interactions = null, string processors = null, string groups = null)
        {
            m_Bindings.Add(new InputBinding(path, name, groups, processors, interactions)); return new BindingSyntax(this, m_Bindings.Count - 1);
        }
        public struct BindingSyntax { readonly InputAction a; readonly int i; internal BindingSyntax(InputAction a, int i) { this.a = a; this.i = i; } public BindingSyntax WithInteractions(string s) { var b = a.m_Bindings[i]; b.interactions = s; a.m_Bindings[i] = b; return this; } }
        /// <summary>
        /// group is ignored, so with path null every binding of the action gets newPath; Unity also
        /// picks bindings by group.
        /// </summary>
        public void ApplyBindingOverride(string newPath, string group = null, string path = null) { for (int i = 0; i < m_Bindings.Count; i++) { var b = m_Bindings[i]; if (path == null || b.path == path) { b.overridePath = newPath; m_Bindings[i] = b; } } }
        public void ApplyBindingOverride(int bindingIndex, string path) { var b = m_Bindings[bindingIndex]; b.overridePath = path; m_Bindings[bindingIndex] = b; }
        public void RemoveAllBindingOverrides() { for (int i = 0; i < m_Bindings.Count; i++) { var b = m_Bindings[i]; b.overridePath = null; m_Bindings[i] = b; } }
        public string GetBindingDisplayString(int bindingIndex = 0) => bindingIndex < m_Bindings.Count ? m_Bindings[bindingIndex].ToDisplayString() : "";
        public string GetBindingDisplayString() => string.Join(" | ", m_Bindings.Select(b => b.ToDisplayString()));
        /// <summary>
        /// Only bound ButtonControls count, so an action bound to a stick or position never reads
        /// as pressed, while Unity compares any control's actuation with the press point.
        /// </summary>
        public bool IsPressed() => enabled && controls.OfType<ButtonControl>().Any(b => b.isPressed);
        public bool IsInProgress() => IsPressed();
        public bool WasPressedThisFrame() => enabled && controls.OfType<ButtonControl>().Any(b => b.wasPressedThisFrame);
        public bool WasReleasedThisFrame() => enabled && controls.OfType<ButtonControl>().Any(b => b.wasReleasedThisFrame);
        public bool WasPerformedThisFrame() => WasPressedThisFrame();
        public bool WasCompletedThisFrame() => WasReleasedThisFrame();
        /// <summary>
        /// Reads the first bound control that is held or is not a button, even while the action is
        /// disabled; Unity returns the default value for a disabled action.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            var c = activeControl;
            object v = c?.ReadValueAsObject();
            if (v is TValue t) return t;
            if (typeof(TValue) == typeof(float) && c is ButtonControl bc) return (TValue)(object)(bc.isPressed ? 1f : 0f);
            return default;
        }
        public object ReadValueAsObject() => activeControl?.ReadValueAsObject();
        /// <summary>
        /// Handles plain "&lt;Device&gt;/control" paths only: Keyboard, Mouse and Gamepad go to
        /// their current device (Gamepad.current is null until set), other names to GetDevice, and
        /// a one-digit keyboard segment such as "1" becomes Digit1; Unity's wildcards and usages
        /// give null here.
        /// </summary>
        internal static InputControl Resolve(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            var parts = path.Split('/'); if (parts.Length < 2) return null;
            var dev = parts[0].Trim('<', '>');
            var ctrl = string.Join("/", parts.Skip(1));
            InputDevice d = dev.Equals("Keyboard", StringComparison.OrdinalIgnoreCase) ? Keyboard.current
                : dev.Equals("Mouse", StringComparison.OrdinalIgnoreCase) ? Mouse.current
                : dev.Equals("Gamepad", StringComparison.OrdinalIgnoreCase) ? Gamepad.current
                : InputSystem.GetDevice(dev);
            if (d == null) return null;
            if (d is Keyboard kb)
            {
                var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { ["escape"] = "Escape", ["space"] = "Space", ["enter"] = "Enter", ["leftShift"] = "LeftShift", ["rightShift"] = "RightShift", ["leftCtrl"] = "LeftCtrl", ["rightCtrl"] = "RightCtrl", ["upArrow"] = "UpArrow", ["downArrow"] = "DownArrow", ["leftArrow"] = "LeftArrow", ["rightArrow"] = "RightArrow" };
                if (ctrl.Length == 1 && char.IsDigit(ctrl[0])) ctrl = "Digit" + ctrl;
                if (map.TryGetValue(ctrl, out var m)) ctrl = m;
                if (Enum.TryParse<Key>(ctrl, true, out var key) && key != Key.None) return kb[key];
            }
            return d[ctrl];
        }
    }
    public sealed class InputActionMap
    {
        readonly List<InputAction> m_Actions = new List<InputAction>();
        public InputActionMap(string name = null) { this.name = name ?? ""; }
        public string name { get; }
        public InputActionAsset asset { get; internal set; }
        public bool enabled => m_Actions.Count > 0 && m_Actions.All(a => a.enabled);
        public IReadOnlyList<InputAction> actions => m_Actions;
        public InputAction this[string actionNameOrId] => FindAction(actionNameOrId, true);
        public InputAction FindAction(string nameOrId, bool throwIfNotFound = false) { var a = m_Actions.FirstOrDefault(x => string.Equals(x.name, nameOrId, StringComparison.OrdinalIgnoreCase) || x.id.ToString() == nameOrId); if (a == null && throwIfNotFound) throw new ArgumentException("No action '" + nameOrId + "' in map '" + name + "'"); return a; }
        public InputAction AddAction(string name, InputActionType type = InputActionType.Value, string binding = null, string interactions = null, string processors = null, string groups = null, string expectedControlLayout = null)
        { var a = new InputAction(name, type, binding, interactions, processors, expectedControlLayout) { actionMap = this }; m_Actions.Add(a); return a; }
        public void Enable() { foreach (var a in m_Actions) a.Enable(); }
        public void Disable() { foreach (var a in m_Actions) a.Disable(); }
        public void Dispose() { }
    }
    public class InputActionAsset : ScriptableObject
    {
        readonly List<InputActionMap> m_Maps = new List<InputActionMap>();
        public IReadOnlyList<InputActionMap> actionMaps => m_Maps;
        public bool enabled => m_Maps.All(m => m.enabled);
        public InputAction this[string actionNameOrId] => FindAction(actionNameOrId, true);
        public InputActionMap AddActionMap(string name) { var m = new InputActionMap(name) { asset = this }; m_Maps.Add(m); return m; }
        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false) { var m = m_Maps.FirstOrDefault(x => string.Equals(x.name, nameOrId, StringComparison.OrdinalIgnoreCase)); if (m == null && throwIfNotFound) throw new ArgumentException("No map " + nameOrId); return m; }
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            int slash = actionNameOrId.IndexOf('/');
            InputAction a = slash > 0 ? FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1)) : m_Maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(x => x != null);
            if (a == null && throwIfNotFound) throw new ArgumentException("No action " + actionNameOrId);
            return a;
        }
        public void Enable() { foreach (var m in m_Maps) m.Enable(); }
        public void Disable() { foreach (var m in m_Maps) m.Disable(); }
        /// <summary>
        /// The JSON is ignored and an empty asset comes back, and ToJson always gives "{}"; Unity
        /// parses and writes the actual maps.
        /// </summary>
        public static InputActionAsset FromJson(string json) => CreateInstance<InputActionAsset>();
        public string ToJson() => "{}";
    }
    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }
        public static InputActionReference Create(InputAction action) { var r = CreateInstance<InputActionReference>(); r.action = action; return r; }
        public void Set(InputAction action) => this.action = action;
        public static implicit operator InputAction(InputActionReference r) => r?.action;
    }
    public class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions { get; set; }
        public InputActionMap currentActionMap { get; set; }
        public string defaultActionMap { get; set; }
        /// <summary>
        /// Only stores the map; Unity's SwitchCurrentActionMap also disables the previous map and
        /// enables the new one.
        /// </summary>
        public void SwitchCurrentActionMap(string mapNameOrId) => currentActionMap = actions?.FindActionMap(mapNameOrId);
        public void ActivateInput() => currentActionMap?.Enable();
        public void DeactivateInput() => currentActionMap?.Disable();
    }
    public static class InputActionRebindingExtensions
    {
        public sealed class RebindingOperation : IDisposable
        {
            public RebindingOperation WithControlsExcluding(string path) => this;
            public RebindingOperation WithCancelingThrough(string path) => this;
            public RebindingOperation OnComplete(Action<RebindingOperation> callback) => this;
            public RebindingOperation OnCancel(Action<RebindingOperation> callback) => this;
            public RebindingOperation Start() => this;
            public void Cancel() { }
            public void Dispose() { }
        }
        /// <summary>
        /// Every call is a no-op: Start changes no binding and the OnComplete and OnCancel
        /// callbacks are never invoked, unlike Unity, which waits for the next control actuated.
        /// </summary>
        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1) => new RebindingOperation();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl<float>
    {
        bool m_Pressed, m_PressedOutside, m_ReleasedOutside; int m_PressedFrame = -1, m_ReleasedFrame = -1;
        // A change made between frames belongs to the next frame, as input is read at a frame's start.
        static bool ThisFrame(int at, bool outside) => at == Time.frameCount || outside && HostLoop.InFrame && at == Time.frameCount - 1;
        readonly Func<bool> m_Derived;
        public ButtonControl() { }
        internal ButtonControl(Func<bool> derived) { m_Derived = derived; }
        public float pressPoint { get; set; } = -1f;
        public bool isPressed => m_Derived != null ? m_Derived() : m_Pressed;
        public bool wasPressedThisFrame => ThisFrame(m_PressedFrame, m_PressedOutside);
        public bool wasReleasedThisFrame => ThisFrame(m_ReleasedFrame, m_ReleasedOutside);
        public override float ReadValue() => isPressed ? 1f : 0f;
        /// <summary>Stand-in: presses the control in the current frame.</summary>
        public void Press() { if (!m_Pressed) { m_Pressed = true; m_PressedFrame = Time.frameCount; m_PressedOutside = !HostLoop.InFrame; } }
        /// <summary>Stand-in: releases the control in the current frame.</summary>
        public void Release() { if (m_Pressed) { m_Pressed = false; m_ReleasedFrame = Time.frameCount; m_ReleasedOutside = !HostLoop.InFrame; } }
    }
    public class KeyControl : ButtonControl
    {
        public Key keyCode { get; internal set; }
        public int scanCode => (int)keyCode;
    }
    public class AnyKeyControl : ButtonControl
    {
        readonly Keyboard m_Keyboard;
        internal AnyKeyControl(Keyboard k) { m_Keyboard = k; }
        /// <summary>
        /// These hide rather than override the ButtonControl members, so through a ButtonControl
        /// reference, as InputAction uses for a "&lt;Keyboard&gt;/anyKey" binding, isPressed reads
        /// the control's own flag, which keys never set; Unity's anyKey works through any
        /// reference.
        /// </summary>
        public new bool isPressed => m_Keyboard.allKeys.Any(k => k.isPressed);
        public new bool wasPressedThisFrame => m_Keyboard.allKeys.Any(k => k.wasPressedThisFrame);
        public override float ReadValue() => isPressed ? 1f : 0f;
    }
    public class AxisControl : InputControl<float>
    {
        float m_Value;
        public override float ReadValue() => m_Value;
        public void Set(float v) => m_Value = v;
    }
    public class Vector2Control : InputControl<Vector2>
    {
        Vector2 m_Value;
        public AxisControl x { get; } = new AxisControl();
        public AxisControl y { get; } = new AxisControl();
        public override Vector2 ReadValue() => m_Value;
        /// <summary>Stand-in: sets the value a host reports.</summary>
        public void Set(Vector2 v) { m_Value = v; x.Set(v.x); y.Set(v.y); }
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    public struct InputEventPtr { public bool valid => false; public double time => 0; public int deviceId => 0; }
    public struct KeyboardState { public byte[] keys; public KeyboardState(params Key[] pressed) { keys = new byte[16]; foreach (var k in pressed) keys[(int)k / 8] |= (byte)(1 << ((int)k % 8)); } }
    public struct MouseState { public Vector2 position; public Vector2 delta; public Vector2 scroll; public ushort buttons; }
    public static class InputState
    {
        public static double currentTime => Time.realtimeSinceStartupAsDouble;
        public static void Change<TState>(InputDevice device, TState state) where TState : struct
        {
            // Only a KeyboardState on a Keyboard is applied, each key through Press or Release;
            // other devices and state types are ignored, whereas Unity writes state to any device.
            if (device is Keyboard kb && state is KeyboardState ks && ks.keys != null)
                for (int i = 1; i < Keyboard.KeyCount; i++) { bool down = (ks.keys[i / 8] & (1 << (i % 8))) != 0; if (down) kb[(Key)i].Press(); else kb[(Key)i].Release(); }
        }
    }
    public static class StateEvent { }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : UnityEngine.EventSystems.BaseInputModule
    {
        public InputActionAsset actionsAsset { get; set; }
        public InputActionReference point { get; set; }
        public InputActionReference leftClick { get; set; }
        public InputActionReference submit { get; set; }
        public InputActionReference cancel { get; set; }
        public InputActionReference move { get; set; }
        public bool deselectOnBackgroundClick { get; set; } = true;
    }
    public class VirtualMouseInput : MonoBehaviour { }
}

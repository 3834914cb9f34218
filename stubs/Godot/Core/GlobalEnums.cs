// Stand-in for the Godot engine's C# API: global enums (keys, mouse and joypad buttons, alignment, sides...).
namespace Godot;

public enum Key : long
{
    None = 0,
    Special = 4194304,
    Escape = 4194305,
    Tab = 4194306,
    Backtab = 4194307,
    Backspace = 4194308,
    Enter = 4194309,
    KpEnter = 4194310,
    Insert = 4194311,
    Delete = 4194312,
    Pause = 4194313,
    Print = 4194314,
    Sysreq = 4194315,
    Clear = 4194316,
    Home = 4194317,
    End = 4194318,
    Left = 4194319,
    Up = 4194320,
    Right = 4194321,
    Down = 4194322,
    Pageup = 4194323,
    Pagedown = 4194324,
    Shift = 4194325,
    Ctrl = 4194326,
    Meta = 4194327,
    Alt = 4194328,
    Capslock = 4194329,
    Numlock = 4194330,
    Scrolllock = 4194331,
    F1 = 4194332,
    F2 = 4194333,
    F3 = 4194334,
    F4 = 4194335,
    F5 = 4194336,
    F6 = 4194337,
    F7 = 4194338,
    F8 = 4194339,
    F9 = 4194340,
    F10 = 4194341,
    F11 = 4194342,
    F12 = 4194343,
    F13 = 4194344,
    F14 = 4194345,
    F15 = 4194346,
    F16 = 4194347,
    KpMultiply = 4194433,
    KpDivide = 4194434,
    KpSubtract = 4194435,
    KpPeriod = 4194436,
    KpAdd = 4194437,
    Kp0 = 4194438,
    Kp1 = 4194439,
    Kp2 = 4194440,
    Kp3 = 4194441,
    Kp4 = 4194442,
    Kp5 = 4194443,
    Kp6 = 4194444,
    Kp7 = 4194445,
    Kp8 = 4194446,
    Kp9 = 4194447,
    Menu = 4194370,
    Hyper = 4194371,
    Help = 4194373,
    Back = 4194376,
    Forward = 4194377,
    Stop = 4194378,
    Refresh = 4194379,
    VolumeDown = 4194380,
    VolumeMute = 4194381,
    VolumeUp = 4194382,
    Unknown = 8388607,
    Space = 32,
    Exclam = 33,
    Quotedbl = 34,
    Numbersign = 35,
    Dollar = 36,
    Percent = 37,
    Ampersand = 38,
    Apostrophe = 39,
    Parenleft = 40,
    Parenright = 41,
    Asterisk = 42,
    Plus = 43,
    Comma = 44,
    Minus = 45,
    Period = 46,
    Slash = 47,
    Key0 = 48,
    Key1 = 49,
    Key2 = 50,
    Key3 = 51,
    Key4 = 52,
    Key5 = 53,
    Key6 = 54,
    Key7 = 55,
    Key8 = 56,
    Key9 = 57,
    Colon = 58,
    Semicolon = 59,
    Less = 60,
    Equal = 61,
    Greater = 62,
    Question = 63,
    At = 64,
    A = 65,
    B = 66,
    C = 67,
    D = 68,
    E = 69,
    F = 70,
    G = 71,
    H = 72,
    I = 73,
    J = 74,
    K = 75,
    L = 76,
    M = 77,
    N = 78,
    O = 79,
    P = 80,
    Q = 81,
    R = 82,
    S = 83,
    T = 84,
    U = 85,
    V = 86,
    W = 87,
    X = 88,
    Y = 89,
    Z = 90,
    Bracketleft = 91,
    Backslash = 92,
    Bracketright = 93,
    Asciicircum = 94,
    Underscore = 95,
    Quoteleft = 96,
    Braceleft = 123,
    Bar = 124,
    Braceright = 125,
    Asciitilde = 126,
    Yen = 165,
    Section = 167,
}

[Flags]
public enum KeyModifierMask : long
{
    CodeMask = 8388607,
    ModifierMask = 2130706432,
    MaskShift = 33554432,
    MaskAlt = 67108864,
    MaskMeta = 134217728,
    MaskCtrl = 268435456,
}

public enum KeyLocation : long
{
    Unspecified = 0,
}

public enum MouseButton : long
{
    Left = 1,
    Right = 2,
    Middle = 3,
    WheelUp = 4,
    WheelDown = 5,
    WheelLeft = 6,
    WheelRight = 7,
    Xbutton1 = 8,
    Xbutton2 = 9,
}

[Flags]
public enum MouseButtonMask : long
{
    Left = 1,
}

public enum JoyButton : long
{
    A = 0,
    B = 1,
    X = 2,
    Y = 3,
    Back = 4,
    Guide = 5,
    Start = 6,
    LeftStick = 7,
    RightStick = 8,
    LeftShoulder = 9,
    RightShoulder = 10,
    DpadUp = 11,
    DpadDown = 12,
    DpadLeft = 13,
    DpadRight = 14,
    Misc1 = 15,
}

public enum JoyAxis : long
{
    LeftX = 0,
    LeftY = 1,
    RightX = 2,
    RightY = 3,
    TriggerLeft = 4,
    TriggerRight = 5,
}

public enum HorizontalAlignment : long
{
    Left = 0,
    Center = 1,
    Right = 2,
}

public enum VerticalAlignment : long
{
    Center = 1,
}

public enum InlineAlignment : long
{
    Top = 0,
    Center = 5,
}

public enum Side : long
{
    Left = 0,
    Top = 1,
    Right = 2,
    Bottom = 3,
}

public enum Corner : long
{
    TopLeft = 0,
    TopRight = 1,
    BottomRight = 2,
}

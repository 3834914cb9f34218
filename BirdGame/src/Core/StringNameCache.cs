/*
 * Holds ready-made Godot StringName values for audio bus names and input action names, so callers
 * can pass the same instance each time instead of building a new StringName from a string literal
 * on every call. Item1Through9 collects the nine item-slot actions in order, so a zero-based slot
 * index picks its action.
 */
using Godot;

namespace BirdGame.Core;

public static class StringNameCache
{
    public static readonly StringName BusMaster = "Master";
    public static readonly StringName BusNull = "Null";
    public static readonly StringName Console = "console";
    public static readonly StringName UiUp = "ui_up";
    public static readonly StringName UiDown = "ui_down";
    public static readonly StringName UiLeft = "ui_left";
    public static readonly StringName UiRight = "ui_right";
    public static readonly StringName UiAccept = "ui_accept";
    public static readonly StringName UiCancel = "ui_cancel";

    public static readonly StringName PushToTalk = "push_to_talk";
    public static readonly StringName PrimaryAction = "primary_action";
    public static readonly StringName SecondaryAction = "secondary_action";
    public static readonly StringName EmotePoint = "emote_point";
    public static readonly StringName EmoteWave = "emote_wave";

    public static readonly StringName GuidebookNextPage = "guidebook_next_page";
    public static readonly StringName GuidebookPreviousPage = "guidebook_previous_page";
    public static readonly StringName UiPauseMenuNextTab = "ui_pause_menu_next_tab";
    public static readonly StringName UiPauseMenuPreviousTab = "ui_pause_menu_previous_tab";

    public static readonly StringName Interact = "interact";
    public static readonly StringName Guidebook = "guidebook";
    public static readonly StringName Pause = "pause";
    public static readonly StringName ZoomIn = "zoom_in";
    public static readonly StringName ZoomOut = "zoom_out";

    public static readonly StringName ThirdPerson = "third_person";
    public static readonly StringName TextChat = "text_chat";

    public static readonly StringName Crouch = "crouch";
    public static readonly StringName Sprint = "sprint";
    public static readonly StringName Jump = "jump";

    public static readonly StringName Item1 = "item_1";
    public static readonly StringName Item2 = "item_2";
    public static readonly StringName Item3 = "item_3";
    public static readonly StringName Item4 = "item_4";
    public static readonly StringName Item5 = "item_5";
    public static readonly StringName Item6 = "item_6";
    public static readonly StringName Item7 = "item_7";
    public static readonly StringName Item8 = "item_8";
    public static readonly StringName Item9 = "item_9";

    public static readonly StringName LookUp = "look_up";
    public static readonly StringName LookLeft = "look_left";
    public static readonly StringName LookRight = "look_right";
    public static readonly StringName LookDown = "look_down";

    public static readonly StringName PreviousItem = "previous_item";
    public static readonly StringName NextItem = "next_item";

    /// <summary>
    /// Static fields initialize in declaration order, so this array must stay below Item1 through
    /// Item9; if moved above them it would hold nulls. Index 0 is Item1 and index 8 is Item9, so
    /// slot n uses index n minus 1.
    /// </summary>
    public static readonly StringName[] Item1Through9 =
    {
        Item1,
        Item2,
        Item3,
        Item4,
        Item5,
        Item6,
        Item7,
        Item8,
        Item9
    };
}

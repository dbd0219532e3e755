/*
 * Keeps the game's input devices (a keyboard, a generic joystick, a mouse and a DS4-style pad,
 * each a Control with a list of key mappings) and routes their events to whichever IControllable
 * sits on top of a stack. The constructor builds the device list in a fixed order of keyboard,
 * joystick, mouse, DS4, and other methods index that list by position. It loads the keyboard and
 * joystick mappings from JSON files and falls back to built-in defaults when a file cannot be
 * used. Each frame, Update refreshes pad detection, updates every device, sends the strongest
 * stick direction to the top controllable and checks for mouse movement. Push and Pop change the
 * stack and set lockInput, which makes the key handlers drop events until the end of the next
 * Update. The mapping accessors find a device by its exact runtime type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using UnityEngine;

using Newtonsoft.Json;

using Fenratro.Utility;


namespace Fenratro.Controller
{
    /// <summary>
    /// One instance owns both the device list and the controllable stack, and every key, stick and
    /// mouse-control event from its devices goes only to the top of its own stack.
    /// </summary>
    public class InputManager
    {
        /// <summary>
        /// Set by Push and by both Pop overloads, and cleared only at the end of Update. OnKeyDown,
        /// OnKeyUp and OnKeyHeld drop every event from a stack change until the next Update
        /// finishes. Stick forwarding and OnMouseControl do not check it.
        /// </summary>
        private bool lockInput = false;

        /// <summary>
        /// Stack of controllables handled through Helper.Push, Helper.Pop and Helper.Peek, with
        /// Pop(ctrl) also able to remove an entry below the top. Every call to Peek inside this
        /// class comes after a Count check, so with an empty stack events are simply not forwarded.
        /// </summary>
        private List<IControllable> controller = new List<IControllable>();

        /// <summary>
        /// Devices in the order the constructor adds them: keyboard at 0, joystick at 1, mouse at
        /// 2, DS4 at 3. CheckMouse hard-codes index 2 and OnKeyDown indexes by (int)e.Type, so
        /// changing the order of the constructor's adds breaks both.
        /// </summary>
        private List<Control> input = new List<Control>();

        /// <summary>
        /// Device that last produced a key press or mouse movement; it starts as the mouse. In this
        /// class it changes only in OnKeyDown and CheckMouse.
        /// </summary>
        public Control CurrentInput;

        /// <summary>
        /// The constructor writes this field directly rather than through UIMode, so the setter's
        /// cursor, camera and hint side effects do not run during construction.
        /// </summary>
        private bool uiMode = true;
        /// <summary>
        /// The setter always stores the flag, but the cursor, camera and hint changes happen only
        /// while the camera-follows-cursor setting is on. With that setting off, setting UIMode
        /// changes nothing visible here.
        /// </summary>
        public bool UIMode
        {
            get { return uiMode; }
            set
            {
                uiMode = value;
                //滑鼠控制哪邊出現
                if (Game.Setting.CameraFollowCursor)
                {
                    Cursor.visible = value;
                    // The as-cast yields null when the camera's input source is some other type.
                    // The check below then skips only the ViewActivator change, while the cursor
                    // and the hint still update.
                    var source = Game.CameraController.InputSource as com.ootii.Input.UnityInputSource;
                    if (source)
                    {
                        // Uses 2 in UI mode and 0 otherwise; the meaning of these values is
                        // defined by the camera input source.
                        source.ViewActivator = value ? 2 : 0;
                    }
                    // The mouse hint is shown exactly when UI mode is off, the opposite of the
                    // cursor visibility set above.
                    Game.UI.ShowMouseHint(!value);
                }
            }
        }

        /// <summary>
        /// Lower-cased joystick names from the latest ControllerCheck. It is cleared each frame and
        /// resized to the current joystick count whenever that differs, so its initial size matters
        /// only until the first check.
        /// </summary>
        private string[] currentControllers = new string[5];

        /// <summary>
        /// The order of the input.Add calls below fixes the device indices. Each path (loaded from
        /// file or default) adds exactly one device per kind, in keyboard, joystick, mouse, DS4
        /// order.
        /// </summary>
        public InputManager()
        {
            // Appends a mapping only when the device at index has no entry at all for that Key,
            // using the key's name as ID. Example: a hotkey.json without any Ambush entry gets
            // Ambush on G, while one that maps Ambush to H keeps H and gains nothing.
            void RemedyInput(int index, Key key, KeyCode keyCode)
            {
                if (input[index].Mapping.FindIndex(x => x.Key == key) < 0)
                {
                    input[index].Mapping.Add(
                        new InputEventArgs()
                        {
                            ID = key.ToString(),
                            Key = key,
                            KeyCode = keyCode,
                        });
                }
            };
            // Becomes true if either mapping file was missing or unusable. In that case both files
            // are rewritten below, not just the one that failed.
            bool flag = false;
            // On success LoadFromData adds the loaded keyboard to input itself; on failure the
            // default is added here. Either way the keyboard is at index 0 before RemedyInput(0,
            // ...) runs.
            if (!LoadFromData<KeyboardControl>("hotkey.json"))
            {
                flag = true;
                var temp = GetDefaultKeyboard();
                input.Add(temp);
            }

            //Keyboard
            RemedyInput(0, Key.Ambush, KeyCode.G);
            // The defaults already contain Ambush and F1 to F10, so these calls only add entries
            // to mappings read from a file that lacks them.
            RemedyInput(0, Key.F1, KeyCode.F1);
            RemedyInput(0, Key.F2, KeyCode.F2);
            RemedyInput(0, Key.F3, KeyCode.F3);
            RemedyInput(0, Key.F4, KeyCode.F4);
            RemedyInput(0, Key.F5, KeyCode.F5);
            RemedyInput(0, Key.F6, KeyCode.F6);
            RemedyInput(0, Key.F7, KeyCode.F7);
            RemedyInput(0, Key.F8, KeyCode.F8);
            RemedyInput(0, Key.F9, KeyCode.F9);
            RemedyInput(0, Key.F10, KeyCode.F10);

            // Same pattern as the keyboard, so the joystick always lands at index 1, which the
            // RemedyInput(1, ...) call below depends on.
            if (!LoadFromData<JoystickControl>("hotkey_joystick.json"))
            {
                flag = true;
                var temp = GetDefaultJoystick();
                input.Add(temp);
            }
            //Joystick
            RemedyInput(1, Key.Ambush, KeyCode.JoystickButton3);

            // Mouse mappings are never read from or written to a file. They are always the
            // built-in three buttons at index 2, the index CheckMouse uses.
            var mouse = GetMouseControl();
            input.Add(mouse);

            // Saving runs after the remedy calls, so the rewritten files include any entries added
            // above. Example: hotkey.json loads but hotkey_joystick.json is missing, so both files
            // are rewritten and the keyboard file gains any remedied keys. When both files load,
            // remedied entries live only in memory until SaveData is called again.
            if (flag)
            {
                SaveData<KeyboardControl>("hotkey.json");
                SaveData<JoystickControl>("hotkey_joystick.json");
            }

            // Added after saving and never persisted, so the DS4 pad always uses the defaults and
            // sits at index 3.
            var ds4 = GetDefaultDS4Joystick();
            input.Add(ds4);

            // Input starts attributed to the mouse, matching uiMode being true.
            CurrentInput = mouse;
            uiMode = true;
        }

        #region 指令預設值
        /// <summary>
        /// Builds a fresh KeyboardControl on each call, with its key callbacks wired to this
        /// instance's handlers.
        /// </summary>
        public KeyboardControl GetDefaultKeyboard()
        {
            var temp = new KeyboardControl(
                    new List<InputEventArgs>()
                    {
                        new InputEventArgs()
                        {
                            // IDs are unique, but several Keys have more than one entry. Up, Down,
                            // Left and Right are on WASD and on the arrows, and Confrim is on E
                            // and Return. Escape serves both Cancel and System, and F5 serves both
                            // SaveGame and F5. GetKeyCode returns the first match, so Key.Up
                            // reports W, not UpArrow.
                            ID = "Up",
                            Key = Key.Up,
                            KeyCode = KeyCode.W,
                        },
                        new InputEventArgs()
                        {
                            ID = "Down",
                            Key = Key.Down,
                            KeyCode = KeyCode.S,
                        },
                        new InputEventArgs()
                        {
                            ID = "Left",
                            Key = Key.Left,
                            KeyCode = KeyCode.A,
                        },
                        new InputEventArgs()
                        {
                            ID = "Right",
                            Key = Key.Right,
                            KeyCode = KeyCode.D,
                        },
                        new InputEventArgs()
                        {
                            ID = "NumberUp",
                            Key = Key.NumberUp,
                            KeyCode = KeyCode.Keypad8,
                        },
                        new InputEventArgs()
                        {
                            ID = "NumberDown",
                            Key = Key.NumberDown,
                            KeyCode = KeyCode.Keypad2,
                        },
                        new InputEventArgs()
                        {
                            ID = "NumberLeft",
                            Key = Key.NumberLeft,
                            KeyCode = KeyCode.Keypad4,
                        },
                        new InputEventArgs()
                        {
                            ID = "NumberRight",
                            Key = Key.NumberRight,
                            KeyCode = KeyCode.Keypad6,
                        },
                        new InputEventArgs()
                        {
                            ID = "LB",
                            Key = Key.LB,
                            KeyCode = KeyCode.Comma,
                        },
                        new InputEventArgs()
                        {
                            ID = "RB",
                            Key = Key.RB,
                            KeyCode = KeyCode.Period,
                        },
                        new InputEventArgs()
                        {
                            ID = "LT",
                            Key = Key.LT,
                            KeyCode = KeyCode.PageUp,
                        },
                        new InputEventArgs()
                        {
                            ID = "RT",
                            Key = Key.RT,
                            KeyCode = KeyCode.PageDown,
                        },
                        new InputEventArgs()
                        {
                            ID = "Confrim",
                            Key = Key.Confrim,
                            KeyCode = KeyCode.E,
                        },
                        new InputEventArgs()
                        {
                            ID = "Cancel",
                            Key = Key.Cancel,
                            KeyCode = KeyCode.Escape,
                        },
                        new InputEventArgs()
                        {
                            ID = "X",
                            Key = Key.X,
                            KeyCode = KeyCode.Q,
                        },
                        new InputEventArgs()
                        {
                            ID = "Y",
                            Key = Key.Y,
                            KeyCode = KeyCode.R,
                        },
                        new InputEventArgs()
                        {
                            ID = "System",
                            Key = Key.System,
                            KeyCode = KeyCode.Escape,
                        },
                        new InputEventArgs()
                        {
                            ID = "Main",
                            Key = Key.Main,
                            KeyCode = KeyCode.Tab,
                        },
                        new InputEventArgs()
                        {
                            ID = "AddSpeed",
                            Key = Key.AddSpeed,
                            KeyCode = KeyCode.LeftShift,
                        },
                        new InputEventArgs()
                        {
                            ID = "AutoRun",
                            Key = Key.AutoRun,
                            KeyCode = KeyCode.LeftAlt
                        },
                        new InputEventArgs()
                        {
                            ID = "Jump",
                            Key = Key.Jump,
                            KeyCode = KeyCode.Space
                        },
                        new InputEventArgs()
                        {
                            ID = "SaveGame",
                            Key = Key.SaveGame,
                            KeyCode = KeyCode.F5
                        },
                        new InputEventArgs()
                        {
                            ID = "Team",
                            Key = Key.Team,
                            KeyCode = KeyCode.T
                        },
                        new InputEventArgs()
                        {
                            ID = "Skill",
                            Key = Key.Skill,
                            KeyCode = KeyCode.K
                        },
                        new InputEventArgs()
                        {
                            ID = "Talent",
                            Key = Key.Talent,
                            KeyCode = KeyCode.J
                        },
                        new InputEventArgs()
                        {
                            ID = "Map",
                            Key = Key.Map,
                            KeyCode = KeyCode.M
                        },
                        new InputEventArgs()
                        {
                            ID = "Alchemy",
                            Key = Key.Alchemy,
                            KeyCode = KeyCode.H
                        },
                        new InputEventArgs()
                        {
                            ID = "Achievement",
                            Key = Key.Achievement,
                            KeyCode = KeyCode.N
                        },
                        new InputEventArgs()
                        {
                            ID = "ShowHerb",
                            Key = Key.ShowHerb,
                            KeyCode = KeyCode.V
                        },
                        new InputEventArgs()
                        {
                            ID = "Steal",
                            Key = Key.Steal,
                            KeyCode = KeyCode.F
                        },
                        new InputEventArgs()
                        {
                            ID = "ShowCursor",
                            Key = Key.ShowCursor,
                            KeyCode = KeyCode.LeftControl
                        },
                        new InputEventArgs()
                        {
                            ID = "Ambush",
                            Key = Key.Ambush,
                            KeyCode = KeyCode.G
                        },
                        new InputEventArgs()
                        {
                            ID = "Up2",
                            Key = Key.Up,
                            KeyCode = KeyCode.UpArrow,
                        },
                        new InputEventArgs()
                        {
                            ID = "Down2",
                            Key = Key.Down,
                            KeyCode = KeyCode.DownArrow,
                        },
                        new InputEventArgs()
                        {
                            ID = "Left2",
                            Key = Key.Left,
                            KeyCode = KeyCode.LeftArrow,
                        },
                        new InputEventArgs()
                        {
                            ID = "Right2",
                            Key = Key.Right,
                            KeyCode = KeyCode.RightArrow,
                        },
                        new InputEventArgs()
                        {
                            ID = "Confrim2",
                            Key = Key.Confrim,
                            KeyCode = KeyCode.Return
                        },
                        new InputEventArgs()
                        {
                            ID = "SkillShortcut1",
                            Key = Key.SkillShortcut1,
                            KeyCode = KeyCode.Alpha1
                        },
                        new InputEventArgs()
                        {
                            ID = "SkillShortcut2",
                            Key = Key.SkillShortcut2,
                            KeyCode = KeyCode.Alpha2
                        },
                        new InputEventArgs()
                        {
                            ID = "SkillShortcut3",
                            Key = Key.SkillShortcut3,
                            KeyCode = KeyCode.Alpha3
                        },
                        new InputEventArgs()
                        {
                            ID = "SkillShortcut4",
                            Key = Key.SkillShortcut4,
                            KeyCode = KeyCode.Alpha4
                        },
                        new InputEventArgs()
                        {
                            ID = "SkillShortcut5",
                            Key = Key.SkillShortcut5,
                            KeyCode = KeyCode.Alpha5
                        },
                        new InputEventArgs()
                        {
                            ID = "SkillShortcut6",
                            Key = Key.SkillShortcut6,
                            KeyCode = KeyCode.Alpha6
                        },
                        new InputEventArgs()
                        {
                            ID = "OpenLearnedSkill",
                            Key = Key.OpenLearnedSkill,
                            KeyCode = KeyCode.Alpha7
                        },
                        new InputEventArgs()
                        {
                            ID = "OpenInventory",
                            Key = Key.OpenInventory,
                            KeyCode = KeyCode.Alpha8
                        },
                        new InputEventArgs()
                        {
                            ID = "BattleWaiting",
                            Key = Key.BattleWaiting,
                            KeyCode = KeyCode.Alpha9
                        },
                        new InputEventArgs()
                        {
                            ID = "BattleRest",
                            Key = Key.BattleRest,
                            KeyCode = KeyCode.Alpha0
                        },


                        new InputEventArgs()
                        {
                            ID = "F1",
                            Key = Key.F1,
                            KeyCode = KeyCode.F1
                        },
                        new InputEventArgs()
                        {
                            ID = "F2",
                            Key = Key.F2,
                            KeyCode = KeyCode.F2
                        },
                        new InputEventArgs()
                        {
                            ID = "F3",
                            Key = Key.F3,
                            KeyCode = KeyCode.F3
                        },
                        new InputEventArgs()
                        {
                            ID = "F4",
                            Key = Key.F4,
                            KeyCode = KeyCode.F4
                        },
                        new InputEventArgs()
                        {
                            ID = "F5",
                            Key = Key.F5,
                            KeyCode = KeyCode.F5
                        },
                        new InputEventArgs()
                        {
                            ID = "F6",
                            Key = Key.F6,
                            KeyCode = KeyCode.F6
                        },
                        new InputEventArgs()
                        {
                            ID = "F7",
                            Key = Key.F7,
                            KeyCode = KeyCode.F7
                        },
                        new InputEventArgs()
                        {
                            ID = "F8",
                            Key = Key.F8,
                            KeyCode = KeyCode.F8
                        },
                        new InputEventArgs()
                        {
                            ID = "F9",
                            Key = Key.F9,
                            KeyCode = KeyCode.F9
                        },
                        new InputEventArgs()
                        {
                            ID = "F10",
                            Key = Key.F10,
                            KeyCode = KeyCode.F10
                        },
                        new InputEventArgs()
                        {
                            ID = "ScreenShot",
                            Key = Key.ScreenShot,
                            KeyCode = KeyCode.F12
                        }
                    });
            // Assigning the three handlers connects this device's key events to the controllable
            // stack; LoadFromData wires loaded devices the same way.
            temp.KeyDown = OnKeyDown;
            temp.KeyUp = OnKeyUp;
            temp.KeyHeld = OnKeyHeld;
            return temp;
        }

        /// <summary>
        /// Builds a fresh generic joystick mapping on each call, wired to the same handlers as the
        /// keyboard.
        /// </summary>
        public JoystickControl GetDefaultJoystick()
        {
            var temp = new JoystickControl(
                    new List<InputEventArgs>()
                    {
                        new InputEventArgs()
                        {
                            // Directions, triggers, D-pad and SaveGame get KeyCode.None here.
                            // Several buttons are shared: JoystickButton6 by System and
                            // BattleWaiting, 5 by RB and AddSpeed, 4 by LB and ShowHerb, 3 by Y
                            // and Ambush, 2 by X and Steal, and 1 by Cancel and Jump.
                            ID = "Up",
                            Key = Key.Up,
                            KeyCode = KeyCode.None
                        },
                        new InputEventArgs()
                        {
                            ID = "Down",
                            Key = Key.Down,
                            KeyCode = KeyCode.None
                        },
                        new InputEventArgs()
                        {
                            ID = "Left",
                            Key = Key.Left,
                            KeyCode = KeyCode.None
                        },
                        new InputEventArgs()
                        {
                            ID = "Right",
                            Key = Key.Right,
                            KeyCode = KeyCode.None
                        },
                        new InputEventArgs()
                        {
                            ID = "NumberUp",
                            Key = Key.NumberUp,
                            KeyCode = KeyCode.None
                        },
                        new InputEventArgs()
                        {
                            ID = "NumberDown",
                            Key = Key.NumberDown,
                            KeyCode = KeyCode.None
                        },
                        new InputEventArgs()
                        {
                            ID = "NumberLeft",
                            Key = Key.NumberLeft,
                            KeyCode = KeyCode.None
                        },
                        new InputEventArgs()
                        {
                            ID = "NumberRight",
                            Key = Key.NumberRight,
                            KeyCode = KeyCode.None
                        },
                        new InputEventArgs()
                        {
                            ID = "LB",
                            Key = Key.LB,
                            KeyCode = KeyCode.JoystickButton4,
                        },
                        new InputEventArgs()
                        {
                            ID = "RB",
                            Key = Key.RB,
                            KeyCode = KeyCode.JoystickButton5,
                        },
                        new InputEventArgs()
                        {
                            ID = "LT",
                            Key = Key.LT,
                            KeyCode = KeyCode.None,
                        },
                        new InputEventArgs()
                        {
                            ID = "RT",
                            Key = Key.RT,
                            KeyCode = KeyCode.None,
                        },
                        new InputEventArgs()
                        {
                            ID = "LeftAnalogPress",
                            Key = Key.LeftAnalogPress,
                            KeyCode = KeyCode.JoystickButton8,
                        },
                        new InputEventArgs()
                        {
                            ID = "RightAnalogPress",
                            Key = Key.RightAnalogPress,
                            KeyCode = KeyCode.JoystickButton9,
                        },
                        new InputEventArgs()
                        {
                            ID = "X",
                            Key = Key.X,
                            KeyCode = KeyCode.JoystickButton2,
                        },
                        new InputEventArgs()
                        {
                            ID = "Y",
                            Key = Key.Y,
                            KeyCode = KeyCode.JoystickButton3,
                        },
                        new InputEventArgs()
                        {
                            ID = "Confrim",
                            Key = Key.Confrim,
                            KeyCode = KeyCode.JoystickButton0,
                        },
                        new InputEventArgs()
                        {
                            ID = "Cancel",
                            Key = Key.Cancel,
                            KeyCode = KeyCode.JoystickButton1,
                        },
                        new InputEventArgs()
                        {
                            ID = "System",
                            Key = Key.System,
                            KeyCode = KeyCode.JoystickButton6,
                        },
                        new InputEventArgs()
                        {
                            ID = "Main",
                            Key = Key.Main,
                            KeyCode = KeyCode.JoystickButton7
                        },
                        new InputEventArgs()
                        {
                            ID = "BattleWaiting",
                            Key = Key.BattleWaiting,
                            KeyCode = KeyCode.JoystickButton6
                        },
                        new InputEventArgs()
                        {
                            ID = "AddSpeed",
                            Key = Key.AddSpeed,
                            KeyCode = KeyCode.JoystickButton5
                        },
                        new InputEventArgs()
                        {
                            ID = "Steal",
                            Key = Key.Steal,
                            KeyCode = KeyCode.JoystickButton2
                        },
                        new InputEventArgs()
                        {
                            ID = "Jump",
                            Key = Key.Jump,
                            KeyCode = KeyCode.JoystickButton1
                        },
                        new InputEventArgs()
                        {
                            ID = "ShowHerb",
                            Key = Key.ShowHerb,
                            KeyCode = KeyCode.JoystickButton4
                        },
                        new InputEventArgs()
                        {
                            ID = "Ambush",
                            Key = Key.Ambush,
                            KeyCode = KeyCode.JoystickButton3
                        },
                        new InputEventArgs()
                        {
                            ID = "DpadUp",
                            Key = Key.DpadUp,
                            KeyCode = KeyCode.None
                        },
                        new InputEventArgs()
                        {
                            ID = "DpadDown",
                            Key = Key.DpadDown,
                            KeyCode = KeyCode.None
                        },
                        new InputEventArgs()
                        {
                            ID = "DpadRight",
                            Key = Key.DpadRight,
                            KeyCode = KeyCode.None
                        },
                        new InputEventArgs()
                        {
                            ID = "DpadLeft",
                            Key = Key.DpadLeft,
                            KeyCode = KeyCode.None
                        },
                        new InputEventArgs()
                        {
                            ID = "SaveGame",
                            Key = Key.SaveGame,
                            KeyCode = KeyCode.None
                        },
                    });
            // Same wiring as the keyboard defaults; a joystick loaded from file gets it in
            // LoadFromData instead.
            temp.KeyDown = OnKeyDown;
            temp.KeyUp = OnKeyUp;
            temp.KeyHeld = OnKeyHeld;
            return temp;
        }

        /// <summary>
        /// Builds the DS4 mapping. Its button numbers differ from the generic joystick: Confrim is
        /// on 2 and X on 0, System is on 13, and Main and BattleWaiting share 9.
        /// </summary>
        public DS4JoystickControl GetDefaultDS4Joystick()
        {
            var temp = new DS4JoystickControl(
                new List<InputEventArgs>()
                    {
                        new InputEventArgs()
                        {
                            // Unlike the generic joystick, SaveGame has a button (8) here and the
                            // analog presses use 10 and 11. This list is the only source of DS4
                            // mappings, since it is never loaded from or saved to a file.
                            ID = "Up",
                            Key = Key.Up,
                            KeyCode = KeyCode.None
                        },
                        new InputEventArgs()
                        {
                            ID = "Down",
                            Key = Key.Down,
                            KeyCode = KeyCode.None
                        },
                        new InputEventArgs()
                        {
                            ID = "Left",
                            Key = Key.Left,
                            KeyCode = KeyCode.None
                        },
                        new InputEventArgs()
                        {
                            ID = "Right",
                            Key = Key.Right,
                            KeyCode = KeyCode.None
                        },
                        new InputEventArgs()
                        {
                            ID = "NumberUp",
                            Key = Key.NumberUp,
                            KeyCode = KeyCode.None
                        },
                        new InputEventArgs()
                        {
                            ID = "NumberDown",
                            Key = Key.NumberDown,
                            KeyCode = KeyCode.None
                        },
                        new InputEventArgs()
                        {
                            ID = "NumberLeft",
                            Key = Key.NumberLeft,
                            KeyCode = KeyCode.None
                        },
                        new InputEventArgs()
                        {
                            ID = "NumberRight",
                            Key = Key.NumberRight,
                            KeyCode = KeyCode.None
                        },
                        new InputEventArgs()
                        {
                            ID = "LB",
                            Key = Key.LB,
                            KeyCode = KeyCode.JoystickButton4,
                        },
                        new InputEventArgs()
                        {
                            ID = "RB",
                            Key = Key.RB,
                            KeyCode = KeyCode.JoystickButton5,
                        },
                        new InputEventArgs()
                        {
                            ID = "LT",
                            Key = Key.LT,
                            KeyCode = KeyCode.None,
                        },
                        new InputEventArgs()
                        {
                            ID = "RT",
                            Key = Key.RT,
                            KeyCode = KeyCode.None,
                        },
                        new InputEventArgs()
                        {
                            ID = "LeftAnalogPress",
                            Key = Key.LeftAnalogPress,
                            KeyCode = KeyCode.JoystickButton10,
                        },
                        new InputEventArgs()
                        {
                            ID = "RightAnalogPress",
                            Key = Key.RightAnalogPress,
                            KeyCode = KeyCode.JoystickButton11,
                        },
                        new InputEventArgs()
                        {
                            ID = "X",
                            Key = Key.X,
                            KeyCode = KeyCode.JoystickButton0,
                        },
                        new InputEventArgs()
                        {
                            ID = "Y",
                            Key = Key.Y,
                            KeyCode = KeyCode.JoystickButton3,
                        },
                        new InputEventArgs()
                        {
                            ID = "Confrim",
                            Key = Key.Confrim,
                            KeyCode = KeyCode.JoystickButton2,
                        },
                        new InputEventArgs()
                        {
                            ID = "Cancel",
                            Key = Key.Cancel,
                            KeyCode = KeyCode.JoystickButton1,
                        },
                        new InputEventArgs()
                        {
                            ID = "System",
                            Key = Key.System,
                            KeyCode = KeyCode.JoystickButton13,
                        },
                        new InputEventArgs()
                        {
                            ID = "Main",
                            Key = Key.Main,
                            KeyCode = KeyCode.JoystickButton9
                        },
                        new InputEventArgs()
                        {
                            ID = "BattleWaiting",
                            Key = Key.BattleWaiting,
                            KeyCode = KeyCode.JoystickButton9
                        },
                        new InputEventArgs()
                        {
                            ID = "SaveGame",
                            Key = Key.SaveGame,
                            KeyCode = KeyCode.JoystickButton8
                        },
                        new InputEventArgs()
                        {
                            ID = "AddSpeed",
                            Key = Key.AddSpeed,
                            KeyCode = KeyCode.JoystickButton5
                        },
                        new InputEventArgs()
                        {
                            ID = "Steal",
                            Key = Key.Steal,
                            KeyCode = KeyCode.JoystickButton0
                        },
                        new InputEventArgs()
                        {
                            ID = "Jump",
                            Key = Key.Jump,
                            KeyCode = KeyCode.JoystickButton1
                        },
                        new InputEventArgs()
                        {
                            ID = "ShowHerb",
                            Key = Key.ShowHerb,
                            KeyCode = KeyCode.JoystickButton4
                        },
                        new InputEventArgs()
                        {
                            ID = "Ambush",
                            Key = Key.Ambush,
                            KeyCode = KeyCode.JoystickButton3
                        },
                        new InputEventArgs()
                        {
                            ID = "DpadUp",
                            Key = Key.DpadUp,
                            KeyCode = KeyCode.None
                        },
                        new InputEventArgs()
                        {
                            ID = "DpadDown",
                            Key = Key.DpadDown,
                            KeyCode = KeyCode.None
                        },
                        new InputEventArgs()
                        {
                            ID = "DpadLeft",
                            Key = Key.DpadLeft,
                            KeyCode = KeyCode.None
                        },
                        new InputEventArgs()
                        {
                            ID = "DpadRight",
                            Key = Key.DpadRight,
                            KeyCode = KeyCode.None
                        },
                    });
            temp.KeyDown = OnKeyDown;
            temp.KeyUp = OnKeyUp;
            temp.KeyHeld = OnKeyHeld;
            return temp;
        }

        /// <summary>
        /// Builds the mouse device with its three buttons, wired to the same handlers as every
        /// other device.
        /// </summary>
        public MouseControl GetMouseControl()
        {
            var temp = new MouseControl(
                    new List<InputEventArgs>()
                    {
                        new InputEventArgs()
                        {
                            // Mouse0, Mouse1 and Mouse2 become MouseLeft, MouseRight and
                            // MouseMiddle; no other mouse mappings exist.
                            ID = "MouseLeft",
                            Key = Key.MouseLeft,
                            KeyCode = KeyCode.Mouse0,
                        },
                        new InputEventArgs()
                        {
                            ID = "MouseRight",
                            Key = Key.MouseRight,
                            KeyCode = KeyCode.Mouse1,
                        },
                        new InputEventArgs()
                        {
                            ID = "MouseMiddle",
                            Key = Key.MouseMiddle,
                            KeyCode = KeyCode.Mouse2,
                        },
                    });
            temp.KeyDown = OnKeyDown;
            temp.KeyUp = OnKeyUp;
            temp.KeyHeld = OnKeyHeld;
            return temp;
        }
        #endregion

        #region 讀寫
        /// <summary>
        /// Takes the first device whose runtime type is exactly T (a subclass does not match) and
        /// writes its Mapping list as UTF-8 JSON to filename, resolved against the current
        /// directory. Any exception from serializing or writing is caught and only logged. That
        /// includes the case where no device of type T exists, because the Mapping access is inside
        /// the try.
        /// </summary>
        public void SaveData<T>(string filename) where T : Control
        {
            T control = default;
            for (int i = 0; i < input.Count; i++)
            {
                var inp = input[i];
                if (inp.GetType() == typeof(T))
                {
                    control = inp as T;
                    break;
                }
            }
            try
            {
                // The file holds only the mapping list, the same List<InputEventArgs> shape
                // LoadFromData reads back.
                var text = JsonConvert.SerializeObject(control.Mapping);
                File.WriteAllText(filename, text, Encoding.UTF8);
            }
            catch (Exception)
            {
                Logger.LogError("檔案  寫入錯誤 !!");
            }
        }

        /// <summary>
        /// Returns false, adding nothing, when the file is absent, the JSON fails to parse, or it
        /// parses to null. The constructor relies on that false to add a default device instead.
        /// Only the parse is guarded: an exception from ReadAllText propagates to the caller.
        /// </summary>
        private bool LoadFromData<T>(string filename) where T : Control, new()
        {
            if (File.Exists(filename))
            {
                string text = File.ReadAllText(filename, Encoding.UTF8);
                List<InputEventArgs> data = null;
                try
                {
                    data = JsonConvert.DeserializeObject<List<InputEventArgs>>(text);
                    // A file whose whole content is the JSON literal null deserializes to null and
                    // is treated like a missing file.
                    if (data == null)
                        return false;
                }
                catch (Exception)
                {
                    return false;
                }

                // The new() constraint lets the device be created here. Its handlers are wired
                // before the loaded list is handed to SetMapping, so it behaves like the defaults
                // built in the Get methods.
                var control = new T
                {
                    KeyDown = OnKeyDown,
                    KeyUp = OnKeyUp,
                    KeyHeld = OnKeyHeld
                };
                control.SetMapping(data);
                // Appended at the end, so the caller's order of LoadFromData calls decides the
                // device's index.
                input.Add(control);

                return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Finds the device of exact type T and changes the first entry whose ID and Key both
        /// match. It does nothing when there is no such device or entry, and it does not save.
        /// Example: SetKeyCode&lt;KeyboardControl&gt;("Up2", Key.Up, KeyCode.I) rebinds only the
        /// arrow entry, leaving "Up" on W.
        /// </summary>
        public void SetKeyCode<T>(string id, Key key, KeyCode keyCode) where T : Control
        {
            T control = default(T);
            for (int i = 0; i < input.Count; i++)
            {
                var inp = input[i];
                if (inp.GetType() == typeof(T))
                {
                    control = inp as T;
                    break;
                }
            }

            if (control == null)
                return;

            for (int i = 0; i < control.Mapping.Count; i++)
            {
                if (control.Mapping[i].ID == id &&
                    control.Mapping[i].Key == key)
                {
                    control.Mapping[i].KeyCode = keyCode;
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the code of the first entry with the given Key, or KeyCode.None when no entry
        /// has it. None is also what entries like the joystick directions hold, so None does not
        /// tell "unmapped" from "mapped to nothing".
        /// </summary>
        public KeyCode GetKeyCode<T>(Key key) where T : Control
        {
            T control = default(T);
            for (int i = 0; i < input.Count; i++)
            {
                var inp = input[i];
                if (inp.GetType() == typeof(T))
                {
                    control = inp as T;
                    break;
                }
            }

            // Example with keyboard defaults: Key.Up returns W because "Up" comes before "Up2",
            // and Key.Cancel returns Escape.
            for (int i = 0; i < control.Mapping.Count; i++)
            {
                if (control.Mapping[i].Key == key)
                {
                    return control.Mapping[i].KeyCode;
                }
            }

            return KeyCode.None;
        }

        /// <summary>
        /// Returns the Mapping of the device of exact type T, or null when input has none.
        /// GetMapping&lt;DS4JoystickControl&gt;() finds the pad at index 3.
        /// </summary>
        public List<InputEventArgs> GetMapping<T>() where T : Control
        {
            T control = default(T);
            for (int i = 0; i < input.Count; i++)
            {
                var inp = input[i];
                if (inp.GetType() == typeof(T))
                {
                    control = inp as T;
                    break;
                }
            }

            if (control == null)
                return null;

            return control.Mapping;
        }

        //adds controller to the Peek
        public void Push(IControllable ctrl)
        {
            // Locking first means key events are dropped until the next Update ends, including any
            // still raised in the current frame, so they never reach the new top.
            lockInput = true;
            Logger.Log($"Push : {ctrl.GetType()}");

            // Only the top is compared, by type. Pushing another instance of the top's type
            // replaces it, while the same type deeper down is left alone. Example: stack [A, B],
            // push B2 gives [A, B2]; then push A2 gives [A, B2, A2].
            if (controller.Count != 0)
            {
                var top = Peek();
                if (top.GetType() == ctrl.GetType())
                {
                    Logger.Log($"{top.GetType()} 重複加入!!");
                    Pop();
                }
            }

            // The new controllable becomes the one returned by Peek and so receives all further
            // events.
            Helper.Push(controller, ctrl);

            // Uses cursor visibility as the mouse-control state, setting the UI raycaster and
            // informing the new top.
            OnMouseControl(Cursor.visible);
        }

        /// <summary>
        /// Removes the top without comparing it with anything; Push uses this for same-type
        /// replacement. It logs before popping because Peek would show the next entry afterwards.
        /// </summary>
        private IControllable Pop()
        {
            lockInput = true;
            if (controller.Count == 0)
                return null;

            Logger.Log($"Pop : {Peek().GetType()}");
            return Helper.Pop(controller);
        }

        /// <summary>
        /// The top is matched by type, but entries below it are matched by reference. It returns
        /// null both for an empty stack and when nothing matches.
        /// </summary>
        public IControllable Pop(IControllable ctrl)
        {
            lockInput = true;
            if (controller.Count == 0)
                return null;

            // Clears the stored stick values of every device before any removal, even when nothing
            // ends up being popped.
            foreach (Control ctrler in input)
            {
                ctrler.LeftDirection = Vector2.zero;
                ctrler.RightDirection = Vector2.zero;
                ctrler.LTRTDirection = 0;
            }

            // Example: stack [A, B] and Pop(B2), where B2 is a different instance of B's type. The
            // top B is popped and returned, not B2.
            if (Peek().GetType() == ctrl.GetType())
            {
                Logger.Log($"Pop : {ctrl.GetType()}");
                return Helper.Pop(controller);
            }
            else if(controller.Find(x => x == ctrl) != null)
            {
                // Removes the entry from below the top; the entries above and below keep their
                // order, and the top is unchanged.
                controller.Remove(ctrl);
                Logger.Log($"Pop (指定): {ctrl.GetType()}");
                return ctrl;
            }
            else
            {
                // The stack is left as it was, though lockInput has already been set above.
                Logger.Log($"找不到: {ctrl.GetType()}");
                return null;
            }
        }

        /// <summary>
        /// Has no empty check of its own; every caller in this class checks Count first.
        /// </summary>
        public IControllable Peek()
        {
            return Helper.Peek(controller);
        }

        //設定Input，當輸入時為目前CurrentInput輸入
        //當外設(Keyboard、Joystick、Mouse)有輸入
        //CurrentInput設為該外設
        [Sample]
        public void Update()
        {
            // With no devices there is nothing to select, and input[selectInp] below would index
            // an empty list.
            if (input.Count == 0)
                return;

            #region 選擇CurrentInput
            // Runs before the device updates, so each device has this frame's DS4Controller flag
            // when its Update runs.
            ControllerCheck();
            // Strict comparison means ties keep the earlier device, and with every stick at zero
            // index 0 (the keyboard) is used. Example: keyboard left stick (0,1) gives 1.0 and
            // joystick right stick (0.6,0.6) gives 0.72, so the keyboard wins.
            float maxsqr = 0;
            int selectInp = 0;
            for (int i = 0; i < input.Count; i++)
            {
                // Every device is updated every frame, whether or not it ends up selected.
                input[i].Update();
                float sqr = input[i].LeftDirection.sqrMagnitude;
                if (sqr > maxsqr)
                {
                    maxsqr = sqr;
                    selectInp = i;
                }

                sqr = input[i].RightDirection.sqrMagnitude;
                if (sqr > maxsqr)
                {
                    maxsqr = sqr;
                    selectInp = i;
                }
            }
            #endregion

            // Both directions come from the one selected device. In the example above,
            // OnRightStickMove gets the keyboard's right direction and the joystick's 0.72 is
            // dropped. These calls run every frame, even with zero vectors, and ignore lockInput.
            OnMove(input[selectInp].LeftDirection);
            OnRightStickMove(input[selectInp].RightDirection);

            // Runs after the stick forwarding, so a frame with mouse movement ends with
            // CurrentInput set to the mouse.
            CheckMouse();

            // This is the only place the lock is cleared, so it covers the whole of the Update
            // after a stack change.
            if (lockInput)
                lockInput = false;
        }
        #region 判斷輸入
        //判斷滑鼠是否按下&輸入ID是否為滑鼠(Key)
        private void CheckMouse()
        {
            //有滑鼠輸入
            if (Input.GetAxis("Mouse X") != 0 || Input.GetAxis("Mouse Y") != 0)
            {
                //輸入非滑鼠，換成滑鼠輸入
                if (CurrentInput.InputType != InputType.Mouse)
                {
                    // current input is on the previous update, so set it to be mouse
                    CurrentInput = input[2];
                }

                // Equivalent to: cursor hidden and either the camera does not follow the cursor or
                // UI mode is on. With the camera following the cursor outside UI mode, moving the
                // mouse leaves the cursor hidden.
                if ((!Cursor.visible && !Game.Setting.CameraFollowCursor) 
                    || (!Cursor.visible && Game.Setting.CameraFollowCursor && UIMode))
                {
                    Cursor.visible = true;
                }
                // Called on every frame with mouse movement, even when mouse control was already
                // on.
                OnMouseControl(true);
            }
        }
        //搖桿控制
        private void ControllerCheck()
        {
            // Sets DS4Controller on every device when any connected joystick reports the name
            // "wireless controller", compared without regard to case.
            var controllerSet = false;
            var joystickCount = 0;

            var controllers = Input.GetJoystickNames();

            // Clearing before resizing means entries kept by Array.Resize are already null before
            // being refilled from this frame's names.
            Array.Clear(currentControllers, 0, currentControllers.Length);
            if (controllers.Length != currentControllers.Length)
            {
                Array.Resize(ref currentControllers, controllers.Length);
            }

            for (int i = 0; i < controllers.Length; i++)
            {
                // Lower-casing makes the comparison case-insensitive, so "Wireless Controller"
                // also matches.
                currentControllers[i] = controllers[i].ToLower();
                if (currentControllers[i] == "wireless controller")
                {
                    controllerSet = true;
                }
                else
                {
                    joystickCount++;
                }
            }

            // Holds when no name matched, including with zero joysticks, where both counts are 0;
            // the flag then ends false.
            if (joystickCount == currentControllers.Length)
                controllerSet = false;

            for (int i = 0; i < input.Count; i++)
            {
                // The same flag goes to every device, including the keyboard and mouse.
                input[i].DS4Controller = controllerSet;
            }
        }
        #endregion

        //將類別中的各種事件連到對應的輸入上
        #region KeyEvent
        private void OnKeyUp(InputEventArgs e)
        {
            // Key releases are dropped while locked, so a release that ends a press before or
            // during a stack change may never reach the new top.
            if (lockInput)
                return;

            // With an empty stack the event is simply dropped.
            if (controller.Count > 0)
            {
                Peek().OnKeyUp(e);
            }
        }

        private void OnKeyDown(InputEventArgs e)
        {
            // While locked, none of the cursor, raycaster or CurrentInput changes below happen
            // either.
            if (lockInput)
                return;

            // if cursor is visible and the input type isn't mouse hide cursor
            if (Cursor.visible && e.Type != InputType.Mouse)
                Cursor.visible = false;

            // set mouse control state if keyboard or mouse was pressed down
            OnMouseControl(e.Type == InputType.Mouse);

            // The cursor and raycaster updates above happen even with an empty stack, but
            // CurrentInput only switches when a controllable exists.
            if (controller.Count > 0)
            {
                // set the input control to be the used one if not already the case
                if(CurrentInput.InputType != e.Type)
                    CurrentInput = input[(int)e.Type];

                // Only the top controllable receives the press.
                Peek().OnKeyDown(e);
            }
        }

        private void OnKeyHeld(InputEventArgs e)
        {
            // Held-key events are dropped while locked, the same as presses and releases.
            if (lockInput)
                return;

            // With an empty stack the event is simply dropped.
            if (controller.Count > 0)
            {
                Peek().OnKeyHeld(e);
            }
        }
        #endregion

        #region Mouse Event
        /// <summary>
        /// Turns the UI canvas's GraphicRaycaster on only while the mouse is in control, so UI
        /// elements take pointer input only then. It looks up the component on every call, then
        /// passes the same state to the top controllable.
        /// </summary>
        private void OnMouseControl(bool bCtrl)
        {
            Game.UI.Canvas.GetComponent<UnityEngine.UI.GraphicRaycaster>().enabled = bCtrl;
            if (controller.Count > 0)
            {
                Peek().OnMouseControl(bCtrl);
            }
        }
        #endregion

        #region Stick Event
        /// <summary>
        /// Forwards the selected device's left direction every frame, including zero, with no lock
        /// check.
        /// </summary>
        private void OnMove(Vector2 direction)
        {
            if (controller.Count > 0)
            {
                Peek().OnMove(direction);
            }
        }

        /// <summary>
        /// Forwards the selected device's right direction under the same rules as OnMove.
        /// </summary>
        private void OnRightStickMove(Vector2 direction)
        {
            if (controller.Count > 0)
            {
                Peek().OnRightStickMove(direction);
            }
        }
        #endregion
    }

}

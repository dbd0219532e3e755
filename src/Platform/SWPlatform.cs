/*
 * Binds the game to a native x64 plugin library through P/Invoke and uses it as the platform
 * backend on top of the standalone save and file handling it inherits. Initialize starts the
 * plugin, reads the current user record and succeeds only when both calls succeed and the record's
 * code is OK. Any exception on the way, including a failure to load the library, is logged and
 * reported as false. When Unity destroys the component, OnDestroy reports game exit with the
 * stored role record and then shuts the plugin down, so the plugin stays initialized until that
 * moment. The nested wrapper holds the native entry points, the callback signature and the
 * sequential UTF-16 structures they exchange.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Fenratro.Platform {

    /// <summary>
    /// 速玩平台
    /// </summary>
    public class SWPlatform : StandalonePlatform {

        /// <summary>
        /// Role record passed by reference to swGameExit in OnDestroy.
        /// </summary>
        private SWPluginWrapper.CRoleInfo role;

        /// <summary>
        /// Each check returns false at the first failure with its own log line, so true means the
        /// plugin started, the user record was read and its code was OK.
        /// </summary>
        public override bool Initialize() {
            try {
                // swInit has to succeed before the other plugin calls, and returning early here
                // skips them.
                if (!SWPluginWrapper.swInit()) {
                    Debug.LogError("swInit 錯誤");
                    return false;
                }

                // The record starts zeroed and the plugin fills it through the ref parameter; the
                // call's bool and u.code are checked separately, so the call can succeed and still
                // report a code such as NOT_FOUND.
                SWPluginWrapper.swUser u = new SWPluginWrapper.swUser();
                if (!SWPluginWrapper.swGetUserInfo(ref u)) {
                    Debug.LogError("swGetUserInfo 錯誤");
                    return false;
                }
                // 结果判断
                if (u.code != SWPluginWrapper.CODE.OK) {
                    Debug.LogError("code != " + SWPluginWrapper.CODE.OK);
                    return false;
                }
            } catch (System.Exception e) {
                Logger.LogError("SW API 錯誤");
                Logger.LogException(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unity calls this when the component or its object is destroyed; exit is reported before
        /// swUnInit so the plugin is still initialized while it handles the exit.
        /// </summary>
        private void OnDestroy() {
            SWPluginWrapper.swGameExit(ref role);
            SWPluginWrapper.swUnInit();
        }

        /// <summary>
        /// Private P/Invoke declarations for the native plugin; every struct uses sequential layout
        /// and the Unicode charset, so fields sit in declaration order and text is UTF-16, which
        /// must match the native definitions exactly.
        /// </summary>
        private class SWPluginWrapper {
            /// <summary>
            /// DllImport adds the platform's library extension to this name when it loads the
            /// library.
            /// </summary>
            const string LibraryName = "sw_game_plugin_x64";

            /// <summary>
            /// Result codes written into swUser.code; Initialize accepts only OK (0).
            /// </summary>
            public enum CODE {
                OK = 0,
                NOT_FOUND = 1,
                NOT_RECOGNIZE = 2,
            }

            /// <summary>
            /// Event kinds passed as the first argument of FuncCallBack.
            /// </summary>
            public enum enumCallBackType {
                RECHARGE = 1,
                BUYITEM = 2,
            }

            /// <summary>
            /// User record filled by swGetUserInfo; ByValTStr strings are fixed inline buffers
            /// counted in chars, so msg takes 256 UTF-16 chars (512 bytes) and text of more than
            /// 255 chars is cut to leave room for the terminator.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            [Serializable]
            public struct swUser {
                public int game_id;
                public CODE code;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public string msg;
                public int left_minutes;
                /// <summary>
                /// bool fields marshal by default as 4-byte Win32 BOOL values, so the native side
                /// must use a 4-byte boolean here and in swUserInfo.
                /// </summary>
                public bool boolTicket;
                /// <summary>
                /// Embedded inline rather than as a pointer, so its whole fixed size sits between
                /// boolTicket and ticket.
                /// </summary>
                public swUserInfo userinfo;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public string ticket;
            }

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            [Serializable]
            public struct swUserInfo {
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
                public string guid;
                public bool fcm;
                public bool real;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
                public string nickname;
            }

            /// <summary>
            /// 开始初始化sdk
            /// </summary>
            /// <returns>T/F</returns>
            [DllImport(LibraryName)]
            public static extern bool swInit();
            /// <summary>
            /// Counterpart of swInit, called last in OnDestroy.
            /// </summary>
            [DllImport(LibraryName)]
            public static extern void swUnInit();

            /// <summary>
            ///  获取玩家信息
            /// </summary>
            /// <param name="user"></param>
            /// <returns>T/F</returns>
            [DllImport(LibraryName)]
            public static extern bool swGetUserInfo(ref swUser user);

            /// <summary>
            /// 获取可用角色列表，成功时返回T，失败时返回F，只有登录时才能获取平台的角色信息，其他时间获取时返回F
            /// </summary>
            /// <param name="avialRoles"></param>
            /// <returns>T/F</returns>
            [DllImport(LibraryName)]
            public static extern bool swGetAvailRoles(ref AvailRoles avialRoles);

            /// <summary>
            /// 获取选中的游戏服信息，只有登录时才能获取平台的角色信息，其他时间获取返回F
            /// </summary>
            /// <param name="selectedServer"></param>
            /// <returns>T/F</returns>
            [DllImport(LibraryName)]
            public static extern bool swGetSelectedServer(ref SelectedServer selectedServer);

            /// <summary>
            /// 设置回调接口
            /// </summary>
            /// <param name="call"></param>
            [DllImport(LibraryName)]
            public static extern void swEventCallBack([MarshalAs(UnmanagedType.FunctionPtr)]FuncCallBack call);

            /// <summary>
            /// Native code calls this through a raw stdcall function pointer; a delegate registered
            /// with swEventCallBack must stay referenced from managed code for as long as the
            /// plugin may call it, or the garbage collector can reclaim it. The two IntPtr
            /// arguments arrive as raw pointers that the handler has to marshal itself.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate bool FuncCallBack(enumCallBackType e, IntPtr d1, IntPtr d2);

            /// <summary>
            /// Returns nothing, unlike swBuyItems, which reports a bool.
            /// </summary>
            [DllImport(LibraryName)]
            public static extern void swRecharge(ref Recharge recharge);

            [DllImport(LibraryName)]
            public static extern bool swBuyItems(ref BuyItem item);

            /// <summary>
            /// Takes the same CRoleInfo layout that OnDestroy passes to swGameExit.
            /// </summary>
            [DllImport(LibraryName)]
            public static extern void swCreateRole(ref CRoleInfo crole);

            [DllImport(LibraryName)]
            public static extern void swGameExit(ref CRoleInfo crole);

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            [Serializable]
            public struct AvailRoles {
                [MarshalAs(UnmanagedType.Struct)]
                public GRole[] roles;
                public int roles_num;
            };

            /// <summary>
            /// Purchase request for swBuyItems; each char[] uses ByValArray, an inline buffer that
            /// must hold exactly its SizeConst elements when marshalled, or the marshaler throws an
            /// ArgumentException, and shorter text is padded with NUL chars.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            [Serializable]
            public struct BuyItem {
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
                public char[] out_order_no;    // 请求方这次下单号
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
                public char[] zone_no;         // 区域编号
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
                public char[] zone_name;       // 区域名称
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
                public char[] server_no;       // 游戏服务器编号
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
                public char[] server_name;     // 游戏服务器名称
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
                public char[] role_no;         // 角色编号，如果为非登录角色则传入“”
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
                public char[] role_name;       // 角色名称
                [MarshalAs(UnmanagedType.Struct)]
                public Item[] items;           // 购买的物品项
                public int items_num;           // 物品数量
                /// <summary>
                /// Worked example: a total of 6.50 yuan is sent as 650.
                /// </summary>
                public int total_money;             // 物品总价值，单位是元乘以100
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
                public char[] sign;            // 通过func_get_sign接口获取的签名
            }

            /// <summary>
            /// Uses the same fixed UTF-16 buffers and the same money unit, so a money value of 650
            /// means 6.50 yuan.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            [Serializable]
            /// <summary>
            /// 通知计费成功消息体
            /// </summary>
            public struct BuyItemPaySec {
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
                public char[] order_no;        // Win7平台分配的订单号
                public int money;           // 付款金额，单位是元乘以100
                public int finish_time;     // 支付时间
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
                public char[] out_order_no;    // 请求方调用时传入的out_order_no 
            }

            /// <summary>
            /// Role record for swCreateRole and swGameExit; role_sex and role_level are short text
            /// buffers of 8 and 32 chars, so the level travels as text, not as a number.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            [Serializable]
            public struct CRoleInfo {
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
                public char[] zone_no;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
                public char[] server_no;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
                public char[] role_no;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
                public char[] role_name;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
                public char[] role_sex;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
                public char[] role_level;
            }

            /// <summary>
            /// Role entry inside AvailRoles; name holds 64 UTF-16 chars inline.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            [Serializable]
            public struct GRole {
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
                public char[] name;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
                public char[] sex;
            }

            /// <summary>
            /// One purchase line of a BuyItem; money uses hundredths, so an item worth 12.00 yuan
            /// is sent as 1200.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            [Serializable]
            public struct Item {
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
                public char[] product_no;      // 物品编号
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
                public char[] product_name;    // 物品名称
                public int product_num;     // 购买数量
                public int money;               // 物品价值，单位是元乘以100
            }

            /// <summary>
            /// Recharge request for swRecharge; it carries only three 128-char identifiers and no
            /// amount.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            [Serializable]
            public struct Recharge {
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
                public char[] zone_no;         // 区域ID
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
                public char[] server_no;       // 游戏服ID
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
                public char[] role_no;         // 角色ID
            }

            /// <summary>
            /// Uses the same money unit as purchases, so a money value of 3000 means 30.00 yuan.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            [Serializable]
            /// <summary>
            /// 通知充值成功的通知消息体
            /// </summary>
            public struct RechargePaySec {
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
                public char[] order_no;        // 充值平台分配的订单号
                public int money;           // 充值金额，单位是元乘以100
                public int finish_time;     // 充值时间，单位是time_t
            }

            /// <summary>
            /// Server choice filled by swGetSelectedServer; server_address is a 64-char text
            /// buffer, not a numeric address.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            [Serializable]
            public struct SelectedServer {
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
                public char[] zone_no;             // 平台的区域编号
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
                public char[] zone_name;           // 平台的区域名称
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
                public char[] server_no;           // 平台的服务器编号
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
                public char[] server_name;         // 平台的服务器名称
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
                public char[] server_address;      // 平台的IP地址
            }
        }

    }
}

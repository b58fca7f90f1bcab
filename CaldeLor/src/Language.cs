/*
 * Loads a language pack from a length-prefixed binary stream into a key-to-text dictionary and
 * looks texts up by the names of LANG_INDEX members. GetLangResource opens a stream for each
 * embedded resource of the assembly. The stream constructor parses one such stream once through
 * Initial, and after that the object is only read. GetString and MergeString turn a member into
 * its name with ToString, so pack keys must spell member names exactly. Renaming or removing a
 * member breaks that lookup, while reordering members only changes their numbers.
 */
using System;
using System.Collections.Generic;
using System.IO;                                                    //Resource, System.IO.Stream
using System.Reflection;                                            //GetExecutingAssembly()
using System.Text;                                                  //Encoding.Unicode

namespace CaldeLor {
    
    public class Language {
        /// <summary>
        /// First string of the pack, read before Name; stays null when the stream was null.
        /// </summary>
        public string langKey;
        /// <summary>
        /// Second string of the pack; MergeString compares it with "English" to choose its
        /// separator.
        /// </summary>
        public string Name;
        /// <summary>
        /// Filled only by Initial; GetString(LANG_INDEX) and MergeString look keys up by enum
        /// member name, while GetString(string) accepts any key.
        /// </summary>
        private Dictionary<string, string> langParams = new Dictionary<string, string>();
        /// <summary>
        /// Copied from the constructor's id argument, and only when the stream is not null.
        /// </summary>
        public int index;

        /// <summary>
        /// Leaves the table empty, so every lookup except GetString(LANG_INDEX.None) throws
        /// KeyNotFoundException.
        /// </summary>
        public Language() {

        }

        /// <summary>
        /// A null stream leaves an empty pack with langKey and Name null and index 0.
        /// </summary>
        public Language(Stream stream, int id) {
            Initial(stream, id);
        }

        //Read the all Resource and return Stream
        public static void GetLangResource(out List<Stream> streams) {
            // Every manifest resource of the assembly containing this class is opened, whatever
            // its name, so any other resource embedded there also comes back as a stream.
            streams = new List<Stream>();
            // Retrieve the current executing assembly.
            var assembly = Assembly.GetExecutingAssembly();
            // Return all available manifest resource.
            var resources = assembly.GetManifestResourceNames();
            foreach (var resource in resources) {
                Stream ss = assembly.GetManifestResourceStream(resource);
                // Resources for which no stream is returned are skipped, so the list can be
                // shorter than the name array; the streams are left open for the caller to
                // dispose.
                if (ss != null) {
                    streams.Add(ss);
                }
            }
        }

        /// <summary>
        /// Parses this layout: a length byte and that many bytes of UTF-16LE for langKey, the same
        /// for Name, a four-byte little-endian pair count, then a length-prefixed key and a
        /// length-prefixed value for each pair. Lengths count bytes, so one string holds at most
        /// 255 bytes, which is 127 UTF-16 characters. Data that ends early makes an index or a
        /// GetString call throw.
        /// </summary>
        private void Initial(Stream stream, int id) {
            if (null == stream) return;
            index = id;
            // The buffer is sized from Length, so the stream has to support Length.
            byte[] buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);                  //读缓冲，将流放到buffer中  
            // offset always points at the next unread byte; each string advances it by one length
            // byte plus its data.
            int offset = 0;
            // Worked example: bytes 04 41 00 42 00 give len 4 and langKey "AB", and offset moves
            // from 0 to 5.
            int len = buffer[offset++];
            langKey = Encoding.Unicode.GetString(buffer, offset, len);
            offset += len;

            len = buffer[offset++];
            Name = Encoding.Unicode.GetString(buffer, offset, len);
            offset += len;

            // Little-endian 32-bit count: bytes 02 01 00 00 give 2 + 256 = 258 pairs. A top byte
            // of 0x80 or more makes the sum negative, and the loop below then runs zero times.
            int length = buffer[offset] + (buffer[offset + 1] << 8) + (buffer[offset + 2] << 16) + (buffer[offset + 3] << 24);
            offset += 4;
            for (int i = 0; i < length; i++) {
                len = buffer[offset++];
                string key = Encoding.Unicode.GetString(buffer, offset, len);
                offset += len;
                len = buffer[offset++];
                string val = Encoding.Unicode.GetString(buffer, offset, len);
                offset += len;
                // Add throws ArgumentException on a key already present, which ends the parse and
                // keeps the pairs read so far.
                langParams.Add(key, val);
            }
        }

        /// <summary>
        /// Returns "" for None without touching the table; any other member is looked up by its
        /// declared name, so LANG_INDEX.Settings is looked up as "Settings". A number with no
        /// member, such as (LANG_INDEX)9999, is looked up as "9999". A missing key surfaces as
        /// KeyNotFoundException through the rethrow.
        /// </summary>
        public string GetString(LANG_INDEX id) {
            string retStr = "";
            if (id == LANG_INDEX.None) return "";
            string langKey = id.ToString();
            try {
                retStr = langParams[langKey];
            } catch (Exception e) {
                throw e;
            }
            return retStr;
        }

        /// <summary>
        /// Looks a text up by its key string (LangLibrary's LangKey names); a key missing from the
        /// pack raises KeyNotFoundException, as above.
        /// </summary>
        public string GetString(string langKey) {
            return langParams[langKey];
        }

        /// <summary>
        /// Concatenates the texts of ids in order. Only when Name is exactly "English" does " &amp;
        /// " go between pieces, so texts "Save" and "Exit" give "Save &amp; Exit" there and
        /// "SaveExit" in any other pack. No ids gives "". Unlike GetString, None is not
        /// special-cased and is looked up under the key "None".
        /// </summary>
        public string MergeString(params LANG_INDEX[] ids) {
            string merged = "";
            foreach (LANG_INDEX id in ids) {
                // The test uses merged, not a counter, so an empty first text means no separator
                // before the second: "" then "Exit" gives "Exit".
                if (this.Name == "English" && merged != "") merged += " & ";
                merged += langParams[id.ToString()];
            }
            return merged;
        }
    }

    /// <summary>
    /// Value holder whose constructor copies its three arguments into the fields in the same order.
    /// </summary>
    public struct LanguageParam {
        public int id;
        public string key;
        public string str;

        public LanguageParam(int _id, string _key, string _str) {
            id = _id;
            key = _key;
            str = _str;
        }
    }

    /// <summary>
    /// Each member's ToString must match a pack key exactly as spelled here. Values start at None =
    /// -1 and Language = 0 and then rise by one per member, so Settings is 2. Inserting a member
    /// shifts the number of every member after it but changes no lookup by name.
    /// </summary>
    public enum LANG_INDEX {
        None = -1,                  //枚舉 -1
        Language = 0,               //枚舉 0
        /// <summary>
        /// Lookups use this spelling, so the pack key must read "Sonftware" too.
        /// </summary>
        Sonftware = 1,              //枚舉 1 以此类推
        Settings,                   
        General,                  
        Reset_Update,             
        Lanuch,                   
        Startup_Auto,            
        Startup_Minimize,         
        About,
        Aboout_Us,
        Software_Close,           
        Not_Exit,                 
        Exit_Program,             
        Exit,                     
        Theme,                  
        Light,                  
        Dark,                   
        Software_Update,          
        Firmware_Update,          
        Software_Version,        
        Firmware_Version,         
        Check_Update,             
        Reset,                    
        Update,
        No_Updte,
        Comfirm_Reset,            
        Official_Website,         
        Official_Wechat,          
        Sina_Weibo,               
        Copyright,                
        OK,                       
        Cancel,                 
        Connection_Wired,         
        Connection_Wireless,      
        Connection_Bluetooth,     
        Profile,                
        Profiles,                 
        Add,                      
        Save,                     
        Text_Manager,             
        Text_List,                
        Emoji,                    
        Character_Map,            
        New_Text,                 
        Input_Text_Name,          
        Rename,                   
        Delete,                   
        Input_Information,        
        Macro,                    
        Macro_Manager,            
        Macro_List,               
        New_Macro,                
        Undo,                     
        Redo,                     
        Improt,                   
        Export,                   
        Successed,                
        Failed,                   
        Input_Macro_Name,         
        Copy_Selected_Item,       
        Reload,                   
        Delete_Seleted_Item,      
        Clear_All_Items,          
        Start_Recording,          
        Recording_Prepareing,     
        Stop_Recording,           
        Stop_Recording_Key,       
        Record_Delay,             
        Fix_Delay,                
        Random_Delay,             
        Delay_Range,              
        Record_Mouse_Cursor,      
        Insert_Events,            
        Insert_Before,            
        Insert_After,             
        Keyboard_Event,           
        Mouse_Event,              
        Cursor_Position,          
        Delay,                    
        Clear_Macro_Confirm,      
        Delete_Macro_Confirm,     
        Delete_Text_Confirm,      
        MS,                       
        Millisecond,              
        Insert,                   
        Move_Upward,              
        Move_Downward,            
        Mouse,                    
        Keyboard,                 
        Left_Button,              
        Right_Button,             
        Middle_Button,            
        Forward_Button,           
        Backward_Button,          
        Scroll_Up,                
        Scroll_Down,              
        Scroll_Left,              
        Scroll_Right,             
        Left_Button_Click,        
        Right_Button_Click,       
        Middle_Button_Click,      
        Forward_Button_Click,     
        Backward_Button_Click,    
        Mouse_Move,               
        Close,                    
        Minimize,                 
        Maximize,                 
        Select_Program,           
        Browse,                   
        Program_Name,             
        Program_Path,             
        Enable_XY,                
        DPI_Stages,               
        DPI_Stage,                
        Stage,                    
        Tracking_Distance,        
        High,                     
        Low,                      
        Polling_Rate,             
        Mouse_Properties,         
        Open_Mouse_Properties,    
        Default,                  
        Custom,                   
        Lighting_Mode,            
        OFF,                      
        Static,                   
        Breathing,                
        Neon,                     
        Reactive,                 
        Wave,                     
        Raindrop,                 
        Gather,                   
        Ripple,                   
        Running_Light,            
        Diffusion,                
        Starlit,                  
        Heatup,                   
        /// <summary>
        /// CustomFrame1 to CustomFrame5 are consecutive and hold 137 to 141.
        /// </summary>
        CustomFrame1,             
        CustomFrame2,             
        CustomFrame3,             
        CustomFrame4,             
        CustomFrame5,             
        Streaming_Fream,          
        Lap,                      
        Audio_Visualizer,         
        Environment_Aware,        
        Advanced_Options,         
        Brightness,               
        Speed,                    
        Direction,                
        Slow,                     
        Normal,                   
        Fast,                     
        Synchro,                  
        Synchro_Lighting,         
        Top_View,                 
        Side_View,                
        Color_Option,             
        Random_Color,             
        Custom_Color,             
        Color_Mode,               
        Background_Synchro,
        Light_Tips,               
        Home_Page,                
        Function_Page,            
        DPI_Page,                 
        LED_Page,                 
        Macro_Page,               
        Text_Page,                
        Calibrate_Page,           
        Standard_Mode,            
        Fn_Mode,                  
        Button_Setting,           
        Key_Setting,              
        Fn_Tips,                  
        Function_Tips,            
        Assignment,               
        Copy,                     
        On_Board_Profile,          
        Link_APP,                 
        Un_Link,                  
        To_On_Board,              
        No_On_Board,              
        Input_Profile_Name,       
        Export_Succeed,
        Replace_Profile_Confirm,  
        New_Profile,              
        Delete_Profile_Confirm,   
        New_Copy,                 
        No_Profile_To_Delete,     
        All_Buttons,              
        All_Keys,                 
        Custom_Buttons,           
        Custom_Keys,              
        Keyboard_Function,        
        Mouse_Function,           
        DPI_Setting,              
        Switch_Lighting,          
        Switch_Profile,           
        Multimedia,               
        Windows_Shortcut,         
        Disable,                  
        FN_Button,                
        FN_Extern_Button,         
        Lanuch_Program,           
        Text_Function,            
        Keys_Recording,           
        Letters_Numbers,          
        Function,                 
        NumberKeyPad,             
        ControlKey,               
        AssistanceKey,            
        Symbol,                   
        Super_Repeat,             
        Repeate_Tips,             
        Repeate_Speed,            
        Double_Click,             
        Cursor_Move_Up,           
        Cursor_Move_Down,         
        Cursor_Move_Left,         
        Cursor_Move_Right,        
        Open_Website,             
        Volume_Up,                
        Volume_Down,              
        Mute,                     
        MIC_Volume_Up,            
        MIC_Volume_Down,          
        MIC_Mute,                 
        Play_Pause,               
        Stop,                     
        Previous_Track,           
        Next_Track,               
        Screen_Brightness_Up,     
        Screen_Brightness_Down,   
        Profile_Switch_Mode,      
        Next_Profile,             
        Previous_Profile,         
        Next_Profile_Loop,        
        Previous_Profile_Loop,    
        Designated_Profile,       
        Designated_Profile_Tips,  
        Profile_Already_Delete,   
        DPI_Switch_Mode,          
        Sniper,                   
        DPI_Stage_Cycle_Up,       
        DPI_Stage_Cycle_Down,     
        DPI_Stage_Up,             
        DPI_Stage_Down,           
        DPI_Clutch,               
        DPI_Settings,             
        Sensitivity,              
        Options,                  
        Playback,                 
        Play_While_Pressed,       
        Toggle_Play,              
        Step_Play,                
        Macro_Settings,           
        Mode,                     
        Diameter,                 
        Opacity,                  
        Long_Pressed,             
        Switch_By_Pressed,        
        Edit_Operation,           
        Advance_Office,           
        Window_Operation,         
        System_Manage,            
        System_Assist,            
        Virtual_Desktop,          
        Others,                   
        Cut,                      
        Paste,                    
        Print,                    
        Select_All,               
        Search,                   
        Screen_Projection,        
        Zoom_In,                  
        Zoom_Out,                 
        Windows_Screenshot,       
        Emoji_Panel,              
        Voice_Input,              
        WWW,                      
        My_Computer,              
        Run,                      
        Show_Desktop,             
        Temporary_Desktop,        
        Multitask_Window_Switch,  
        Close_Window,             
        Lock_PC,                  
        Task_Manager,             
        System_Sleep,             
        Quick_Toolbar,            
        On_Screen_Keyboard,       
        Magnifier,                
        Gamming_Toolbar,          
        Focusing,                 
        Create_Virtual_Desktop,   
        Virtual_Desktop_View_Left, 
        Virtual_Desktop_View_Right, 
        Close_Virtual_Desktop,    
        Browse_Virtual_Desktop,   
        Close_Open_Monitor,       
        Timing_Shutdown,          
        Topping_Or_Cancel,        
        Bottom_Button,            
        Virtual_Cursor_Left,      
        Virtual_Cursor_Right,     
        Virtual_Cursor_Up,        
        Virtual_Cursor_Down,      
        /// <summary>
        /// Matched literally, so the pack's key must carry this exact spelling.
        /// </summary>
        Designated_Profile_Dos_Not_Exsit,
        Mouse_Click_Continuously, 
        Vertical_Scroll_Wheel,    
        Horizontal_Scroll_Wheel,  
        Scroll_Continuously,      
        Cursor_Move_Continuously, 
        Cursor_Move_Up_Continuously,
        Cursor_Move_Down_Continuously,
        Cursor_Move_Left_Continuously,
        Cursor_Move_Right_Continuously,
        Cursor_Line_Mode,         
        Cursor_Gesture_Mode,      
        Cursor_Wheel_Mode,        
        Power_Manage,             
        Key_Pressed_Continuously, 
        Run_Macro,                
        Swith_Profile_To,         
        Next_Led_Effect,          
        Previous_Led_Effect,      
        Switch_To,                
        Bluetooth_Pairing,        
        Wireless_Pairing,         
        Unknow_Function,          
        Driver_Program,           
        Minimize_To_Tray,         
        Key_Is_Not_Editable,      
        Sensor_Fn_Mode,           
        Sensor_Line_Mode,         
        Wheel_VH_Mode,            
        Gesture_Mode,             
        Wheel_V_Mode,             
        Wheel_H_Mode,             
        Show_Button_Function,     
        Show_Gesture_Function,      
        BatteryWarning,             
        Send,                       
        Text_Too_Long,              
        WechatEmoji,                
        WechatEmojiTip,             
        QQEmoji,                    
        QQEmojiTip,                 
        WeiboEmoji,                 
        WeiboEmojiTip,              
        Bingding,                   
        Item,                       
        Length,                     
        Email,                      
        Calculator,                 
        No_Function,                
        Switch_Program_Window,
        Macro_OverLength_Tips,
        Saving,
        Reseting,
        BrightnessCycleUp,
        FactoryReset,
        WinMacSwitch,
        ShowBatteryLevel,
        Dial,
        DialRotation,
        DialButton,
        DeviceChange,
        No_Device,
        Wireless_Update_Tips,
        LightingSpeedSwitching,
        LightingSpeedUp,
        LightingSpeedDown,
        LockWin,
        UnlockWin,
        Receiver,
        /// <summary>
        /// Last member, with value 377; a member appended after it gets 378 and moves no other
        /// value.
        /// </summary>
        SleepTime,
    }
}

/*
 * Keeps the program's settings in a static name-to-value dictionary behind typed properties, and
 * persists them as a text file under the user's local application data folder. Load makes sure the
 * folder and file exist, calls Init to put in defaults, then parses each line as "Type Key Value"
 * and overwrites those defaults. SaveSettings writes every dictionary entry back in the same
 * format after a header line that the parser skips. Init or Load must run before any property is
 * read or set, because the dictionary is only created in Init. Some setters also raise a static
 * change event so open windows can react.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Globalization;

namespace Blur
{
    public class Settings
    {
        /// <summary>
        /// Built once from the local application data path, so the folder always ends in a
        /// backslash and SETTINGS_FILE can be appended directly.
        /// </summary>
        public static string SETTINGS_DIRECTORY = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Blur\\";
        public static string SETTINGS_FILE = SETTINGS_DIRECTORY + "settings.txt";

        /// <summary>
        /// Backing store for every setting, keyed by property name, and null until Init runs. Keys
        /// read from the file that no property uses are still kept here and written back on save.
        /// </summary>
        private static Dictionary<String, Object> m_properties;

        private static void SetProperty(String name, Object value)
        {
            m_properties[name] = value;
        }

        private static Object GetProperty(String name)
        {
            return m_properties[name];
        }

        private static void SaveSetting(KeyValuePair<String, Object> setting, StreamWriter sw)
        {
            // The short CLR type name, for example Int32 or Boolean, becomes the type tag, and
            // these names match the case labels ParseSetting switches on.
            String type = setting.Value.GetType().Name;
            String key = setting.Key;

            String value = null;

            // Primitive and drawing types are tested before IsEnum. An enum value is tagged "Enum
            // <TypeName>" and stored by its member name, so its line has four space-separated
            // parts before the value.
            if (setting.Value is Boolean)
                value = SaveBool((Boolean)setting.Value);
            else if (setting.Value is Int32)
                value = SaveInt32((Int32)setting.Value);
            else if (setting.Value is Byte)
                value = SaveByte((Byte)setting.Value);
            else if (setting.Value is Double)
                value = SaveDouble((Double)setting.Value);
            else if (setting.Value is DateTime)
                value = SaveDateTime((DateTime)setting.Value);
            else if (setting.Value is System.Drawing.Font)
                value = SaveFont((System.Drawing.Font)setting.Value);
            else if (setting.Value is System.Drawing.Color)
                value = SaveColor((System.Drawing.Color)setting.Value);
            else if (setting.Value.GetType().IsEnum)
            {
                type = "Enum " + type;
                value = setting.Value.ToString();
            }
            else
                throw new Exception("Tried to save unknown setting type " + type + ".");

            // Each entry becomes one line; the default wait time, for example, is written as
            // "Int32 FeedbackWaitTime 1000".
            if (value != null)
                sw.WriteLine(type + " " + key + " " + value);
        }
        
        // Serialization stuff goes here.
        private static string SaveColor(System.Drawing.Color color) { return color.ToArgb().ToString(CultureInfo.InvariantCulture.NumberFormat); }
        /// <summary>
        /// Stored as family, size in points and style flags joined by "|", for example "Arial|9|1"
        /// for bold 9pt Arial. The family name may contain spaces because the parser takes
        /// everything after the key as the value.
        /// </summary>
        private static string SaveFont(System.Drawing.Font font) { return font.FontFamily.Name + "|" + font.SizeInPoints.ToString(CultureInfo.InvariantCulture.NumberFormat) + "|" + ((int)font.Style).ToString(CultureInfo.InvariantCulture.NumberFormat); }
        private static string SaveDouble(Double p) { return p.ToString(CultureInfo.InvariantCulture.NumberFormat); }
        private static string SaveDateTime(DateTime p) { return p.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture.DateTimeFormat); }
        private static string SaveInt32(Int32 p) { return p.ToString(CultureInfo.InvariantCulture.NumberFormat); }
        private static string SaveByte(Byte p) { return p.ToString(CultureInfo.InvariantCulture.NumberFormat); }
        private static string SaveBool(Boolean p) { return p ? "1" : "0"; }

        private static void ParseSetting(String line)
        {
            // Header lines written by SaveSettings start with "##" and are ignored.
            if (line.StartsWith("##"))
                return;

            // split1 and split2 are the first two spaces. With "Int32 FeedbackWaitTime 1000" they
            // are 5 and 22, which gives type "Int32", key "FeedbackWaitTime" and value "1000". A
            // line with fewer than two spaces makes Substring throw.
            int split1 = line.IndexOf(" ");
            int split2 = line.IndexOf(" ", split1 + 1);
            bool isEnum = false;

            String type = line.Substring(0, split1);
            // On enum lines the real type name is the second word, so both split points move one
            // word to the right to find the key and value past it.
            if (type == "Enum")
            {
                type = line.Substring(split1 + 1, split2 - split1 - 1);
                isEnum = true;

                split1 = line.IndexOf(" ", split1 + 1);
                split2 = line.IndexOf(" ", split1 + 1);
            }
            
            String key = line.Substring(split1 + 1, split2 - split1 - 1);
            // The value is the rest of the line, spaces included.
            String value = line.Substring(split2 + 1);

            Object obj_val = null;

            switch (type)
            {
                case "Boolean": 
                    obj_val = ReadBool(value);
                    break;
                case "Int32":
                    obj_val = ReadInt32(value);
                    break;
                case "Byte":
                    obj_val = ReadByte(value);
                    break;
                case "Double":
                    obj_val = ReadDouble(value);
                    break;
                case "Font":
                    obj_val = ReadFont(value);
                    break;
                case "DateTime":
                    obj_val = ReadDateTime(value);
                    break;
                case "Color":
                    obj_val = ReadColor(value);
                    break;
                default:
                    if (isEnum)
                        obj_val = ReadEnum(type, value);
                    else
                        throw new Exception("Tried to read unknown setting type " + type + ".");
                    break;
            }

            // Parsed values replace the defaults Init put in, and a key that no property uses is
            // added as well.
            if (obj_val != null)
                m_properties[key] = obj_val;
        }

        // Read stuff goes here.
        private static Object ReadEnum(String type, String value) { return Enum.Parse(Type.GetType("WindowSwitcher." + type), value); }
        /// <summary>
        /// Reverses SaveColor, rebuilding the color from its signed ARGB integer with alpha
        /// included.
        /// </summary>
        private static System.Drawing.Color ReadColor(String value) { return System.Drawing.Color.FromArgb(int.Parse(value, CultureInfo.InvariantCulture.NumberFormat)); }
        /// <summary>
        /// Only "1" reads as true, so any other text becomes false.
        /// </summary>
        private static bool ReadBool(String value) { return value == "1"; }
        private static int ReadInt32(String value) { return int.Parse(value, CultureInfo.InvariantCulture.NumberFormat); }
        private static Byte ReadByte(String value) { return Byte.Parse(value, CultureInfo.InvariantCulture.NumberFormat); }
        /// <summary>
        /// Only the date round-trips, because SaveDateTime drops the time of day.
        /// </summary>
        private static DateTime ReadDateTime(String value) { return DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture.DateTimeFormat); }
        private static double ReadDouble(String value) { return Double.Parse(value, CultureInfo.InvariantCulture.NumberFormat); }
        private static System.Drawing.Font ReadFont(String data)
        {
            String[] args = data.Split('|');
            // Expects the three fields SaveFont writes; fewer fields make the indexing throw.
            return new System.Drawing.Font(args[0], float.Parse(args[1], CultureInfo.InvariantCulture.NumberFormat), (System.Drawing.FontStyle)int.Parse(args[2], CultureInfo.InvariantCulture.NumberFormat));
        }

        public static string SettingsFile
        {
            get { return SETTINGS_FILE; }
        }

        

        // Setting Properties
        public static bool CapsLockActivationEnabled { get { return (bool)GetProperty("CapsLockActivationEnabled"); } set { SetProperty("CapsLockActivationEnabled", value); } }
        /// <summary>
        /// Stored as a plain int, so it is saved and read under the Int32 tag rather than the enum
        /// path, and the getter converts it back to Keys. CustomBindingChanged subscribers receive
        /// the int.
        /// </summary>
        public static Keys CustomBinding { get { return (Keys)Enum.ToObject(typeof(Keys), (int)GetProperty("CustomBinding")); } set { SetProperty("CustomBinding", (int)value); if (CustomBindingChanged != null) CustomBindingChanged((int)value); } }
        /// <summary>
        /// Getters unbox with a cast, so a file line that stores a key under a different type tag
        /// than its property makes that getter throw InvalidCastException.
        /// </summary>
        public static bool WindowScanEnabled { get { return (bool)GetProperty("WindowScanEnabled"); } set { SetProperty("WindowScanEnabled", value); } }
        /// <summary>
        /// Handlers of OverlayOpacityChanged receive the boxed byte and cast it back.
        /// </summary>
        public static byte OverlayOpacity { get { return (byte)GetProperty("OverlayOpacity"); } set { SetProperty("OverlayOpacity", value); if (OverlayOpacityChanged != null) OverlayOpacityChanged(value); } }
        public static int FeedbackIntroTime { get { return (int)GetProperty("FeedbackIntroTime"); } set { SetProperty("FeedbackIntroTime", value); if (FeedbackIntroTimeChanged != null) FeedbackIntroTimeChanged(value); } }
        public static int FeedbackWaitTime { get { return (int)GetProperty("FeedbackWaitTime"); } set { SetProperty("FeedbackWaitTime", value); if (FeedbackWaitTimeChanged != null) FeedbackWaitTimeChanged(value); } }
        public static int FeedbackOutroTime { get { return (int)GetProperty("FeedbackOutroTime"); } set { SetProperty("FeedbackOutroTime", value); if (FeedbackOutroTimeChanged != null) FeedbackOutroTimeChanged(value); } }
        
        public static bool WindowManagementFeedback { get { return (bool)GetProperty("WindowManagementFeedback"); } set { SetProperty("WindowManagementFeedback", value); } }
        public static bool StickynessEnabled { get { return (bool)GetProperty("StickynessEnabled"); } set { SetProperty("StickynessEnabled", value); } }
 

        // Setting events
        public static event SettingChangedEvent CustomBindingChanged;
        public static event SettingChangedEvent OverlayOpacityChanged;
        public static event SettingChangedEvent FeedbackIntroTimeChanged;
        public static event SettingChangedEvent FeedbackWaitTimeChanged;
        public static event SettingChangedEvent FeedbackOutroTimeChanged;
        

        /// <summary>
        /// Replaces the dictionary and assigns every default through the properties, so the setters
        /// also raise their change events to any handlers already attached.
        /// </summary>
        public static void Init()
        {
            m_properties = new Dictionary<string, object>();

            CapsLockActivationEnabled = false;
            CustomBinding = Keys.Escape;
            WindowScanEnabled = false;
            OverlayOpacity = 150;
            FeedbackIntroTime = 0;
            FeedbackWaitTime = 1000;
            FeedbackOutroTime = 1000;
            WindowManagementFeedback = false;
            StickynessEnabled = false;
        }

        public static void Load()
        {
            // The folder and an empty file are created on first run, so the reader below never
            // meets a missing file.
            if (!Directory.Exists(SETTINGS_DIRECTORY))
                Directory.CreateDirectory(SETTINGS_DIRECTORY);

            FileStream fs;

            if (!File.Exists(SettingsFile))
            {
                fs = File.Create(SettingsFile);
                fs.Close();
            }

            // Defaults go in first, so any setting absent from the file keeps its default.
            Init();

            List<String> settings = new List<String>();
            StreamReader sr = new StreamReader(SettingsFile);
            
            String read = sr.ReadLine();

            // Reading stops at end of file or at the first empty line, and later lines are
            // ignored. All lines are collected and the reader is closed before parsing, so a parse
            // exception does not leave the file open.
            while (read != null && read != "")
            {
                settings.Add(read);
                read = sr.ReadLine();
            }

            sr.Close();

            foreach (String set in settings)
                ParseSetting(set);
        }

        public static void SaveSettings()
        {
            // Opens with append set to false, so the whole file is rewritten.
            StreamWriter sw = new StreamWriter(SettingsFile, false);

            // The leading "##" lets ParseSetting skip this line on the next load.
            sw.WriteLine("## Blur {0} Settings Last Saved {1} ##", Application.ProductVersion, DateTime.Now);

            // An exception from any entry, such as an unsupported type, ends the loop silently.
            // Lines already written remain, and finally closes the writer so the partial file is
            // flushed.
            try
            {
                foreach (KeyValuePair<String, Object> obj in m_properties)
                    SaveSetting(obj, sw);

                // If something goes wrong while saving, don't want the file connection just hanging there.
            } catch (Exception) { }
            finally
            {
                sw.Close();
            }
        }
    }
}

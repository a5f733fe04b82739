using System;
using System.IO;
using System.Xml.Serialization;

namespace ClassLib.Core
{
    /// <summary>
    /// Application folders and the settings kept between sessions in settings.dmm (XML).
    /// The application adds its window settings in a derived class.
    /// </summary>
    public class CAppSettings
    {
        #region folders

        public const string SETTINGS_FILE_NAME = "settings.dmm";

        /// <summary>
        /// Ends with a separator, so the folder and file names below are joined by plain
        /// concatenation. Being a static field, it is computed once, when the type is first used.
        /// </summary>
        public static string AppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MT4 Exit Manager") + Path.DirectorySeparatorChar;

        public static string StrategiesFolder
        {
            get { return AppDataFolder + "Strategies" + Path.DirectorySeparatorChar; }
        }

        public static string ScheduledFolder
        {
            get { return AppDataFolder + "Scheduled" + Path.DirectorySeparatorChar; }
        }
        #endregion

        #region settings

        public double TabControlRowHeight { get; set; }
        public SDMMSettings DMMSettings { get; set; }
        public CAlertBoxParams DefaultAlertBoxParams { get; set; }
        public bool IsBalanceGraph { get; set; }
        public SDefalutOrderParams DefaultOrderParams { get; set; }
        #endregion

        public CAppSettings()
        {
            TabControlRowHeight = 0;
            DMMSettings = new SDMMSettings();
            // Left null until something assigns it. A settings file without this element also
            // leaves it null, because XmlSerializer keeps the constructor's value for missing
            // members.
            DefaultAlertBoxParams = null;
            IsBalanceGraph = true;
            DefaultOrderParams = new SDefalutOrderParams();
        }

        #region Load/Save

        /// <summary>
        /// Creates the folder first. Any failure, whether folder, file or serialization, returns
        /// false with no detail and no exception.
        /// </summary>
        public bool Save()
        {
            try
            {
                Directory.CreateDirectory(AppDataFolder);
                using (var writer = new StreamWriter(AppDataFolder + SETTINGS_FILE_NAME))
                {
                    // GetType(), not typeof(CAppSettings), so the properties of a derived class
                    // are written too. Load must then be called with that same derived type to
                    // read them back.
                    new XmlSerializer(GetType()).Serialize(writer, this);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        // settings of the last session, or the defaults when there are none
        public static T Load<T>() where T : CAppSettings, new()
        {
            // A missing, unreadable or malformed file, or one written for another type, all give
            // new T(). Nothing tells the caller that the defaults were used.
            try
            {
                using (var reader = new StreamReader(AppDataFolder + SETTINGS_FILE_NAME))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                }
            }
            catch
            {
                return new T();
            }
        }
        #endregion
    }
}

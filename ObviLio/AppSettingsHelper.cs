using System;
using System.Configuration;
using System.IO;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.ErrorReport;

namespace ObviLio
{
    /// <summary>
    /// Wrapper for access to the application's user settings
    /// </summary>
    public static class AppSettingsHelper
    {
        /// <summary>
        /// Flag to determine if Default.settings is valid
        /// </summary>
        private static bool isConfigurationValid = true;
        /// <summary>
        /// Invalid default.settings file name
        /// </summary>
        private static string fileName = "";
        /// <summary>
        /// initialize the singleton class
        /// All settings have default values created from app.config, 
        /// these default values are overridden by values in user.config 
        /// or the values in the roaming user config file as specified 
        /// in App.Config for several key blocks. this method will check 
        /// if the settings can be read; if not, the settings are flagged 
        /// as invalid and the corrupt file is deleted.
        /// </summary>
        public static void Initialize()
        {
            // Reads one setting on purpose. If the user config file cannot be parsed, the first
            // read throws here rather than somewhere later in startup.
            try
            { 
                // Attempt to access a setting value that would theoretically fail if the config got corrupt silently.
                var testMechanism = Properties.Settings.Default.App_Window_Left;

            }
            catch(ConfigurationErrorsException ex)
            {
                // Once this is false, every property below returns its fixed fallback and ignores
                // writes, and Save does nothing, for the rest of the run.
                isConfigurationValid = false;
                // The cast assumes the inner exception is also a ConfigurationErrorsException that
                // names the unreadable file. Its Filename is what gets deleted below.
                fileName = ((ConfigurationErrorsException)ex.InnerException).Filename;
                IErrorReport iErrorReport = IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport");
                iErrorReport.LogData(ex.ToString(), logType.LogTypeQW);
            }

            // Both conditions are needed. An empty file name means there is nothing to delete,
            // even though the settings are still treated as invalid.
            if (!isConfigurationValid && fileName.Length > 0)
            {
                try
                {
                    // Deleting the file does not make the settings valid again during this run.
                    // The flag stays false until the next Initialize.
                    File.Delete(fileName);
                }
                catch (Exception e)
                {
                    // A failed delete is only logged. Startup continues with the fallback values.
                    IErrorReport iErrorReport = IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport");
                    iErrorReport.LogData(e.ToString(), logType.LogTypeQW);
                }
            }
        }
        

        /// <summary>
        /// Whether the settings could be read
        /// </summary>
        public static bool IsConfigurationValid { get { return isConfigurationValid; } } 

        /// <summary>
        /// Gets the minimum horizontal screen resolution.
        /// </summary>
        /// <value>
        /// The minimum horizontal screen resolution.
        /// </value>
        public static int MIN_SCREEN_RESOLUTION_X
        {
            get
            {
                // Returns 800 when the settings could not be read. The window's MinWidth is set
                // from this value.
                if(IsConfigurationValid)
                {
                    return Properties.Settings.Default.MIN_SCREEN_RESOLUTION_X;
                }
                return 800;
            }
        }

        /// <summary>
        /// Gets the minimum vertical screen resolution.
        /// </summary>
        /// <value>
        /// The minimum vertical screen resolution.
        /// </value>
        public static int MIN_SCREEN_RESOLUTION_Y
        {
            get
            {
                // Returns 600 when the settings could not be read. The window's MinHeight is set
                // from this value.
                if(IsConfigurationValid)
                {
                    return Properties.Settings.Default.MIN_SCREEN_RESOLUTION_Y;
                }
                return 600;
            }
        }

        /// <summary>
        /// Whether or not to show the debug menu
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show debug menu]; otherwise, <c>false</c>.
        /// </value>
        public static bool SHOW_DEBUG_MENU
        {

            get
            {
                // With unreadable settings this is always false, so the debug menu stays hidden.
                return IsConfigurationValid && Properties.Settings.Default.SHOW_DEBUG_MENU;
            }
            set
            {
                if (IsConfigurationValid)
                {
                    Properties.Settings.Default.SHOW_DEBUG_MENU = value;
                }
            }
        }

        /// <summary>
        /// default window sizre
        /// </summary>
        public static double App_Size_Width
        {
            get
            {
                // The fallback is 0, so callers must treat a width of 0 as "no saved size".
                if (IsConfigurationValid)
                {
                    return Properties.Settings.Default.App_Size_Width;
                }
                return 0;
            }
            set
            {
                if (IsConfigurationValid)
                {
                    Properties.Settings.Default.App_Size_Width = value;
                }
            }
        }

        /// <summary>
        /// default window sizre
        /// </summary>
        public static double App_Size_Height
        {
            get
            {
                // The fallback is 0, so callers must treat a height of 0 as "no saved size".
                if (IsConfigurationValid)
                {
                    return Properties.Settings.Default.App_Size_Height;
                }
                return 0;
            }
            set
            {
                if (IsConfigurationValid)
                {
                    Properties.Settings.Default.App_Size_Height = value;
                }
            }
        }

        /// <summary>
        /// window state
        /// </summary>
        public static string App_WindowState
        {
            get
            {
                // The fallback is an empty string, so callers parsing this into a WindowState must
                // allow for it.
                if (IsConfigurationValid)
                {
                    return Properties.Settings.Default.App_WindowState;
                }
                return "";
            }
            set
            {
                if (IsConfigurationValid)
                {
                    Properties.Settings.Default.App_WindowState = value;
                }
            }
        }

        /// <summary>
        /// window position
        /// </summary>
        public static double App_Window_Left
        {
            get
            {
                if (IsConfigurationValid)
                {
                    // The fallback is 0, which is the top-left of the primary screen, not "unset".
                    return Properties.Settings.Default.App_Window_Left;
                }
                return 0;
            }
            set
            {
                if (IsConfigurationValid)
                {
                    Properties.Settings.Default.App_Window_Left = value;
                }
            }
        }

        /// <summary>
        /// window position
        /// </summary>
        public static double App_Window_Top
        {
            get
            {
                if (IsConfigurationValid)
                {
                    // The fallback is 0, which is the top-left of the primary screen, not "unset".
                    return Properties.Settings.Default.App_Window_Top;
                }
                return 0;
            }
            set
            {
                if (IsConfigurationValid)
                {
                    Properties.Settings.Default.App_Window_Top = value;
                }
            }
        }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        public static void Save()
        {
            // Values set through this class stay in memory only until Save runs. It writes nothing
            // when the settings are invalid.
            if (IsConfigurationValid)
            {
                Properties.Settings.Default.Save();
            }
        }
    }
}

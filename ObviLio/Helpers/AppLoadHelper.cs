using System;
using System.Collections.Generic;
using System.Linq;
using Intuit.Dalvevik.Map.Extensions;

namespace ObviLio.Helpers
{
    /// <summary>
    /// Collects startup switches from the command line and answers whether the splash screen and
    /// main window may be shown and whether an update is running.
    /// </summary>
    public class AppLoadHelper
    {
        [Flags]
        public enum CommandLineArgumentSwitches
        {
            Normal = 0,
            SilentStartup = 1 << 0,
            ScheduleUpdate = 1 << 1,
            /// <summary>
            /// Update is a combination, so setting it also sets SilentStartup and ScheduleUpdate,
            /// which hides both the splash screen and the main window.
            /// </summary>
            Update = SilentStartup | ScheduleUpdate,
            IsHelperApp = 1 << 2,
            /// <summary>
            /// HyperMode is 5, the bits of SilentStartup and IsHelperApp together, so passing it
            /// sets both of those switches.
            /// </summary>
            HyperMode = SilentStartup | IsHelperApp
        }

        private const string ScheduleUpdateArgs = "b";
        private const string UpdateArgs = "k"; // Update quicken
        private const string SilentStartupArgs = "s";
        private const string IsHelperAppArgs = "x";
        private const string IsHyperModeArgs = "z";

        /// <summary>
        /// Switches only accumulate; parsing again adds to the earlier result and never clears it.
        /// </summary>
        private CommandLineArgumentSwitches loadedArguments = CommandLineArgumentSwitches.Normal;

        public void ParseCommandLineArguments(IEnumerable<string> args)
        {
            // Each argument is cleaned first, so "-s", "/S" and "s" all match the same switch;
            // unknown arguments are ignored.
            foreach (var arg in args.Select(CleanArgument))
            {
                switch (arg)
                {
                    case ScheduleUpdateArgs:
                        this.loadedArguments |= CommandLineArgumentSwitches.ScheduleUpdate;
                        break;
                    case UpdateArgs:
                        this.loadedArguments |= CommandLineArgumentSwitches.Update;
                        break;
                    case SilentStartupArgs:
                        this.loadedArguments |= CommandLineArgumentSwitches.SilentStartup;
                        break;
                    case IsHelperAppArgs:
                        this.loadedArguments |= CommandLineArgumentSwitches.IsHelperApp;
                        break;
                    case IsHyperModeArgs:
                        this.loadedArguments |= CommandLineArgumentSwitches.HyperMode;
                        break;
                }
            }
        }

        /// <summary>
        /// Many of the command line args for start up mean we shouldn't show the spash screen or main window,
        /// but background processes which don't interact with the user. These functions evaluate if
        /// the passed in Arguments will be ok with showing the splash screen or main window.
        /// </summary>
        public bool ShouldShowSplashScreen()
        {
            return !this.loadedArguments.Has(CommandLineArgumentSwitches.SilentStartup)
                && !this.loadedArguments.Has(CommandLineArgumentSwitches.Update)
                && !this.loadedArguments.Has(CommandLineArgumentSwitches.ScheduleUpdate);
        }

        /// <summary>
        /// Some args mean, open the main window, others mean, ignore it. This determines if the main window should be shown or not.
        /// </summary>
        public bool ShouldShowMainWindow()
        {
            return !this.loadedArguments.Has(CommandLineArgumentSwitches.ScheduleUpdate);
        }

        public bool IsPathRunning()
        {
            return this.loadedArguments.Has(CommandLineArgumentSwitches.Update);
        }

        /// <summary>
        /// All dashes and slashes anywhere in the argument are removed, not only a leading prefix,
        /// and the result is lower-cased.
        /// </summary>
        private string CleanArgument(string arg)
        {
            // Because when running from command line ("-"), etc prefix.
            // When running from ClickOnce it's "/"
            return arg.Replace("-", string.Empty).Replace("/", string.Empty).ToLower();
        }
    }
}

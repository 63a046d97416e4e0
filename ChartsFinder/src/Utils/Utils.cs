using System;
using System.Reflection;
using Shos.AlertBarWpf;
using System.Windows;
using System.Diagnostics;

namespace ChartsFinder.Utils
{
    /// <summary>
    /// Diagnostic helpers that report versions as display strings.
    /// </summary>
    class Utils
    {
        static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Get the current running version (Major.Minor.Build)
        /// </summary>
        /// <returns></returns>
        public static string GetRunningVersion()
        {
            string currentRunningVersion;
            try
            {
                // A null file version, or one with fewer than three parts, makes the code below
                // throw, and the catch turns that into "err".
                FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                string localVersion = myFileVersionInfo.FileVersion;
                string[] localVersions = localVersion.Split('.');
                currentRunningVersion = localVersions[0] + "." + localVersions[1] + "." + localVersions[2];
            }
            catch (Exception e)
            {
                // Callers get the marker "err" instead of an exception; the error is logged
                // locally and through ZalnoTroLogger.
                currentRunningVersion = "err";
                Logger.Error(e);
                ZalnoTroLogger.LogErrorAsync(e);
            }
            return currentRunningVersion;
        }

        /// <summary>
        /// Get the current windows version of the device
        /// </summary>
        /// <returns></returns>
        public static string GetOSInfo()
        {
            //Get Operating system information.
            OperatingSystem os = Environment.OSVersion;
            //Get version information about the os.
            Version vs = os.Version;

            //Variable to hold our return value
            string operatingSystem = "";

            // The 9x family all report major version 4, so only the minor number tells them apart.
            if (os.Platform == PlatformID.Win32Windows)
            {
                //This is a pre-NT version of Windows
                switch (vs.Minor)
                {
                    case 0:
                        operatingSystem = "95";
                        break;
                    case 10:
                        if (vs.Build == 2222)
                            operatingSystem = "98SE";
                        else
                            operatingSystem = "98";
                        break;
                    case 90:
                        operatingSystem = "Me";
                        break;
                    default:
                        break;
                }
            }
            else if (os.Platform == PlatformID.Win32NT)
            {
                // NT-based releases are told apart by major version first, then by minor.
                switch (vs.Major)
                {
                    case 3:
                        operatingSystem = "NT 3.51";
                        break;
                    case 4:
                        operatingSystem = "NT 4.0";
                        break;
                    case 5:
                        if (vs.Minor == 0)
                            operatingSystem = "2000";
                        else
                            operatingSystem = "XP";
                        break;
                    // Any minor of 3 or above is reported as "8.1".
                    case 6:
                        if (vs.Minor == 0)
                            operatingSystem = "Vista";
                        else if (vs.Minor == 1)
                            operatingSystem = "7";
                        else if (vs.Minor == 2)
                            operatingSystem = "8";
                        else
                            operatingSystem = "8.1";
                        break;
                    case 10:
                        operatingSystem = "10";
                        break;
                    // Unrecognised versions leave the name empty, so the method returns "" and no
                    // service pack is appended.
                    default:
                        break;
                }
            }
            //Make sure we actually got something in our OS check
            //We don't want to just return " Service Pack 2"
            //That information is useless without the OS version.
            if (operatingSystem != "")
            {
                //Got something.  Let's prepend "Windows" and get more info.
                operatingSystem = "Windows " + operatingSystem;
                //See if there's a service pack installed.
                if (os.ServicePack != "")
                {
                    //Append it to the OS name.  i.e. "Windows XP Service Pack 3"
                    operatingSystem += " " + os.ServicePack;
                }

            }
            //Return the information we've gathered.
            return operatingSystem;
        }
    }
}

/*
 * Collects a text report of the machine: operating system and user, drive and folder paths,
 * processor, and video adapter. The private constructor gathers all four sections once, and the
 * report is then fixed. Each section builder catches its own errors and returns whatever text it
 * had built by then. The processor and video sections are read through WMI, keeping only the
 * property names listed in the two arrays.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using IXRARIX.Core.Utility;

namespace IXRARIX.UI.Utilities;

public class SystemInfo
{
    private readonly string system;
    private readonly string drives;
    private readonly string cpu;
    private readonly string video;

    /// <summary>
    /// WMI property names kept for each processor instance; other properties of the class are
    /// skipped.
    /// </summary>
    private static string[] DesiredProcessor = { "Name",
               "Manufacturer",
               "Revision",
               "NumberOfCores",
               "NumberOfLogicalProcessors",
               "ThreadCount",
               "ProcessorId",
               "CurrentClockSpeed",
               "L2CacheSize",
               "L3CacheSize"
        };

    /// <summary>
    /// WMI property names kept for each video controller instance.
    /// </summary>
    private static string[] DesiredVideo =
        { "Name",
               "AdapterCompatibility",
               "VideoProcessor",
               "VideoModeDescription",
                "AdapterRAM",
                "DriverVersion",
                "DriverDate",
                "CurrentBitsPerPixel",
                "CurrentHorizontalResolution",
                "CurrentVerticalResolution",
                 "CurrentRefreshRate",
                 "CurrentNumberOfColors"
        };

    public string System => system;

    public string Drives => drives;

    public string CPU => cpu;

    public string Video => video;

    /// <summary>
    /// Each call queries the system again, since the constructor does all the gathering.
    /// </summary>
    public static SystemInfo GetInfo()
    {
        return new SystemInfo();
    }

    public override string ToString()
    {
        try
        {
            // Alternates headings with section texts, which are joined with newlines through the
            // Enumerate and Map helpers.
            return new[]
            {
                "System:", System,
                "Drives:", Drives,
                "CPU:", CPU,
                "Graphics:", Video
            }
            .Enumerate()
            .Map((info) => string.Join(Environment.NewLine, info));
        }
        catch
        {
            // Returned when building the joined report throws.
            return "Failed to get system information.";
        }
    }

    private SystemInfo()
    {
        system = SystemInformation();
        drives = DriveInformation();
        cpu = DeviceInformation("Win32_Processor", DesiredProcessor);
        video = DeviceInformation("Win32_VideoController", DesiredVideo);
    }

    private static string SystemInformation()
    {
        StringBuilder log = new(string.Empty);
        try
        {
            log.AppendLine("Operation System");
            log.AppendLine($"\t{Environment.OSVersion}");
            // Environment.Version is the runtime version, not the OS version, and the bitness is
            // appended to the same line.
            log.Append($"\tVersion: {Environment.Version}");
            log.AppendLine(Environment.Is64BitOperatingSystem ? ", 64 Bit" : ", 32 Bit");
            log.AppendLine();

            log.AppendLine("User: " + Environment.UserName);
            log.AppendLine("Domain:  " + Environment.UserDomainName);
            log.AppendLine("Machine:  " + Environment.MachineName);
            log.AppendLine($"Processor Count:  {Environment.ProcessorCount}");
            log.AppendLine();
        }
        catch { }
        return log.ToString();
    }

    private static string DriveInformation()
    {
        StringBuilder log = new(string.Empty);

        try
        {
            log.AppendLine("System Path:");
            log.AppendLine("\t" + Environment.SystemDirectory);

            // The temp folder is found by asking for a temp file path and taking its directory.
            FileInfo file = new(DataFolders.GetTempFile(null));
            log.AppendLine("TEMP Path:");
            log.AppendLine("\t" + file.DirectoryName);

            log.AppendLine("IXRARIX Custom Data Path:");
            log.AppendLine("\t" + DataFolders.GetUserFolder(null).FullName);
            log.AppendLine();

            log.AppendLine($"System Page Size:  {Environment.SystemPageSize}");
            log.AppendLine("Logical Drives:");

            DriveInfo[] allDrives = DriveInfo.GetDrives();
            foreach (DriveInfo d in allDrives)
            {
                // Drives that are not ready, such as empty removable drives, are left out, since
                // reading their label or size would throw.
                if (d.IsReady)
                {
                    log.AppendLine("\t" + d.Name + " (" + d.VolumeLabel + ") Format: " + d.DriveFormat);
                    // Bytes are divided by 1048576 (2^20) and shown with one decimal:
                    // 2,147,483,648 bytes prints as 2048.0 MB.
                    log.AppendLine($"\t\tSize: {d.TotalSize / 1048576.0:F1} MB, Available: {d.AvailableFreeSpace / 1048576.0:F1} MB");
                }
            }
        }
        catch { }
        return log.ToString();
    }

    private string DeviceInformation(string stringIn, string[] desired)
    {
        StringBuilder log = new(string.Empty);

        try
        {
            // Properties are listed in the class's own order, not in the order of the desired
            // array, and only names in that array are written.
            ManagementClass managClass = new(stringIn);
            ManagementObjectCollection instances = managClass.GetInstances();
            PropertyDataCollection properties = managClass.Properties;

            foreach (ManagementObject obj in instances)
            {
                foreach (PropertyData prop in properties)
                {
                    if (desired.Contains(prop.Name))
                    {
                        string line = TryGetValue(obj, prop.Name);
                        log.AppendLine(line);
                    }
                }

                // A blank line separates instances, such as multiple video adapters.
                log.AppendLine();
            }
        }
        catch { }

        return log.ToString();
    }

    /// <summary>
    /// The name is split at its capitals for display, e.g. "NumberOfCores" becomes "Number Of
    /// Cores" if the helper splits that way. A null value makes ToString throw, and the catch then
    /// returns the raw name followed by " : " with no value.
    /// </summary>
    private static string TryGetValue(ManagementObject wmiObj, string propertyName)
    {
        try
        {
            return propertyName.SplitCamelCase() + " : " + wmiObj.GetPropertyValue(propertyName).ToString();
        }
        catch { }

        return propertyName + " : ";
    }
}

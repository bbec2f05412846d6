using DeviceId;
using DeviceId.Components;
using System.Management;

namespace IxreVex.Client.Infrastructure.Helpers;

// The other half of DeviceIdHelper: the four components of the device id. DeviceId 6's Windows add-ons
// (AddSystemDriveSerialNumber, AddProcessorId, AddMotherboardSerialNumber) are not served, so their WMI values are read here.
// The values are read lazily, when the builder is turned into a string, so a ManagementException surfaces in BuilderIsValid.
public partial class DeviceIdHelper
{
    private static void AddComponentToBuilder(DeviceIdBuilder builder, IdComponent component)
    {
        switch (component)
        {
            case IdComponent.SystemDriveSerialNumber:
                builder.AddComponent(component.ToString(), new DeviceIdComponent(GetSystemDriveSerialNumber));
                break;
            case IdComponent.ProcessorId:
                builder.AddComponent(component.ToString(), new DeviceIdComponent(() => GetWmiValue("Win32_Processor", "ProcessorId")));
                break;
            case IdComponent.MotherboardSerialNumber:
                builder.AddComponent(component.ToString(), new DeviceIdComponent(() => GetWmiValue("Win32_BaseBoard", "SerialNumber")));
                break;
            case IdComponent.UserName:
                builder.AddUserName();
                break;
        }
    }

    private static string GetWmiValue(string wmiClass, string property)
    {
        using var searcher = new ManagementObjectSearcher($"SELECT {property} FROM {wmiClass}");
        var values = new List<string>();
        foreach (var item in searcher.Get())
        {
            using (item)
            {
                if (item[property] is object value)
                {
                    values.Add(value.ToString().Trim());
                }
            }
        }
        values.Sort(StringComparer.Ordinal);
        return string.Join(",", values);
    }

    // Serial number of the physical disk that holds the system drive: logical disk -> partition -> disk drive.
    private static string GetSystemDriveSerialNumber()
    {
        var systemDrive = Path.GetPathRoot(Environment.SystemDirectory).TrimEnd('\\');
        using var partitions = new ManagementObjectSearcher($"ASSOCIATORS OF {{Win32_LogicalDisk.DeviceID='{systemDrive}'}} WHERE AssocClass = Win32_LogicalDiskToPartition");
        foreach (ManagementObject partition in partitions.Get())
        {
            using (partition)
            using (var drives = new ManagementObjectSearcher($"ASSOCIATORS OF {{Win32_DiskPartition.DeviceID='{partition["DeviceID"]}'}} WHERE AssocClass = Win32_DiskDriveToDiskPartition"))
            {
                foreach (var drive in drives.Get())
                {
                    using (drive)
                    {
                        if (drive["SerialNumber"] is object serial)
                        {
                            return serial.ToString().Trim();
                        }
                    }
                }
            }
        }
        return null;
    }
}

/*
 * Builds a machine identifier from hardware and user data, keeping only the components that can be
 * read on this machine. Each component is first tried in a throwaway builder, and only those that
 * render without a ManagementException are added to the real builder. When no component is usable,
 * or any other exception occurs, a fresh random GUID is returned, so that result differs on every
 * call.
 */
using DeviceId;
using System;
using System.Management;

namespace IxreVex.Client.Infrastructure.Helpers;
public partial class DeviceIdHelper
{
    internal enum IdComponent
    {
        SystemDriveSerialNumber,
        ProcessorId,
        MotherboardSerialNumber,
        UserName
    }

    /// <summary>
    /// Fixed order of components tried; the real builder receives them in this order.
    /// </summary>
    private static readonly IdComponent[] _desiredComponents = new[]
    {
        IdComponent.SystemDriveSerialNumber,
        IdComponent.ProcessorId,
        IdComponent.MotherboardSerialNumber,
        IdComponent.UserName
    };

    public string GetDeviceId()
    {
        try
        {
            var builder = new DeviceIdBuilder();

            foreach (var component in _desiredComponents)
            {
                // A separate builder per component isolates a failing WMI read, so one unreadable
                // component (for example the processor ID) only drops that component and the ID is
                // built from the other three.
                var fieldBuilder = new DeviceIdBuilder();
                AddComponentToBuilder(fieldBuilder, component);

                if (BuilderIsValid(fieldBuilder))
                {
                    AddComponentToBuilder(builder, component);
                }
            }

            return builder.Components.Count > 0 ? builder.ToString() : Guid.NewGuid().ToString();
        }
        catch (Exception)
        {
            return Guid.NewGuid().ToString();
        }
    }

    private static bool BuilderIsValid(DeviceIdBuilder builder)
    {
        try
        {
            // Rendering forces the component values to be read, which is where WMI failures
            // surface; only ManagementException is treated as invalid, and other exceptions
            // propagate to GetDeviceId's catch.
            builder.ToString();
            return true;
        }
        catch (ManagementException)
        {
            return false;
        }
    }
}

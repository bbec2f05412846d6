/*
 * COM class factory that also exposes an associated Type.
 */
using System;

namespace IxreVex.Client.CloudDriveLibrary.Interfaces
{
    public interface IClassFactoryOf : Vanara.PInvoke.Ole32.IClassFactory
    {
        Type Type { get;  }
    }
}

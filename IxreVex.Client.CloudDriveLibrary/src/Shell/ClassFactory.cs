/*
 * COM class factory that builds objects of T through a caller-supplied delegate. CreateInstance
 * refuses aggregation and any interface request other than IUnknown, and otherwise calls the
 * delegate once per request.
 */
using System;
using Vanara.PInvoke;
using IxreVex.Client.CloudDriveLibrary.Interfaces;

namespace IxreVex.Client.CloudDriveLibrary.Shell;

using Ole32 = Vanara.PInvoke.Ole32;

#nullable disable
[System.Runtime.InteropServices.ComVisible(true)]
[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
public class ClassFactory<T> : IClassFactoryOf, Ole32.IClassFactory
{
    private readonly ClassFactory<T>.Generator m_gen;

    public ClassFactory(ClassFactory<T>.Generator generator) => this.m_gen = generator;

    public Type Type => typeof (T);

    public HRESULT CreateInstance(object pUnkOuter, in Guid riid, out object ppvObject)
    {
        if (pUnkOuter != null)
        {
            ppvObject = null;
            return HRESULT.CLASS_E_NOAGGREGATION;
        }
        // Requests for any other interface get E_NOINTERFACE before the delegate runs, so no
        // object is built.
        if (riid != Ole32.IID_IUnknown)
        {
            ppvObject = null;
            return HRESULT.E_NOINTERFACE;
        }
        ppvObject = this.m_gen();
        return HRESULT.S_OK;
    }

    /// <summary>
    /// Lock counts are not tracked; both lock and unlock just report success.
    /// </summary>
    public HRESULT LockServer(bool fLock) => HRESULT.S_OK;

    public delegate T Generator();
}

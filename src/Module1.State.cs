/*
 * Holds Module1's static fields, which every call shares and which the caller sets beforehand,
 * along with the native ExecuteText import and small helpers for stamps, text comparison and
 * handles. The tests pass each handle through InitHandle before they set its object.
 */
using System;

internal unsafe partial class Module1
{
    // Set by the wider program (here: the example and the tests).
    internal static byte changeSource;
    internal static ushort changeCounter;
    internal static double primaryValue;
    internal static double secondaryValue;
    internal static uint primaryVersion;
    internal static uint secondaryVersion;
    /// <summary>
    /// SetPrimaryValue marks this record; the tests expect its Source to come from changeSource and
    /// its Id to be changeCounter plus one.
    /// </summary>
    internal static SharedState* sharedState;
    internal static DescriptionEntry* descriptionTable;
    internal static int useAbsoluteDepth;

    [System.Runtime.InteropServices.DllImportAttribute("backendnative", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe Int32 ExecuteText (
            Session* session, 
            System.Char* text, 
            Int32 option);

    internal static unsafe void ClearStamp(ChangeStamp* stamp)
    {
        *stamp = default(ChangeStamp);
    }

    internal static unsafe int MatchesText(string text, System.Char* nativeText)
    {
        // A null string and a null pointer both stand for empty text; new string(null) is empty.
        return string.Equals(text ?? string.Empty, new string(nativeText), StringComparison.Ordinal) ? 1 : 0;
    }

    [System.Security.SecuritySafeCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe MudLogHandle* InitHandle(MudLogHandle* handle)
    {
        // The GCHandle starts with no target and stays allocated until FreeHandle, which the tests
        // expect to null the slot.
        System.IntPtr pointer = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc((object)null);
        *(void**)handle = pointer.ToPointer();
        return handle;
    }
}

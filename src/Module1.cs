/*
 * Keeps native-facing state for a WITSML log and mud-log client: native string and memory calls,
 * and access by fixed byte offset to settings, depth and change-record blocks. Managed objects
 * such as logs, mud logs and servers are passed to native code as GCHandle values stored in the
 * first pointer slot of each handle struct. InitHandle or CreateHandle fills that slot, SetX and
 * GetX use it, and FreeHandle releases it and nulls it. Depth filters compare depths as integers
 * at four decimal places. Value setters bump a version and mark a shared change record, which ends
 * in a native notification.
 */
using System;

internal unsafe partial class Module1
{
    /// <summary>
    /// Returns the native per-thread state block, which GetThreadData reads a pointer from.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("backendnative", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe ThreadState* GetThreadState ();
    
    /// <summary>
    /// ThisCall passes the first argument as the native object pointer, so wideString must point to
    /// a constructed native string object.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("backendnative", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe System.Char* GetText (
            WideStringBase* wideString);
    
    [System.Runtime.InteropServices.DllImportAttribute("backendnative", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe void DestroyString (
            WideString* wideString);
    
    /// <summary>
    /// Constructs a string in place in caller-supplied memory of sizeof(WideString) bytes and
    /// returns that pointer; SetSourceStrings pairs it with AllocateMemory, and DestroyString plus
    /// FreeMemory undo it.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("backendnative", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe WideString* ConstructString (
            WideString* wideString, 
            System.Char* text);
    
    [System.Runtime.InteropServices.DllImportAttribute("backendnative", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe Int32 CompareWithText (
            WideString* wideString, 
            System.Char* text);
    
    [System.Runtime.InteropServices.DllImportAttribute("backendnative", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe System.Char* CopyText (
            System.Char* destination, 
            System.Char* source);
    
    /// <summary>
    /// The size argument counts characters, not bytes: callers pass 260 for fields 520 bytes apart.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("backendnative", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe Int32 CopyString (
            System.Char* destination, 
            UInt32 size, 
            System.Char* source);
    
    [System.Runtime.InteropServices.DllImportAttribute("backendnative", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe Int32 CompareStrings (
            System.Char* left, 
            System.Char* right);
    
    [System.Runtime.InteropServices.DllImportAttribute("backendnative", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe Int32 StringLength (
            System.Char* text);
    
    /// <summary>
    /// Callers pass uint.MaxValue as count, so only the size argument limits the copy.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("backendnative", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe Int32 CopyTextLimited (
            System.Char* destination, 
            UInt32 size, 
            System.Char* source, 
            UInt32 count);
    
    /// <summary>
    /// Memory from this call is released only through FreeMemory, which is also used on pointers it
    /// returned.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("backendnative", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe void* AllocateMemory (
            UInt32 size);
    
    [System.Runtime.InteropServices.DllImportAttribute("backendnative", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe System.Char* AppendString (
            System.Char* destination, 
            System.Char* source);
    
    [System.Runtime.InteropServices.DllImportAttribute("backendnative", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe void FreeMemory (
            void* memory);
    
    [System.Runtime.InteropServices.DllImportAttribute("backendnative", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe System.Char* ProcessStringNative (
            System.Char* target, 
            System.Char* source);
    
    [System.Runtime.InteropServices.DllImportAttribute("backendnative", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe void NotifyChanged (
            void* context, 
            Int32 flags);

    /// <summary>
    /// Reads a pointer stored 64 bytes into the native thread state; the returned block is owned by
    /// native code.
    /// </summary>
    internal static unsafe ThreadData* GetThreadData()
    {
        // The double indirection is needed because offset 64 holds a pointer, not the data itself.
        return *(ThreadData**)((byte*)GetThreadState() + 64);
    }

    /// <summary>
    /// Every FreeHandle overload works the same way: the first pointer-sized slot of the struct
    /// holds a GCHandle as a raw pointer, which is rebuilt, freed and then cleared.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void FreeHandle(ObjectRoot* handle)
    {
        System.IntPtr pointer = new System.IntPtr(*(void**)handle);
        // Casting a zero IntPtr to GCHandle throws InvalidOperationException, so freeing the same
        // handle twice fails here after the first call cleared the slot.
        System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)pointer;
        gcHandle.Free();
        *(void**)handle = null;
    }

    /// <summary>
    /// Returns 0 for exactly the ten listed codes and 1 for every other byte value, including 0 and
    /// values above 33.
    /// </summary>
    internal static int IsRegularCode(byte code)
    {
        switch (code)
        {
            case 6:
            case 7:
            case 8:
            case 10:
            case 14:
            case 16:
            case 23:
            case 26:
            case 27:
            case 33:
                return 0;
        }
        return 1;
    }

    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void FreeHandle(ListRoot* handle)
    {
        System.IntPtr pointer = new System.IntPtr(*(void**)handle);
        System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)pointer;
        gcHandle.Free();
        *(void**)handle = null;
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void FreeHandle(ItemRoot* handle)
    {
        System.IntPtr pointer = new System.IntPtr(*(void**)handle);
        System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)pointer;
        gcHandle.Free();
        *(void**)handle = null;
    }

    /// <summary>
    /// Forwards both pointers unchanged to the native call and returns its result.
    /// </summary>
    internal static unsafe System.Char* ProcessString(System.Char* target, System.Char* source)
    {
        return ProcessStringNative(target, source);
    }

    /// <summary>
    /// Replaces the native string object at offset 4832 with a new one built from name, and copies
    /// path into the 260-character field at offset 4312. A null argument leaves its field
    /// unchanged.
    /// </summary>
    internal static unsafe void SetSourceStrings(AppSettings* settings, System.Char* name, System.Char* path)
    {
        if (name != null)
        {
            // The old string must be destroyed before its memory is freed, because the native
            // object may own its own buffers.
            WideString* existing = *(WideString**)((byte*)settings + 4832);
            if (existing != null)
            {
                DestroyString(existing);
                FreeMemory((void*)existing);
            }
            WideString* memory = (WideString*)AllocateMemory((uint)sizeof(WideString));
            WideString* created = null;
            bool constructed = false;
            try
            {
                // When allocation returns null, created stays null, so the slot at 4832 ends up
                // null rather than holding a string.
                if (memory != null)
                {
                    created = ConstructString(memory, name);
                }
                constructed = true;
            }
            finally
            {
                // constructed is only false if ConstructString throws, so the freshly allocated
                // memory is returned before the exception continues.
                if (!constructed)
                {
                    FreeMemory((void*)memory);
                }
            }
            *(WideString**)((byte*)settings + 4832) = created;
        }
        if (path != null)
        {
            CopyString((System.Char*)((byte*)settings + 4312), 260u, path);
        }
    }

    /// <summary>
    /// Appends text to the message buffer at offset 72 only when the combined length stays below
    /// 800 characters; otherwise the text is dropped without notice.
    /// </summary>
    internal static unsafe void AppendMessage(AppSettings* settings, System.Char* text)
    {
        System.Char* buffer = (System.Char*)((byte*)settings + 72);
        // Example: a 790-character buffer takes a 9-character text (sum 799), but a 10-character
        // text gives 800 and is skipped.
        if (800u > (uint)(StringLength(buffer) + StringLength(text)))
        {
            AppendString(buffer, text);
        }
    }

    [System.Security.SecuritySafeCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe LogHandle* InitHandle(LogHandle* handle)
    {
        // Allocating with a null target gives a valid handle slot that SetLog can later point at a
        // log without allocating again.
        System.IntPtr pointer = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc((object)null);
        *(void**)handle = pointer.ToPointer();
        return handle;
    }

    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void FreeHandle(LogHandle* handle)
    {
        System.IntPtr pointer = new System.IntPtr(*(void**)handle);
        System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)pointer;
        gcHandle.Free();
        *(void**)handle = null;
    }

    /// <summary>
    /// Changes only the target of the existing handle, so the handle must have come from InitHandle
    /// or CreateHandle and not yet been freed.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe LogHandle* SetLog(LogHandle* handle, GeoDotNet.WitsML_Xml.CLog log)
    {
        System.IntPtr pointer = new System.IntPtr(*(void**)handle);
        System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)pointer;
        // A normal GCHandle keeps its target reachable, so the log stays alive until the target is
        // replaced or FreeHandle runs.
        gcHandle.Target = (object)log;
        return handle;
    }

    [System.Security.SecuritySafeCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe ServerHandle* InitHandle(ServerHandle* handle)
    {
        // Same pattern as the log handle: a null-target GCHandle whose raw value is written into
        // the struct's first slot.
        System.IntPtr pointer = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc((object)null);
        *(void**)handle = pointer.ToPointer();
        return handle;
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void FreeHandle(ServerHandle* handle)
    {
        System.IntPtr pointer = new System.IntPtr(*(void**)handle);
        System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)pointer;
        gcHandle.Free();
        *(void**)handle = null;
    }

    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe ServerHandle* SetServer(ServerHandle* handle, GeoDotNet.WitsML_SoapClient.CDotNetWitsMLServer server)
    {
        System.IntPtr pointer = new System.IntPtr(*(void**)handle);
        System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)pointer;
        gcHandle.Target = (object)server;
        return handle;
    }

    /// <summary>
    /// Returns null if SetServer has not been called since InitHandle; a target of another type
    /// makes the cast throw InvalidCastException.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe GeoDotNet.WitsML_SoapClient.CDotNetWitsMLServer GetServer(ServerHandle* handle)
    {
        System.IntPtr pointer = new System.IntPtr(*(void**)handle);
        System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)pointer;
        return (GeoDotNet.WitsML_SoapClient.CDotNetWitsMLServer)gcHandle.Target;
    }

    [System.Security.SecuritySafeCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe CapServerHandle* InitHandle(CapServerHandle* handle)
    {
        System.IntPtr pointer = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc((object)null);
        *(void**)handle = pointer.ToPointer();
        return handle;
    }

    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void FreeHandle(CapServerHandle* handle)
    {
        System.IntPtr pointer = new System.IntPtr(*(void**)handle);
        System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)pointer;
        gcHandle.Free();
        *(void**)handle = null;
    }

    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe CapServerHandle* SetCapServer(CapServerHandle* handle, GeoDotNet.WitsML_Xml.CCapServer capServer)
    {
        System.IntPtr pointer = new System.IntPtr(*(void**)handle);
        System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)pointer;
        gcHandle.Target = (object)capServer;
        return handle;
    }

    /// <summary>
    /// Like GetServer, this returns null before SetCapServer and throws InvalidCastException for a
    /// target of another type.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe GeoDotNet.WitsML_Xml.CCapServer GetCapServer(CapServerHandle* handle)
    {
        System.IntPtr pointer = new System.IntPtr(*(void**)handle);
        System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)pointer;
        return (GeoDotNet.WitsML_Xml.CCapServer)gcHandle.Target;
    }

    /// <summary>
    /// Overload that passes 0 as the third argument.
    /// </summary>
    internal static unsafe int ExecuteText(Session* session, System.Char* text)
    {
        return ExecuteText(session, text, 0);
    }

    /// <summary>
    /// Gives a record an id the first time it is marked, flips a positive state to negative, zeroes
    /// the fields at offsets 6 and 8, clears the stamp at offset 10, and notifies native code.
    /// </summary>
    internal static unsafe void MarkChanged(ChangeRecord* record, void* context, int flags)
    {
        // A zero id at offset 2 means unassigned, so the source byte and id are set once and kept
        // on later calls.
        if (*(ushort*)((byte*)record + 2) == 0)
        {
            *(byte*)record = changeSource;
            // The counter is a ushort: after 65535 it wraps to 0, and a record given id 0 is
            // treated as unassigned on its next mark.
            changeCounter = (ushort)(changeCounter + 1u);
            *(ushort*)((byte*)record + 2) = changeCounter;
        }
        short state = *(short*)((byte*)record + 4);
        // Example: state 5 becomes -5, while -5 and 0 are left as they are, so repeated marking
        // keeps the value negative.
        if (state > 0)
        {
            *(short*)((byte*)record + 4) = (short)(-state);
        }
        *(short*)((byte*)record + 6) = 0;
        *(short*)((byte*)record + 8) = 0;
        ClearStamp((ChangeStamp*)((byte*)record + 10));
        NotifyChanged(context, flags);
    }

    /// <summary>
    /// Only a changed value bumps the version and marks the shared record. Because NaN never equals
    /// itself, setting NaN bumps every time.
    /// </summary>
    internal static unsafe void SetPrimaryValue(double value)
    {
        if (primaryValue != value)
        {
            primaryValue = value;
            primaryVersion = primaryVersion + 1u;
            SharedState* state = sharedState;
            // The shared state serves both as the change record and as the context handed to
            // NotifyChanged, so its layout must begin with the record fields.
            MarkChanged((ChangeRecord*)state, (void*)state, 0);
        }
    }

    /// <summary>
    /// Behaves like SetPrimaryValue but keeps its own value and version while marking the same
    /// shared record.
    /// </summary>
    internal static unsafe void SetSecondaryValue(double value)
    {
        if (secondaryValue != value)
        {
            secondaryValue = value;
            secondaryVersion = secondaryVersion + 1u;
            SharedState* state = sharedState;
            MarkChanged((ChangeRecord*)state, (void*)state, 0);
        }
    }

    /// <summary>
    /// Stores export settings into fixed offsets of the settings block; each string is cut to at
    /// most 260 characters by CopyString, and nothing is read or validated.
    /// </summary>
    internal static unsafe void SetExportOptions(AppSettings* settings, int mode, System.Char* folder, int option, int firstFlag, int secondFlag, System.Char* firstName, System.Char* secondName, System.Char* thirdName)
    {
        *(int*)((byte*)settings + 12132) = mode;
        CopyString((System.Char*)((byte*)settings + 10048), 260u, folder);
        *(int*)((byte*)settings + 12128) = option;
        *(int*)((byte*)settings + 12136) = firstFlag;
        *(int*)((byte*)settings + 12140) = secondFlag;
        CopyString((System.Char*)((byte*)settings + 10568), 260u, firstName);
        CopyString((System.Char*)((byte*)settings + 11088), 260u, secondName);
        CopyString((System.Char*)((byte*)settings + 11608), 260u, thirdName);
    }

    internal static unsafe void SetServerSettings(AppSettings* settings, System.Char* address, System.Char* user, System.Char* password, System.Char* target, int mode, System.Char* options)
    {
        byte* fields = (byte*)settings;
        // The comparison must come before the copies below; if it ran afterwards, the fields would
        // always match and the flag at 10044 would never be cleared.
        if (CompareStrings((System.Char*)(fields + 4836), address) != 0
            || CompareStrings((System.Char*)(fields + 5356), user) != 0
            || CompareStrings((System.Char*)(fields + 5876), password) != 0
            || CompareStrings((System.Char*)(fields + 6396), target) != 0
            || *(int*)(fields + 9000) != mode)
        {
            *(int*)(fields + 10044) = 0;
        }
        // Each of these fields spans 520 bytes, which is 260 UTF-16 characters; longer text is cut
        // by the length-limited copy.
        CopyTextLimited((System.Char*)(fields + 4836), 260u, address, uint.MaxValue);
        CopyTextLimited((System.Char*)(fields + 5356), 260u, user, uint.MaxValue);
        CopyTextLimited((System.Char*)(fields + 5876), 260u, password, uint.MaxValue);
        CopyTextLimited((System.Char*)(fields + 6396), 260u, target, uint.MaxValue);
        *(int*)(fields + 9000) = mode;
        CopyTextLimited((System.Char*)(fields + 9004), 260u, options, uint.MaxValue);
    }

    /// <summary>
    /// Puts a depth block into its empty state: minimum depth at double.MaxValue and maximum at
    /// double.MinValue, so in absolute mode no finite depth passes IsDepthInRange.
    /// </summary>
    internal static unsafe void ResetDepthData(DepthData* data)
    {
        *(double*)((byte*)data + 79408) = double.MaxValue;
        *(double*)((byte*)data + 79416) = double.MinValue;
        *(int*)((byte*)data + 79440) = 0;
        *(short*)((byte*)data + 1135180) = -1;
        // The first loop writes 451 records of 64 bytes, starting 8 bytes before this pointer,
        // covering offsets 957856 up to 986720.
        byte* entry = (byte*)data + 957864;
        for (uint remaining = 451u; remaining > 0u; remaining--)
        {
            *(int*)(entry - 8) = -1;
            *(float*)entry = float.MaxValue;
            *(int*)(entry + 4) = 0;
            *(double*)(entry + 8) = double.MaxValue;
            *(double*)(entry + 16) = double.MaxValue;
            *(int*)(entry + 44) = -1;
            *(int*)(entry + 48) = 0;
            entry += 64;
        }
        // The second loop fills three consecutive arrays of 450 ints each, 1800 bytes apart, with
        // -1, spanning offsets 1129764 to 1135164.
        byte* index = (byte*)data + 1129764;
        for (uint remaining = 450u; remaining > 0u; remaining--)
        {
            *(int*)(index + 1800) = -1;
            *(int*)index = -1;
            *(int*)(index + 3600) = -1;
            index += 4;
        }
    }

    /// <summary>
    /// Returns 1 only when every text field, the shale density and the optional description match
    /// the native record; the first mismatch returns 0.
    /// </summary>
    internal static unsafe int LithologyMatches(GeoDotNet.WitsML_Xml.cs_lithology lithology, LithologyRecord* record)
    {
        // Text fields sit at fixed byte offsets in the record, mostly 66 bytes apart; dunhamClass
        // has a 34-byte slot from 132 to 166.
        byte* fields = (byte*)record;
        if (MatchesText(lithology.lithClass, (System.Char*)fields) == 0)
        {
            return 0;
        }
        if (MatchesText(lithology.grainType, (System.Char*)(fields + 66)) == 0)
        {
            return 0;
        }
        if (MatchesText(lithology.dunhamClass, (System.Char*)(fields + 132)) == 0)
        {
            return 0;
        }
        if (MatchesText(lithology.color, (System.Char*)(fields + 166)) == 0)
        {
            return 0;
        }
        if (MatchesText(lithology.texture, (System.Char*)(fields + 232)) == 0)
        {
            return 0;
        }
        if (MatchesText(lithology.hardness, (System.Char*)(fields + 298)) == 0)
        {
            return 0;
        }
        if (MatchesText(lithology.sizeGrain, (System.Char*)(fields + 364)) == 0)
        {
            return 0;
        }
        if (MatchesText(lithology.roundness, (System.Char*)(fields + 430)) == 0)
        {
            return 0;
        }
        if (MatchesText(lithology.sorting, (System.Char*)(fields + 496)) == 0)
        {
            return 0;
        }
        if (MatchesText(lithology.matrixCement, (System.Char*)(fields + 562)) == 0)
        {
            return 0;
        }
        if (MatchesText(lithology.porosityVisible, (System.Char*)(fields + 628)) == 0)
        {
            return 0;
        }
        if (MatchesText(lithology.permeability, (System.Char*)(fields + 694)) == 0)
        {
            return 0;
        }
        GeoDotNet.WitsML_Xml.densityMeasure density = lithology.densShale;
        // A missing density matches only a record holding 0 and an empty unit string.
        if ((object)density == null)
        {
            if (*(double*)(fields + 760) != 0d || StringLength((System.Char*)(fields + 768)) != 0)
            {
                return 0;
            }
        }
        else
        {
            // Density values are compared with exact double equality, so values differing in the
            // last bit do not match.
            if (density.Value != *(double*)(fields + 760))
            {
                return 0;
            }
            // The unit is compared through the ToString text of uom.
            if (MatchesText(density.uom.ToString(), (System.Char*)(fields + 768)) == 0)
            {
                return 0;
            }
        }
        short descriptionIndex = *(short*)(fields + 818);
        // A negative description index skips the description check. Otherwise the text pointer is
        // read from entry descriptionIndex of a table with 368-byte entries, at offset 280 within
        // the entry.
        if (descriptionIndex >= 0)
        {
            System.Char* description = *(System.Char**)((byte*)descriptionTable + descriptionIndex * 368 + 280);
            if (MatchesText(lithology.description, description) == 0)
            {
                return 0;
            }
        }
        return 1;
    }

    internal static int HasLogData(GeoDotNet.WitsML_Xml.obj_logs logs)
    {
        if ((object)logs != null)
        {
            GeoDotNet.WitsML_Xml.obj_log[] items = logs.log;
            // Only the first log is examined. It counts as having data with at least one logData
            // element.
            if (items != null && items.Length != 0 && (object)items[0] != null)
            {
                GeoDotNet.WitsML_Xml.obj_log first = items[0];
                if (first.logData != null && first.logData.Length >= 1)
                {
                    return 1;
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Returns 1 for a non-null mudLog array with at least one entry; the entries themselves are
    /// not checked and may be null.
    /// </summary>
    internal static int HasMudLogs(GeoDotNet.WitsML_Xml.obj_mudLogs mudLogs)
    {
        if ((object)mudLogs != null)
        {
            GeoDotNet.WitsML_Xml.obj_mudLog[] items = mudLogs.mudLog;
            if (items != null && items.Length >= 1)
            {
                return 1;
            }
        }
        return 0;
    }

    /// <summary>
    /// Compares depths as ints at four decimal places: adding 5e-05 and multiplying by 10000 rounds
    /// positive values half-up. Example: 1.23456 becomes 12346, and 1.23454 becomes 12345.
    /// </summary>
    internal static int IsIntervalInRange(double minDepth, double maxDepth, double topDepth, double bottomDepth, int allowPartial)
    {
        // With allowPartial set, the interval counts if either its top or its bottom falls inside
        // [minDepth, maxDepth], ends included, or if it encloses the whole window.
        if (allowPartial != 0)
        {
            // The casts assume the scaled depths fit in an int, which holds only up to about
            // 214748.3.
            int scaledMin = (int)((minDepth + 5e-05) * 10000d);
            int scaledTop = (int)((topDepth + 5e-05) * 10000d);
            if (scaledTop >= scaledMin && scaledTop <= (int)((maxDepth + 5e-05) * 10000d))
            {
                return 1;
            }
            int scaledBottom = (int)((bottomDepth + 5e-05) * 10000d);
            if (scaledBottom >= scaledMin && scaledBottom <= (int)((maxDepth + 5e-05) * 10000d))
            {
                return 1;
            }
            // Example: window 100 to 200 with an interval of 50 to 250 has both ends outside, yet
            // it returns 1 because the interval covers the window.
            return scaledTop < scaledMin && scaledBottom > (int)((maxDepth + 5e-05) * 10000d) ? 1 : 0;
        }
        // Without allowPartial the interval must lie wholly inside the window: top at or below
        // minDepth's scaled value is rejected unless equal.
        if ((int)((topDepth + 5e-05) * 10000d) >= (int)((minDepth + 5e-05) * 10000d) && (int)((bottomDepth + 5e-05) * 10000d) <= (int)((maxDepth + 5e-05) * 10000d))
        {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Multiplies the interval ends by factor, then tests them. When only one end is present, that
    /// end alone must fall inside the window, whatever allowPartial says; with neither end present
    /// the result is 0.
    /// </summary>
    internal static int IsGeologyIntervalInRange(GeoDotNet.WitsML_Xml.cs_geologyInterval interval, double minDepth, double maxDepth, double factor, int allowPartial)
    {
        GeoDotNet.WitsML_Xml.measuredDepthCoord top = interval.mdTop;
        GeoDotNet.WitsML_Xml.measuredDepthCoord bottom = interval.mdBottom;
        if ((object)top == null)
        {
            if ((object)bottom == null)
            {
                return 0;
            }
            double bottomDepth = bottom.Value * factor;
            int scaledBottom = (int)((bottomDepth + 5e-05) * 10000d);
            return scaledBottom >= (int)((minDepth + 5e-05) * 10000d) && scaledBottom <= (int)((maxDepth + 5e-05) * 10000d) ? 1 : 0;
        }
        if ((object)bottom == null)
        {
            double topDepth = top.Value * factor;
            int scaledTop = (int)((topDepth + 5e-05) * 10000d);
            return scaledTop >= (int)((minDepth + 5e-05) * 10000d) && scaledTop <= (int)((maxDepth + 5e-05) * 10000d) ? 1 : 0;
        }
        return IsIntervalInRange(minDepth, maxDepth, top.Value * factor, bottom.Value * factor, allowPartial);
    }

    /// <summary>
    /// Tests only the interval top against the window, after scaling by factor. A missing top
    /// returns 0 and writes no outputs, and allowPartial is not used. Null output pointers are
    /// skipped.
    /// </summary>
    internal static unsafe int IsParameterInRange(GeoDotNet.WitsML_Xml.cs_mudLogParameter parameter, double minDepth, double maxDepth, double factor, double* topDepth, double* bottomDepth, int allowPartial)
    {
        GeoDotNet.WitsML_Xml.measuredDepthCoord top = parameter.mdTop;
        if ((object)top == null)
        {
            return 0;
        }
        if (topDepth != null)
        {
            *topDepth = top.Value * factor;
        }
        if (bottomDepth != null)
        {
            *bottomDepth = top.Value * factor;
        }
        double depth = top.Value * factor;
        int scaledDepth = (int)((depth + 5e-05) * 10000d);
        return scaledDepth >= (int)((minDepth + 5e-05) * 10000d) && scaledDepth <= (int)((maxDepth + 5e-05) * 10000d) ? 1 : 0;
    }

    /// <summary>
    /// Tests one depth against the block's window. A curve is chosen by index with a stride of 1952
    /// bytes; a positive int at its offset 81396 makes every depth pass.
    /// </summary>
    internal static unsafe int IsDepthInRange(DepthData* data, int curveIndex, double depth)
    {
        byte* curve = (byte*)data + curveIndex * 1952;
        if (*(int*)(curve + 81396) > 0)
        {
            return 1;
        }
        double minDepth = *(double*)((byte*)data + 79408);
        double maxDepth = *(double*)((byte*)data + 79416);
        // In absolute mode the comparison uses raw doubles with no rounding; otherwise
        // four-decimal integer comparison is used as in IsIntervalInRange.
        if (useAbsoluteDepth != 0)
        {
            return depth >= minDepth && depth <= maxDepth ? 1 : 0;
        }
        double scale = *(double*)(curve + 79496);
        int scaledDepth = (int)((depth + 5e-05) * 10000d);
        // The window is divided by the curve's scale, not the depth multiplied. Example: window
        // 100 to 200 with scale 2 gives 500000 to 1000000, so depth 75 (750000) passes.
        if (scaledDepth >= (int)((minDepth / scale + 5e-05) * 10000d) && scaledDepth <= (int)((maxDepth / scale + 5e-05) * 10000d))
        {
            return 1;
        }
        return 0;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool StringsDiffer(WideString* left, WideString* right)
    {
        // Compares the left string with the raw text of the right one; any nonzero comparison
        // result counts as different.
        return CompareWithText(left, GetText((WideStringBase*)right)) != 0;
    }

    /// <summary>
    /// Unlike InitHandle, this allocates the GCHandle with the log as its target at once, so no
    /// SetLog call is needed. FreeHandle must still release it.
    /// </summary>
    internal static unsafe LogHandle* CreateHandle(LogHandle* handle, GeoDotNet.WitsML_Xml.CLog log)
    {
        System.IntPtr pointer = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc((object)log);
        *(void**)handle = pointer.ToPointer();
        return handle;
    }

    [System.Security.SecuritySafeCritical]
    internal static unsafe GeoDotNet.WitsML_Xml.CLog GetLog(LogHandle* handle)
    {
        System.IntPtr pointer = new System.IntPtr(*(void**)handle);
        System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)pointer;
        return (GeoDotNet.WitsML_Xml.CLog)gcHandle.Target;
    }

    /// <summary>
    /// Performs the same lookup as GetLog and returns null when the handle's target has not been
    /// set.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe GeoDotNet.WitsML_Xml.CLog ReadLog(LogHandle* handle)
    {
        System.IntPtr pointer = new System.IntPtr(*(void**)handle);
        System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)pointer;
        return (GeoDotNet.WitsML_Xml.CLog)gcHandle.Target;
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void FreeHandle(MudLogHandle* handle)
    {
        System.IntPtr pointer = new System.IntPtr(*(void**)handle);
        System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)pointer;
        gcHandle.Free();
        *(void**)handle = null;
    }

    /// <summary>
    /// Needs a live handle slot for the mud log; the slot is filled by code outside this class, as
    /// this class has no InitHandle for mud logs.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe MudLogHandle* SetMudLog(MudLogHandle* handle, GeoDotNet.WitsML_Xml.CMudlog mudLog)
    {
        System.IntPtr pointer = new System.IntPtr(*(void**)handle);
        System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)pointer;
        gcHandle.Target = (object)mudLog;
        return handle;
    }

    [System.Security.SecuritySafeCritical]
    internal static unsafe GeoDotNet.WitsML_Xml.CMudlog GetMudLog(MudLogHandle* handle)
    {
        System.IntPtr pointer = new System.IntPtr(*(void**)handle);
        System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)pointer;
        return (GeoDotNet.WitsML_Xml.CMudlog)gcHandle.Target;
    }

    /// <summary>
    /// Same lookup as GetMudLog; a target that is not a CMudlog throws InvalidCastException.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe GeoDotNet.WitsML_Xml.CMudlog ReadMudLog(MudLogHandle* handle)
    {
        System.IntPtr pointer = new System.IntPtr(*(void**)handle);
        System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)pointer;
        return (GeoDotNet.WitsML_Xml.CMudlog)gcHandle.Target;
    }
}

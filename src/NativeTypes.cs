// The native-side types that Module1 points at. Where the code reads a type at fixed offsets,
// only its size is given here; the fields below are the ones the code reaches by name or type.

// Each handle is one pointer-sized slot that holds a GCHandle (the code reads *(void**)handle).
internal unsafe struct LogHandle { internal void* Slot; }
internal unsafe struct ServerHandle { internal void* Slot; }
internal unsafe struct CapServerHandle { internal void* Slot; }
internal unsafe struct MudLogHandle { internal void* Slot; }
internal unsafe struct ObjectRoot { internal void* Slot; }
internal unsafe struct ListRoot { internal void* Slot; }
internal unsafe struct ItemRoot { internal void* Slot; }

// The native string object: one pointer to its text. WideString starts with its base part, so the
// code casts one pointer to the other.
internal unsafe struct WideStringBase { internal System.Char* Text; }
internal struct WideString { internal WideStringBase Base; }

[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=12144)]
internal struct AppSettings { }

[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=1135184)]
internal struct DepthData { }

[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=820)]
internal struct LithologyRecord { }

[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
internal unsafe struct ChangeStamp { internal fixed short Parts[8]; }

// Source byte at 0, id at 2, state at 4, two shorts at 6 and 8, the stamp at 10.
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential)]
internal struct ChangeRecord
{
    internal byte Source;
    internal ushort Id;
    internal short State;
    internal short Word6;
    internal short Word8;
    internal ChangeStamp Stamp;
}

internal struct SharedState { internal ChangeRecord Record; }

// One entry of Module1.descriptionTable: 368 bytes, its text pointer at byte 280.
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Explicit, Size=368)]
internal unsafe struct DescriptionEntry { [System.Runtime.InteropServices.FieldOffsetAttribute(280)] internal System.Char* Text; }

internal struct ThreadState { }
internal struct ThreadData { }

// Sized for the native stand-in's ExecuteText, which keeps the text and the option it was given.
internal unsafe struct Session
{
    internal System.Char* Text;
    internal int Option;
}

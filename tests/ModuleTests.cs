/*
 * Drives Module1 with xunit on zeroed native blocks laid out as the wider program lays them out.
 * The constructor resets the module's static fields and allocates a fresh shared record. Alloc
 * records every block so that Dispose frees them all once the test ends, and Text copies a string
 * into a NUL-terminated UTF-16 buffer. Xunit builds a new instance for each test, so every test
 * starts from these values. The tests read and write AppSettings, DepthData and LithologyRecord at
 * raw byte offsets, so they also pin where each value sits in those layouts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using GeoDotNet.WitsML_Xml;
using Xunit;

// Calls Module1 as the wider program does: real structures in native memory, the native stand-in
// library and the GeoDotNet stand-in classes. One class, so that the module's globals are never
// shared by two tests at once.
public sealed unsafe class ModuleTests : IDisposable
{
    /// <summary>
    /// Holds every block handed out by Alloc, so Dispose can free them; pointers into these blocks
    /// stay valid for the whole test.
    /// </summary>
    private readonly List<IntPtr> allocations = new List<IntPtr>();

    public ModuleTests()
    {
        // Source 7 and counter 41 are what the change tests expect to see back in the record as
        // Source 7 and Id 42.
        Module1.changeSource = 7;
        Module1.changeCounter = 41;
        Module1.primaryValue = Module1.secondaryValue = 0d;
        Module1.primaryVersion = Module1.secondaryVersion = 0u;
        // Each test gets a zeroed record, so any field a test does not preset starts at 0.
        Module1.sharedState = (SharedState*)Alloc(sizeof(SharedState));
        Module1.useAbsoluteDepth = 0;
    }

    public void Dispose()
    {
        foreach (IntPtr pointer in allocations)
        {
            NativeMemory.Free((void*)pointer);
        }
    }

    private byte* Alloc(int size)
    {
        void* pointer = NativeMemory.AllocZeroed((nuint)size);
        allocations.Add((IntPtr)pointer);
        return (byte*)pointer;
    }

    private char* Text(string text)
    {
        // Allocates Length plus one chars and zeroes them, so the char after the copy is the NUL
        // terminator; "abc" takes 8 bytes.
        char* pointer = (char*)Alloc((text.Length + 1) * sizeof(char));
        text.AsSpan().CopyTo(new Span<char>(pointer, text.Length));
        return pointer;
    }

    private static string TextAt(void* block, int offset) => new string((char*)((byte*)block + offset));

    /// <summary>
    /// Byte 4832 holds a pointer to a WideString rather than inline text, so the name is read
    /// through that pointer.
    /// </summary>
    private static string SourceName(AppSettings* settings) => new string((*(WideString**)((byte*)settings + 4832))->Base.Text);

    // Handles.

    [Fact]
    public void LogHandle_HoldsTheSetLogUntilFreed()
    {
        LogHandle handle;
        CLog log = new CLog();
        // InitHandle returns its argument, which is why the two calls can nest.
        Module1.SetLog(Module1.InitHandle(&handle), log);
        Assert.Same(log, Module1.GetLog(&handle));
        Assert.Same(log, Module1.ReadLog(&handle));
        Module1.FreeHandle(&handle);
        Assert.True(handle.Slot == null);
    }

    [Fact]
    public void ServerCapServerAndMudLogHandles_HoldTheSetObjectUntilFreed()
    {
        ServerHandle server;
        CapServerHandle capServer;
        MudLogHandle mudLog;
        GeoDotNet.WitsML_SoapClient.CDotNetWitsMLServer witsmlServer = new GeoDotNet.WitsML_SoapClient.CDotNetWitsMLServer();
        CCapServer cap = new CCapServer();
        CMudlog mud = new CMudlog();
        Module1.SetServer(Module1.InitHandle(&server), witsmlServer);
        Module1.SetCapServer(Module1.InitHandle(&capServer), cap);
        Module1.SetMudLog(Module1.InitHandle(&mudLog), mud);
        Assert.Same(witsmlServer, Module1.GetServer(&server));
        Assert.Same(cap, Module1.GetCapServer(&capServer));
        Assert.Same(mud, Module1.GetMudLog(&mudLog));
        Assert.Same(mud, Module1.ReadMudLog(&mudLog));
        Module1.FreeHandle(&server);
        Module1.FreeHandle(&capServer);
        Module1.FreeHandle(&mudLog);
        Assert.True(server.Slot == null && capServer.Slot == null && mudLog.Slot == null);
    }

    [Fact]
    public void CreateHandle_HoldsItsLogAtOnce_AndGetServerRefusesAnotherType()
    {
        LogHandle handle;
        CLog log = new CLog();
        Module1.CreateHandle(&handle, log);
        Assert.Same(log, Module1.GetLog(&handle));
        // Read as a ServerHandle, the same slot still holds a CLog, so GetServer is expected to
        // throw InvalidCastException.
        ServerHandle* asServer = (ServerHandle*)&handle;
        Assert.Throws<InvalidCastException>(() => Module1.GetServer(asServer));
        Module1.FreeHandle(&handle);
    }

    [Fact]
    public void FreeHandle_NullsSlotsTheCallerFilled()
    {
        ObjectRoot objectRoot;
        ListRoot listRoot;
        ItemRoot itemRoot;
        // The test fills these slots with GCHandles directly, without InitHandle, and then checks
        // that FreeHandle nulls each of them.
        objectRoot.Slot = ((IntPtr)GCHandle.Alloc(new object())).ToPointer();
        listRoot.Slot = ((IntPtr)GCHandle.Alloc(new object())).ToPointer();
        itemRoot.Slot = ((IntPtr)GCHandle.Alloc(new object())).ToPointer();
        Module1.FreeHandle(&objectRoot);
        Module1.FreeHandle(&listRoot);
        Module1.FreeHandle(&itemRoot);
        Assert.True(objectRoot.Slot == null && listRoot.Slot == null && itemRoot.Slot == null);
    }

    // Settings.

    [Fact]
    public void SetSourceStrings_ReplacesTheName_AndNullLeavesAValueAsItWas()
    {
        AppSettings* settings = (AppSettings*)Alloc(sizeof(AppSettings));
        Module1.SetSourceStrings(settings, Text("well A"), Text("/data/wellA.xml"));
        Assert.Equal("well A", SourceName(settings));
        // A null pointer keeps the old value, so the path at 4312 stays while the name at 4832 is
        // replaced.
        Module1.SetSourceStrings(settings, Text("well B"), null);
        Assert.Equal("well B", SourceName(settings));
        Assert.Equal("/data/wellA.xml", TextAt(settings, 4312));
        Module1.SetSourceStrings(settings, null, Text("/data/wellB.xml"));
        Assert.Equal("well B", SourceName(settings));
        Assert.Equal("/data/wellB.xml", TextAt(settings, 4312));
    }

    [Fact]
    public void SetServerSettings_StoresEveryValue()
    {
        AppSettings* settings = (AppSettings*)Alloc(sizeof(AppSettings));
        *(int*)((byte*)settings + 10044) = 5;
        // The int at 10044 was 5, and moving from blank server fields to a set server clears it to
        // 0.
        Module1.SetServerSettings(settings, Text("http://localhost/witsml"), Text("user"), Text("pass"), Text("well"), 3, Text("gzip"));
        Assert.Equal(new[] { "http://localhost/witsml", "user", "pass", "well", "gzip" },
            new[] { TextAt(settings, 4836), TextAt(settings, 5356), TextAt(settings, 5876), TextAt(settings, 6396), TextAt(settings, 9004) });
        Assert.Equal(3, *(int*)((byte*)settings + 9000));
        Assert.Equal(0, *(int*)((byte*)settings + 10044));
        *(int*)((byte*)settings + 6916) = 77;
        // The server strings sit 520 bytes (260 chars) apart, so a 300-char target is cut to 259
        // chars plus its NUL, and the 77 at 6916, just past that field, survives.
        Module1.SetServerSettings(settings, Text("a"), Text("u"), Text("p"), Text(new string('t', 300)), 3, Text("gzip"));
        Assert.Equal((259, 77), (TextAt(settings, 6396).Length, *(int*)((byte*)settings + 6916)));
    }

    /// <summary>
    /// Each row but the last changes exactly one of address, user, password, target and mode, which
    /// counts as a new server and clears 5 to 0; the last row changes only the options, which keeps
    /// 5.
    /// </summary>
    [Theory]
    [InlineData("http://b", "u", "p", "t", 1, "o", 0)]
    [InlineData("http://a", "v", "p", "t", 1, "o", 0)]
    [InlineData("http://a", "u", "q", "t", 1, "o", 0)]
    [InlineData("http://a", "u", "p", "s", 1, "o", 0)]
    [InlineData("http://a", "u", "p", "t", 2, "o", 0)]
    [InlineData("http://a", "u", "p", "t", 1, "other", 5)]
    public void SetServerSettings_ClearsTheIntAt10044OnlyWhenTheServerChanges(string address, string user, string password, string target, int mode, string options, int expected)
    {
        AppSettings* settings = (AppSettings*)Alloc(sizeof(AppSettings));
        Module1.SetServerSettings(settings, Text("http://a"), Text("u"), Text("p"), Text("t"), 1, Text("o"));
        *(int*)((byte*)settings + 10044) = 5;
        Module1.SetServerSettings(settings, Text(address), Text(user), Text(password), Text(target), mode, Text(options));
        Assert.Equal(expected, *(int*)((byte*)settings + 10044));
    }

    [Fact]
    public void SetExportOptions_PutsEachValueAtItsOffset()
    {
        AppSettings* settings = (AppSettings*)Alloc(sizeof(AppSettings));
        Module1.SetExportOptions(settings, 1, Text("/export"), 2, 3, 4, Text("logs"), Text("mud"), Text("lith"));
        byte* fields = (byte*)settings;
        // The ints land out of argument order, with the first at 12132 and the second at 12128,
        // while the texts follow at 520-byte steps from 10048.
        Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { *(int*)(fields + 12132), *(int*)(fields + 12128), *(int*)(fields + 12136), *(int*)(fields + 12140) });
        Assert.Equal(new[] { "/export", "logs", "mud", "lith" },
            new[] { TextAt(settings, 10048), TextAt(settings, 10568), TextAt(settings, 11088), TextAt(settings, 11608) });
    }

    [Fact]
    public void AppendMessage_AppendsUnder800AndDropsWholeAt800()
    {
        AppSettings* settings = (AppSettings*)Alloc(sizeof(AppSettings));
        // 780 plus 10 gives 790 chars. A further 10 would reach 800, so that message is dropped
        // whole, while 9 more give 799 and are kept.
        Module1.AppendMessage(settings, Text(new string('a', 780)));
        Module1.AppendMessage(settings, Text("0123456789"));
        Assert.Equal(790, TextAt(settings, 72).Length);
        Module1.AppendMessage(settings, Text("0123456789"));
        Assert.Equal(790, TextAt(settings, 72).Length);
        Module1.AppendMessage(settings, Text("012345678"));
        Assert.EndsWith("0123456789012345678", TextAt(settings, 72));
    }

    // Change tracking.

    [Fact]
    public void SetPrimaryValue_StoresBumpsAndMarksTheSharedRecord()
    {
        ChangeRecord* record = &Module1.sharedState->Record;
        // Word6, Word8 and the stamp's last part are preset to 9 so the assert can show that
        // marking clears them.
        record->Word6 = record->Word8 = 9;
        record->Stamp.Parts[7] = 9;
        Module1.SetPrimaryValue(12.5);
        Assert.Equal(12.5, Module1.primaryValue);
        Assert.Equal(1u, Module1.primaryVersion);
        Assert.Equal((7, 42), (record->Source, record->Id));
        Assert.Equal((0, 0, 0), (record->Word6, record->Word8, record->Stamp.Parts[7]));
    }

    [Fact]
    public void ChangeTracking_IdOnce_StateNegatedOnce_SameValueOnce_NaNAlways()
    {
        ChangeRecord* record = &Module1.sharedState->Record;
        // State is preset to 3 to show it is negated only once, since the second mark leaves -3.
        // Setting the same 2.0 twice bumps the version once, and the counter moves once, to 42.
        record->State = 3;
        Module1.SetSecondaryValue(2d);
        Module1.SetSecondaryValue(2d);
        Module1.MarkChanged(record, null, 0);
        Assert.Equal(1u, Module1.secondaryVersion);
        Assert.Equal((42, 42, -3), (Module1.changeCounter, record->Id, record->State));
        // NaN never equals itself, so each NaN set is expected to count as a change.
        Module1.SetPrimaryValue(double.NaN);
        Module1.SetPrimaryValue(double.NaN);
        Assert.Equal(2u, Module1.primaryVersion);
    }

    // Depth window.

    [Fact]
    public void IsDepthInRange_ReadsTheWindowInTheCurvesScale()
    {
        DepthData* data = (DepthData*)Alloc(sizeof(DepthData));
        Module1.ResetDepthData(data);
        // Right after reset, with no window written, 1500 is expected to fall outside.
        Assert.Equal(0, Module1.IsDepthInRange(data, 1, 1500d));
        *(double*)((byte*)data + 79408) = 1000d;
        *(double*)((byte*)data + 79416) = 2000d;
        *(double*)((byte*)data + 1952 + 79496) = 0.3048;
        // Curve 1's scale sits 1952 bytes after curve 0's. The window divided by 0.3048 runs from
        // about 3280.8399 to 6561.6798, so 3280.8398 and 6561.6799 fall just outside and the other
        // two fall on its edges.
        Assert.Equal(new[] { 0, 1, 1, 0 }, new[] { 3280.8398, 3280.8399, 6561.6798, 6561.6799 }.Select(depth => Module1.IsDepthInRange(data, 1, depth)));
    }

    [Fact]
    public void IsDepthInRange_CurveSlotOpensAll_AbsoluteDepthIsUnrounded()
    {
        DepthData* data = (DepthData*)Alloc(sizeof(DepthData));
        Module1.ResetDepthData(data);
        *(int*)((byte*)data + 2 * 1952 + 81396) = 1;
        // A nonzero int at 81396 in curve 2's 1952-byte block opens that curve to every depth,
        // even -1e9.
        Assert.Equal(1, Module1.IsDepthInRange(data, 2, -1e9));
        *(double*)((byte*)data + 79408) = 1000d;
        *(double*)((byte*)data + 79416) = 2000d;
        *(double*)((byte*)data + 79496) = 1d;
        // With useAbsoluteDepth at 0, 999.99996 counts as inside 1000 to 2000; with 1, the depth
        // is compared unrounded and falls outside.
        Assert.Equal(1, Module1.IsDepthInRange(data, 0, 999.99996));
        Module1.useAbsoluteDepth = 1;
        Assert.Equal(0, Module1.IsDepthInRange(data, 0, 999.99996));
    }

    // Interval filters.

    [Theory]
    [InlineData(1200d, 1800d, 0, 1)]
    [InlineData(900d, 1500d, 0, 0)]
    [InlineData(900d, 1500d, 1, 1)]
    [InlineData(1500d, 2100d, 1, 1)]
    [InlineData(900d, 2100d, 1, 1)]
    [InlineData(2100d, 2200d, 1, 0)]
    public void IsIntervalInRange_WholeOrPartial(double top, double bottom, int allowPartial, int expected)
    {
        // Against 1000 to 2000, allowPartial 0 passes only an interval wholly inside, such as 1200
        // to 1800. With allowPartial 1 any overlap passes, and 2100 to 2200 still fails.
        Assert.Equal(expected, Module1.IsIntervalInRange(1000d, 2000d, top, bottom, allowPartial));
    }

    [Fact]
    public void IsGeologyIntervalInRange_ScalesBothEnds_TestsOneEndAsAPoint_NeverMatchesWithNone()
    {
        cs_geologyInterval interval = new cs_geologyInterval { mdTop = new measuredDepthCoord { Value = 2400d }, mdBottom = new measuredDepthCoord { Value = 3600d } };
        // Both ends are scaled by 0.5 first, so 2400 to 3600 becomes 1200 to 1800, which lies
        // inside the window.
        Assert.Equal(1, Module1.IsGeologyIntervalInRange(interval, 1000d, 2000d, 0.5, 0));
        interval.mdBottom = null;
        // With only the top set, 2400 × 0.5 = 1200 is tested as a point and passes; at scale 1 the
        // point is 2400, which is outside.
        Assert.Equal(1, Module1.IsGeologyIntervalInRange(interval, 1000d, 2000d, 0.5, 0));
        Assert.Equal(0, Module1.IsGeologyIntervalInRange(interval, 1000d, 2000d, 1d, 0));
        interval.mdBottom = interval.mdTop;
        interval.mdTop = null;
        // With only the bottom set, the bottom serves as the point; with neither end, even
        // allowPartial 1 gives 0.
        Assert.Equal(1, Module1.IsGeologyIntervalInRange(interval, 1000d, 2000d, 0.5, 0));
        interval.mdBottom = null;
        Assert.Equal(0, Module1.IsGeologyIntervalInRange(interval, 1000d, 2000d, 0.5, 1));
    }

    [Fact]
    public void IsParameterInRange_WritesTheScaledTopToBothOutputs_OrNothingWithoutTop()
    {
        double top = -1d, bottom = -1d;
        cs_mudLogParameter parameter = new cs_mudLogParameter();
        // Without mdTop the result is 0, and both outputs keep -1.
        Assert.Equal(0, Module1.IsParameterInRange(parameter, 1000d, 2000d, 2d, &top, &bottom, 0));
        Assert.Equal((-1d, -1d), (top, bottom));
        parameter.mdTop = new measuredDepthCoord { Value = 600d };
        Assert.Equal(1, Module1.IsParameterInRange(parameter, 1000d, 2000d, 2d, &top, &bottom, 0));
        // 600 × 2 = 1200 is written to both outputs, the bottom included.
        Assert.Equal((1200d, 1200d), (top, bottom));
    }

    // WITSML content.

    [Fact]
    public void HasLogData_AndHasMudLogs()
    {
        Assert.Equal(0, Module1.HasLogData(null));
        Assert.Equal(0, Module1.HasLogData(new obj_logs { log = new obj_log[0] }));
        Assert.Equal(1, Module1.HasLogData(new obj_logs { log = new[] { new obj_log { logData = new[] { "1000,12.5" } } } }));
        Assert.Equal(0, Module1.HasMudLogs(null));
        Assert.Equal(0, Module1.HasMudLogs(new obj_mudLogs { mudLog = new obj_mudLog[0] }));
        // An array holding one null element still gives 1.
        Assert.Equal(1, Module1.HasMudLogs(new obj_mudLogs { mudLog = new obj_mudLog[1] }));
    }

    private static readonly string[] LithologyTextFields = { "lithClass", "grainType", "dunhamClass", "color", "texture", "hardness", "sizeGrain", "roundness", "sorting", "matrixCement", "porosityVisible", "permeability" };
    /// <summary>
    /// These are byte offsets into a LithologyRecord. Most steps are 66 bytes (33 chars), but
    /// dunhamClass gets 34 bytes before color.
    /// </summary>
    private static readonly int[] LithologyTextOffsets = { 0, 66, 132, 166, 232, 298, 364, 430, 496, 562, 628, 694 };

    /// <summary>
    /// Builds a record and a cs_lithology that agree on every field. Each text field holds its own
    /// name, the density is 2.4 with unit gcm3 at bytes 760 and 768, and the description is reached
    /// through index 1 at byte 818 into a two-entry table.
    /// </summary>
    private cs_lithology MatchingLithology(LithologyRecord* record)
    {
        cs_lithology lithology = new cs_lithology { description = "fine sand", densShale = new densityMeasure { Value = 2.4, uom = densityUom.gcm3 } };
        for (int i = 0; i < LithologyTextFields.Length; i++)
        {
            typeof(cs_lithology).GetField(LithologyTextFields[i]).SetValue(lithology, LithologyTextFields[i]);
            // The span has room for 16 chars and the longest name has 15, so the zeroed bytes
            // after each name end its text.
            LithologyTextFields[i].AsSpan().CopyTo(new Span<char>((byte*)record + LithologyTextOffsets[i], 16));
        }
        *(double*)((byte*)record + 760) = 2.4;
        "gcm3".AsSpan().CopyTo(new Span<char>((byte*)record + 768, 4));
        Module1.descriptionTable = (DescriptionEntry*)Alloc(2 * sizeof(DescriptionEntry));
        Module1.descriptionTable[1].Text = Text("fine sand");
        *(short*)((byte*)record + 818) = 1;
        return lithology;
    }

    [Fact]
    public void LithologyMatches_WhenEveryFieldMatches()
    {
        LithologyRecord* record = (LithologyRecord*)Alloc(sizeof(LithologyRecord));
        Assert.Equal(1, Module1.LithologyMatches(MatchingLithology(record), record));
    }

    [Fact]
    public void LithologyMatches_FailsOnOneField_AndSkipsTheDescriptionForANegativeIndex()
    {
        LithologyRecord* record = (LithologyRecord*)Alloc(sizeof(LithologyRecord));
        cs_lithology lithology = MatchingLithology(record);
        lithology.permeability = "high";
        // Each case starts from a freshly matched pair, so only one field differs at a time: first
        // permeability, then a missing density, then the description.
        Assert.Equal(0, Module1.LithologyMatches(lithology, record));
        lithology = MatchingLithology(record);
        lithology.densShale = null;
        Assert.Equal(0, Module1.LithologyMatches(lithology, record));
        lithology = MatchingLithology(record);
        lithology.description = "coarse sand";
        Assert.Equal(0, Module1.LithologyMatches(lithology, record));
        *(short*)((byte*)record + 818) = -1;
        // A negative index at byte 818 skips the description, so the differing text no longer
        // matters.
        Assert.Equal(1, Module1.LithologyMatches(lithology, record));
    }

    // Strings, text execution, codes and thread data.

    [Fact]
    public void StringsDiffer_ProcessString_ExecuteText()
    {
        WideString same, other;
        WideString* first = (WideString*)Alloc(sizeof(WideString));
        first->Base.Text = Text("abc");
        same.Base.Text = Text("abc");
        other.Base.Text = Text("abd");
        // The texts are compared rather than the pointers, so two separate buffers holding abc do
        // not differ.
        Assert.False(Module1.StringsDiffer(first, &same));
        Assert.True(Module1.StringsDiffer(first, &other));
        // 16 bytes hold 8 chars, which leaves room for mud and its NUL; ProcessString is expected
        // to return the target pointer.
        char* target = (char*)Alloc(16);
        Assert.True(Module1.ProcessString(target, Text("mud")) == target);
        Assert.Equal("mud", new string(target));
        // Option starts at -1 so the assert can show that the two-argument call records 0 as the
        // option.
        Session session = new Session { Option = -1 };
        char* command = Text("run");
        Assert.Equal(0, Module1.ExecuteText(&session, command));
        Assert.True(session.Text == command);
        Assert.Equal(0, session.Option);
    }

    [Theory]
    [InlineData(6, 0)]
    [InlineData(33, 0)]
    [InlineData(9, 1)]
    public void IsRegularCode(byte code, int expected)
    {
        Assert.Equal(expected, Module1.IsRegularCode(code));
    }

    [Fact]
    public void GetThreadData_IsThisThreadsOwn()
    {
        IntPtr here = (IntPtr)Module1.GetThreadData();
        IntPtr there = IntPtr.Zero;
        System.Threading.Thread thread = new System.Threading.Thread(() => there = (IntPtr)Module1.GetThreadData());
        thread.Start();
        thread.Join();
        Assert.NotEqual(IntPtr.Zero, here);
        Assert.NotEqual(IntPtr.Zero, there);
        // Each thread is expected to get its own non-null block, so the pointers from the two
        // threads differ.
        Assert.NotEqual(here, there);
    }
}

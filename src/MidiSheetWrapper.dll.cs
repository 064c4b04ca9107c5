/*
 * Lets native callers drive a MidiSheetMusic.SheetMusicCalledForVC through a 16-byte wrapper whose
 * byte 4 holds a 32-bit GCHandle to the sheet, and runs the module's own load and unload sequence.
 * NewWrapper allocates the wrapper with malloc and OpenMidiFile puts a fresh sheet behind the
 * handle. OutputTrackBmp, GetMusicSymbolData and GetPulsesPerMsec then read through that same
 * handle, and symbol arrays are allocated with malloc and given back through
 * ReleaseMusicSymbolData. On load, InitializeModule calls Initialize, which takes a module
 * reference and runs RunStartupSteps; before each step a failure text is stored in a GCHandle, so
 * a failure is reported with that step's text. Teardown callbacks go into two exit tables of
 * encoded pointers, each holding a reference on a shared Monitor lock, and DomainUnload or
 * ProcessExit runs them newest first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Permissions;
using System.Threading;

internal partial class Module1
{
    /// <summary>
    /// Set to 1 by the first DomainUnload call that gets past its Interlocked.Exchange, so the
    /// unload work runs only once; ResetExitCallbackStarted puts it back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int exitCallbackStarted;
    /// <summary>
    /// vtablesState and the three other State fields below are progress markers that the Reset*
    /// methods return to NotStarted; RunStartupSteps moves nativeState, perProcessState and
    /// perAppDomainState to Started and then Completed around their steps.
    /// </summary>
    [FixedAddressValueType]
    internal static b.Progress.State vtablesState;
    [FixedAddressValueType]
    internal static bool isDefaultDomain;
    [FixedAddressValueType]
    internal static b.Progress.State nativeState;
    /// <summary>
    /// Becomes 1 right after the app-domain exit table is created in RunStartupSteps; DomainUnload
    /// does nothing while it is 0, so an unload before that point runs no exit entries.
    /// </summary>
    [FixedAddressValueType]
    internal static int domainInitialized;
    [FixedAddressValueType]
    internal static b.Progress.State perProcessState;
    [FixedAddressValueType]
    internal static b.Progress.State perAppDomainState;
    /// <summary>
    /// App-domain exit table: an encoded begin, an encoded end and the slot capacity, set up by
    /// _initatexit_app_domain and run and freed by _app_exit_callback.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;
    [FixedAddressValueType]
    internal static unsafe void* __onexitbegin_app_domain;
    [FixedAddressValueType]
    internal static unsafe void* __onexitend_app_domain;
    /// <summary>
    /// Holds the IntPtr form of a GCHandle to the Monitor lock object, or null when no lock exists;
    /// lockRefCount counts the exit tables that still hold a reference on it.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void* lockHandle;
    [FixedAddressValueType]
    internal static int lockRefCount;
    [DllImport("winhost", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe ATL.CStringT* ConstructString(ATL.CStringT* str, char* text);
    [DllImport("winhost", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe ATL.IAtlStringMgr* AfxGetStringManager();
    [DllImport("winhost", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe ATL.CSimpleStringT* ConstructStringData(ATL.CSimpleStringT* str, ATL.IAtlStringMgr* stringManager);
    [DllImport("libc", EntryPoint = "malloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* @new(uint size);
    [DllImport("winhost", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* GetStringBuffer(ATL.CSimpleStringT* str, int minLength);
    [DllImport("winhost", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ReleaseStringData(ATL.CSimpleStringT* str);
    [DllImport("winhost", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyString(ATL.CStringT* str);
    [DllImport("libc", EntryPoint = "malloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* AllocateArray(uint size);
    [DllImport("winhost", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void OutputDebugStringA(sbyte* text);
    /// <summary>
    /// InitInstance calls this for the base behaviour and drops its return value.
    /// </summary>
    [DllImport("winhost", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int InitWinApp(CWinApp* app);
    [DllImport("libc", EntryPoint = "free", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void FreeArray(void* array);
    [DllImport("libc", EntryPoint = "free", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void delete(void* obj);
    [DllImport("winhost", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyWinApp(CWinApp* app);
    /// <summary>
    /// InitializeApp passes a null name and afterwards overwrites the initInstance slot of the
    /// constructed object.
    /// </summary>
    [DllImport("winhost", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe CWinApp* ConstructWinApp(CWinApp* app, sbyte* appName);
    /// <summary>
    /// Takes the Win32 DllMain reason codes: ConstructPostDllMain passes 1 (process attach) and
    /// DestroyPostDllMain passes 0 (process detach).
    /// </summary>
    [DllImport("winhost", CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int InternalDllMain(HINSTANCE__* instance, uint reason, void* reserved);
    [DllImport("winhost", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int AfxIsModuleDll();
    [DllImport("winhost", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe HINSTANCE__* AfxGetInstanceHandleHelper();
    /// <summary>
    /// Called with a null instance: with 1 on load by InitializeRawDllMain, and with 0 when the
    /// process-wide exit table runs UninitializeRawDllMain.
    /// </summary>
    [DllImport("winhost", CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int RawDllMain(HINSTANCE__* instance, uint reason, void* reserved);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* _getFiberPtrId();
    [DllImport("winhost", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void _amsg_exit(int errorNumber);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void __security_init_cookie();
    [DllImport("winhost", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void Sleep(uint milliseconds);
    /// <summary>
    /// Initialize's failure paths call this overload, so a failed load surfaces as a plain
    /// Exception. Its message is the step text last stored in the error handle, and its inner
    /// exception is the caught failure, or null from the bare catch.
    /// </summary>
    public static void ThrowModuleLoadException(string message, Exception innerException)
    {
        throw new Exception(message, innerException);
    }
    [DllImport("winhost", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void ThrowModuleLoadException(string message);
    [DllImport("winhost", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void ThrowModuleLoadFailure();
    /// <summary>
    /// Array.FindAll drops null entries, so the aggregate holds one exception when Cleanup passes a
    /// null primary or a null nested exception, and two otherwise.
    /// </summary>
    public static void ThrowNestedModuleLoadException(Exception primaryException, Exception nestedException)
    {
        throw new AggregateException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", Array.FindAll(new[] { primaryException, nestedException }, exception => exception != null));
    }
    /// <summary>
    /// Mono raises no DomainUnload for the default domain at exit, so the handler also runs at
    /// process exit; DomainUnload does its work only once.
    /// </summary>
    public static void RegisterDomainUnload(EventHandler handler)
    {
        AppDomain.CurrentDomain.DomainUnload += handler;
        AppDomain.CurrentDomain.ProcessExit += handler;
    }
    [DllImport("winhost", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void _cexit();
    [DllImport("winhost", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* exceptionPointers);
    [DllImport("winhost", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void terminate();
    /// <summary>
    /// The exit tables keep their begin and end pointers and every entry only in this encoded form;
    /// _decode_pointer turns them back before use, and _encoded_null marks a cleared slot or a
    /// released table.
    /// </summary>
    [DllImport("winhost", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* _encode_pointer(void* pointer);
    [DllImport("winhost", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* _decode_pointer(void* pointer);
    [DllImport("winhost", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* _encoded_null();

    /// <summary>
    /// Gives the slot at byte offset 4 a new GCHandle with no target; the ints at 8 and 12 start at 0.
    /// </summary>
    internal static unsafe C_MidiSheetWrapper* ConstructWrapper(C_MidiSheetWrapper* wrapper)
    {
        // The sheet slot has the same 4-byte GCHandle layout as a StringHandle, so the string
        // allocator serves it; the handle has no target until OpenMidiFile or AssignWrapper sets
        // one.
        AllocateStringHandle((StringHandle*)((nint)wrapper + 4));
        *(int*)((nint)wrapper + 8) = 0;
        *(int*)((nint)wrapper + 12) = 0;
        return wrapper;
    }

    /// <summary>
    /// Releases the sheet handle at byte 4 and zeroes the slot, after which the sheet can be
    /// collected if nothing else references it; the slot must hold a live handle when this runs.
    /// </summary>
    internal static unsafe void DestroyWrapper(C_MidiSheetWrapper* wrapper)
    {
        SheetHandle* handleSlot = (SheetHandle*)((nint)wrapper + 4);
        IntPtr handlePtr = new IntPtr(*(int*)handleSlot);
        GCHandle handle = (GCHandle)handlePtr;
        handle.Free();
        *(int*)handleSlot = 0;
    }

    /// <summary>
    /// Points this wrapper's existing handle at the sheet object behind other's handle, so both
    /// wrappers then share one sheet rather than holding copies, and copies the ints at 8 and 12.
    /// Neither handle is freed or reallocated, so each wrapper keeps its own slot.
    /// </summary>
    internal static unsafe C_MidiSheetWrapper* AssignWrapper(C_MidiSheetWrapper* wrapper, C_MidiSheetWrapper* other)
    {
        nint targetPtr;
        MidiSheetMusic.SheetMusicCalledForVC sheet;
        IntPtr sourcePtr = new IntPtr(*(int*)((nint)other + 4));
        GCHandle targetHandle;
        GCHandle sourceHandle = (GCHandle)sourcePtr;
        sheet = (MidiSheetMusic.SheetMusicCalledForVC)sourceHandle.Target;
        targetPtr = new IntPtr(*(int*)((nint)wrapper + 4));
        targetHandle = (GCHandle)targetPtr;
        targetHandle.Target = sheet;
        *(int*)((nint)wrapper + 8) = *(int*)((nint)other + 8);
        *(int*)((nint)wrapper + 12) = *(int*)((nint)other + 12);
        return wrapper;
    }

    internal static unsafe void DestroyApp(CMidiSheetWrapperApp* app)
    {
        DestroyWinApp((CWinApp*)app);
    }

    internal static unsafe int InitInstance(CMidiSheetWrapperApp* app)
    {
        // The result of the base InitWinApp is ignored, and 1, the success value for InitInstance,
        // is returned in every case.
        InitWinApp((CWinApp*)app);
        return 1;
    }

    internal static unsafe void ResetWrapper(C_MidiSheetWrapper* wrapper)
    {
    }

    /// <summary>
    /// Each call gives the wrapper's handle a fresh sheet before opening, so a sheet set earlier is
    /// no longer reachable through this wrapper even if this open fails. The result is 1 when the
    /// sheet's OpenMidiFile returns true and 0 otherwise.
    /// </summary>
    internal static unsafe int OpenMidiFile(C_MidiSheetWrapper* wrapper, sbyte* lpstrFile)
    {
        OutputDebugStringA(lpstrFile);
        IntPtr readPtr;
        IntPtr writePtr;
        MidiSheetMusic.SheetMusicCalledForVC sheet = new MidiSheetMusic.SheetMusicCalledForVC();
        writePtr = (IntPtr)(*(int*)((nint)wrapper + 4));
        GCHandle readHandle;
        GCHandle writeHandle = (GCHandle)writePtr;
        writeHandle.Target = sheet;
        readPtr = (IntPtr)(*(int*)((nint)wrapper + 4));
        readHandle = (GCHandle)readPtr;
        int result;
        if (!((MidiSheetMusic.SheetMusicCalledForVC)readHandle.Target).OpenMidiFile(new string(lpstrFile))) {
            result = 0;
        } else {
            result = 1;
        }
        return result;
    }

    /// <summary>
    /// Copies the native track numbers into a List&lt;int&gt; and passes it with the path to the
    /// sheet; the result is 1 when the sheet reports success and 0 otherwise.
    /// </summary>
    internal static unsafe int OutputTrackBmp(C_MidiSheetWrapper* wrapper, sbyte* lpstrPath, int* pi32Tracks, int i32TrackCount)
    {
        int index;
        List<int> tracks = new List<int>();
        // A null track pointer or a count of 0 or less gives an empty list; otherwise
        // i32TrackCount ints are read, so a count of 3 reads the ints at byte offsets 0, 4 and 8.
        if (pi32Tracks != null) {
            index = 0;
            if (0 < i32TrackCount) {
                do {
                    tracks.Add(*(int*)(index * 4 + (nint)pi32Tracks));
                    index++;
                } while (index < i32TrackCount);
            }
        }
        IntPtr handlePtr = (IntPtr)(*(int*)((nint)wrapper + 4));
        GCHandle handle = (GCHandle)handlePtr;
        return ((MidiSheetMusic.SheetMusicCalledForVC)handle.Target).OutputTrackBmp(new string(lpstrPath), tracks) ? 1 : 0;
    }

    internal static unsafe int GetDefaultStatus(C_MidiSheetWrapper* wrapper)
    {
        return 0;
    }

    /// <summary>
    /// Copies the sheet's symbol list into a malloc'd array of 16-byte S_MusicSymbol entries and
    /// hands its address and length to the caller, who gives it back through
    /// ReleaseMusicSymbolData. It returns 0 and leaves both out-parameters untouched when no sheet
    /// is set, when the sheet reports failure or when the allocation returns null.
    /// </summary>
    internal static unsafe int GetMusicSymbolData(C_MidiSheetWrapper* wrapper, S_MusicSymbol** ppsMusicSymbolData, int* i32SymbolCount)
    {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)((nint)wrapper + 4));
        // A handle with no target means neither OpenMidiFile nor AssignWrapper has given this
        // wrapper a sheet.
        if (handle.Target == null) {
            return 0;
        }
        List<MidiSheetMusic.SMusicSymbol> symbols = new List<MidiSheetMusic.SMusicSymbol>();
        // Only a starting size for the list the sheet fills; it does not limit how many symbols
        // come back.
        symbols.Capacity = 100;
        List<MidiSheetMusic.SMusicSymbol> symbolsRef = symbols;
        if (!((MidiSheetMusic.SheetMusicCalledForVC)handle.Target).GetMusicSymbolData(ref symbolsRef)) {
            return 0;
        }
        int count = symbols.Count;
        // Counts up to 268435455 give count * 16 bytes; any larger count gives -1, which the uint
        // cast turns into the largest possible request. For 3 symbols the request is 48 bytes.
        // With 0 symbols the request is 0 bytes, and the result then depends on whether malloc
        // returns null.
        int byteCount = (uint)count <= 268435455u ? count * 16 : -1;
        S_MusicSymbol* buffer = (S_MusicSymbol*)AllocateArray((uint)byteCount);
        if (buffer == null) {
            return 0;
        }
        // Writes the four fields in S_MusicSymbol's declared order, so entry i starts at byte i *
        // 16, with start time, end time, x position and minimum width at offsets 0, 4, 8 and 12
        // within it.
        for (int index = 0; index < count; index++) {
            MidiSheetMusic.SMusicSymbol symbol = symbols[index];
            int* entry = (int*)((nint)buffer + index * 16);
            entry[0] = symbol.i32StartTime;
            entry[1] = symbol.i32EndTime;
            entry[2] = symbol.i32XPos;
            entry[3] = symbol.i32MinWidth;
        }
        *ppsMusicSymbolData = buffer;
        *i32SymbolCount = count;
        return 1;
    }

    /// <summary>
    /// Frees the array from GetMusicSymbolData with free, matching its malloc, then nulls the
    /// caller's pointer, so a second release finds null and frees nothing.
    /// </summary>
    internal static unsafe void ReleaseMusicSymbolData(C_MidiSheetWrapper* wrapper, S_MusicSymbol** ppsMusicSymbolData)
    {
        nuint data = (nuint)(*ppsMusicSymbolData);
        if (data != 0) {
            FreeArray((void*)data);
        }
        *ppsMusicSymbolData = null;
    }

    /// <summary>
    /// Requires a sheet behind the handle, as set by OpenMidiFile or AssignWrapper.
    /// </summary>
    internal static unsafe double GetPulsesPerMsec(C_MidiSheetWrapper* wrapper)
    {
        IntPtr handlePtr = (IntPtr)(*(int*)((nint)wrapper + 4));
        GCHandle handle = (GCHandle)handlePtr;
        return ((MidiSheetMusic.SheetMusicCalledForVC)handle.Target).GetPulsesPerMsec();
    }

    /// <summary>
    /// The counterpart of DelWrapper: allocates and constructs a wrapper and hands it to the caller.
    /// </summary>
    internal static unsafe void NewWrapper(I_MidiSheetWrapper** ppObj)
    {
        *ppObj = (I_MidiSheetWrapper*)ConstructWrapper((C_MidiSheetWrapper*)@new((uint)sizeof(C_MidiSheetWrapper)));
    }

    /// <summary>
    /// Releases the wrapper's memory with free, matching the malloc in NewWrapper, and nulls the
    /// caller's pointer; a null ppObj or a null *ppObj leaves everything as it is.
    /// </summary>
    internal static unsafe void DelWrapper(I_MidiSheetWrapper** ppObj)
    {
        if (ppObj != null) {
            nuint obj = (nuint)(*ppObj);
            if (obj != 0) {
                delete((void*)obj);
                *ppObj = null;
            }
        }
    }

    [DebuggerStepThrough]
    internal static unsafe void FreeHandle(SheetHandle* handleSlot)
    {
        IntPtr handlePtr = (IntPtr)(*(int*)handleSlot);
        GCHandle handle = (GCHandle)handlePtr;
        handle.Free();
        *(int*)handleSlot = 0;
    }

    internal static unsafe void Dump(CObject* obj, CDumpContext* dc)
    {
    }

    internal static unsafe void AssertValid(CObject* obj)
    {
    }

    internal static unsafe void Serialize(CObject* obj, CArchive* ar)
    {
    }

    internal static int _AfxInitManaged()
    {
        return 0;
    }

    /// <summary>
    /// Records at offset 0 whether the module is a DLL and at offset 4 its instance handle, then
    /// sends the attach reason 1 to InternalDllMain only when the first value is nonzero.
    /// DestroyPostDllMain reads the same two fields and sends detach under the same condition.
    /// </summary>
    internal static unsafe PostDllMain* ConstructPostDllMain(PostDllMain* postDllMain)
    {
        *(int*)postDllMain = 0;
        *(int*)postDllMain = AfxIsModuleDll();
        HINSTANCE__* instance = AfxGetInstanceHandleHelper();
        *(HINSTANCE__**)((nint)postDllMain + 4) = instance;
        if (*(int*)postDllMain != 0) {
            InternalDllMain(instance, 1u, null);
        }
        return postDllMain;
    }

    internal static unsafe void DestroyPostDllMain(PostDllMain* postDllMain)
    {
        if (*(int*)postDllMain != 0) {
            InternalDllMain(*(HINSTANCE__**)((nint)postDllMain + 4), 0u, null);
        }
    }

    /// <summary>
    /// Sends the attach reason to RawDllMain and returns the struct untouched.
    /// </summary>
    internal static unsafe PostRawDllMain* ConstructPostRawDllMain(PostRawDllMain* postRawDllMain)
    {
        RawDllMain(null, 1u, null);
        return postRawDllMain;
    }

    /// <summary>
    /// The first native initializer: attaches RawDllMain, then registers the matching detach in the
    /// process-wide exit table. Because that table runs newest first, this detach is the last of
    /// the three native teardown steps to run.
    /// </summary>
    internal static unsafe void InitializeRawDllMain()
    {
        RawDllMain(null, 1u, null);
        _atexit_m(&UninitializeRawDllMain);
    }

    internal static unsafe void UninitializeRawDllMain()
    {
        RawDllMain(null, 0u, null);
    }

    /// <summary>
    /// Both reasons start at uint.MaxValue, which takes the first return and gives true. A recorded
    /// vcclrit reason also gives true. Otherwise a dllmain reason of 1 or 0, the attach and detach
    /// codes, gives false, and RunStartupSteps then skips native start-up while still marking
    /// nativeState Completed.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsLoaderLockFree()
    {
        if (__native_dllmain_reason == uint.MaxValue) {
            return true;
        }
        if (__native_vcclrit_reason != uint.MaxValue) {
            return true;
        }
        return __native_dllmain_reason != 1 && __native_dllmain_reason != 0;
    }

    /// <summary>
    /// Returns 0 in every case; InitializeDefaultDomain calls it with a null cookie.
    /// </summary>
    internal static unsafe int KeepAliveCallback(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    /// <summary>
    /// With perProcessInitializers empty, the first half is false and the result rests on the
    /// native half. On a first load nativeInitialized is false and the startup state is
    /// uninitialized, which gives true, and once DomainExitCallback undoes a native start-up it
    /// gives true again.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NeedsInitialization()
    {
        return (HasPerProcessInitializers() && !perProcessInitialized) || (HasNativeInitializers() && !nativeInitialized && __native_startup_state == __enative_startup_state.__native_startup_state_uninitialized);
    }

    /// <summary>
    /// The seven Reset* methods are the module's variable initializers. RunStartupSteps resolves
    /// them from variableInitializerTokens and calls them before any other start-up step, returning
    /// each field to its default, which is NotStarted for the Progress fields.
    /// </summary>
    internal static void ResetDomainInitialized()
    {
        domainInitialized = 0;
    }

    internal static void ResetExitCallbackStarted()
    {
        exitCallbackStarted = 0;
    }

    internal static void ResetIsDefaultDomain()
    {
        isDefaultDomain = false;
    }

    internal static void ResetPerProcessState()
    {
        perProcessState = default;
    }

    internal static void ResetNativeState()
    {
        nativeState = default;
    }

    internal static void ResetPerAppDomainState()
    {
        perAppDomainState = default;
    }

    internal static void ResetVtablesState()
    {
        vtablesState = default;
    }

    /// <summary>
    /// Stores its own failure text first, so a throw from InitializeDefaultDomain is reported
    /// against this step.
    /// </summary>
    internal static unsafe void InitializeDefaultAppDomain(b.LanguageSupport* languageSupport)
    {
        SetStringHandle((StringHandle*)languageSupport, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        InitializeDefaultDomain();
    }

    [DebuggerStepThrough]
    internal static unsafe void InitializeUninitializer(b.LanguageSupport* languageSupport)
    {
        // Runs as the last start-up step, so the unload handlers are attached only after every
        // earlier step has succeeded.
        SetStringHandle((StringHandle*)languageSupport, "The C++ module failed to load during registration for the unload events.\n");
        RegisterDomainUnload(new EventHandler(DomainUnload));
    }

    internal static void RunAppExitCallback()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Runs the process-wide exit table newest first, then undoes start-up. It clears
    /// perProcessInitialized and nativeInitialized and, only when native start-up actually ran,
    /// calls _cexit and returns the startup state to uninitialized, so NeedsInitialization reports
    /// true on a later load.
    /// </summary>
    internal static unsafe int DomainExitCallback(void* cookie)
    {
        _exit_callback();
        perProcessInitialized = false;
        if (performedNativeStartup) {
            _cexit();
            __native_startup_state = __enative_startup_state.__native_startup_state_uninitialized;
            performedNativeStartup = false;
        }
        nativeInitialized = false;
        return 0;
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [PrePrepareMethod]
    internal static void DomainUnload(object source, EventArgs arguments)
    {
        if (domainInitialized != 0 && Interlocked.Exchange(ref exitCallbackStarted, 1) == 0) {
            bool isLastReference = Interlocked.Decrement(ref moduleRefCount) == 0;
            _app_exit_callback();
            if (isLastReference) {
                UninitializeDefaultDomain();
            }
        }
    }

    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void Cleanup(b.LanguageSupport* languageSupport, Exception innerException)
    {
        try {
            bool isLastReference = Interlocked.Decrement(ref moduleRefCount) == 0;
            RunAppExitCallback();
            if (isLastReference) {
                UninitializeDefaultDomain();
            }
        }
        catch (Exception exception) {
            ThrowNestedModuleLoadException(innerException, exception);
        }
        catch {
            ThrowNestedModuleLoadException(innerException, null);
        }
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    internal static unsafe void Initialize(b.LanguageSupport* languageSupport)
    {
        bool referenceAdded = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try {
            SetStringHandle((StringHandle*)languageSupport, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            try {
            } finally {
                Interlocked.Increment(ref moduleRefCount);
                referenceAdded = true;
            }
            RunStartupSteps(languageSupport);
        }
        catch (Exception exception) {
            if (referenceAdded) {
                Cleanup(languageSupport, exception);
            }
            ThrowModuleLoadException(GetStringHandle((StringHandle*)languageSupport), exception);
        }
        catch {
            if (referenceAdded) {
                Cleanup(languageSupport, null);
            }
            ThrowModuleLoadException(GetStringHandle((StringHandle*)languageSupport), null);
        }
    }

    internal static unsafe b.LanguageSupport* ConstructLanguageSupport(b.LanguageSupport* languageSupport)
    {
        AllocateStringHandle((StringHandle*)languageSupport);
        return languageSupport;
    }

    internal static unsafe void DestroyLanguageSupport(b.LanguageSupport* languageSupport)
    {
        FreeStringHandle((StringHandle*)languageSupport);
    }

    [DebuggerStepThrough]
    internal static unsafe StringHandle* AllocateStringHandle(StringHandle* stringHandle)
    {
        IntPtr handlePtr = (IntPtr)GCHandle.Alloc(null);
        *(int*)stringHandle = (int)handlePtr;
        return stringHandle;
    }

    [DebuggerStepThrough]
    internal static unsafe void FreeStringHandle(StringHandle* stringHandle)
    {
        IntPtr handlePtr = (IntPtr)(*(int*)stringHandle);
        GCHandle handle = (GCHandle)handlePtr;
        handle.Free();
        *(int*)stringHandle = 0;
    }

    [DebuggerStepThrough]
    internal static unsafe StringHandle* SetStringHandle(StringHandle* stringHandle, string value)
    {
        IntPtr handlePtr = (IntPtr)(*(int*)stringHandle);
        GCHandle handle = (GCHandle)handlePtr;
        handle.Target = value;
        return stringHandle;
    }

    /// <summary>
    /// The cast expects a string or null target; Initialize reads the failure text through this.
    /// </summary>
    internal static unsafe string GetStringHandle(StringHandle* stringHandle)
    {
        IntPtr handlePtr = (IntPtr)(*(int*)stringHandle);
        GCHandle handle = (GCHandle)handlePtr;
        return (string)handle.Target;
    }

    [DebuggerStepThrough]
    internal static unsafe ValueType GetLockObjectHandle()
    {
        if (lockHandle != null) {
            IntPtr handlePtr = (IntPtr)lockHandle;
            return (ValueType)GCHandle.FromIntPtr(handlePtr);
        }
        return null;
    }

    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsLockCreated()
    {
        return GetLockObject() != null;
    }

    [DebuggerStepThrough]
    internal static unsafe void AddLockReference()
    {
        if (!IsLockCreated()) {
            object lockObject = new object();
            lockHandle = null;
            SetLockObject(lockObject);
            lockRefCount = 0;
        }
        lockRefCount++;
    }

    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool EnterLock()
    {
        bool entered = false;
        if (IsLockCreated()) {
            Monitor.Enter(GetLockObject());
            entered = true;
        }
        return entered;
    }

    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ExitLock()
    {
        bool exited = false;
        if (IsLockCreated()) {
            Monitor.Exit(GetLockObject());
            exited = true;
        }
        return exited;
    }

    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool InitializeLock()
    {
        AddLockReference();
        return IsLockCreated();
    }

    [DebuggerStepThrough]
    internal static void ReleaseLockReference()
    {
        lockRefCount--;
        if (lockRefCount == 0) {
            FreeLockObject();
        }
    }

    /// <summary>
    /// The table holds 32 function pointers, which is why the size is 32. The table
    /// pointer is stored encoded, so it must be decoded before use. Begin and end start out equal,
    /// which means the list is empty.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_m()
    {
        int result = 0;
        if (InitializeLock()) {
            IntPtr table = Marshal.AllocHGlobal(32 * sizeof(void*));
            __onexitbegin_m = (delegate*<void>*)_encode_pointer(table.ToPointer());
            __onexitend_m = __onexitbegin_m;
            __exit_list_size_m = 32u;
            result = 1;
        }
        return result;
    }

    /// <summary>
    /// Same layout as the process-wide table: 32 pointer slots. Unlike that table, this one
    /// returns 1 even when the lock could not be set up.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_app_domain()
    {
        if (InitializeLock()) {
            IntPtr table = Marshal.AllocHGlobal(32 * sizeof(void*));
            __onexitbegin_app_domain = (delegate*<void>*)_encode_pointer(table.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32u;
        }
        return 1;
    }

    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        return typeof(b.ThisModule).Module.ModuleHandle;
    }

    [DebuggerStepThrough]
    internal static unsafe delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
    {
        IntPtr functionPointer;
        RuntimeMethodHandle methodHandle;
        ModuleHandle moduleHandle = GetThisModuleHandle();
        methodHandle = moduleHandle.ResolveMethodHandle((int)methodToken);
        functionPointer = methodHandle.GetFunctionPointer();
        return (delegate*<void*>)((void*)functionPointer);
    }

    /// <summary>
    /// Set by RunStartupSteps after the per-process and native initializers have run, and cleared
    /// by DomainExitCallback; NeedsInitialization reads both.
    /// </summary>
    [FixedAddressValueType]
    internal static bool perProcessInitialized;
    [FixedAddressValueType]
    internal static bool nativeInitialized;
    /// <summary>
    /// True only when this module itself ran native start-up, and that is the condition under which
    /// DomainExitCallback calls _cexit.
    /// </summary>
    [FixedAddressValueType]
    internal static bool performedNativeStartup;
    /// <summary>
    /// Counts Initialize calls that took a reference not yet given back; the decrement that reaches
    /// 0 runs the process-wide teardown.
    /// </summary>
    [FixedAddressValueType]
    internal static int moduleRefCount;
    /// <summary>
    /// Process-wide exit table, encoded like the app-domain one: set up by _initatexit_m, grown by
    /// _atexit_m, and run and freed by _exit_callback.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void* __onexitbegin_m;
    [FixedAddressValueType]
    internal static unsafe void* __onexitend_m;
    [FixedAddressValueType]
    internal static uint __exit_list_size_m;
    /// <summary>
    /// uint.MaxValue means no reason has been recorded, and IsLoaderLockFree treats that as free.
    /// </summary>
    internal static uint __native_dllmain_reason = uint.MaxValue;
    internal static uint __native_vcclrit_reason = uint.MaxValue;
    /// <summary>
    /// Starts at its first member, uninitialized; RunStartupSteps moves it through initializing to
    /// initialized around the native initializers.
    /// </summary>
    internal static __enative_startup_state __native_startup_state;
    /// <summary>
    /// Created by InitializeApp and destroyed from the process-wide exit table.
    /// </summary>
    internal static unsafe CMidiSheetWrapperApp* theApp;
    internal static unsafe PostDllMain* postDllMain;
    internal unsafe delegate int InitInstanceCallback(CMidiSheetWrapperApp* app);
    // Kept alive here: MFC calls InitInstance through the native pointer made from it.
    internal static readonly unsafe InitInstanceCallback initInstance = InitInstance;
    // The module's variable initializers, as the compiler's table holds them: metadata tokens.
    internal static readonly int[] variableInitializerTokens = Array.ConvertAll(new Action[] {
        ResetDomainInitialized, ResetExitCallbackStarted, ResetIsDefaultDomain, ResetPerProcessState,
        ResetNativeState, ResetPerAppDomainState, ResetVtablesState }, initializer => initializer.Method.MetadataToken);
    /// <summary>
    /// Empty, so HasPerProcessInitializers is false and the per-process step runs nothing.
    /// </summary>
    internal static readonly unsafe void*[] perProcessInitializers = { };
    /// <summary>
    /// Run in this order during native start-up, and each registers its teardown in the
    /// process-wide table, so the three teardowns run in the reverse order.
    /// </summary>
    internal static readonly unsafe void*[] nativeInitializers = { (delegate*<void>)&InitializeRawDllMain, (delegate*<void>)&InitializeApp, (delegate*<void>)&InitializePostDllMain };

    /// <summary>
    /// What the module constructor of a mixed-mode DLL does when the module is loaded.
    /// </summary>
    [ModuleInitializer]
    internal static unsafe void InitializeModule()
    {
        // The struct lives on this stack frame, and its handle is freed in the finally whether
        // Initialize returns or throws.
        b.LanguageSupport languageSupport;
        ConstructLanguageSupport(&languageSupport);
        try {
            Initialize(&languageSupport);
        } finally {
            DestroyLanguageSupport(&languageSupport);
        }
    }

    /// <summary>
    /// The start-up steps in order. Each stores its failure text first, so that a failure names its step.
    /// </summary>
    internal static unsafe void RunStartupSteps(b.LanguageSupport* languageSupport)
    {
        SetStringHandle((StringHandle*)languageSupport, "The C++ module failed to load during vtable initialization.\n");
        // Runs the seven Reset* methods through their tokens before anything reads the state
        // fields.
        foreach (int token in variableInitializerTokens) {
            ((delegate*<void>)ResolveMethodPointer((delegate*<void*>)token))();
        }
        // The default domain is set up only while start-up work is still pending.
        if (NeedsInitialization()) {
            InitializeDefaultAppDomain(languageSupport);
        }
        SetStringHandle((StringHandle*)languageSupport, "The C++ module failed to load during native initialization.\n");
        // nativeState reaches Completed even when the loader-lock check skips native start-up, and
        // nativeInitialized and performedNativeStartup then stay false.
        nativeState = b.Progress.State.Started;
        if (IsLoaderLockFree()) {
            __native_startup_state = __enative_startup_state.__native_startup_state_initializing;
            // The process-wide exit table has to exist before the native initializers run, since
            // each of them registers its teardown there through _atexit_m.
            _initatexit_m();
            RunInitializers(nativeInitializers);
            __native_startup_state = __enative_startup_state.__native_startup_state_initialized;
            nativeInitialized = true;
            performedNativeStartup = true;
        }
        nativeState = b.Progress.State.Completed;
        SetStringHandle((StringHandle*)languageSupport, "The C++ module failed to load during process initialization.\n");
        perProcessState = b.Progress.State.Started;
        RunInitializers(perProcessInitializers);
        perProcessInitialized = true;
        perProcessState = b.Progress.State.Completed;
        SetStringHandle((StringHandle*)languageSupport, "The C++ module failed to load during appdomain initialization.\n");
        perAppDomainState = b.Progress.State.Started;
        // domainInitialized is set right after the app-domain table exists, because DomainUnload
        // runs the table only when that flag is set.
        _initatexit_app_domain();
        domainInitialized = 1;
        perAppDomainState = b.Progress.State.Completed;
        InitializeUninitializer(languageSupport);
    }

    /// <summary>
    /// Calls each entry in array order as a parameterless function pointer; an empty array does
    /// nothing, and a throw leaves the remaining entries uncalled.
    /// </summary>
    internal static unsafe void RunInitializers(void*[] initializers)
    {
        foreach (void* initializer in initializers) {
            ((delegate*<void>)initializer)();
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasPerProcessInitializers()
    {
        return perProcessInitializers.Length != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasNativeInitializers()
    {
        return nativeInitializers.Length != 0;
    }

    /// <summary>
    /// Initializes the default domain by running KeepAliveCallback there; this process has only the
    /// one domain for that.
    /// </summary>
    internal static unsafe void InitializeDefaultDomain()
    {
        KeepAliveCallback(null);
    }

    /// <summary>
    /// Runs the process-wide teardown; DomainUnload and Cleanup call it only when the last module
    /// reference is given back.
    /// </summary>
    internal static unsafe void UninitializeDefaultDomain()
    {
        DomainExitCallback(null);
    }

    /// <summary>
    /// Constructs the application object and points its virtual InitInstance, which MFC calls on
    /// attach, at InitInstance.
    /// </summary>
    internal static unsafe void InitializeApp()
    {
        theApp = (CMidiSheetWrapperApp*)@new((uint)sizeof(CMidiSheetWrapperApp));
        ConstructWinApp((CWinApp*)theApp, null);
        theApp->baseApp.initInstance = (void*)Marshal.GetFunctionPointerForDelegate(initInstance);
        _atexit_m(&UninitializeApp);
    }

    internal static unsafe void UninitializeApp()
    {
        DestroyApp(theApp);
    }

    internal static unsafe void InitializePostDllMain()
    {
        // Constructing the struct already sends attach when the module is a DLL, and the
        // registered teardown sends the matching detach.
        postDllMain = ConstructPostDllMain((PostDllMain*)@new((uint)sizeof(PostDllMain)));
        _atexit_m(&UninitializePostDllMain);
    }

    internal static unsafe void UninitializePostDllMain()
    {
        DestroyPostDllMain(postDllMain);
    }

    [DebuggerStepThrough]
    internal static object GetLockObject()
    {
        ValueType handle = GetLockObjectHandle();
        return handle == null ? null : ((GCHandle)handle).Target;
    }

    [DebuggerStepThrough]
    internal static unsafe void SetLockObject(object lockObject)
    {
        lockHandle = GCHandle.ToIntPtr(GCHandle.Alloc(lockObject)).ToPointer();
    }

    [DebuggerStepThrough]
    internal static unsafe void FreeLockObject()
    {
        ValueType handle = GetLockObjectHandle();
        if (handle != null) {
            ((GCHandle)handle).Free();
            lockHandle = null;
        }
    }

    /// <summary>
    /// Appends an encoded entry to the process-wide exit table under the lock, doubling the table
    /// when its slots are full. Returns 1 on success.
    /// </summary>
    internal static unsafe int _atexit_m(delegate*<void> function)
    {
        int result = 0;
        if (EnterLock()) {
            try {
                void** begin = (void**)_decode_pointer(__onexitbegin_m);
                void** end = (void**)_decode_pointer(__onexitend_m);
                // The table is full when its entry count reaches the capacity. Example: with 32
                // slots and 32 entries, the block is reallocated to 64 slots, end moves to slot 32
                // of the new block and the capacity becomes 64. The begin pointer is re-encoded
                // because the block may have moved.
                if (__exit_list_size_m <= (uint)(end - begin)) {
                    begin = (void**)Marshal.ReAllocHGlobal((IntPtr)begin, (IntPtr)(2 * __exit_list_size_m * sizeof(void*))).ToPointer();
                    end = begin + __exit_list_size_m;
                    __exit_list_size_m *= 2;
                    __onexitbegin_m = _encode_pointer(begin);
                }
                *end++ = _encode_pointer(function);
                __onexitend_m = _encode_pointer(end);
                result = 1;
            } finally {
                ExitLock();
            }
        }
        return result;
    }

    internal static unsafe void _exit_callback()
    {
        RunExitTable(ref __onexitbegin_m, ref __onexitend_m);
    }

    internal static unsafe void _app_exit_callback()
    {
        RunExitTable(ref __onexitbegin_app_domain, ref __onexitend_app_domain);
    }

    /// <summary>
    /// Runs a table's entries newest first, each once, then frees the table and gives back the lock
    /// reference that its _initatexit_* took.
    /// </summary>
    internal static unsafe void RunExitTable(ref void* encodedBegin, ref void* encodedEnd)
    {
        void** begin = (void**)_decode_pointer(encodedBegin);
        void** end = (void**)_decode_pointer(encodedEnd);
        // A null decoded begin means there is no table, so nothing is run or freed and no lock
        // reference is given back.
        if (begin == null) {
            return;
        }
        // end starts one past the last entry, so the pre-decrement reaches the newest entry first;
        // with entries A, B and C in slots 0 to 2, the loop runs C, then B, then A.
        while (--end >= begin) {
            void* entry = *end;
            if (entry != _encoded_null()) {
                *end = _encoded_null();
                ((delegate*<void>)_decode_pointer(entry))();
            }
        }
        // After the loop the block is freed and both ends are reset to the encoded null; the lock
        // reference taken by the matching _initatexit_* is given back last.
        Marshal.FreeHGlobal((IntPtr)begin);
        encodedBegin = _encoded_null();
        encodedEnd = _encoded_null();
        ReleaseLockReference();
    }
}

/// <summary>
/// Native start-up progress: RunStartupSteps sets initializing and then initialized,
/// DomainExitCallback returns it to uninitialized, and NeedsInitialization checks for
/// uninitialized.
/// </summary>
internal enum __enative_startup_state
{
    __native_startup_state_uninitialized,
    __native_startup_state_initializing,
    __native_startup_state_initialized,
}

/// <summary>
/// The interface that the native caller holds. Its virtual table pointer fills the 4 bytes at 0 of
/// the 32-bit layout that the code's byte offsets read.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct I_MidiSheetWrapper { }

/// <summary>
/// The implementation of I_MidiSheetWrapper: a 32-bit GCHandle slot for the sheet at byte 4 and two
/// ints at 8 and 12.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct C_MidiSheetWrapper { }

/// <summary>
/// Four ints, 16 bytes, matching the per-entry stride that GetMusicSymbolData writes, so callers
/// can read the array as these structs.
/// </summary>
internal struct S_MusicSymbol
{
    internal int i32StartTime;
    internal int i32EndTime;
    internal int i32XPos;
    internal int i32MinWidth;
}

/// <summary>
/// A 32-bit GCHandle slot holding a string.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct StringHandle { }

/// <summary>
/// A 32-bit GCHandle slot holding a sheet.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct SheetHandle { }

/// <summary>
/// The part of MFC's application object that the host reads: the virtual InitInstance that attach
/// calls, and how often the base InitInstance ran.
/// </summary>
internal unsafe struct CWinApp
{
    internal void* initInstance;
    internal int initInstanceCalls;
}

/// <summary>
/// baseApp is the first field, so a CMidiSheetWrapperApp pointer can be cast to a CWinApp pointer,
/// as InitializeApp, InitInstance and DestroyApp do.
/// </summary>
internal struct CMidiSheetWrapperApp
{
    internal CWinApp baseApp;
}

/// <summary>
/// An int at 0 that says whether the module is a DLL, the instance handle at 4.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct PostDllMain { }

/// <summary>
/// Used only through a pointer in ConstructPostRawDllMain, which leaves its contents untouched.
/// </summary>
internal struct PostRawDllMain { }

/// <summary>
/// HINSTANCE__ and the empty types after it are used only as pointer targets here; nothing reads
/// their contents.
/// </summary>
internal struct HINSTANCE__ { }

internal struct _EXCEPTION_POINTERS { }

internal struct CObject { }

internal struct CDumpContext { }

internal struct CArchive { }

namespace ATL
{
    /// <summary>
    /// Empty types that the winhost string imports take by pointer; their contents are never read
    /// here.
    /// </summary>
    internal struct CStringT { }

    internal struct CSimpleStringT { }

    internal struct IAtlStringMgr { }
}

namespace b
{
    internal class Progress
    {
        /// <summary>
        /// NotStarted is the default value, and that is what the Reset* methods restore.
        /// </summary>
        internal enum State
        {
            NotStarted,
            Started,
            Completed,
        }
    }

    /// <summary>
    /// Holds the handle slot of the start-up's error message at offset 0.
    /// </summary>
    internal struct LanguageSupport
    {
        /// <summary>
        /// Sits at offset 0, so a LanguageSupport pointer is cast directly to a StringHandle
        /// pointer when the text is set, read or freed.
        /// </summary>
        internal StringHandle errorMessage;
    }

    /// <summary>
    /// Only its Module is used, to resolve the start-up method tokens.
    /// </summary>
    internal class ThisModule { }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// The C# compiler recognizes this attribute by its full name, and a method marked with it runs
    /// when the module is initialized, before other code in the module; that is how
    /// InitializeModule starts the load.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

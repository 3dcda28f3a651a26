/*
 * Provides start-up and unload support for a native C++ module under the .NET runtime, plus point
 * and box helpers that work on 16-bit coordinates. The static constructor runs loadModule, which
 * increments userCount and runs initializeModule. On failure, loadModule undoes that count and
 * throws with the message of the step that was running; the message lives in a GCHandle whose
 * value sits in the first 4 bytes of a LanguageSupport. domainUnload and cleanupFailedLoad share
 * userCount, so only the caller that brings it to zero tears down the default domain. The
 * remaining helpers read raw structs at fixed byte offsets, with pointers stored as 4-byte values,
 * to allocate points, measure distances and spreads, partition index arrays and collect
 * statistics.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

internal partial class Module1
{
    /// <summary>
    /// domainUnload sets this to 1 with an atomic exchange, so only one caller runs the shutdown
    /// body; resetUnloading puts it back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int unloading;
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State bk;
    [FixedAddressValueType]
    internal static bool bm;
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State bp;
    /// <summary>
    /// domainUnload does nothing while this is 0; resetStarted sets it to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int started;
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State bv;
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State bz;
    /// <summary>
    /// _initatexit_app_domain sets this to 32, a count of slots, when it allocates the list block.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;
    /// <summary>
    /// An ObjectSlot keeps a GCHandle value in its first 4 bytes, with 0 meaning empty;
    /// ObjectSlot_handle reads such a slot.
    /// </summary>
    [FixedAddressValueType]
    internal static CrtImplementationDetails.ObjectSlot exitListHandle;
    /// <summary>
    /// _initatexit_app_domain points this and the end pointer at the same fresh block, so the list
    /// starts empty.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe IntPtr* __onexitbegin_app_domain;
    [FixedAddressValueType]
    internal static unsafe IntPtr* __onexitend_app_domain;
    /// <summary>
    /// ANNkd_leaf_getStats compares a leaf's address with this pointer and, on a match, sets the
    /// counter at offset 16 of the stats to 1.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe Module1.ANNkd_leaf* KD_TRIVIAL;
    /// <summary>
    /// Set by annMaxPtsVisit.
    /// </summary>
    [FixedAddressValueType]
    internal static int ANNmaxPtsVisited;

    /// <summary>
    /// The module's start: a LanguageSupport on the stack records each step's message while loadModule
    /// runs the start-up, and its handle is freed whether or not loadModule succeeds.
    /// </summary>
    static unsafe Module1()
    {
        CrtImplementationDetails.LanguageSupport languageSupport;
        // Allocates the GCHandle that holds the step message; loadModule writes its messages into
        // it, so this must run first.
        Module1.LanguageSupport_init(&languageSupport);
        try
        {
            Module1.loadModule(&languageSupport);
        }
        finally
        {
            // Runs even when loadModule throws, so the handle is always freed once start-up ends.
            Module1.LanguageSupport_destroy(&languageSupport);
        }
    }

    /// <summary>
    /// Extern declarations marked MethodImplOptions.Unmanaged have native bodies; PreserveSig keeps
    /// the signature exactly as declared, and SuppressUnmanagedCodeSecurity skips the runtime's
    /// security stack walk on each call.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint _mainCRTStartup();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* _getFiberPtrId();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void _amsg_exit(int code);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void __security_init_cookie();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void Sleep(uint milliseconds);

    /// <summary>
    /// loadModule calls this with the message read from the LanguageSupport handle and the caught
    /// exception, or null when the catch has no exception object.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static partial void throwModuleLoadException(string message, Exception innerException);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void throwModuleLoadException(string message);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void ow();

    /// <summary>
    /// cleanupFailedLoad passes the original load exception first and the exception from its own
    /// cleanup second, which is null for a catch with no exception object.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static partial void throwNestedModuleLoadException(Exception innerException, Exception exception);

    /// <summary>
    /// registerForUnload passes a handler wrapping domainUnload.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static partial void registerUnloadHandler(EventHandler handler);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void _cexit();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void terminate();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* pointers);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void pb(std.ab* target);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void delete(void* pointer);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int _purecall();

    [SuppressUnmanagedCodeSecurity]
    public static unsafe partial void free(void* pointer);

    /// <summary>
    /// The size is a uint byte count; the allocation helpers below pass -1 when their byte count
    /// cannot be formed, and the cast makes that uint.MaxValue.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static unsafe partial void* malloc(uint size);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.exception* pe(std.exception* target, std.exception* source);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void pf(std.exception* target);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* pg(std.exception* target);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* @new(uint size);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint ph(sbyte* text);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool pj(int* first, int* second);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool pk(std.ios_base* stream);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int pl(std.ios_base* stream);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int pm(std.ios_base* stream);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int pm(std.ios_base* stream, int value);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void pn(std.ae* stream, int state, [MarshalAs(UnmanagedType.U1)] bool reraise);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.ad* po(std.ae* stream);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.af* pp(std.af* stream, short value);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.af* pp(std.af* stream, int value);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.af* pq(std.af* stream);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int pr(std.ad* buffer, sbyte character);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ps(std.ad* buffer);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte pu(std.ae* stream);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void pv(std.ad* buffer);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.af* pw(std.ae* stream);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void px(std.af* stream);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int py(std.ad* buffer, sbyte* text, int count);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int __CxxQueryExceptionSize();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int __CxxDetectRethrow(void* exception);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void __CxxUnregisterExceptionObject(void* storage, int rethrow);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int __CxxExceptionFilter(void* exception, void* type, int flags, void* copy);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int __CxxRegisterExceptionObject(void* exception, void* storage);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool pz();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int qa(std.ios_base* stream, int value);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.ac* qb(std.ac* stream, short* value);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.ac* qb(std.ac* stream, int* value);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.ac* qc(std.ac* stream, sbyte* text, int count);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void exit(int code);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.ac* qd(std.ac* stream, sbyte* text);

    /// <summary>
    /// Returns true when __native_dllmain_reason was never set, or when __native_vcclrit_reason was
    /// set; otherwise it returns true only for a dllmain reason other than 0 or 1.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool ka()
    {
        int dllMainStarted;
        // uint.MaxValue is treated as not set; in that case the method returns true without
        // looking at the vcclrit reason.
        if (Module1.__native_dllmain_reason == uint.MaxValue)
        {
            dllMainStarted = 0;
        }
        else
        {
            dllMainStarted = 1;
        }
        if (dllMainStarted == 0)
        {
            return true;
        }
        int vcclritStarted;
        if (Module1.__native_vcclrit_reason == uint.MaxValue)
        {
            vcclritStarted = 0;
        }
        else
        {
            vcclritStarted = 1;
        }
        if (vcclritStarted != 0)
        {
            return true;
        }
        int otherReason;
        // Reached only when the dllmain reason is set and the vcclrit reason is not. Example:
        // reason 2 gives true, while reason 0 or 1 gives false.
        if ((Module1.__native_dllmain_reason != 1u) && (Module1.__native_dllmain_reason != 0U))
        {
            otherReason = 1;
        }
        else
        {
            otherReason = 0;
        }
        return (otherReason != 0);
    }

    /// <summary>
    /// Ignores cookie and always returns 0.
    /// </summary>
    internal unsafe static int initializeDefaultDomainCallback(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    /// <summary>
    /// True when kc() holds and cb is false, or when kd() holds, ce is false and the native
    /// start-up state is still __uninitialized.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ke()
    {
        int result;
        // && binds tighter than ||, so the start-up state test belongs only to the second branch,
        // and kd() is not called when the first branch is already true.
        if (kc() && !Module1.cb || kd() && !Module1.ce && Module1.__native_startup_state == __enative_startup_state.__uninitialized)
        {
            result = 1;
        }
        else
        {
            result = 0;
        }
        return (result != 0);
    }

    internal static void resetStarted()
    {
        Module1.started = 0;
    }

    /// <summary>
    /// Once this runs, the exchange in domainUnload can succeed again.
    /// </summary>
    internal static void resetUnloading()
    {
        Module1.unloading = 0;
    }

    internal static void ki()
    {
        Module1.bm = false;
    }

    internal static void kj()
    {
        Module1.bv = CrtImplementationDetails.Progress.State.NotStarted;
    }

    internal static void kk()
    {
        Module1.bp = CrtImplementationDetails.Progress.State.NotStarted;
    }

    internal static void kl()
    {
        Module1.bz = CrtImplementationDetails.Progress.State.NotStarted;
    }

    internal static void km()
    {
        Module1.bk = CrtImplementationDetails.Progress.State.NotStarted;
    }

    /// <summary>
    /// Records the message before initializeDefaultDomain runs so a failure in initializeDefaultDomain is reported as the default-domain
    /// step.
    /// </summary>
    internal unsafe static void initializeDefaultAppDomain(CrtImplementationDetails.LanguageSupport* c)
    {
        // The cast uses the LanguageSupport's first 4 bytes as a HandleSlot; they hold the handle
        // that HandleSlot_init stored.
        Module1.HandleSlot_set((Module1.HandleSlot*)c, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        Module1.initializeDefaultDomain();
    }

    /// <summary>
    /// Records the message before registering domainUnload for unload, so a failed registration reports this
    /// step.
    /// </summary>
    [DebuggerStepThrough]
    internal unsafe static void registerForUnload(CrtImplementationDetails.LanguageSupport* c)
    {
        Module1.HandleSlot_set((Module1.HandleSlot*)c, "The C++ module failed to load during registration for the unload events.\n");
        Module1.registerUnloadHandler(new EventHandler(Module1.domainUnload));
    }

    /// <summary>
    /// cleanupFailedLoad calls this on each failed load whose user count was taken.
    /// </summary>
    internal static void uninitializeAppDomain()
    {
        Module1._app_exit_callback();
    }

    /// <summary>
    /// Runs _exit_callback and clears cb; if ci is set, it also runs _cexit, returns the native
    /// start-up state to __uninitialized and clears ci; finally it clears ce and returns 0.
    /// </summary>
    internal unsafe static int uninitializeDefaultDomainCallback(void* cookie)
    {
        Module1._exit_callback();
        Module1.cb = false;
        // _cexit runs before the state is set back, and ci is cleared afterward, so a second call
        // skips both steps.
        if (Module1.ci)
        {
            Module1._cexit();
            Module1.__native_startup_state = __enative_startup_state.__uninitialized;
            Module1.ci = false;
        }
        Module1.ce = false;
        return 0;
    }

    /// <summary>
    /// Registered by registerForUnload. PrePrepareMethod asks the runtime to prepare the method in
    /// advance, as it does for constrained execution regions, so it can run while the domain
    /// unloads.
    /// </summary>
    [PrePrepareMethod]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static void domainUnload(object source, EventArgs arguments)
    {
        // Exchange on unloading lets only the first caller run the shutdown body until resetUnloading resets it. started
        // must be nonzero for anything to run.
        if (Module1.started != 0 && System.Threading.Interlocked.Exchange(ref Module1.unloading, 1) == 0)
        {
            // The decrement happens before the callback, so only the caller that brought userCount to
            // zero runs uninitializeDefaultDomain.
            bool lastUser = System.Threading.Interlocked.Decrement(ref Module1.userCount) == 0;
            // The per-domain exit callback runs whether or not this caller was the last user, and
            // it runs before the default-domain teardown.
            Module1._app_exit_callback();
            if (lastUser)
            {
                Module1.uninitializeDefaultDomain();
            }
        }
    }

    /// <summary>
    /// Undoes the user count taken in loadModule after a load failure. Any exception from this cleanup is
    /// passed to throwNestedModuleLoadException together with the original one.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), DebuggerStepThrough]
    internal unsafe static void cleanupFailedLoad(CrtImplementationDetails.LanguageSupport* c, Exception innerException)
    {
        try
        {
            // Follows the same order as domainUnload. Example: if this load raised userCount from
            // 0 to 1, the decrement returns 0 and the default domain is torn down too; if it
            // raised the count from 1 to 2, only the per-domain callback runs.
            bool lastUser = System.Threading.Interlocked.Decrement(ref Module1.userCount) == 0;
            Module1.uninitializeAppDomain();
            if (lastUser)
            {
                Module1.uninitializeDefaultDomain();
            }
        }
        catch (Exception e)
        {
            Module1.throwNestedModuleLoadException(innerException, e);
        }
        catch
        {
            Module1.throwNestedModuleLoadException(innerException, null);
        }
    }

    /// <summary>
    /// Records a generic message, takes a user count and runs initializeModule. On any failure it
    /// undoes the count, but only if the count was taken, then throws a module-load exception
    /// carrying the last recorded message.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), DebuggerStepThrough]
    internal unsafe static void loadModule(CrtImplementationDetails.LanguageSupport* c)
    {
        bool incremented = false;
        // Marks the following try as a constrained execution region.
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            Module1.HandleSlot_set((Module1.HandleSlot*)c, "The C++ module failed to load.\n");
            // The increment sits in the finally of an empty try because code in such a finally is
            // not interrupted by a thread abort, so userCount and incremented always change
            // together.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                System.Threading.Interlocked.Increment(ref Module1.userCount);
                incremented = true;
            }
            // Any HandleSlot_set made while initializeModule runs replaces the message, so the
            // catch reports the last step that was recorded.
            Module1.initializeModule(c);
        }
        catch (Exception e)
        {
            // incremented is false only if the failure came before the increment, for example in
            // HandleSlot_set; then there is no count to undo.
            if (incremented)
            {
                Module1.cleanupFailedLoad(c, e);
            }
            Module1.throwModuleLoadException(Module1.HandleSlot_get((Module1.HandleSlot*)c), e);
        }
        catch
        {
            if (incremented)
            {
                Module1.cleanupFailedLoad(c, null);
            }
            Module1.throwModuleLoadException(Module1.HandleSlot_get((Module1.HandleSlot*)c), null);
        }
    }

    /// <summary>
    /// A LanguageSupport is used only through its first 4 bytes as a HandleSlot; init and destroy
    /// forward to the slot and return or ignore c.
    /// </summary>
    internal unsafe static CrtImplementationDetails.LanguageSupport* LanguageSupport_init(CrtImplementationDetails.LanguageSupport* c)
    {
        Module1.HandleSlot_init((Module1.HandleSlot*)c);
        return c;
    }

    internal unsafe static void LanguageSupport_destroy(CrtImplementationDetails.LanguageSupport* c)
    {
        Module1.HandleSlot_destroy((Module1.HandleSlot*)c);
    }

    /// <summary>
    /// Allocates an empty GCHandle and stores its value in the first 4 bytes of c. HandleSlot_destroy must later
    /// free it.
    /// </summary>
    [DebuggerStepThrough]
    internal unsafe static Module1.HandleSlot* HandleSlot_init(Module1.HandleSlot* c)
    {
        // GCHandle.Alloc(null) makes a Normal handle with no target; HandleSlot_set fills in the
        // target later.
        IntPtr handlePtr = (IntPtr)GCHandle.Alloc(null);
        *(int*)c = (int)handlePtr.ToPointer();
        return c;
    }

    /// <summary>
    /// Rebuilds the GCHandle from the stored 4-byte value, frees it and zeroes the slot.
    /// </summary>
    [DebuggerStepThrough]
    internal unsafe static void HandleSlot_destroy(Module1.HandleSlot* c)
    {
        IntPtr handlePtr = new IntPtr(*(int*)c);
        GCHandle handle = (GCHandle)handlePtr;
        handle.Free();
        *(int*)c = 0;
    }

    /// <summary>
    /// Replaces the handle's target, so only the latest message is kept; it returns c so calls can
    /// be chained.
    /// </summary>
    [DebuggerStepThrough]
    internal unsafe static Module1.HandleSlot* HandleSlot_set(Module1.HandleSlot* c, string t)
    {
        IntPtr handlePtr = new IntPtr(*(int*)c);
        GCHandle handle = (GCHandle)handlePtr;
        handle.Target = t;
        return c;
    }

    /// <summary>
    /// Returns the current target cast to string, which is null if no message was ever set.
    /// </summary>
    internal unsafe static string HandleSlot_get(Module1.HandleSlot* c)
    {
        IntPtr handlePtr = new IntPtr(*(int*)c);
        GCHandle handle = (GCHandle)handlePtr;
        return (string)handle.Target;
    }

    internal unsafe static void registerFreeExitListHandle()
    {
        Module1._atexit_m_appdomain(&Module1.freeExitListHandle);
    }

    /// <summary>
    /// Runs allocExitListHandle at most once, when hasExitListHandle reports false, and then reports hasExitListHandle again.
    /// </summary>
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ensureExitListHandle()
    {
        if (!Module1.hasExitListHandle())
        {
            Module1.allocExitListHandle();
        }
        return Module1.hasExitListHandle();
    }

    /// <summary>
    /// 32 pointer-sized slots hold the function pointers. Begin equal to end marks an empty list.
    /// Returns 0 when ensureExitListHandle fails, and nothing is allocated then.
    /// </summary>
    [DebuggerStepThrough]
    internal unsafe static int _initatexit_m()
    {
        int result = 0;
        if (Module1.ensureExitListHandle())
        {
            // 32 * IntPtr.Size bytes: 128 with 4-byte pointers and 256 with 8-byte pointers.
            IntPtr block = Marshal.AllocHGlobal(32 * IntPtr.Size);
            Module1.__onexitbegin_m = (IntPtr*)block.ToPointer();
            Module1.__onexitend_m = Module1.__onexitbegin_m;
            // The size is counted in slots, not in bytes.
            Module1.__exit_list_size_m = 32u;
            result = 1;
        }
        return result;
    }

    /// <summary>
    /// Performs the same set-up as _initatexit_m for the per-domain list, but returns 1 whether or
    /// not ensureExitListHandle succeeds; when it fails, nothing is allocated.
    /// </summary>
    [DebuggerStepThrough]
    internal unsafe static int _initatexit_app_domain()
    {
        if (Module1.ensureExitListHandle())
        {
            IntPtr block = Marshal.AllocHGlobal(32 * IntPtr.Size);
            Module1.__onexitbegin_app_domain = (IntPtr*)block.ToPointer();
            Module1.__onexitend_app_domain = Module1.__onexitbegin_app_domain;
            Module1.__exit_list_size_app_domain = 32u;
        }
        return 1;
    }

    /// <summary>
    /// Reads the slot's first 4 bytes as a GCHandle value. A 0 gives null; any other value is
    /// returned as a boxed GCHandle.
    /// </summary>
    [DebuggerStepThrough]
    internal unsafe static ValueType ObjectSlot_handle(CrtImplementationDetails.ObjectSlot* c)
    {
        uint handleValue = (uint)(*(int*)c);
        if (handleValue != 0u)
        {
            IntPtr handlePtr = new IntPtr(handleValue);
            return GCHandle.FromIntPtr(handlePtr);
        }
        return null;
    }

    /// <summary>
    /// Returns the handle of the module that declares ThisModule; resolveMethodToken resolves
    /// tokens against this module.
    /// </summary>
    [DebuggerStepThrough]
    internal static ModuleHandle thisModuleHandle()
    {
        return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// The argument carries a method metadata token, not a callable address. It is cast to int,
    /// resolved in this module, and the method's native entry point is returned as a function
    /// pointer.
    /// </summary>
    [DebuggerStepThrough]
    internal unsafe static delegate*<void*> resolveMethodToken(delegate*<void*> methodToken)
    {
        ModuleHandle moduleHandle = Module1.thisModuleHandle();
        // ResolveMethodHandle throws when the value is not a valid method token of this module.
        RuntimeMethodHandle methodHandle = moduleHandle.ResolveMethodHandle((int)methodToken);
        IntPtr functionPointer = methodHandle.GetFunctionPointer();
        return (delegate*<void*>)functionPointer.ToPointer();
    }

    /// <summary>
    /// The minimum starts at double.MaxValue and the maximum at -double.MaxValue, so the first
    /// sample added replaces both.
    /// </summary>
    internal unsafe static void ANNsampStat_reset(Module1.ANNsampStat* c)
    {
        *(int*)c = 0;
        *(double*)((long)c + (long)8) = 0.0;
        *(double*)((long)c + (long)16) = 0.0;
        *(double*)((long)c + (long)24) = double.MaxValue;
        *(double*)((long)c + (long)32) = -double.MaxValue;
    }

    /// <summary>
    /// Same reset as ANNsampStat_reset, returning the object for chaining.
    /// </summary>
    internal unsafe static Module1.ANNsampStat* ANNsampStat_init(Module1.ANNsampStat* c)
    {
        *(int*)c = 0;
        *(double*)((long)c + (long)8) = 0.0;
        *(double*)((long)c + (long)16) = 0.0;
        *(double*)((long)c + (long)24) = double.MaxValue;
        *(double*)((long)c + (long)32) = -double.MaxValue;
        return c;
    }

    /// <summary>
    /// Keeps count, sum, sum of squares, minimum and maximum in one pass, without storing the
    /// samples. Example: adding 2 and then 4 after a reset gives count 2, sum 6, sum of squares 20,
    /// minimum 2 and maximum 4.
    /// </summary>
    internal unsafe static void ANNsampStat_add(Module1.ANNsampStat* c, double x)
    {
        *(int*)c = *(int*)c + 1;
        *(double*)((long)c + (long)8) = *(double*)((long)c + (long)8) + x;
        *(double*)((long)c + (long)16) = x * x + *(double*)((long)c + (long)16);
        // The two tests are separate ifs, so the first sample after a reset sets both the minimum
        // and the maximum.
        if (x < *(double*)((long)c + (long)24))
        {
            *(double*)((long)c + (long)24) = x;
        }
        if (x > *(double*)((long)c + (long)32))
        {
            *(double*)((long)c + (long)32) = x;
        }
    }

    internal unsafe static int ANNsampStat_samples(Module1.ANNsampStat* c)
    {
        return *(int*)c;
    }

    /// <summary>
    /// Sum divided by count. Example: sum 6 over 2 samples gives 3; with no samples the result is
    /// 0/0, which is NaN.
    /// </summary>
    internal unsafe static double ANNsampStat_mean(Module1.ANNsampStat* c)
    {
        return *(double*)((long)c + (long)8) / (double)(*(int*)c);
    }

    /// <summary>
    /// Sample standard deviation from the running sums: sqrt((sumsq - sum*sum/n) / (n - 1)).
    /// Example: samples 2 and 4 give (20 - 36/2) / 1 = 2, and sqrt(2) is about 1.414; a single
    /// sample gives 0/0, which is NaN.
    /// </summary>
    internal unsafe static double ANNsampStat_stdDev(Module1.ANNsampStat* c)
    {
        int count = *(int*)c;
        double sum = *(double*)((long)c + (long)8);
        return Math.Sqrt((*(double*)((long)c + (long)16) - sum * sum / (double)count) / (double)(count - 1));
    }

    internal unsafe static double ANNsampStat_min(Module1.ANNsampStat* c)
    {
        return *(double*)((long)c + (long)24);
    }

    internal unsafe static double ANNsampStat_max(Module1.ANNsampStat* c)
    {
        return *(double*)((long)c + (long)32);
    }

    /// <summary>
    /// Frees only the storage whose address sits at offset 8; the ANNmin_k itself is not freed and
    /// that field is not cleared.
    /// </summary>
    internal unsafe static void ANNmin_k_destroy(Module1.ANNmin_k* c)
    {
        Module1.free((void*)*(int*)((long)c + (long)8));
    }

    /// <summary>
    /// Allocates two arrays of dd shorts, fills lo with l and hi with h, and stores their addresses
    /// at offsets 0 and 4. Example: dd 3, l -5 and h 5 give lo {-5,-5,-5} and hi {5,5,5}.
    /// </summary>
    internal unsafe static Module1.ANNorthRect* ANNorthRect_init(Module1.ANNorthRect* c, int dd, short l, short h)
    {
        int loBytes;
        // dd << 1 is the byte count at 2 bytes per short; a negative dd fails the unsigned test,
        // so -1 is passed, which becomes uint.MaxValue.
        if ((uint)dd <= int.MaxValue)
        {
            loBytes = dd << 1;
        }
        else
        {
            loBytes = -1;
        }
        short* lo = (short*)Module1.malloc((uint)loBytes);
        int i = 0;
        // With dd 0 no coordinate is written.
        if (0 < dd)
        {
            do
            {
                *(short*)(i * 2 + (long)lo) = l;
                i++;
            }
            while (i < dd);
        }
        *(int*)c = (int)lo;
        int hiBytes;
        if ((uint)dd <= int.MaxValue)
        {
            hiBytes = dd << 1;
        }
        else
        {
            hiBytes = -1;
        }
        short* hi = (short*)Module1.malloc((uint)hiBytes);
        int j = 0;
        if (0 < dd)
        {
            do
            {
                *(short*)(j * 2 + (long)hi) = h;
                j++;
            }
            while (j < dd);
        }
        *(int*)((long)c + (long)4) = (int)hi;
        return c;
    }

    /// <summary>
    /// Frees both corner arrays and zeroes both address slots.
    /// </summary>
    internal unsafe static void ANNorthRect_destroy(Module1.ANNorthRect* c)
    {
        Module1.free((void*)*(int*)c);
        *(int*)c = 0;
        Module1.free((void*)*(int*)((long)c + (long)4));
        *(int*)((long)c + (long)4) = 0;
    }

    /// <summary>
    /// Adds the counters at offsets 12 through 24 and the float at 32, and keeps the larger of the
    /// two values at 28; offsets 0 through 8 and 36 are left unchanged. Example: values 3 and 5 at
    /// offset 28 leave 5.
    /// </summary>
    internal unsafe static void ANNkdStats_merge(Module1.ANNkdStats* c, Module1.ANNkdStats* st)
    {
        *(int*)((long)c + (long)12) = *(int*)((long)c + (long)12) + *(int*)((long)st + (long)12);
        *(int*)((long)c + (long)16) = *(int*)((long)c + (long)16) + *(int*)((long)st + (long)16);
        *(int*)((long)c + (long)20) = *(int*)((long)c + (long)20) + *(int*)((long)st + (long)20);
        *(int*)((long)c + (long)24) = *(int*)((long)c + (long)24) + *(int*)((long)st + (long)24);
        int maxDepth;
        int ownDepth = *(int*)((long)c + (long)28);
        int otherDepth = *(int*)((long)st + (long)28);
        if (ownDepth > otherDepth)
        {
            maxDepth = ownDepth;
        }
        else
        {
            maxDepth = otherDepth;
        }
        *(int*)((long)c + (long)28) = maxDepth;
        *(float*)((long)c + (long)32) = *(float*)((long)st + (long)32) + *(float*)((long)c + (long)32);
    }

    /// <summary>
    /// Clears every stats field, then counts this leaf: 1 at offset 12, and 1 at offset 16 when the
    /// leaf is KD_TRIVIAL. The float at 32 receives the box's aspect ratio, capped at 1000.
    /// </summary>
    internal unsafe static void ANNkd_leaf_getStats(Module1.ANNkd_leaf* c, int dim, Module1.ANNkdStats* st, Module1.ANNorthRect* bnd_box)
    {
        *(int*)st = 0;
        *(int*)((long)st + (long)4) = 0;
        *(int*)((long)st + (long)8) = 0;
        *(int*)((long)st + (long)28) = 0;
        *(int*)((long)st + (long)24) = 0;
        *(int*)((long)st + (long)20) = 0;
        *(int*)((long)st + (long)16) = 0;
        *(float*)((long)st + (long)36) = 0f;
        *(float*)((long)st + (long)32) = 0f;
        *(int*)((long)st + (long)12) = 1;
        // The comparison is by address, so only the KD_TRIVIAL object itself matches.
        if (c == Module1.KD_TRIVIAL)
        {
            *(int*)((long)st + (long)16) = 1;
        }
        double ratio;
        double aspect = Module1.annAspectRatio(dim, bnd_box);
        // Example: an aspect of 4 stays 4, while 2500 or the infinity of a flat box becomes 1000;
        // a NaN also fails the test and becomes 1000.
        if (aspect < 1000.0)
        {
            ratio = aspect;
        }
        else
        {
            ratio = 1000.0;
        }
        *(float*)((long)st + (long)32) = (float)ratio + 0f;
    }

    /// <summary>
    /// Zeroes the int at 0, the short at 4 and the int at 8, then returns c.
    /// </summary>
    internal unsafe static Module1.ANNorthHalfSpace* ANNorthHalfSpace_init(Module1.ANNorthHalfSpace* c)
    {
        *(int*)c = 0;
        *(short*)((long)c + (long)4) = 0;
        *(int*)((long)c + (long)8) = 0;
        return c;
    }

    /// <summary>
    /// Returns the sum of squared coordinate differences, with no square root. Each difference and
    /// the running total are kept in double.
    /// </summary>
    internal unsafe static double annDist(int dim, short* p, short* q)
    {
        short* qCoord = q;
        double diff;
        double dist = 0.0;
        if (0 < dim)
        {
            // p is reached as q plus a fixed byte offset, so a single pointer walks both arrays.
            int offset = (int)((long)p - (long)q);
            uint remaining = (uint)dim;
            do
            {
                // Example: p {1,2} and q {4,6} give 9 + 16 = 25.
                diff = (double)*(short*)(offset + (long)qCoord) - (double)*qCoord;
                dist = diff * diff + dist;
                qCoord += 1;
                remaining -= 1u;
            }
            while (remaining > 0u);
        }
        return dist;
    }

    /// <summary>
    /// Allocates dim shorts and sets each one to c; the byte count follows the same rule as
    /// ANNorthRect_init.
    /// </summary>
    internal unsafe static short* annAllocPt(int dim, short c)
    {
        int bytes;
        if ((uint)dim <= int.MaxValue)
        {
            bytes = dim << 1;
        }
        else
        {
            bytes = -1;
        }
        short* point = (short*)Module1.malloc((uint)bytes);
        int i = 0;
        if (0 < dim)
        {
            do
            {
                *(short*)(i * 2 + (long)point) = c;
                i++;
            }
            while (i < dim);
        }
        return point;
    }

    /// <summary>
    /// Allocates n 4-byte row pointers and one block of n*dim shorts, then points row i at the
    /// block plus i*dim shorts, so all points share that one block.
    /// </summary>
    internal unsafe static short** annAllocPts(int n, int dim)
    {
        int pointerBytes;
        // A negative n, or one above this limit, passes -1, which the cast turns into
        // uint.MaxValue.
        if ((uint)n <= 1073741823u)
        {
            pointerBytes = n << 2;
        }
        else
        {
            pointerBytes = -1;
        }
        short** points = (short**)Module1.malloc((uint)pointerBytes);
        // n*dim is computed in int before the cast; the block gets 2 bytes per coordinate.
        uint coordCount = (uint)(n * dim);
        uint coordBytes;
        if (coordCount <= int.MaxValue)
        {
            coordBytes = coordCount << 1;
        }
        else
        {
            coordBytes = uint.MaxValue;
        }
        short* block = (short*)Module1.malloc(coordBytes);
        int i = 0;
        if (0 < n)
        {
            // stride is the row size in bytes. Example: n 3 and dim 2 give rows at byte offsets 0,
            // 4 and 8 of the block.
            int stride = dim * 2;
            short* current = block;
            do
            {
                *(int*)(i * 4 + (long)points) = (int)current;
                i++;
                current = (short*)(stride + (long)current);
            }
            while (i < n);
        }
        // Only the pointer array is returned; the coordinate block starts at row 0.
        return points;
    }

    /// <summary>
    /// Frees the address stored in *p and zeroes it; for an array from annAllocPts, row 0 is the
    /// start of the shared coordinate block.
    /// </summary>
    internal unsafe static void annDeallocPt(short** p)
    {
        Module1.free((void*)*(int*)p);
        *(int*)p = 0;
    }

    /// <summary>
    /// Returns a new array of dim shorts with the same coordinates as source, walking the copy with
    /// a fixed offset to the source as annDist does.
    /// </summary>
    internal unsafe static short* annCopyPt(int dim, short* source)
    {
        int bytes;
        if ((uint)dim <= int.MaxValue)
        {
            bytes = dim << 1;
        }
        else
        {
            bytes = -1;
        }
        short* copy = (short*)Module1.malloc((uint)bytes);
        short* dest;
        if (0 < dim)
        {
            dest = copy;
            int offset = (int)((long)source - (long)copy);
            uint remaining = (uint)dim;
            do
            {
                *dest = *(short*)(offset + (long)dest);
                dest += 1;
                remaining -= 1u;
            }
            while (remaining > 0u);
        }
        return copy;
    }

    internal static void annMaxPtsVisit(int maxPts)
    {
        Module1.ANNmaxPtsVisited = maxPts;
    }

    /// <summary>
    /// Squared distance from q to the nearest point of the box lo..hi: a coordinate below lo adds
    /// (lo - q) squared, one above hi adds (q - hi) squared, and one inside adds 0. Example: q
    /// {0,5}, lo {2,0} and hi {4,4} give 4 + 1 = 5.
    /// </summary>
    internal unsafe static double annBoxDistance(short* q, short* lo, short* hi, int dim)
    {
        short* coord = q;
        short qValue;
        short loValue;
        double diff;
        short hiValue;
        double dist = 0.0;
        if (0 < dim)
        {
            int loOffset = (int)((long)lo - (long)q);
            int hiOffset = (int)((long)hi - (long)q);
            uint remaining = (uint)dim;
            do
            {
                qValue = *coord;
                loValue = *(short*)(loOffset + (long)coord);
                if (qValue < loValue)
                {
                    diff = (double)loValue - (double)qValue;
                    dist = diff * diff + dist;
                }
                else
                {
                    // hi is read only when the coordinate is not below lo.
                    hiValue = *(short*)(hiOffset + (long)coord);
                    if (qValue > hiValue)
                    {
                        diff = (double)qValue - (double)hiValue;
                        dist = diff * diff + dist;
                    }
                }
                coord += 1;
                remaining -= 1u;
            }
            while (remaining > 0u);
        }
        return dist;
    }

    /// <summary>
    /// Returns the dimension with the largest annSpread. Ties keep the lower index, because only a
    /// strictly larger spread replaces the best, and if every spread is 0 the result is 0.
    /// </summary>
    internal unsafe static int annMaxSpread(short** pa, int* pidx, int n, int dim)
    {
        short spread;
        int result = 0;
        short maxSpread = 0;
        // n 0 returns dimension 0 without reading any point.
        if (n == 0)
        {
            return 0;
        }
        int d = 0;
        if (0 < dim)
        {
            do
            {
                spread = Module1.annSpread(pa, pidx, n, d);
                if (spread > maxSpread)
                {
                    maxSpread = spread;
                    result = d;
                }
                d++;
            }
            while (d < dim);
        }
        return result;
    }

    /// <summary>
    /// Partitions pidx in place so that the indices of points inside box come first, and stores
    /// their count in n_in. left skips inside points, right skips outside points, and then the two
    /// entries are swapped.
    /// </summary>
    internal unsafe static void annBoxSplit(short** pa, int* pidx, int n, int dim, Module1.ANNorthRect* box, int* n_in)
    {
        int left = 0;
        int right = n - 1;
        for (;;)
        {
            if (left < n)
            {
                // pidx[left] is a point number; pa at that number holds the point's address as a
                // 4-byte value.
                while (Module1.ANNorthRect_inside(box, dim, (short*)*(int*)(*(int*)(left * 4 + (long)pidx) * 4 + (long)pa)))
                {
                    if (++left >= n)
                    {
                        break;
                    }
                }
            }
            if (right >= 0)
            {
                while (!Module1.ANNorthRect_inside(box, dim, (short*)*(int*)(*(int*)(right * 4 + (long)pidx) * 4 + (long)pa)))
                {
                    if (--right < 0)
                    {
                        break;
                    }
                }
            }
            // Once the scans cross, every index below left is inside and every index from left on
            // is outside. Example: the pattern out, in, out, in swaps positions 0 and 3, the scans
            // then cross with left at 2, and n_in becomes 2.
            if (left > right)
            {
                break;
            }
            int temp = *(int*)(left * 4 + (long)pidx);
            *(int*)(left * 4 + (long)pidx) = *(int*)(right * 4 + (long)pidx);
            *(int*)(right * 4 + (long)pidx) = temp;
            left++;
            right--;
        }
        *n_in = left;
    }

    /// <summary>
    /// Cuts on the dimension of greatest spread at its median: n_lo is n/2, so 5 points give 2 and
    /// 4 points give 2. annMedianSplit then reorders pidx and sets cut_val.
    /// </summary>
    internal unsafe static void kd_split(short** pa, int* pidx, Module1.ANNorthRect* bnds, int n, int dim, int* cut_dim, short* cut_val, int* n_lo)
    {
        *cut_dim = Module1.annMaxSpread(pa, pidx, n, dim);
        int half = n / 2;
        *n_lo = half;
        Module1.annMedianSplit(pa, pidx, n, *cut_dim, cut_val, half);
    }

    /// <summary>
    /// Largest minus smallest coordinate d over the n points that pidx names.
    /// </summary>
    internal unsafe static short annSpread(short** pa, int* pidx, int n, int d)
    {
        short value;
        // The first listed point seeds both min and max, so n must be at least 1; n 1 gives 0.
        short min = *(short*)(d * 2 + (long)*(int*)(*pidx * 4 + (long)pa));
        short max = min;
        int i = 1;
        while (i < n)
        {
            value = *(short*)(d * 2 + (long)*(int*)(*(int*)(i * 4 + (long)pidx) * 4 + (long)pa));
            if (value < min)
            {
                min = value;
            }
            if (value > max)
            {
                max = value;
            }
            i++;
        }
        return (short)(max - min);
    }

    /// <summary>
    /// Reorders only pidx, so that the n_lo points with the smallest coordinate d come first, by
    /// selection around a pivot. cv receives the midpoint of the largest coordinate on the low side
    /// and the smallest on the high side. Example: coordinates 5, 1, 4, 2, 3 with n_lo 2 put the
    /// indices of 1 and 2 first and give cv (2 + 3) / 2 = 2.
    /// </summary>
    internal unsafe static void annMedianSplit(short** pa, int* pidx, int n, int d, short* cv, int n_lo)
    {
        int temp;
        short pivot;
        int left = 0;
        int right = n - 1;
        // Every index left of left is below every index from left to right, and every index right of
        // right is above them; n_lo always lies between left and right.
        while (left < right)
        {
            // The middle entry becomes the pivot and is parked at left while the rest of
            // left..right is partitioned.
            int middle = (left + right) / 2;
            temp = *(int*)(middle * 4 + (long)pidx);
            *(int*)(middle * 4 + (long)pidx) = *(int*)(left * 4 + (long)pidx);
            *(int*)(left * 4 + (long)pidx) = temp;
            pivot = *(short*)(d * 2 + (long)*(int*)(temp * 4 + (long)pa));
            int last = left;
            // Entries whose coordinate is below the pivot are gathered just after left, and last
            // marks the end of that group.
            for (int i = left + 1; i <= right; i++)
            {
                if (*(short*)(d * 2 + (long)*(int*)(*(int*)(i * 4 + (long)pidx) * 4 + (long)pa)) < pivot)
                {
                    last++;
                    temp = *(int*)(last * 4 + (long)pidx);
                    *(int*)(last * 4 + (long)pidx) = *(int*)(i * 4 + (long)pidx);
                    *(int*)(i * 4 + (long)pidx) = temp;
                }
            }
            // Moves the pivot to last, which is its sorted position within left..right.
            temp = *(int*)(last * 4 + (long)pidx);
            *(int*)(last * 4 + (long)pidx) = *(int*)(left * 4 + (long)pidx);
            *(int*)(left * 4 + (long)pidx) = temp;
            // Only the side holding position n_lo is searched further; the loop stops when the
            // pivot lands exactly on n_lo.
            if (last < n_lo)
            {
                left = last + 1;
            }
            else if (last > n_lo)
            {
                right = last - 1;
            }
            else
            {
                break;
            }
        }
        // With n_lo 0 the low side is empty and the cut falls on the smallest coordinate.
        short high = *(short*)(d * 2 + (long)*(int*)(*(int*)(n_lo * 4 + (long)pidx) * 4 + (long)pa));
        short low = *(short*)(d * 2 + (long)*(int*)(*pidx * 4 + (long)pa));
        // low becomes the largest coordinate among the first n_lo entries, and high is the
        // coordinate at position n_lo. The midpoint is computed in int and truncates toward zero:
        // 2 and 3 give 2, while -3 and -2 give -2.
        for (int i = 1; i < n_lo; i++)
        {
            short value = *(short*)(d * 2 + (long)*(int*)(*(int*)(i * 4 + (long)pidx) * 4 + (long)pa));
            if (value > low)
            {
                low = value;
            }
        }
        *cv = (short)((low + high) / 2);
    }

    /// <summary>
    /// True when p lies in the rectangle: lo[d] &lt;= p[d] &lt;= hi[d] for every d below dim. The corners
    /// are read through the 4-byte slots at 0 and 4.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool ANNorthRect_inside(Module1.ANNorthRect* c, int dim, short* p)
    {
        int d = 0;
        // With dim 0 the loop never runs, so any p counts as inside.
        while (d < dim)
        {
            short value = *(short*)(d * 2 + (long)p);
            if (value < *(short*)(d * 2 + (long)*(int*)c) || value > *(short*)(d * 2 + (long)*(int*)((long)c + (long)4)))
            {
                return false;
            }
            d++;
        }
        return true;
    }

    /// <summary>
    /// Longest side over shortest side, in double. A box flat in one dimension gives infinity.
    /// </summary>
    internal unsafe static double annAspectRatio(int dim, Module1.ANNorthRect* bnd_box)
    {
        short* lo = (short*)*(int*)bnd_box;
        short* hi = (short*)*(int*)((long)bnd_box + (long)4);
        // Dimension 0 seeds both min and max, so dim must be at least 1. Example: sides 4 and 2
        // give 2, sides 4 and 0 give infinity, and all sides 0 give 0/0, which is NaN.
        double length = (double)*hi - (double)*lo;
        double min = length;
        double max = length;
        for (int d = 1; d < dim; d++)
        {
            length = (double)*(short*)(d * 2 + (long)hi) - (double)*(short*)(d * 2 + (long)lo);
            if (length < min)
            {
                min = length;
            }
            if (length > max)
            {
                max = length;
            }
        }
        return max / min;
    }

    /// <summary>
    /// Sample statistics: count at 0, sum at 8, sum of squares at 16, minimum at 24, maximum at 32.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 40)]
    internal struct ANNsampStat
    {
    }

    /// <summary>
    /// A box: the address of its lo corner at 0 and of its hi corner at 4.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct ANNorthRect
    {
    }

    /// <summary>
    /// Tree statistics: counters at 0 through 28, floats at 32 and 36.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 40)]
    internal struct ANNkdStats
    {
    }

    /// <summary>
    /// A 12-byte leaf; the code here uses only its address, which ANNkd_leaf_getStats compares with
    /// KD_TRIVIAL.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct ANNkd_leaf
    {
    }

    /// <summary>
    /// A half-space: an int at 0, a short at 4 and an int at 8.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct ANNorthHalfSpace
    {
    }

    /// <summary>
    /// A k-smallest buffer, whose storage address sits at 8.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct ANNmin_k
    {
    }
}

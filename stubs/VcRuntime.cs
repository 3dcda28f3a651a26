// Stand-in for the Visual C++ runtime and standard library that a Windows build links into
// Module1: the C heap, the module's start-up and exit-list plumbing, and the runtime's types.
// The real runtime can't be had here; this does the same work for Module1's callers under Mono.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module1
{
    [FixedAddressValueType]
    internal static uint __native_dllmain_reason = uint.MaxValue;
    [FixedAddressValueType]
    internal static uint __native_vcclrit_reason = uint.MaxValue;
    [FixedAddressValueType]
    internal static __enative_startup_state __native_startup_state;
    [FixedAddressValueType]
    internal static bool cb;
    [FixedAddressValueType]
    internal static bool ce;
    [FixedAddressValueType]
    internal static bool ci;
    [FixedAddressValueType]
    internal static int userCount;
    [FixedAddressValueType]
    internal static uint __exit_list_size_m;
    [FixedAddressValueType]
    internal static unsafe IntPtr* __onexitend_m;
    [FixedAddressValueType]
    internal static unsafe IntPtr* __onexitbegin_m;

    /// <summary>
    /// The C heap's region, reserved once below 2 GiB because addresses are kept in 4-byte slots.
    /// Each block has an 8-byte header: its size at 0, and 1 at 4 while it is in use.
    /// </summary>
    internal static unsafe byte* heapBase;
    internal static unsafe byte* heapTop;
    internal const uint heapSize = 256u << 20;
    internal static readonly object heapLock = new object();

    [DllImport("libc", EntryPoint = "mmap")]
    internal static extern unsafe void* mmap(void* address, UIntPtr length, int protection, int flags, int descriptor, IntPtr offset);

    /// <summary>
    /// The first free block that fits, else a new one from the region's top, else null.
    /// </summary>
    public static unsafe partial void* malloc(uint size)
    {
        lock (Module1.heapLock)
        {
            if (Module1.heapBase == null)
            {
                // Read and write, private and anonymous, at a low hint; MAP_FAILED is -1 and fails the check too.
                byte* region = (byte*)Module1.mmap((void*)0x10000000, (UIntPtr)Module1.heapSize, 3, 0x22, -1, IntPtr.Zero);
                if ((ulong)region > 0x80000000ul - Module1.heapSize)
                {
                    throw new OutOfMemoryException("The C heap could not be reserved below 2 GiB.");
                }
                Module1.heapBase = region;
                Module1.heapTop = region;
            }
            ulong bytes = ((ulong)size + 7ul) & ~7ul;
            for (byte* block = Module1.heapBase; block < Module1.heapTop; block += 8 + *(uint*)block)
            {
                if (*(int*)(block + 4) == 0 && *(uint*)block >= bytes)
                {
                    *(int*)(block + 4) = 1;
                    return block + 8;
                }
            }
            if (bytes + 8 > (ulong)(Module1.heapBase + Module1.heapSize - Module1.heapTop))
            {
                return null;
            }
            byte* fresh = Module1.heapTop;
            *(uint*)fresh = (uint)bytes;
            *(int*)(fresh + 4) = 1;
            Module1.heapTop = fresh + 8 + bytes;
            return fresh + 8;
        }
    }

    /// <summary>
    /// Marks the block free for malloc to reuse. Null is ignored.
    /// </summary>
    public static unsafe partial void free(void* pointer)
    {
        if (pointer != null)
        {
            lock (Module1.heapLock)
            {
                *(int*)((byte*)pointer - 4) = 0;
            }
        }
    }

    /// <summary>
    /// Throws the module-load failure with the step's message.
    /// </summary>
    public static partial void throwModuleLoadException(string message, Exception innerException)
    {
        throw new TypeLoadException(message, innerException);
    }

    /// <summary>
    /// Throws one exception carrying the load failure and the one raised while undoing it.
    /// </summary>
    public static partial void throwNestedModuleLoadException(Exception innerException, Exception exception)
    {
        throw new AggregateException(Array.FindAll(new Exception[] { innerException, exception }, item => item != null));
    }

    public static partial void registerUnloadHandler(EventHandler handler)
    {
        AppDomain.CurrentDomain.DomainUnload += handler;
        AppDomain.CurrentDomain.ProcessExit += handler;
    }

    /// <summary>
    /// The start-up steps: the default domain, the exit lists and the module's initializers, the
    /// started mark that domainUnload reads, then the registration for unload.
    /// </summary>
    internal unsafe static void initializeModule(CrtImplementationDetails.LanguageSupport* c)
    {
        Module1.initializeDefaultAppDomain(c);
        Module1._initatexit_m();
        Module1._initatexit_app_domain();
        Module1.resetStarted();
        Module1.resetUnloading();
        Module1.ki();
        Module1.kj();
        Module1.kk();
        Module1.kl();
        Module1.km();
        Module1.registerFreeExitListHandle();
        Module1.started = 1;
        Module1.registerForUnload(c);
    }

    /// <summary>
    /// This runtime runs the module in the default domain, so its callback is called directly.
    /// </summary>
    internal unsafe static void initializeDefaultDomain()
    {
        Module1.initializeDefaultDomainCallback(null);
    }

    internal unsafe static void uninitializeDefaultDomain()
    {
        Module1.uninitializeDefaultDomainCallback(null);
    }

    /// <summary>
    /// The module has per-process start-up (its exit list) and no native start-up.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool kc()
    {
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool kd()
    {
        return false;
    }

    internal unsafe static void _atexit_m_appdomain(delegate*<void> f)
    {
        if ((uint)(Module1.__onexitend_app_domain - Module1.__onexitbegin_app_domain) < Module1.__exit_list_size_app_domain)
        {
            *Module1.__onexitend_app_domain = (IntPtr)f;
            Module1.__onexitend_app_domain++;
        }
    }

    internal unsafe static void _app_exit_callback()
    {
        Module1.runExitList(ref Module1.__onexitbegin_app_domain, ref Module1.__onexitend_app_domain);
    }

    /// <summary>
    /// The per-process exit list: __onexitbegin_m begins it, __onexitend_m ends it.
    /// </summary>
    internal unsafe static void _exit_callback()
    {
        Module1.runExitList(ref Module1.__onexitbegin_m, ref Module1.__onexitend_m);
    }

    /// <summary>
    /// Runs an exit list from last to first, then frees it and clears its ends. Nothing happens when
    /// it was never made.
    /// </summary>
    internal unsafe static void runExitList(ref IntPtr* begin, ref IntPtr* end)
    {
        if (begin != null)
        {
            while (end > begin)
            {
                end--;
                ((delegate*<void>)*end)();
            }
            Marshal.FreeHGlobal((IntPtr)begin);
            begin = null;
            end = null;
        }
    }

    /// <summary>
    /// Makes the exit lists' handle and keeps it in exitListHandle's 4-byte slot, as HandleSlot_init does.
    /// </summary>
    internal unsafe static void allocExitListHandle()
    {
        fixed (CrtImplementationDetails.ObjectSlot* slot = &Module1.exitListHandle)
        {
            IntPtr handlePtr = (IntPtr)GCHandle.Alloc(new object());
            *(int*)slot = (int)handlePtr.ToPointer();
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool hasExitListHandle()
    {
        fixed (CrtImplementationDetails.ObjectSlot* slot = &Module1.exitListHandle)
        {
            return Module1.ObjectSlot_handle(slot) != null;
        }
    }

    /// <summary>
    /// Frees the exit lists' handle and clears the slot.
    /// </summary>
    internal unsafe static void freeExitListHandle()
    {
        fixed (CrtImplementationDetails.ObjectSlot* slot = &Module1.exitListHandle)
        {
            Module1.HandleSlot_destroy((Module1.HandleSlot*)slot);
        }
    }

    /// <summary>
    /// A 4-byte GCHandle slot.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct HandleSlot
    {
    }
}

internal enum __enative_startup_state
{
    __uninitialized
}

internal struct _EXCEPTION_POINTERS
{
}

namespace CrtImplementationDetails
{
    internal static class Progress
    {
        internal enum State
        {
            NotStarted
        }
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct ObjectSlot
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct LanguageSupport
    {
    }

    internal class ThisModule
    {
    }
}

namespace std
{
    internal struct ab
    {
    }

    internal struct exception
    {
    }

    internal struct ios_base
    {
    }

    internal struct ac
    {
    }

    internal struct ad
    {
    }

    internal struct ae
    {
    }

    internal struct af
    {
    }
}

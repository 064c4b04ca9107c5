/*
 * Checks the startup and unload bookkeeping that Module1 keeps, against the state this test
 * process leaves after first use. The unload test registers 42 exit functions through _atexit_m
 * and calls DomainUnload twice. It expects the functions to run newest first and only once. Its
 * finally block calls InitializeModule, so later tests find the module started again.
 */
using System;
using System.Collections.Generic;
using Xunit;

public unsafe class ModuleTests
{
    /// <summary>
    /// Static and shared by the tests; each entry records one exit function call, so list order is
    /// run order.
    /// </summary>
    static readonly List<string> ran = new List<string>();

    static void First() => ran.Add("first");
    static void Middle() => ran.Add("middle");
    static void Last() => ran.Add("last");

    [Fact]
    public void FirstUseStartsTheModule()
    {
        Assert.Equal(1, Module1.moduleRefCount);
        Assert.Equal(1, Module1.domainInitialized);
        Assert.Equal(__enative_startup_state.__native_startup_state_initialized, Module1.__native_startup_state);
        Assert.True(Module1.theApp != null);
        Assert.Equal(1, Module1.theApp->baseApp.initInstanceCalls);
        // The test expects the pointer stored four bytes past postDllMain to equal the handle that
        // AfxGetInstanceHandleHelper returns.
        Assert.True(*(HINSTANCE__**)((nint)Module1.postDllMain + 4) == Module1.AfxGetInstanceHandleHelper());
    }

    [Fact]
    public void UnloadRunsTheExitTableOnceNewestFirstPastItsFirst32Slots()
    {
        // 1 is the success result of registering an exit function.
        Assert.Equal(1, Module1._atexit_m(&First));
        // First, 40 entries of Middle and Last make 42 entries, more than the first 32 slots of
        // the table.
        for (int i = 0; i < 40; i++) {
            Module1._atexit_m(&Middle);
        }
        Module1._atexit_m(&Last);
        try {
            Module1.DomainUnload(null, EventArgs.Empty);
            Assert.Equal(42, ran.Count);
            Assert.Equal("last", ran[0]);
            Assert.Equal("first", ran[41]);
            Assert.Equal(0, Module1.moduleRefCount);
            Assert.False(Module1.perProcessInitialized || Module1.nativeInitialized || Module1.performedNativeStartup);
            Assert.Equal(__enative_startup_state.__native_startup_state_uninitialized, Module1.__native_startup_state);

            // A second unload must run nothing, so the count stays at 42.
            Module1.DomainUnload(null, EventArgs.Empty);
            Assert.Equal(42, ran.Count);
        } finally {
            Module1.InitializeModule();
        }
    }
}

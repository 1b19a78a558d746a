/*
 * Tests the wrappers against native objects that Grabber_Create makes and Grabber_Raise signals.
 * They cover driver open and close errors and how the global Configuration and BoardList wrappers
 * detach. They check how Dispose treats owned and borrowed handles, including two threads
 * disposing at once, and how Channel and Board delegates are replaced and unregistered. They also
 * check that SignalVoidStarMap keeps whole 64-bit pointers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Euresys;
using Euresys.MultiCam;
using Xunit;

/* One class, so that the tests, which share the driver's state, run one at a time */
public unsafe class MultiCamTests
{
    /* The stand-in's calls for tests: they play the device */
    [DllImport("grabber")] static extern void* Grabber_Create(string kind);
    [DllImport("grabber")] static extern void Grabber_Raise(void* handle, int signal);

    [Fact]
    public void InitializeAndTerminateTurnTheDriversMistakesIntoExceptions()
    {
        MultiCam.Initialize();
        Assert.Equal("Initialize: the driver is already open", Assert.Throws<MultiCamException>(MultiCam.Initialize).Message);
        MultiCam.Terminate();
        Assert.Equal("Terminate: the driver is not open", Assert.Throws<MultiCamException>(MultiCam.Terminate).Message);
    }

    [Fact]
    public void TheGlobalsDetachOnDisposeAndAnOwnerOfOneThrowsAndKeepsIt()
    {
        void* config = Configuration.Config.impl_, boards = BoardList.Boards.impl_;
        Assert.True(config != null && boards != null);
        // Disposing the global wrappers only detaches them and the native objects stay. The owning
        // wrappers below show this: their Dispose throws a never-destroyed message and leaves
        // impl_ in place.
        Configuration.Config.Dispose();
        BoardList.Boards.Dispose();
        Assert.True(Configuration.Config.impl_ == null && BoardList.Boards.impl_ == null);

        var configOwner = new Configuration(config, Ownership.TakeOwnership);
        Assert.Contains("never destroyed", Assert.Throws<MultiCamException>(configOwner.Dispose).Message);
        Assert.True(configOwner.impl_ == config);
        var boardsOwner = new BoardList(boards, Ownership.TakeOwnership);
        Assert.Throws<MultiCamException>(boardsOwner.Dispose);
        Assert.True(boardsOwner.impl_ == boards);
    }

    /* A borrowing wrapper only detaches; an owning one destroys, so a second owner's Dispose throws */
    static void CheckDispose(string kind, Func<IntPtr, Ownership, Action> wrap)
    {
        IntPtr handle = (IntPtr)Grabber_Create(kind);
        // A borrowing wrapper only detaches, so the object is still live for the owning wrapper,
        // which destroys it. A third, owning wrapper then finds no live object and throws.
        wrap(handle, Ownership.DoNotTakeOwnership)();
        wrap(handle, Ownership.TakeOwnership)();
        Assert.Contains("not a live object", Assert.Throws<MultiCamException>(wrap(handle, Ownership.TakeOwnership)).Message);
        // Two threads dispose one owning wrapper at once: only one of them destroys
        for (int i = 0; i < 100; ++i)
        {
            Action dispose = wrap((IntPtr)Grabber_Create(kind), Ownership.TakeOwnership);
            int ready = 0;
            // Each task increments ready and spins until both have, so the two Dispose calls
            // overlap. LongRunning gives each task its own thread, so the spin cannot wait on a
            // busy pool. WaitAll rethrows any exception, so the test fails if the losing Dispose
            // throws.
            Func<Task> run = () => Task.Factory.StartNew(() => { Interlocked.Increment(ref ready); while (Volatile.Read(ref ready) < 2) ; dispose(); }, TaskCreationOptions.LongRunning);
            Task.WaitAll(run(), run());
        }
    }

    [Fact]
    public void DisposeDestroysOnlyOwnedObjects()
    {
        // Configuration and BoardList take the handle in their constructor, the other wrappers get
        // it through their SetImpl call, and each lambda returns the new wrapper's Dispose.
        CheckDispose("Configuration", (h, own) => new Configuration((void*)h, own).Dispose);
        CheckDispose("BoardList", (h, own) => new BoardList((void*)h, own).Dispose);
        CheckDispose("Surface", (h, own) => { var s = new Surface(); s.Surface_SetImpl((void*)h, own); return s.Dispose; });
        CheckDispose("Board", (h, own) => { var b = new Board(); b.Board_SetImpl((void*)h, own); return b.Dispose; });
        CheckDispose("Channel", (h, own) => { var c = new Channel(); c.Channel_SetImpl((void*)h, own); return c.Dispose; });
        CheckDispose("SignalInfo", (h, own) => { var i = new SignalInfo(); i.SignalInfo_SetImpl((void*)h, own); return i.Dispose; });
    }

    /* Registers, replaces and unregisters delegates on the wrapper of handle, raising signals there */
    static void CheckDelegates(IntPtr handle, object wrapper, Action<Action<object, SignalInfo>, int> register, Action<int> unregister)
    {
        var calls = new List<string>();
        Func<int[], string> raise = signals =>
        {
            calls.Clear();
            foreach (int signal in signals)
                Grabber_Raise((void*)handle, signal);
            return string.Join(",", calls);
        };
        // The delegate checks that it receives the very wrapper it was registered on and a
        // non-null SignalInfo. Raising signal 2, which has no delegate, adds nothing, so the
        // result is only first.
        register((o, info) => calls.Add(o == wrapper && info.impl_ != null ? "first" : "wrong"), 1);
        Assert.Equal("first", raise(new[] { 1, 2 }));
        // A second registration on signal 1 replaces the first, so only second is recorded.
        register((o, info) => calls.Add("second"), 1);
        Assert.Equal("second", raise(new[] { 1 }));
        unregister(1);
        // Unregistering signal 7, which was never registered, must not throw.
        unregister(7);
        Assert.Equal("", raise(new[] { 1 }));
    }

    [Fact]
    public void ChannelDelegatesAreCalledReplacedAndUnregistered()
    {
        var channel = new Channel();
        IntPtr handle = (IntPtr)Grabber_Create("Channel");
        channel.Channel_SetImpl((void*)handle, Ownership.TakeOwnership);
        CheckDelegates(handle, channel, (d, signal) => channel.RegisterDelegate((c, info) => d(c, info), signal), channel.UnregisterDelegate);
        channel.Dispose();
    }

    [Fact]
    public void BoardDelegatesAreCalledReplacedAndUnregistered()
    {
        var board = new Board();
        IntPtr handle = (IntPtr)Grabber_Create("Board");
        board.Board_SetImpl((void*)handle, Ownership.TakeOwnership);
        CheckDelegates(handle, board, (d, signal) => board.RegisterDelegate((b, info) => d(b, info), signal), board.UnregisterDelegate);
        board.Dispose();
    }

    [Fact]
    public void SignalVoidStarMapLooksUpWholePointersBySignalAndIndex()
    {
        var map = new SignalVoidStarMap();
        // The values exceed 32 bits, so a truncated pointer would not compare equal.
        map.AddVoidStar(3, (void*)0x123456789A0L);
        map.AddVoidStar(5, (void*)0x7FFF00001230L);
        Assert.True(map.GetVoidStarFromSignal(3) == (void*)0x123456789A0L);
        for (int i = 0; i < map.GetCountEntries(); ++i)
            Assert.True(map.GetVoidStarFromIndex(i) == map.GetVoidStarFromSignal(map.GetSignalFromIndex(i)));
        map.Remove(3);
        Assert.False(map.ContainsSignal(3));
        Assert.True(map.ContainsSignal(5) && map.GetCountEntries() == 1);
    }
}

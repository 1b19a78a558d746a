/*
 * Walks the wrapper library through one session: it opens the driver, wraps a native channel and
 * board with ownership and registers a delegate per signal. It then raises signals from the native
 * side to show which delegate runs, replaces one delegate and unregisters another. Finally it
 * disposes both wrappers and closes the driver twice, catching the exception from the second
 * close.
 */
using System;
using System.Runtime.InteropServices;
using Euresys;
using Euresys.MultiCam;

/* The caller's part through the library, and the device's part through the stand-in's two calls */
unsafe class Program
{
    [DllImport("grabber")] static extern void* Grabber_Create(string kind);
    [DllImport("grabber")] static extern void Grabber_Raise(void* handle, int signal);

    static bool called;

    static void Say(string text)
    {
        called = true;
        Console.WriteLine("  " + text);
    }

    /// <summary>
    /// Raise clears the called flag before raising and Say sets it, so the message afterwards only
    /// reflects delegates that ran before Grabber_Raise returned.
    /// </summary>
    static void Raise(string name, void* handle, int signal)
    {
        Console.WriteLine($"raise signal {signal} on the {name}");
        called = false;
        Grabber_Raise(handle, signal);
        if (!called)
            Console.WriteLine("  no delegate called");
    }

    static void Main()
    {
        MultiCam.Initialize();
        Console.WriteLine("driver open");
        Console.WriteLine($"Configuration.Config attached: {Configuration.Config.impl_ != null}, BoardList.Boards attached: {BoardList.Boards.impl_ != null}");

        void* channelHandle = Grabber_Create("Channel"), boardHandle = Grabber_Create("Board");
        var channel = new Channel();
        // With TakeOwnership, disposing the wrapper destroys the native object, so neither handle
        // may be used once the wrappers are disposed.
        channel.Channel_SetImpl(channelHandle, Ownership.TakeOwnership);
        var board = new Board();
        board.Board_SetImpl(boardHandle, Ownership.TakeOwnership);
        Console.WriteLine($"channel 0x{(long)channelHandle:x} and board 0x{(long)boardHandle:x} wrapped with ownership");

        channel.RegisterDelegate((c, info) => Say($"channel delegate A: channel 0x{(long)c.impl_:x}, signal info 0x{(long)info.impl_:x}"), 1);
        channel.RegisterDelegate((c, info) => Say($"channel delegate B: channel 0x{(long)c.impl_:x}, signal info 0x{(long)info.impl_:x}"), 2);
        board.RegisterDelegate((b, info) => Say($"board delegate: board 0x{(long)b.impl_:x}, signal info 0x{(long)info.impl_:x}"), 3);
        Raise("channel", channelHandle, 1);
        Raise("channel", channelHandle, 2);
        Raise("board", boardHandle, 3);

        // Registering again on signal 1 replaces A rather than adding a second delegate, and with
        // signal 2 unregistered the next raise of 2 prints that no delegate was called.
        channel.RegisterDelegate((c, info) => Say("channel delegate C, which replaced A"), 1);
        channel.UnregisterDelegate(2);
        Console.WriteLine("registered C on signal 1, unregistered signal 2");
        Raise("channel", channelHandle, 1);
        Raise("channel", channelHandle, 2);

        channel.Dispose();
        board.Dispose();
        Console.WriteLine("wrappers disposed");
        MultiCam.Terminate();
        Console.WriteLine("driver closed");
        // The driver is already closed, so this Terminate throws.
        try { MultiCam.Terminate(); }
        catch (MultiCamException e) { Console.WriteLine($"closing again: MultiCamException: {e.Message}"); }
    }
}

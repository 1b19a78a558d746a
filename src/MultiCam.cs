/*
 * Wraps native grabber-driver objects in managed classes, each holding a raw native pointer
 * (impl_) and an Ownership flag. Every Dispose runs under the driver's destructor lock and calls
 * the matching native destructor only for owned objects. It then nulls impl_, which makes a
 * repeated Dispose a no-op. The shared Config and Boards wrappers are never owned, and
 * DestructionCallback detaches them by nulling their pointers. Native functions return null on
 * success or an error text, which becomes a MultiCamException.
 */
using System;
using System.Runtime.InteropServices;
using static Euresys.MultiCam.MultiCam;
namespace Euresys
{
 /// <summary>
 /// Carries the error text returned by a failing native call.
 /// </summary>
 public class MultiCamException : Exception
    {
     protected String str;

     public MultiCamException(String err)
	 {
	     str= err;
	 }

     /// <summary>
     /// Returns the stored native text instead of the base Exception message, which is never set by
     /// this constructor.
     /// </summary>
     override public String Message
	 {get {return str;}}
     		
    }

} //namespace Euresys

/* Holds the destruction callback delegate */
partial class DestructionCallbackContainer
{
    /// <summary>
    /// Holding the delegate in a static field keeps it reachable for as long as the class is
    /// loaded, so the garbage collector cannot reclaim it.
    /// </summary>
    public static DestructionDelegate destructionDelegate_;
    
    /// <summary>
    /// Runs once, before the class is first used, so destructionDelegate_ is never null when read.
    /// </summary>
    static DestructionCallbackContainer()
    {
	destructionDelegate_= new DestructionDelegate(DestructionCallback);
    }

    /* The driver's globals are gone: detach their wrappers */
    static void DestructionCallback(int __unnamed000)
    {
	// Invalidate only nulls impl_ and calls no native destructor. Any later Dispose then stops at
	// its null test.
	Euresys.MultiCam.Configuration.Config.Invalidate();
	Euresys.MultiCam.BoardList.Boards.Invalidate();
    }
}

namespace Euresys.MultiCam
{
 public partial class Configuration
    {
	/// <summary>
	/// Created with DoNotTakeOwnership, so Dispose only clears impl_ and never calls
	/// Configuration_Dtor on the driver's shared configuration.
	/// </summary>
	public static unsafe Configuration          Config= new Configuration(Configuration_Config(), Ownership.DoNotTakeOwnership);
	//##############################################################
	public unsafe void* impl_;
	/// <summary>
	/// TakeOwnership means Dispose must destroy impl_ natively. DoNotTakeOwnership means the driver
	/// keeps it alive.
	/// </summary>
	public    Ownership ownership_;
	public unsafe Configuration(void *impl, Ownership own)
	    {Configuration_SetImpl(impl, own);}
	public unsafe void Configuration_SetImpl(void *impl, Ownership own)
	    {impl_= impl; ownership_= own;}
	//##############################################################
	public unsafe void Invalidate()
	    {
		this.impl_= null;
	     }

     
     public unsafe void Dispose()
	 {
		 // The lock covers the null test, the native destructor and the reset, so only one Dispose destroys.
		 MultiCam_LockDestructorCriticalSection();
		
		 // A null impl_ means the object was already disposed or invalidated, so a second Dispose
		 // returns without touching the driver.
		 if (impl_ == null){
		     MultiCam_UnlockDestructorCriticalSection();
		     return;
		 }
		
		 // Objects that are not owned are only detached, never destroyed natively.
		 if (ownership_ == Ownership.TakeOwnership)
		     {
			 sbyte* err;
			 err =  Configuration_Dtor(impl_);
			     if (err != null)
				 {
				     // The lock is released before throwing so it is not left held. impl_ keeps
				     // its value, so a later Dispose retries the destructor.
				     MultiCam_UnlockDestructorCriticalSection();
				     throw new MultiCamException(new String(err));
				 }
		     }
		 this.impl_= null;
		 MultiCam_UnlockDestructorCriticalSection();
	 }

     /// <summary>
     /// SuppressFinalize runs before Dispose, so finalization stays suppressed even if Dispose
     /// throws.
     /// </summary>
     public void __dtor()
	 {
		 System.GC.SuppressFinalize(this);
		 Dispose();
	 }
    }

 public partial class Surface
    {
	//##############################################################
	public unsafe void* impl_;
	public    Ownership ownership_;
	/// <summary>
	/// SetImpl only stores the pointer and flag. Any previous pointer is overwritten without being
	/// destroyed.
	/// </summary>
	public unsafe void Surface_SetImpl(void *impl, Ownership own)
	    {impl_= impl; ownership_= own;}
	//##############################################################

     public unsafe void Dispose()
	 {
		 // Same locked pattern as Configuration.Dispose: test for null, destroy if owned, then
		 // clear impl_.
		 MultiCam_LockDestructorCriticalSection();
		 if (impl_ == null){
		     MultiCam_UnlockDestructorCriticalSection();
		     return;
		 }

		 if (ownership_ == Ownership.TakeOwnership)
		     {
			 sbyte* err;
			 err =  Surface_Dtor(impl_);
			     if (err != null)
				 {
				     MultiCam_UnlockDestructorCriticalSection();
				     throw new MultiCamException(new String(err));
				 }
		     }
		 this.impl_= null;
		 MultiCam_UnlockDestructorCriticalSection();
	 }

	public void __dtor()
	 { 
		 System.GC.SuppressFinalize(this);
		 Dispose();
	 }
    }

 public partial class Board : BoardDelegation
    {
	//##############################################################
	public unsafe void* impl_;
	public    Ownership ownership_;
	/// <summary>
	/// BoardDelegation casts this object to Board and passes impl_ to Board_RegisterCallback, so
	/// impl_ must be set before any delegate is registered.
	/// </summary>
	public unsafe void Board_SetImpl(void *impl, Ownership own)
	    {impl_= impl; ownership_= own;}
	//##############################################################

     public unsafe void Dispose()
	 {
		 // Same locked sequence as the other wrappers. An error from Board_Dtor unlocks first and
		 // leaves impl_ set.
		 MultiCam_LockDestructorCriticalSection();
		 if (impl_ == null){
		     MultiCam_UnlockDestructorCriticalSection();
		     return;
		 }

		 if (ownership_ == Ownership.TakeOwnership)
		     {
			 sbyte* err;
			 err =  Board_Dtor(impl_);
			     if (err != null)
				 {
				     MultiCam_UnlockDestructorCriticalSection();
				     throw new MultiCamException(new String(err));
				 }
		     }
		 this.impl_= null;
		 MultiCam_UnlockDestructorCriticalSection();
	 }

	public void __dtor()
	 { 
		 System.GC.SuppressFinalize(this);
		 Dispose();
	 }
    }

 public partial class Channel : ChannelDelegation
    {
	//##############################################################
	public unsafe void* impl_;
	public    Ownership ownership_;
	/// <summary>
	/// ChannelDelegation casts this object to Channel and passes impl_ to the native register and
	/// unregister calls, so it must be set first.
	/// </summary>
	public unsafe void Channel_SetImpl(void *impl, Ownership own)
	    {impl_= impl; ownership_= own;}
	//##############################################################

     public unsafe void Dispose()
	 {
		 // Same locked sequence as the other wrappers, using Channel_Dtor.
		 MultiCam_LockDestructorCriticalSection();
		 if (impl_ == null){
		     MultiCam_UnlockDestructorCriticalSection();
		     return;
		 }

		 if (ownership_ == Ownership.TakeOwnership)
		     {
			 sbyte* err;
			 err =  Channel_Dtor(impl_);
			     if (err != null)
				 {
				     MultiCam_UnlockDestructorCriticalSection();
				     throw new MultiCamException(new String(err));
				 }
		     }
		 this.impl_= null;
		 MultiCam_UnlockDestructorCriticalSection();
	 }


	public void __dtor()
	 { 
		 System.GC.SuppressFinalize(this);
		 Dispose();
	 }
    }

 public partial class BoardList
    {
     /// <summary>
     /// Like Config, a shared driver object wrapped without ownership. DestructionCallback nulls
     /// its pointer through Invalidate.
     /// </summary>
     public static unsafe BoardList                Boards= new BoardList(BoardList_Boards(), Ownership.DoNotTakeOwnership);
	//##############################################################
	public unsafe void* impl_;
	public    Ownership ownership_;
	public unsafe BoardList(void *impl, Ownership own)
	    {BoardList_SetImpl(impl, own);}
	public unsafe void BoardList_SetImpl(void *impl, Ownership own)
	    {impl_= impl; ownership_= own;}
	//##############################################################
	public unsafe void Invalidate()
	    {
		this.impl_= null;
	     }

     
     public unsafe void Dispose()
	 {
		 // The lock covers the null test, the native destructor and the reset, so only one Dispose destroys.
		 MultiCam_LockDestructorCriticalSection();
		
		 if (impl_ == null){
		     MultiCam_UnlockDestructorCriticalSection();
		     return;
		 }
		
		 if (ownership_ == Ownership.TakeOwnership)
		     {
			 sbyte* err;
			 err =  BoardList_Dtor(impl_);
			     if (err != null)
				 {
				     MultiCam_UnlockDestructorCriticalSection();
				     throw new MultiCamException(new String(err));
				 }
		     }
		 this.impl_= null;
		 MultiCam_UnlockDestructorCriticalSection();
	 }

     public void __dtor()
	 {
		 System.GC.SuppressFinalize(this);
		 Dispose();
	 }
    }

 public partial class SignalInfo
    {
	//##############################################################
	public unsafe void* impl_;
	public    Ownership ownership_;
	/// <summary>
	/// The dispatch callbacks wrap the driver's info pointer with DoNotTakeOwnership, so disposing
	/// such a SignalInfo never calls SignalInfo_Dtor.
	/// </summary>
	public unsafe void SignalInfo_SetImpl(void *impl, Ownership own)
	    {impl_= impl; ownership_= own;}
	//##############################################################

     public unsafe void Dispose()
	 {
		 // Same locked sequence as the other wrappers, using SignalInfo_Dtor.
		 MultiCam_LockDestructorCriticalSection();
		 if (impl_ == null){
		     MultiCam_UnlockDestructorCriticalSection();
		     return;
		 }

		 if (ownership_ == Ownership.TakeOwnership)
		     {
			 sbyte* err;
			 err =  SignalInfo_Dtor(impl_);
			     if (err != null)
				 {
				     MultiCam_UnlockDestructorCriticalSection();
				     throw new MultiCamException(new String(err));
				 }
		     }
		 this.impl_= null;
		 MultiCam_UnlockDestructorCriticalSection();
	 }

	public void __dtor()
	 { 
		 System.GC.SuppressFinalize(this);
		 Dispose();
	 }
    }

 /* static functions - no object necessary */
 public partial class MultiCam
 {
     /// <summary>
     /// A non-null result is the driver's error text, raised as MultiCamException. A null result
     /// means success.
     /// </summary>
     public static unsafe void Initialize()
	 {
		 sbyte* err;
		 err= global_Initialize();
		     if (err != null)
			 throw new MultiCamException(new String(err));
	 }
     /// <summary>
     /// Reports failure the same way as Initialize.
     /// </summary>
     public static unsafe void Terminate()
	 {
		 sbyte* err;
		 err= global_Terminate();
		     if (err != null)
			 throw new MultiCamException(new String(err));
	 }

     /* The native driver layer; a call that returns a non-null text has failed with that text */
     [DllImport("grabber")] internal static extern unsafe sbyte* global_Initialize();
     [DllImport("grabber")] internal static extern unsafe sbyte* global_Terminate();
     /// <summary>
     /// Returns the driver's shared configuration object, which Config wraps without ownership.
     /// </summary>
     [DllImport("grabber")] internal static extern unsafe void* Configuration_Config();
     [DllImport("grabber")] internal static extern unsafe sbyte* Configuration_Dtor(void* impl);
     [DllImport("grabber")] internal static extern unsafe void* BoardList_Boards();
     [DllImport("grabber")] internal static extern unsafe sbyte* BoardList_Dtor(void* impl);
     [DllImport("grabber")] internal static extern unsafe sbyte* Surface_Dtor(void* impl);
     [DllImport("grabber")] internal static extern unsafe sbyte* Board_Dtor(void* impl);
     [DllImport("grabber")] internal static extern unsafe sbyte* Channel_Dtor(void* impl);
     [DllImport("grabber")] internal static extern unsafe sbyte* SignalInfo_Dtor(void* impl);
     /// <summary>
     /// Every Dispose pairs this call with exactly one unlock on each return or throw path.
     /// </summary>
     [DllImport("grabber")] internal static extern void MultiCam_LockDestructorCriticalSection();
     [DllImport("grabber")] internal static extern void MultiCam_UnlockDestructorCriticalSection();
     /// <summary>
     /// Allocates the unmanaged callback structure for a delegate registration. It is released with
     /// MultiCam_Free after its handles are freed.
     /// </summary>
     [DllImport("grabber")] internal static extern unsafe void* MultiCam_Malloc(uint size);
     [DllImport("grabber")] internal static extern unsafe void MultiCam_Free(void* block);
     /// <summary>
     /// The context pointer is the callback structure. It is handed back to the dispatch method,
     /// which reads its handles to find the wrapper and the client delegate.
     /// </summary>
     [DllImport("grabber")] internal static extern unsafe sbyte* Channel_RegisterCallback(void* channel, void* function, void* context, int signal);
     [DllImport("grabber")] internal static extern unsafe sbyte* Channel_UnregisterCallback(void* channel, int signal);
     /// <summary>
     /// Same contract as the channel call, used by BoardDelegation with the board's impl_.
     /// </summary>
     [DllImport("grabber")] internal static extern unsafe sbyte* Board_RegisterCallback(void* board, void* function, void* context, int signal);
     [DllImport("grabber")] internal static extern unsafe sbyte* Board_UnregisterCallback(void* board, int signal);
 };
}

using System;
using System.Runtime.InteropServices;
using System.Collections;
using static Euresys.MultiCam.MultiCam;
using BoardCallbacksClass = Euresys.MultiCam.CallbacksClass;

namespace Euresys.MultiCam {
 public class SignalVoidStarMap
 {
	 public Hashtable callbacks_;
		
	 public SignalVoidStarMap()
	 {
		 callbacks_ = new Hashtable();
	 }

	 public unsafe void* GetVoidStarFromSignal(int signal)
	 {
		 // An unknown signal makes the indexer return null, and the cast then fails with
		 // NullReferenceException; check ContainsSignal first.
		 return (void*)((ValWrap)callbacks_[new ValWrap(signal)]).Value;
	 }

	 public unsafe void* GetVoidStarFromIndex(int index)
	 {			
		 System.Collections.IEnumerator enumerator= callbacks_.Values.GetEnumerator();
		 // The loop calls MoveNext index+1 times so Current lands on the entry at that position;
		 // Hashtable order is unspecified, so the index is only stable while the table is
		 // unchanged.
		 for (int i=0; i<=index;++i)
		     enumerator.MoveNext();
		 return (void*)((ValWrap)enumerator.Current).Value;
	 }
	 public int GetSignalFromIndex(int index)
	 {			
		 // Keys and Values of an unchanged Hashtable enumerate in matching order, so the same
		 // index pairs a signal with its structure.
		 System.Collections.IEnumerator enumerator= callbacks_.Keys.GetEnumerator();
		 for (int i=0; i<=index;++i)
		     enumerator.MoveNext();
		 return (int)((ValWrap)enumerator.Current).Value;
	 }

	 public int GetCountEntries()
	 {			
		 return callbacks_.Count;
	 }

	 public unsafe bool ContainsSignal(int signal)
	 {			
		 return callbacks_.Contains(new ValWrap(signal));
	 }
     class ValWrap
     {
		 public long Value;
		 public unsafe ValWrap(void* value)
	     {
			 // Value is wide enough for the whole address.
			 Value = (long)value;
		 }
		 public ValWrap(int value)
	     {
			 Value = value;
		 }
	     public override int GetHashCode()
	     {
		     return Value.GetHashCode();
	     }

	     public override bool Equals(object obj)
	     {
		 try{
		       // A null or non-ValWrap argument lands in the catch and compares unequal instead of
		       // throwing.
		       return ((ValWrap)obj).Value == Value;
		     }
		 catch (Exception)
		     {
				 return false;
			 }
	     }

	 };

	 public unsafe void AddVoidStar(int signal, void* voidStar)
	 {	    
		 // Hashtable.Add throws on a duplicate key, which is why RegisterDelegate unregisters an
		 // existing signal first.
		 callbacks_.Add(new ValWrap(signal), new ValWrap(voidStar));
	 }

	 public void Remove(int signal)
	 {
		 callbacks_.Remove(new ValWrap(signal));
	 }
 };

 /* The unmanaged callback structure, for channels and boards: GCHandles of the delegation object
    and of the client's delegate, and the signal */
 struct CallbacksClass
 {
	 public IntPtr callbackThisPtr_;
	 public IntPtr clientCallbackDelegatePtr_;
	 public int signal_;
 };

 unsafe delegate void CallbackDelegate(void* context, void* info);

 public partial class ChannelDelegation {

     SignalVoidStarMap	cbmap_;

     public ChannelDelegation()
	 {
		 cbmap_= new SignalVoidStarMap();
	 }

     public unsafe void RegisterDelegate(ChannelDelegate @delegate, int signal)
	 {
		 // Replacing a registration frees the old structure and its map entry before a new one is
		 // added.
		 if (cbmap_.ContainsSignal(signal))
		     {
				 UnregisterDelegate(signal);
			 }
		
		/* Allocate buffer */
		 CallbacksClass* c = (CallbacksClass*)MultiCam_Malloc((uint)sizeof(CallbacksClass));
		 try{
		     /* Create the callback structure */
		     if (c != null)
		     {
				 c = Callbacks_(c, signal);
			 }
		 }
		 catch (Exception)
		     {
				 Callbacks_Delete(c, c);
			 throw;
			 }
		
		 /* set delegate object itself and manipulation delegate */
		 GCHandle handle;
		 // The handles stored in the structure are retargeted in place, so the structure must
		 // already hold allocated handles at this point.
		 handle = (GCHandle)c->callbackThisPtr_;
		 handle.Target = this;
		 handle = (GCHandle)c->clientCallbackDelegatePtr_;
		 handle.Target = @delegate;
		
		 /* callback structure to local callback data map for later release */
		 cbmap_.AddVoidStar(signal, c);
		
		 /* register the high level generic callback dispatch method*/
		 RegisterCallback((void*)cb_, c, signal);
	 }

     public unsafe void UnregisterDelegate(int signal)
	 {
		 UnregisterCallback(signal);
			
		 if (cbmap_.ContainsSignal(signal))
		     {
				 /* delete callback structure */
			 ChannelDelegation.Callbacks_Dtor((CallbacksClass*)cbmap_.GetVoidStarFromSignal(signal));
			 MultiCam_Free(cbmap_.GetVoidStarFromSignal(signal));
			 }
		     // Remove on a missing key does nothing, so unregistering an unknown signal is
		     // harmless.
		     cbmap_.Remove(signal); // remove delegate and callback structure from the map
	 }
	 
     unsafe void RegisterCallback(void* callbackFunction, void* callBackContext, int signal)
	 {
		 sbyte* err= Channel_RegisterCallback(((Channel)this).impl_, callbackFunction, callBackContext, signal);
		     if (err != null)
			 throw new MultiCamException(new String(err));
	 }
	
	unsafe void UnregisterCallback(int signal)
	 {
		 sbyte* err= Channel_UnregisterCallback(((Channel)this).impl_, signal);
		     if (err != null)
			 throw new MultiCamException(new String(err));
	 }

     /* Construct the callback structure in place: both handles exist, their targets are set later */
     internal static unsafe CallbacksClass* Callbacks_(CallbacksClass* c, int signal)
	 {
		 c->callbackThisPtr_= (IntPtr)GCHandle.Alloc(null);
		 c->clientCallbackDelegatePtr_= (IntPtr)GCHandle.Alloc(null);
		 c->signal_= signal;
		 return c;
	 }

     /* Free both handles, which release the delegation object and the client's delegate */
     internal static unsafe void Callbacks_Dtor(CallbacksClass* c)
	 {
		 ((GCHandle)c->callbackThisPtr_).Free();
		 ((GCHandle)c->clientCallbackDelegatePtr_).Free();
	 }

     internal static unsafe void Callbacks_Delete(CallbacksClass* c, void* block)
	 {
		 MultiCam_Free(block);
	 }

     /* The high level generic callback dispatch method, and the delegate that keeps it alive */
     static unsafe CallbackDelegate callbackDelegate_= new CallbackDelegate(Callback);
     static IntPtr cb_= Marshal.GetFunctionPointerForDelegate(callbackDelegate_);

     static unsafe void Callback(void* context, void* info)
	 {
		 CallbacksClass* c= (CallbacksClass*)context;
		 SignalInfo signalInfo= new SignalInfo();
		 signalInfo.SignalInfo_SetImpl(info, Ownership.DoNotTakeOwnership);
		 ((ChannelDelegate)((GCHandle)c->clientCallbackDelegatePtr_).Target)((Channel)((GCHandle)c->callbackThisPtr_).Target, signalInfo);
	 }
	
	public void __dtor()
	 {
		 System.GC.SuppressFinalize(this);
	}
 };

 public partial class BoardDelegation {

     SignalVoidStarMap	cbmap_;

     public BoardDelegation()
	 {
		 cbmap_= new SignalVoidStarMap();
	 }

     public unsafe void RegisterDelegate(BoardDelegate @delegate, int signal)
	 {
		 // Same replacement rule as the channel: one callback structure per signal.
		 if (cbmap_.ContainsSignal(signal))
		     {
				 UnregisterDelegate(signal);
			 }
		
		/* Allocate buffer */
		 BoardCallbacksClass* c = (BoardCallbacksClass*)MultiCam_Malloc((uint)sizeof(BoardCallbacksClass));
		 try{
		     /* Create the callback structure */
		     if (c != null)
		     {
				 c = BoardCallbacks_(c, signal);
			 }
		 }
		 catch (Exception)
		     {
				 BoardCallbacks_Delete(c, c);
			 throw;
			 }
		
		 /* set delegate object itself and manipulation delegate */
		 GCHandle handle;
		 handle = (GCHandle)c->callbackThisPtr_;
		 handle.Target = this;
		 handle = (GCHandle)c->clientCallbackDelegatePtr_;
		 handle.Target = @delegate;
		
		 /* callback structure to local callback data map for later release */
		 cbmap_.AddVoidStar(signal, c);
		
		 /* register the high level generic callback dispatch method*/
		 RegisterCallback((void*)bcb_, c, signal);
	 }

     public unsafe void UnregisterDelegate(int signal)
	 {
		 UnregisterCallback(signal);
			
		 if (cbmap_.ContainsSignal(signal))
		     {
				 /* delete callback structure */
			 ChannelDelegation.Callbacks_Dtor((BoardCallbacksClass*)cbmap_.GetVoidStarFromSignal(signal));
			 MultiCam_Free(cbmap_.GetVoidStarFromSignal(signal));
			 }
		     // Remove on a missing key does nothing, so unregistering an unknown signal is
		     // harmless.
		     cbmap_.Remove(signal); // remove delegate and callback structure from the map
	 }
	 
     unsafe void RegisterCallback(void* callbackFunction, void* callBackContext, int signal)
	 {
		 sbyte* err= Board_RegisterCallback(((Board)this).impl_, callbackFunction, callBackContext, signal);
		     if (err != null)
			 throw new MultiCamException(new String(err));
	 }
	
	unsafe void UnregisterCallback(int signal)
	 {
		 sbyte* err= Board_UnregisterCallback(((Board)this).impl_, signal);
		     if (err != null)
			 throw new MultiCamException(new String(err));
	 }

     /* The board's callback structure is the channel's */
     static unsafe BoardCallbacksClass* BoardCallbacks_(BoardCallbacksClass* c, int signal)
	 {
		 return ChannelDelegation.Callbacks_(c, signal);
	 }

     static unsafe void BoardCallbacks_Delete(BoardCallbacksClass* c, void* block)
	 {
		 ChannelDelegation.Callbacks_Delete(c, block);
	 }

     /* The high level generic callback dispatch method, and the delegate that keeps it alive */
     static unsafe CallbackDelegate boardCallbackDelegate_= new CallbackDelegate(BoardCallback);
     static IntPtr bcb_= Marshal.GetFunctionPointerForDelegate(boardCallbackDelegate_);

     static unsafe void BoardCallback(void* context, void* info)
	 {
		 BoardCallbacksClass* c= (BoardCallbacksClass*)context;
		 SignalInfo signalInfo= new SignalInfo();
		 signalInfo.SignalInfo_SetImpl(info, Ownership.DoNotTakeOwnership);
		 ((BoardDelegate)((GCHandle)c->clientCallbackDelegatePtr_).Target)((Board)((GCHandle)c->callbackThisPtr_).Target, signalInfo);
	 }
	public void __dtor()
	 {
		 System.GC.SuppressFinalize(this);
	}
 };

}

using System;
using System.Runtime.InteropServices;
using System.Collections;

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
		 ValWrap val= new ValWrap(signal);
		 // An unknown signal makes the indexer return null, and the cast then fails with
		 // NullReferenceException; check ContainsSignal first.
		 return (void*)((ValWrap)callbacks_[val]).Value;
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
		 return ((ValWrap)enumerator.Current).Value;
	 }

	 public int GetCountEntries()
	 {			
		 return callbacks_.Count;
	 }

	 public unsafe bool ContainsSignal(int signal)
	 {			
		 ValWrap val= new ValWrap(signal);
		 return callbacks_.Contains(val);
	 }
     class ValWrap
     {
		 public int Value;
		 public unsafe ValWrap(void* value)
	     {
			 // The pointer is narrowed to int, so only the low 32 bits of the address are kept in
			 // Value.
			 Value = (int)value;
		 }
		 public ValWrap(int value)
	     {
			 Value = value;
		 }
	     public override int GetHashCode()
	     {
		     return Value;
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
		 CallbacksClass * c = null; 
		 c = (CallbacksClass*)MultiCam_Malloc(12u);
		 try{
		     /* Create the callback structure structure */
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
		
		 /* callback structure structure to local callback data map for later release */
		 cbmap_.AddVoidStar(signal, c);
		 
		 /* get callback structure structure to pass to call back registration function */
		 void* ptr= cbmap_.GetVoidStarFromSignal(signal);
		
		 /* register the high level generic callback dispatch method*/
		 RegisterCallback((void*)cb_, ptr, signal);
	 }

     public unsafe void UnregisterDelegate(int signal)
	 {
		 UnregisterCallback(signal);
			
		 if (cbmap_.ContainsSignal(signal))
		     {
				 /* delete callback structure structure */
			 MultiCam_Free(cbmap_.GetVoidStarFromSignal(signal));
			 }
		     // Remove on a missing key does nothing, so unregistering an unknown signal is
		     // harmless.
		     cbmap_.Remove(signal); // remove delegate and callback structure from the map
	 }
	 
     unsafe void RegisterCallback(void* callbackFunction, void* callBackContext, int signal)
	 {// no action required
	 }
	
	void UnregisterCallback(int signal)
	 {// no action required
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
		 BoardCallbacksClass * c = null; 
		 c = (BoardCallbacksClass*)MultiCam_Malloc(12u);
		 try{
		     /* Create the callback structure structure */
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
		
		 /* callback structure structure to local callback data map for later release */
		 cbmap_.AddVoidStar(signal, c);
		 
		 /* get callback structure structure to pass to call back registration function */
		 void* ptr= cbmap_.GetVoidStarFromSignal(signal);
		
		 /* register the high level generic callback dispatch method*/
		 RegisterCallback((void*)bcb_, ptr, signal);
	 }

     public unsafe void UnregisterDelegate(int signal)
	 {
		 UnregisterCallback(signal);
			
		 if (cbmap_.ContainsSignal(signal))
		     {
				 /* delete callback structure structure */
			 MultiCam_Free(cbmap_.GetVoidStarFromSignal(signal));
			 }
		     // Remove on a missing key does nothing, so unregistering an unknown signal is
		     // harmless.
		     cbmap_.Remove(signal); // remove delegate and callback structure from the map
	 }
	 
     unsafe void RegisterCallback(void* callbackFunction, void* callBackContext, int signal)
	 {// no action required
	 }
	
	void UnregisterCallback(int signal)
	 {// no action required
	 }
	public void __dtor()
	 {
		 System.GC.SuppressFinalize(this);
	}
 };

}

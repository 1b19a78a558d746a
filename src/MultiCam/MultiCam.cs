#region Euresys.MultiCam
namespace Euresys.MultiCam {
	public partial class MC {
	public MC()
	{
	}
} // MC
} // Euresys.MultiCam
#endregion


#region Ownership

/** Defines who is responsible for releasing a native object that the 
 *  CLR object uses.
 */
public enum Ownership {
    /// <summary>
    /// Nonzero value: the wrapper is responsible for releasing the native object.
    /// </summary>
    TakeOwnership = 1,
    /// <summary>
    /// Zero, the enum's default value: someone other than the wrapper must release the native
    /// object.
    /// </summary>
    DoNotTakeOwnership = 0
} // Ownership

#endregion



#region DestructionDelegate

internal delegate void DestructionDelegate(int __unnamed000);

#endregion


#region Euresys.MultiCam
namespace Euresys.MultiCam {
	public delegate void BoardDelegate(Board board, SignalInfo signal);
	/// <summary>
	/// Receives the channel that raised the signal, with details in signal.
	/// </summary>
	public delegate void ChannelDelegate(Channel pChannel, SignalInfo signal);
} // Euresys.MultiCam
#endregion

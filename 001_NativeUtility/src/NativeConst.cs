namespace NativeUtility
{
    /// <summary>
    /// Floating point control word.
    /// Why not just use System.Enum? Clear, clean, neat!
    /// </summary>
    [System.Flags]
    public enum FPUState : int
    {
        /// <summary>
        /// Entries come in groups: an MCW_ value is the mask of a field and the entries after it
        /// are the values that field can take. Pass the MCW_ mask with a value, e.g.
        /// ControlFP(RC_CHOP, MCW_RC) sets only bits 0x300.
        /// </summary>
        MCW_DN = 0x03000000,  //  Denormal control Try to handle denormals
        DN_SAVE = 0x00000000,   //  Save  Try to handle denormals
        DN_FLUSH = 0x01000000,   //  DAZ | FTZ Faster But treat Denormals as 0??
        /// <summary>
        /// Mask of all exception bits; a set bit silences that exception, so clearing one makes it
        /// trap.
        /// </summary>
        MCW_EM = 0x0008001F,   //  Interrupt Exception Masks Individual Exception masks
        EM_INVALID = 0x00000010,   //  Invalid
        EM_DENORMAL = 0x00080000,   //  Denormal (where avaialable)
        EM_ZERODIVIDE = 0x00000008,   //  Divide by Zero
        EM_OVERFLOW = 0x00000004,   //  Overflow
        EM_UNDERFLOW = 0x00000002,   //  Underflow
        EM_INEXACT = 0x00000001,   //  Inexact (Precision)
        MCW_IC = 0x00040000,   //  Infinity Mode
        IC_AFFINE = 0x00040000,   //   Affine
        /// <summary>
        /// Zero-valued entries such as this one only mean something when their field's mask is
        /// passed; with an empty mask they select nothing.
        /// </summary>
        IC_PROJECTIVE = 0x00000000,   //   Projective
        MCW_RC = 0x00000300,   //  Rounding Mode We really want Truncation!
        RC_CHOP = 0x00000300,   //   Chop or truncate (towards zero)
        RC_UP = 0x00000200,   //   Up (toward +infinity)
        RC_DOWN = 0x00000100,   //   Down (toward -infinity)
        RC_NEAR = 0x00000000,   //   Near
        /// <summary>
        /// Precision field: with PC_53 results round to double width instead of the 64-bit default.
        /// </summary>
        MCW_PC = 0x00030000,   //  Precision Control We only need double accuracy
        PC_24 = 0x00020000,   //   24 Bits
        PC_53 = 0x00010000,   //   53 Bits We should use this! 

        /// <summary>Full accuracy</summary>
        PC_64 = 0x00000000,   //   64 Bits
    }

    /// <summary>
    /// 如果C#不要这么丑陋的存在方式就好了……
    /// </summary>
    public enum MessageValue : int
    {
        /// <summary>
        /// Window message numbers compared against Message.Msg in message handlers.
        /// </summary>
        KeyDown = 0x0100,
        KeyUp = 0x0101,
    };
}

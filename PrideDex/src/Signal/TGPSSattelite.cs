namespace Signal
{
    /// <summary>
    /// One satellite slot of Signal: its PRN, signal to noise ratio (SNR * 100) and whether it is
    /// used for the fix (nonzero). A struct, so the array slots are written in place.
    /// </summary>
    public struct TGPSSattelite
    {
        public int inPRN;
        public int inSRN;
        public int inUse;
    }
}

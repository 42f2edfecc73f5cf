/*
 * Root of the register list response; kktList holds the organisation.
 */
namespace OFDPlatformPlugin.OFDData.KKTResponse
{
    public class KKTSData
    {
        #region PROPERTIES
        public KktList kktList { get; set; }
        #endregion
    }
}

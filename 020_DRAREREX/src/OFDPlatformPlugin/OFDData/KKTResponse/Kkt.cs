/*
 * Shapes of the register list JSON. An organisation has top-level branches, and each branch may
 * hold sub-branches and its own registers. The plugin reads registers from the top-level branches
 * and from their direct sub-branches only.
 */
using System;

namespace OFDPlatformPlugin.OFDData.KKTResponse
{
    public class Kkt
    {
        #region PROPERTIES 
        public string   kktNumber        { get; set; }
        public string   retailAddress    { get; set; }
        public string   kktCheckState    { get; set; }
        /// <summary>
        /// Used as the path segment of the receipts request for this register.
        /// </summary>
        public string   kktRegNumber     { get; set; }
        public string   kktName          { get; set; }
        public DateTime kktRegDate       { get; set; }
        public DateTime kktCheckFNSDate  { get; set; }
        public string   kktFN            { get; set; }
        public string   kktModel         { get; set; }

        #endregion
    }

    public class Branch
    {
        public int      branchId { get; set; }
        public string   branchName { get; set; }        
        /// <summary>
        /// Branches can nest to any depth here, but only one level below the top is read when
        /// gathering registers.
        /// </summary>
        public Branch[] branches { get; set; }
        public Kkt[] kkts { get; set; }
    }

    public class   KktList
    {
        #region PROPERTIES
        public string orgName { get; set; }
        public string orgInn { get; set; }
        public long OrgKpp { get; set; }
        public Branch[] orgBranches { get; set; }
        #endregion
    }
}

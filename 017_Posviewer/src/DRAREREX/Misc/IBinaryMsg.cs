/*
 * Contract for a message that carries named byte-array parameters. Values are read or set one name
 * at a time, copied singly or wholesale from another Msg, or exchanged as a name-to-bytes
 * dictionary. Callers can enumerate the names, count them or test for one. A lookup of an unknown
 * name returns null rather than throwing.
 */
using System;
using System.Collections.Generic;

namespace DRAREREX.Misc
{
    /// <summary> Interface for classes containing binary parameters</summary>
    public interface IBinaryMsg
    {
        /// <summary> Obtain binary parameter by by it's name, or <see langword="null"/> if not found </summary>
        byte[] GetBinaryParam(string name);

        /// <summary> Set binary parameter by name </summary>
        void SetBinaryParam(string name, byte[] value);

        /// <summary> Copy binary parameter by name from another Msg</summary>
        void CopyBinaryParam(Msg srcMsg, string paramName);

        /// <summary> Copy binary parameters from another Msg</summary>
        void CopyBinaryParams(Msg srcMsg);

        /// <summary> Obtain all binary parameters </summary>
        Dictionary<string, Byte[]> GetBinaryParams();

        /// <summary> Set all binary parameters </summary>
        void SetBinaryParams(Dictionary<string, Byte[]> srcParams);

        /// <summary> Obtain enumeration of all binary parameter names </summary>
        IEnumerable<string> GetBinaryParamNames();

        /// <summary> Obtain number of binary parameters </summary>
        int BinaryParamsCount { get; }

        /// <summary> Determine if specific binary parameter exists </summary>
        bool IsBinaryExists(string name);

        bool ContainsBinaryParam(string name);
    }
}

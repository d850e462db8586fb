#region Using Directives


#endregion

namespace Cyteren.MS.Exchange
{
    #region WebDAV Structures

    #region AssemblyConstants

    /// <summary>
    /// This structure simply defines some constant values used 
    /// </summary>
    public struct AssemblyConstants
    {
        public const string MS_EXCHANGE_CONNECTOR_VERSION = "1.5.1.0";
    }

    #endregion

    #endregion
}

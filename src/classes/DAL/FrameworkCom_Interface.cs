/*
 * Declares the members FrameworkCom_Class exposes to COM as a pure dispatch interface, so clients
 * call them late-bound by name or by the DispId numbers given here, and the Guid identifies the
 * interface to COM.
 */
using System.Runtime.InteropServices;

namespace FrameworkCom
{
    #region COM Interface
    /// <summary>
    /// Dispatch interface of FrameworkCom_Class that the IMS programs call
    /// </summary>
    [Guid("5E0C7A43-2D6B-4F8E-9B1A-7C3D5F2E8A61")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface FrameworkCom_Interface
    {
        /// <summary>
        /// A client that has cached a DispId reaches whatever member now carries that number, so
        /// changing or reusing numbers changes what existing callers invoke.
        /// </summary>
        [DispId(1)]
        void GetQueriesAndData(string[] parameters);
        [DispId(2)]
        string GetModuleStatus(string engineName, string dbName, string moduleName, string logLevel);
        [DispId(3)]
        void ExecuteDbChanges(string[] parameters);
        [DispId(4)]
        void GetMeterData(string[] parameters);
        [DispId(5)]
        string GetUtilityVersion(string engineName, string dbName, string utilityName, string logLevel);
        /// <summary>
        /// isActive is the only bool parameter; Caller converts its command-line word with
        /// bool.Parse.
        /// </summary>
        [DispId(6)]
        int InsertUtilityInstallationInfo(string utilityName, string utilityVersion, string dbServiceName, string dbName, bool isActive, string logLevel);
        [DispId(7)]
        int InactivateUtilityInstallInfo(string utilityName, string utilityVersion, string dbServiceName, string dbName, string logLevel);
        /// <summary>
        /// Optional string parameters default to "", which Caller passes, through HasDefaultValue,
        /// for any of them left off its command line.
        /// </summary>
        [DispId(8)]
        string[] GetDBAPasswordWithDrugData(string applicationName, string logLevel, string engineName = "", string dbName = "", string url = "", string branezaID = "");
        [DispId(9)]
        string[] GetDBAPassword(string applicationName, string logLevel, string engineName = "", string dbName = "", string commlinks = "", string applicationPath = "");
        [DispId(10)]
        int InsertReportForSale(string[] parameters);
        [DispId(11)]
        int UpdateReportForSale(string[] parameters);
        [DispId(12)]
        int DeleteReportForSale(string[] parameters);
        [DispId(13)]
        bool ResizeImage(string imagePath);
        [DispId(14)]
        string GetIPAddress();
        [DispId(15)]
        string GetMacAddress();
        [DispId(16)]
        string GetMachineName();
        [DispId(17)]
        string GetOSName();
        [DispId(18)]
        string GetDomainName();
    }
    #endregion
}

/*
 * Error and warning codes, the errors grouped by severity; each virus-scan warning value sits one
 * below its matching error value.
 */
using Microsoft.Win32.SafeHandles;

namespace bralafen.Public
{
    internal enum YassfsDllErrorCode
    {
        // Minor error.
        NotLogin = 1,
        LockedOut = 3,
        FileNoEntry = 50,
        FileExist = 51,
        FileIsDirectory = 52,
        FileNotDirectory = 53,
        FileLocked = 66,
        /// <summary>
        /// Min and Max bound a band of permission codes, 150 to 199.
        /// </summary>
        PermissionsCodeMin = 150,
        PermissionsCodeMax = 199,
        // Major error.
        FailedVirusScanUcompressedFile = 1001,
        FailedVirusScanByFileSize = 1002,
        FailedVirusScanCompressedFile = 1003,
        // Fatal error.
        MountFail = 5000,
    }

    internal enum YassfsDllWarningCode
    {
        FailedVirusScanUncompressedFile = 1000,
        FailedVirusScanByFileSize = 1001,
        FailedVirusScanCompressedFile = 1002,
    }
}

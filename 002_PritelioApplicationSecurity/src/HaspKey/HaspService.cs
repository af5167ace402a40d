namespace Pritelio.Application.Security.HaspKey
{
    /// <summary>
    /// The services that the key classes ask of the HASP device.
    /// </summary>
    public enum HaspService
    {
        /// <summary>
        /// Each member's value is its position, so inserting or reordering changes the values of
        /// those after it.
        /// </summary>
        IsHasp,
        KeyIdRead,
        SecureId,
        HaspReadCommand,
        HaspWriteCommand,
        HaspReadBlockCommand,
        HaspWriteBlockCommand,
        EncryptString,
        CryptStringApi_ReadRecord,
        CryptStringApi_WriteRecord,
        FillRecord,
        ReadRecord,
        EraseRecord,
        GetRtc,
        SetRtc,
        GetFeatureInfo,
        Number,
        Locate,
        SetFileName,
        Login,
        Logout,
        PreventNag,
        GetLastError,
        GetId,
        GetIdInfoChallengeResponse,
        QueryNetHaspLicense,
        Read,
        Write,
        ReadBlock,
        WriteBlock,
        ReadFile,
        WriteFile,
        ReadBlockInFile,
        WriteBlockInFile
    }
}

namespace CALBETOR.Integration.App
{
    /// <summary>
    /// The keys of the Application.Properties that each program sets and the shared views read.
    /// </summary>
    public static class CommonAppProperties
    {
        public const string ApplicationTitle = "ApplicationTitle";
        public const string HeadEndTitle = "HeadEndTitle";
        public const string ReportedDeviceNameMaxLength = "ReportedDeviceNameMaxLength";
        public const string DeviceNameEditButtonVisibility = "DeviceNameEditButtonVisibility";
        public const string GenetecLogoVisibility = "GenetecLogoVisibility";
        public const string EULA = "EULA";
        public const string DeviceNameValidationRegex = "DeviceNameValidationRegex";
        public const string DeviceNameValidationWarning = "DeviceNameValidationWarning";
    }
}

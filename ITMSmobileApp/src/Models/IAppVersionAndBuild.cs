namespace ITMSmobileApp.Models
{
    /// <summary>
    /// Interface for AppVersionAndBuild
    /// </summary>
    public interface IAppVersionAndBuild
    {
        /// <summary>
        /// Gets the version number.
        /// </summary>
        string GetVersionNumber();

        /// <summary>
        /// Gets the build number.
        /// </summary>
        string GetBuildNumber();        
    }
}

using System;

namespace InTheHand.WindowsMobile
{
    /// <summary>
    /// Registers an application that the system starts when the event it waits for occurs, while
    /// the application is not running.
    /// </summary>
    public interface IApplicationLauncher
    {
        /// <summary>Registers the running application under applicationLaunchId.</summary>
        void EnableApplicationLauncher(string applicationLaunchId);
        /// <summary>Registers the application file under applicationLaunchId.</summary>
        void EnableApplicationLauncher(string applicationLaunchId, string applicationFileName);
        /// <summary>Registers the application file, with its arguments, under applicationLaunchId.</summary>
        void EnableApplicationLauncher(string applicationLaunchId, string applicationFileName, string arguments);
        /// <summary>Removes the registration.</summary>
        void DisableApplicationLauncher();
        /// <summary>The id the application is registered under.</summary>
        string ApplicationLaunchId { get; }
        /// <summary>The application the system starts.</summary>
        string ApplicationToLaunch { get; }
        /// <summary>The arguments the application is started with.</summary>
        string ApplicationArguments { get; }
    }

    /// <summary>
    /// The application launcher registration could not be read, written or removed.
    /// </summary>
    public class ApplicationLauncherEnableException : Exception
    {
        /// <summary>
        /// Creates the exception.
        /// </summary>
        public ApplicationLauncherEnableException()
            : base("The application launcher could not be enabled or disabled.")
        {
        }
    }
}

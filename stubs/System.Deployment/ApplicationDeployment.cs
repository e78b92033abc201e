// Stand-in for ClickOnce deployment (System.Deployment.Application of the .NET Framework).
// The application here is never started by ClickOnce, so it answers as one that is not
// network-deployed, and what needs a deployment throws InvalidDeploymentException as the
// framework does.
using System;

namespace System.Deployment.Application
{
    /// <summary>
    /// The ClickOnce deployment of the running application.
    /// </summary>
    public sealed class ApplicationDeployment
    {
        private ApplicationDeployment()
        {
        }

        /// <summary>
        /// Always false: the application is not started through ClickOnce.
        /// </summary>
        public static bool IsNetworkDeployed
        {
            get { return false; }
        }

        /// <summary>
        /// Throws InvalidDeploymentException, as the framework does for an application that is not
        /// network-deployed.
        /// </summary>
        public static ApplicationDeployment CurrentDeployment
        {
            get { throw new InvalidDeploymentException("Application identity is not set."); }
        }

        /// <summary>
        /// The deployed version; there is no instance without a deployment.
        /// </summary>
        public Version CurrentVersion
        {
            get { throw new InvalidDeploymentException("Application identity is not set."); }
        }

        /// <summary>
        /// Where updates come from; there is no instance without a deployment.
        /// </summary>
        public Uri UpdateLocation
        {
            get { throw new InvalidDeploymentException("Application identity is not set."); }
        }
    }

    /// <summary>
    /// Thrown when the application has no valid ClickOnce deployment.
    /// </summary>
    [Serializable]
    public class InvalidDeploymentException : SystemException
    {
        public InvalidDeploymentException(string message)
            : base(message)
        {
        }
    }
}

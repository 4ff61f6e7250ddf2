namespace Vallenex
{
    internal sealed class ThisAssembly
    {
        internal const string AssemblyCompany = "Bratatra";
        internal const string AssemblyProduct = "Zoomin";
        internal const string AssemblyCopyright = "Copyright © 2014. All rights reserved.";
        internal const string AssemblyConfiguration = "Release";
        internal const string AssemblyVersion = "3.5.313";
        internal const string AssemblyFileVersion = "3.5.313";
        internal const string AssemblyInformationalVersion = "3.5.313";

        /// <summary>
        /// The private constructor stops the class from being instantiated, so only its constants
        /// are used.
        /// </summary>
        private ThisAssembly()
        {
        }
    }
}

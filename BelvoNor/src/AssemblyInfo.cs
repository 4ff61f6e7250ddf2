using System;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security;

// General Configuration
[assembly: AssemblyCompany("Bratatra")]
[assembly: AssemblyProduct("Zoomin")]
[assembly: AssemblyCopyright("Copyright © 2014. All rights reserved.")]
#if DEBUG
[assembly: AssemblyConfiguration("Debug")]
#else
[assembly: AssemblyConfiguration("Release")]
#endif

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("DD9DEC12-DA1F-40CD-876D-66F2A9910801")]

// Version information for an assembly consists of the following four values:
//
// Major Version
// Minor Version 
// Build Number
// Revision

[assembly: AssemblyVersion("3.5.313")]
[assembly: AssemblyFileVersion("3.5.313")]
[assembly: AssemblyInformationalVersion("3.5.313")]

// DELAY CONFIGURATION
#if DEBUG
[assembly: AssemblyDelaySign(false)]
#else
[assembly: AssemblyDelaySign(true)]
#endif

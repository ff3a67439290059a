using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;

// General Information about an assembly is controlled through the following
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("DDCPlugIn")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("SOLVOLIX")]
[assembly: AssemblyProduct("DDCPlugIn")]
[assembly: AssemblyCopyright("Copyright (C) SOLVOLIX 2005")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// Allow Anonymous remoting.
[assembly:SecurityPermissionAttribute(SecurityAction.RequestMinimum, SerializationFormatter = true, Infrastructure = true)]
// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//
[assembly: AssemblyVersion("2.7.9.0")]

//
// In order to sign your assembly you must specify a key to use. Refer to the 
// Microsoft .NET Framework documentation for more information on assembly signing.
//
// Use the attributes below to control which key is used for signing. 
//
// Notes: 
//   (*) If no key is specified, the assembly is not signed.
//   (*) KeyName refers to a key that has been installed in the Crypto Service
//       Provider (CSP) on your machine. KeyFile refers to a file which contains
//       a key.
//   (*) If the KeyFile and the KeyName values are both specified, the 
//       following processing occurs:
//       (1) If the KeyName can be found in the CSP, that key is used.
//       (2) If the KeyName does not exist and the KeyFile does exist, the key 
//           in the KeyFile is installed into the CSP and used.
//   (*) In order to create a KeyFile, you can use the sn.exe (Strong Name) utility.
//       When specifying the KeyFile, the location of the KeyFile should be
//       relative to the project output directory which is
//       %Project Directory%\obj\<configuration>. For example, if your KeyFile is
//       located in the project directory, you would specify the AssemblyKeyFile 
//       attribute as [assembly: AssemblyKeyFile("..\\..\\mykey.snk")]
//   (*) Delay Signing is an advanced option - see the Microsoft .NET Framework
//       documentation for more information on this.
//
[assembly: AssemblyDelaySign(false)]
[assembly: AssemblyKeyFile("SignedKeyPair.snk")]
[assembly: AssemblyKeyName("")]

// The tests reach the internal SDK wrapper; they are signed with the same key.
[assembly: InternalsVisibleTo("Tests, PublicKey=0024000004800000940000000602000000240000525341310004000001000100c33a7620518d7745a1e50697101e610d9ef71a69df7c398feeb44755ffeea8f784d1d8b7af28fb9bcbc202796c5bd8d6e54e13a03290f3be3b49afdb57d6dfaf62ee367f991030cb2ed4fbb2ffa65e2d2b3f03e266c18d0d51b7ee5393336acadfd3638348e58ba4be24615b2b7416527043562bab0520b63197cb0c8f105fc1")]

/*
 * Reads and writes the registry entries under HKEY_LOCAL_MACHINE\SOFTWARE\JavaSoft for a JDK and a
 * JRE. Each kit key has a CurrentVersion value that names a subkey, and that subkey's JavaHome
 * value holds the install folder. readRegistry fills the four cached strings that the properties
 * return. The register methods write a folder under the version read from that folder's release
 * file.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace Be.Velsatra
{
	public class JavaRegistrer
	{
		private const string jdkKey = @"SOFTWARE\JavaSoft\Java Development Kit";
		private const string jreKey = @"SOFTWARE\JavaSoft\Java Runtime Environment";
		/// <summary>
		/// All four stay empty until readRegistry runs, and registering does not update them, so
		/// callers must call readRegistry again to see new values.
		/// </summary>
		private string jdkVersion = "";
		private string jdkHomeValue = "";
		private string jreVersion = "";
		private string jreHomeValue = "";
		
		public string JdkVersion { get { return this.jdkVersion; } }
		public string JdkHomeValue { get { return this.jdkHomeValue; } }
		public string JreVersion { get { return this.jreVersion; } }
		public string JreHomeValue { get { return this.jreHomeValue; } }
		
		public void readRegistry()
		{
			this.readKit( jdkKey, out this.jdkVersion, out this.jdkHomeValue );
			this.readKit( jreKey, out this.jreVersion, out this.jreHomeValue );
		}
		
		public void registerJDK( string dir )
		{
			this.registerKit( jdkKey, dir );
		}
		
		public void registerJRE( string dir )
		{
			this.registerKit( jreKey, dir );
		}
		
		/// <summary>
		/// A missing key, value or subkey leaves the version or the folder empty.
		/// </summary>
		private void readKit( string kitKey, out string version, out string home )
		{
			version = "";
			home = "";
			using( RegistryKey kit = Registry.LocalMachine.OpenSubKey( kitKey ) )
			{
				if( kit == null )
					return;
				// The version is also the name of the subkey opened next: CurrentVersion 1.8 leads
				// to the subkey 1.8 and its JavaHome value.
				version = kit.GetValue( "CurrentVersion", "" ).ToString();
				using( RegistryKey current = kit.OpenSubKey( version ) )
				{
					if( current != null )
						home = current.GetValue( "JavaHome", "" ).ToString();
				}
			}
		}
		
		/// <summary>
		/// Takes the version from the folder's release file, or keeps the one registered now.
		/// </summary>
		private void registerKit( string kitKey, string dir )
		{
			using( RegistryKey kit = Registry.LocalMachine.CreateSubKey( kitKey ) )
			{
				// A version from the release file wins; without one, the folder replaces the
				// JavaHome of the version already registered.
				string version = this.readReleaseVersion( dir ) ?? kit.GetValue( "CurrentVersion", "" ).ToString();
				kit.SetValue( "CurrentVersion", version );
				using( RegistryKey current = kit.CreateSubKey( version ) )
				{
					current.SetValue( "JavaHome", dir );
				}
			}
		}
		
		private string readReleaseVersion( string dir )
		{
			string release = Path.Combine( dir, "release" );
			if( !File.Exists( release ) )
				return null;
			foreach( string line in File.ReadAllLines( release ) )
			{
				if( line.StartsWith( "JAVA_VERSION=" ) )
					return line.Substring( "JAVA_VERSION=".Length ).Trim().Trim( '"' );
			}
			return null;
		}
	}
}

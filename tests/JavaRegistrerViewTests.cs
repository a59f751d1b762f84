/*
 * Tests the registrar window end to end. Each test clears the JavaSoft tree and may seed registry
 * entries or kit folders with release files. It then opens the window with JAVA_HOME and JRE_HOME
 * set, edits text fields or clicks buttons, and checks the registry and the summary label.
 * Controls are looked up by name, so renaming them in the window breaks these tests.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Be.Velsatra.Tests
{
	/// <summary>
	/// Drives the real window on Mono's registry, kept in a temporary folder of this test run.
	/// All tests share that registry, so they stay in this one class and never run in parallel.
	/// </summary>
	public class JavaRegistrerViewTests : IDisposable
	{
		private const string jdkKey = @"SOFTWARE\JavaSoft\Java Development Kit";
		private readonly string tempDir;
		private JavaRegistrerView view;
		
		static JavaRegistrerViewTests()
		{
			// Set in the static constructor so the path is in place before any test first touches
			// the registry; one folder serves the whole run.
			string registryDir = Path.Combine( Path.GetTempPath(), "JavaRegistrerTests-" + Guid.NewGuid() );
			Environment.SetEnvironmentVariable( "MONO_REGISTRY_PATH", registryDir );
		}
		
		public JavaRegistrerViewTests()
		{
			// Passing false allows the tree to be missing, so each test starts with nothing
			// registered.
			Registry.LocalMachine.DeleteSubKeyTree( @"SOFTWARE\JavaSoft", false );
			this.tempDir = Path.Combine( Path.GetTempPath(), "JavaRegistrerTests-" + Guid.NewGuid() );
			Directory.CreateDirectory( this.tempDir );
		}
		
		public void Dispose()
		{
			if( this.view != null )
				this.view.Dispose();
			Directory.Delete( this.tempDir, true );
		}
		
		private JavaRegistrerView openView( string javaHome, string jreHome )
		{
			// The window fills its folder fields from these variables, as the first test asserts;
			// passing null removes a variable.
			Environment.SetEnvironmentVariable( "JAVA_HOME", javaHome );
			Environment.SetEnvironmentVariable( "JRE_HOME", jreHome );
			// Kept in the field so Dispose can close it and the chooser timer can tell it apart
			// from the dialog.
			this.view = new JavaRegistrerView();
			this.view.Show();
			return this.view;
		}
		
		private T find<T>( string name ) where T : Control
		{
			// Searches nested controls and takes the first match; an unknown name throws
			// IndexOutOfRangeException.
			return (T) this.view.Controls.Find( name, true )[0];
		}
		
		private string makeKit( string name, string release )
		{
			string dir = Path.Combine( this.tempDir, name );
			Directory.CreateDirectory( dir );
			// A null release leaves the folder without a release file, which tests the fallback to
			// the registered version.
			if( release != null )
				File.WriteAllText( Path.Combine( dir, "release" ), release );
			return dir;
		}
		
		private static string registered( string kitKey, string version )
		{
			using( RegistryKey kit = Registry.LocalMachine.OpenSubKey( kitKey + @"\" + version ) )
			{
				return kit == null ? null : (string) kit.GetValue( "JavaHome" );
			}
		}
		
		[Fact]
		public void OpensWithRegisteredValuesAndEnvironmentFolders()
		{
			using( RegistryKey kit = Registry.LocalMachine.CreateSubKey( jdkKey ) )
			{
				kit.SetValue( "CurrentVersion", "1.8" );
				using( RegistryKey current = kit.CreateSubKey( "1.8" ) )
					current.SetValue( "JavaHome", "/opt/jdk8" );
			}
			
			this.openView( "/env/jdk", "/env/jre" );
			
			// No JRE is registered: its values stay empty.
			Assert.Equal( "JDK: \n   version: 1.8\n   dir: /opt/jdk8\nJRE:\n    version: \n    dir: ",
				this.find<Label>( "definedValuesTxt" ).Text );
			Assert.Equal( "/env/jdk", this.find<TextBox>( "jdkRealDirTF" ).Text );
			Assert.Equal( "/env/jre", this.find<TextBox>( "jreRealDirTF" ).Text );
		}
		
		[Fact]
		public void RegisterWritesBothKitsAndShowsThem()
		{
			string jdk = this.makeKit( "jdk", "IMPLEMENTOR=\"Test\"\nJAVA_VERSION=\"1.8.0_202\"\n" );
			string jre = this.makeKit( "jre", "JAVA_VERSION=\"1.8.0_201\"\n" );
			this.openView( null, null );
			
			this.find<TextBox>( "jdkRealDirTF" ).Text = jdk;
			this.find<TextBox>( "jreRealDirTF" ).Text = jre;
			this.find<Button>( "submitBtn" ).PerformClick();
			
			Assert.Equal( jdk, registered( jdkKey, "1.8.0_202" ) );
			Assert.Equal( jre, registered( @"SOFTWARE\JavaSoft\Java Runtime Environment", "1.8.0_201" ) );
			Assert.Equal( "JDK: \n   version: 1.8.0_202\n   dir: " + jdk + "\nJRE:\n    version: 1.8.0_201\n    dir: " + jre,
				this.find<Label>( "definedValuesTxt" ).Text );
		}
		
		[Fact]
		public void FolderWithoutReleaseKeepsRegisteredVersion()
		{
			string jdk = this.makeKit( "jdk", "JAVA_VERSION=\"11.0.2\"\n" );
			string moved = this.makeKit( "moved", null );
			// The first click registers 11.0.2 from the release file. The second click gives a
			// folder with no release file, so the version must stay 11.0.2 while JavaHome moves.
			this.openView( jdk, jdk );
			this.find<Button>( "submitBtn" ).PerformClick();
			
			this.find<TextBox>( "jdkRealDirTF" ).Text = moved;
			this.find<Button>( "submitBtn" ).PerformClick();
			
			Assert.Equal( moved, registered( jdkKey, "11.0.2" ) );
			Assert.StartsWith( "JDK: \n   version: 11.0.2\n   dir: " + moved + "\n", this.find<Label>( "definedValuesTxt" ).Text );
		}
		
		[Fact]
		public void ChangeFillsTheFieldOnlyOnOk()
		{
			this.openView( "/env/jdk", "/env/jre" );
			foreach( string kit in new string[] { "jdk", "jre" } )
			{
				TextBox field = this.find<TextBox>( kit + "RealDirTF" );
				field.Text = "/typed/" + kit;
				// Cancel must keep the typed text; OK must fill in the chooser's selection, which
				// here is expected to be the environment folder.
				this.closeChooserWith( DialogResult.Cancel, kit + "RealDirBtn" );
				Assert.Equal( "/typed/" + kit, field.Text );
				
				this.closeChooserWith( DialogResult.OK, kit + "RealDirBtn" );
				Assert.Equal( "/env/" + kit, field.Text );
			}
		}
		
		/// <summary>
		/// Clicks a "change..." button and closes the folder chooser it opens with the given result.
		/// </summary>
		private void closeChooserWith( DialogResult result, string buttonName )
		{
			// PerformClick opens the chooser modally and blocks, so this timer, which ticks on the
			// same message loop, closes it. Every 300 ms it looks for an open form other than the
			// window.
			Timer timer = new Timer();
			timer.Interval = 300;
			timer.Tick += delegate
			{
				foreach( Form form in Application.OpenForms )
				{
					if( form != this.view )
					{
						timer.Stop();
						// Setting DialogResult on a modal form ends its ShowDialog with that
						// result.
						form.DialogResult = result;
						return;
					}
				}
			};
			timer.Start();
			this.find<Button>( buttonName ).PerformClick();
			// Runs only after the dialog has closed, because PerformClick blocks until then.
			timer.Dispose();
		}
	}
}

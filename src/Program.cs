/*
 * Runs the registrar window on the WinForms message loop.
 */
using System;
using System.Windows.Forms;

namespace Be.Velsatra
{
	public class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run( new JavaRegistrerView() );
		}
	}
}

/*
 * Stands in for WPF's PresentationFramework.dll, which Mono does not have. The Library's dialogs
 * have overloads taking a WPF Window beside their Windows Forms ones; Mono loads the Window type
 * to tell the overloads apart, even when a Forms host calls the Forms one. This assembly gives it
 * the type; it is only copied to the run folder and never compiled against (the build uses the
 * reference assemblies).
 */
[assembly: System.Reflection.AssemblyVersion("4.0.0.0")]

namespace System.Windows
{
	public class Window
	{
	}
}

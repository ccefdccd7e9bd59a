// Stand-in for the Windows Script Host COM interop library (IWshRuntimeLibrary), which cannot be
// had: CaptureForm only imports the namespace, so an empty namespace is all it needs. It is
// compiled into RecordIt.exe, since a namespace without types is not visible from another assembly.
namespace IWshRuntimeLibrary
{
}

// Stand-in for WPF's System.Windows.Media.Color, compiled into the tests only: WPF does not load
// off Windows, and Player and PlayerHolder use Color only as a type.
namespace System.Windows.Media
{
    public struct Color
    {
    }
}

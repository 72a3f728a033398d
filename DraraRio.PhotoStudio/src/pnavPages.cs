/*
 * Names where a return navigation came from; each page shown here sets other.
 */
namespace DraraRio.PhotoStudio
{
    public enum pnavPages
    {
        none,
        other,
        colorpicker
    }
}

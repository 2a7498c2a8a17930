/*
 * Empty helper class: only a parameterless constructor, no fields or methods.
 */
namespace InstructorApp.Helper
{
    public class KayakoHelper
    {
        public KayakoHelper()
        {
        }
    }
}

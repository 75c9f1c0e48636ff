/*
 * An empty class.
 */
namespace Sample
{
    public class Class1
    {
    }
}

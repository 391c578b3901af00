/*
 * Holds one class whose single method returns a fixed test string.
 */
namespace SampleAssembly
{
    public class Class1
    {
        public string TestMessage1()
        {
            return "Test from assembly1!";
        }
    }
}

/*
 * Returns a fixed text message from an instance method that uses no state or input.
 */
namespace SampleAssembly2
{
    public class Class1
    {
        public string TestMessage1() 
        {
            return "Test from assembly2!";
        }
    }
}

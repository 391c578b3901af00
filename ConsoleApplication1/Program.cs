/*
 * Prints one message from a class in each of two sample assemblies, then waits for Enter. A
 * Utility instance is created first, and the types from both assemblies are only reached through
 * MessageRunner's methods.
 */
using System;
using System.Runtime.CompilerServices;
using DBRef;
using SampleAssembly;
using SampleAssembly2;

namespace ConsoleApplication1
{
    class Program
    {
        static void Main(string[] args)
        {
            // Keep this before the TestMethod calls, since those are the first code to touch types
            // from the sample assemblies.
            Utility commonUtil = new Utility();

            MessageRunner cls1 = new MessageRunner();

            Console.WriteLine(cls1.TestMethod1());
            Console.WriteLine(cls1.TestMethod2());
            Console.WriteLine("Press ENTER to exit");
            Console.ReadLine();
        }
    }
    public class MessageRunner
    {
        // Not inlined into Main: the sample assemblies must be loaded only after new Utility()
        // has hooked the resolver.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string TestMethod1() {
            // Both sample assemblies define Class1, so the namespace-qualified name chooses the
            // one in SampleAssembly.
            SampleAssembly.Class1 cls1 = new SampleAssembly.Class1();
            return cls1.TestMessage1();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string TestMethod2()
        {
            // This qualified name picks SampleAssembly2's Class1.
            SampleAssembly2.Class1 cls1 = new SampleAssembly2.Class1();
            return cls1.TestMessage1();
        }

    }
}

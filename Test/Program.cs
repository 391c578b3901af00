using System;
using DBRef;

namespace Test
{
    public class Program
    {
        public static void Main(string[] args)
        {
            // The connection string is the "DBRef" entry of this program's App.config.
            var db = new Database(System.Configuration.ConfigurationManager.ConnectionStrings["DBRef"].ConnectionString);
            ShowMessage();
            // Blocks until Enter is pressed so the console window stays open to show the message.
            Console.ReadLine();
        }

        // Kept out of Main and not inlined: SampleAssembly is loaded only after the resolver is hooked.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void ShowMessage()
        {
            var c1 = new  SampleAssembly.Class1();
            Console.WriteLine(c1.TestMessage1());
        }
    }
}

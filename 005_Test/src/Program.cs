using System;
using DBRef;

namespace Test
{
    public class Program
    {
        public static void Main(string[] args)
        {
            // Trusted_Connection=yes uses the current Windows account instead of a SQL login.
            var db = new Database("Server=dbhost.example\\SQLDB01;Database=DBREF;Trusted_Connection=yes;");
            var c1 = new  SampleAssembly.Class1();
            Console.WriteLine(c1.TestMessage1());
            // Blocks until Enter is pressed so the console window stays open to show the message.
            Console.ReadLine();
        }
    }
}

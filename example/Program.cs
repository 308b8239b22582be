using System;
using System.Linq;
using System.Reflection;
using Grasshopper;
using Grasshopper.Kernel;

namespace DorteTor.Example
{
    /// <summary>
    /// Does Grasshopper's part: loads DorteTor.dll through the stand-in host and prints what it
    /// offers.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var server = Instances.ComponentServer;
            if (!server.LoadAssembly(Assembly.LoadFrom(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DorteTor.dll"))))
            {
                Console.WriteLine("The plug-in stopped its own loading.");
                return 1;
            }

            var info = server.Libraries.Single();
            Console.WriteLine($"{info.Name} {info.AssemblyVersion}");
            Console.WriteLine(info.Description);
            Console.WriteLine($"Author: {info.AuthorName} <{info.AuthorContact}>");
            Console.WriteLine($"Tab: {server.CategoryShortNames["DorteTor"]} '{server.CategorySymbols["DorteTor"]}'");
            foreach (var category in server.ObjectsByCategory())
            {
                foreach (var sub in category.OrderBy(g => g.Key))
                    Console.WriteLine($"  {category.Key} / {sub.Key}: {sub.Count()} components");
            }
            return 0;
        }
    }
}

using System;

namespace DorteTor
{
    /// <summary>
    /// Random.Shared for the .NET Framework run under Mono, which lacks it.
    /// </summary>
    internal static class RandomExtensions
    {
        [ThreadStatic]
        private static Random? instance;

        extension(Random)
        {
            /// <summary>
            /// A Random for the calling thread, seeded once per thread, since Random itself is not
            /// safe to share between threads.
            /// </summary>
            public static Random Shared => instance ??= new Random(Guid.NewGuid().GetHashCode());
        }
    }
}

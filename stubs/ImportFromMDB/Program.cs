// Stand-in for the host's MDB import helper program, which the module starts before an import and
// stops after it. It serves nothing here: it stays up a moment and exits by itself, since under
// Mono Process.Responding is always false and the module waits for the helper to exit.
using System.Threading;

namespace Welrilio.ImportFromMDB
{
    public static class Program
    {
        public static void Main()
        {
            Thread.Sleep(500);
        }
    }
}

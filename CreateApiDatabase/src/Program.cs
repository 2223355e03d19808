/*
 * Sends one GET request to the URL in the first argument and discards the response.
 */
using System.Net.Http;

namespace CreateApiDatabase
{
    class Program
    {
        static void Main(string[] args)
        {
            // With no arguments the program exits without doing anything.
            if (args.Length < 1) return;
            string url = args[0];
            HttpClient client = new HttpClient();
            // Result blocks until the request completes, and any failure, including a malformed
            // URL, is swallowed.
            try { _ = client.GetAsync(url).Result; } catch { }
        }
    }
}

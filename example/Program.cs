using System;

namespace CheckmeLongtimeDataViewer
{
    /// <summary>
    /// Prints the browser's data folder, then the Shift-JIS form of each argument, one a line.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string storeDirectory = CheckmeBrowserStoreDirectorySearch.getStoreDirectory();
            Console.WriteLine(storeDirectory ?? "No data folder of the browser was found.");

            foreach (string text in args)
            {
                Console.WriteLine(CheckmeBrowserStoreDirectorySearch.ToShiftJis(text));
            }
        }
    }
}

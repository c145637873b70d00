/*
 * Starts the export: builds DateBase_Export, launches its writer and reader threads plus a
 * heartbeat that prints every 10 seconds, then waits for a key.
 */
using System;
using System.Threading;

namespace Ora_To_MySQL_QUALENIA
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                DateBase_Export pr = new DateBase_Export();
                pr.Start_Write();
                pr.Start_Read();
                new Thread(() =>
                {
                    while (true)
                    {
                        Console.WriteLine("Program is live");
                        Thread.Sleep(10000);
                    }

                }).Start();
            }
            catch (Exception error)
            {
                // Catches only failures while building and starting; exceptions thrown inside the
                // threads never reach this handler.
                Console.WriteLine(error.Message);
            }
            Console.WriteLine("Нажмите любую клавишу ...");
            // The started threads are foreground threads, so the process keeps running after a key
            // is pressed and Main returns.
            Console.ReadKey();
        }
    }
}

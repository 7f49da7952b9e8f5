/*
 * Reads a directory path from the console and runs each top-level file in it through its own
 * Tower. The file is imported, then solved and written beside it under the same base name with the
 * extension ".9". A failure in loading, solving or writing is reported, and the loop moves on to
 * the next file.
 */
using Competition.Common;
using System;
using System.IO;

namespace PartOne
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("Zadejte zdrojovy adresar");
            
            var targetPath = Console.ReadLine();
            var files = Directory.EnumerateFiles(targetPath);

            foreach (var file in files)
            {
                Console.WriteLine("Zpracovávání souboru:"+file);
                // A fresh Tower per file keeps one file's imported instance state out of the next
                // solve.
                Tower tower = new Tower();

                try
                {
                    //loading
                    using (var stream = File.Open(file, FileMode.Open))
                    {

                        tower.Import(stream);
                    }


                    //processing and saving
                    using (var stream = File.Open(Path.Combine(Path.GetDirectoryName(file),
                        Path.GetFileNameWithoutExtension(file) + ".9"), FileMode.Create))
                    {
                        // FileMode.Create overwrites any existing ".9" output from an earlier run.
                        tower.SolveBlocksWithSaving(stream);
                    }
                    Console.WriteLine("Soubor uspesne zpracovan:" + file);
                   
                }
                catch (Exception)
                {
                    Console.WriteLine("Zpracovávání souboru skoncilo neuspesne:" + file);
                    continue;
                }
            }
            // Keeps the console window open until a key is pressed.
            Console.ReadKey();
        }
       

    }


   
    }

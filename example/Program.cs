// A host program's part: it watches the improvement program, sends values of each kind for one
// group to the SUT service through SutConnect, and reads them back.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using JaldeMex.SutContracts;

namespace JaldeMex.SutBrick.Example
{
    class Program
    {
        static void Main()
        {
            Console.WriteLine("Upload allowed: " + ImprovementProgramWatcher.IsSutUploadAllowed);
            ImprovementProgramWatcher.SutUploadAllowedChanged += (sender, e) =>
                Console.WriteLine("Upload allowed changed to: " + e.UploadAllowed);

            // A group of its own for each run, so nothing that an earlier run sent is read back.
            GroupSelector group = new GroupSelector { Name = "example-" + Process.GetCurrentProcess().Id };

            using (SutConnect sut = new SutConnect())
            {
                string message;
                Console.WriteLine("Ping: " + sut.PingService(out message) + " " + message);

                sut.SetApplicationValue(group, "app", "width", 1.5);
                sut.SetApplicationValues(group, "app", "size", new List<NameValuePair>
                {
                    new NameValuePair { Name = "height", Value = 2 },
                    new NameValuePair { Name = "depth", Value = 3 }
                });
                sut.SetApplicationCharacteristic(group, "app", "colour", "blue");
                sut.IncreaseProductCounter(group, "runs");
                sut.UpdateProductMinMaxAvgValue(group, "load", 4);
                sut.UpdateProductMinMaxAvgValues(group, new List<NameValuePair>
                {
                    new NameValuePair { Name = "load", Value = 8 }
                });
                sut.SetProductValue(group, "edition", "pro");
                sut.SetProductValue(group, "speed", 7.0);

                // At most 10 s: with no service the worker keeps retrying its first item. Once the
                // queue is empty the last item may still be on its way, hence the short wait after.
                for (int i = 0; i < 100 && sut.QueueIsEmpty() == false; i++)
                {
                    Thread.Sleep(100);
                }
                Thread.Sleep(500);

                double number;
                string text;
                MinMaxAvgNou minMaxAvg;
                Print("Application value width", sut.GetApplicationValue(group, "app", "width", out number), number);
                Print("Application value height", sut.GetApplicationValue(group, "app", "height", out number), number);
                Print("Application value depth", sut.GetApplicationValue(group, "app", "depth", out number), number);
                Print("Application characteristic colour", sut.GetApplicationCharacteristic(group, "app", "colour", out text), text);
                Print("Product counter runs", sut.GetProductCounter(group, "runs", out number), number);
                bool found = sut.GetProductMinMaxAvgValue(group, "load", out minMaxAvg);
                Print("Product min/max/avg/count load", found, found ? minMaxAvg.Min + "/" + minMaxAvg.Max + "/" + minMaxAvg.Avg + "/" + minMaxAvg.Nou : null);
                Print("Product value edition", sut.GetProductValue(group, "edition", out text), text);
                Print("Product value speed", sut.GetProductValue(group, "speed", out number), number);
            }
        }

        static void Print(string what, bool found, object value)
        {
            Console.WriteLine(what + ": " + (found ? value : "not found"));
        }
    }
}

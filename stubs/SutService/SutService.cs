// Stand-in for the SUT service, a Windows service at net.pipe://localhost/SutService that is not on
// these machines. It keeps what it is sent in memory, each group's values apart, serves the pipe
// "SutService" that the channels of stubs/ServiceModel call, and prints each call it takes.
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using JaldeMex.SutContracts;

namespace JaldeMex.SutService
{
    public class SutService : ISutService
    {
        const string PipeName = "SutService";

        /// <summary>Each value under its kind, group and names.</summary>
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        static void Main()
        {
            SutService service = new SutService();
            Console.WriteLine("SUT service stand-in: serving the pipe " + PipeName);
            while (true)
            {
                // The next instance waits before this one is served, so the pipe is never gone.
                NamedPipeServerStream pipe = new NamedPipeServerStream(PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
                pipe.WaitForConnection();
                ThreadPool.QueueUserWorkItem(state => service.Serve(pipe));
            }
        }

        /// <summary>
        /// Takes a call (the method's name and its arguments) and answers with an error text (null
        /// when it went through), the return value and the arguments with the out values set.
        /// </summary>
        void Serve(NamedPipeServerStream pipe)
        {
            using (pipe)
            {
                try
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    object[] request = (object[])formatter.Deserialize(pipe);
                    string methodName = (string)request[0];
                    object[] args = (object[])request[1];
                    Console.WriteLine(methodName + "(" + string.Join(", ", args.Select(arg => arg is GroupSelector group ? "group " + group.Name : arg)) + ")");

                    object[] reply;
                    try
                    {
                        object result = typeof(ISutService).GetMethod(methodName).Invoke(this, args);
                        reply = new object[] { null, result, args };
                    }
                    catch (Exception ex)
                    {
                        reply = new object[] { (ex.InnerException ?? ex).Message };
                    }
                    formatter.Serialize(pipe, reply);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Call failed: " + ex.Message);
                }
            }
        }

        static string Key(string kind, GroupSelector groupSelector, params string[] names)
        {
            return kind + "\u0001" + groupSelector?.Name + "\u0001" + string.Join("\u0001", names);
        }

        void Store(string key, object value)
        {
            lock (values)
            {
                values[key] = value;
            }
        }

        bool Fetch<T>(string key, out T value)
        {
            lock (values)
            {
                object stored;
                bool found = values.TryGetValue(key, out stored) && stored is T;
                value = found ? (T)stored : default(T);
                return found;
            }
        }

        public void SetApplicationValue(GroupSelector groupSelector, string applicationId, string valueName, double value)
        {
            Store(Key("ApplicationValue", groupSelector, applicationId, valueName), value);
        }

        public void SetApplicationCharacteristic(GroupSelector groupSelector, string applicationId, string characteristicName, string value)
        {
            Store(Key("ApplicationCharacteristic", groupSelector, applicationId, characteristicName), value);
        }

        public void SetStringProductValue(GroupSelector groupSelector, string valueName, string value)
        {
            Store(Key("StringProductValue", groupSelector, valueName), value);
        }

        public void SetNumericProductValue(GroupSelector groupSelector, string valueName, double value)
        {
            Store(Key("NumericProductValue", groupSelector, valueName), value);
        }

        public void IncreaseProductCounter(GroupSelector groupSelector, string valueName, double increment)
        {
            string key = Key("ProductCounter", groupSelector, valueName);
            lock (values)
            {
                double counter;
                Fetch(key, out counter);
                Store(key, counter + increment);
            }
        }

        public void UpdateProductMinMaxAvgValue(GroupSelector groupSelector, string valueName, double value)
        {
            string key = Key("ProductMinMaxAvgValue", groupSelector, valueName);
            lock (values)
            {
                MinMaxAvgNou old;
                if (Fetch(key, out old) == false)
                {
                    old = new MinMaxAvgNou { Min = value, Max = value };
                }
                // A new object each time, so a reply being written never sees a half-made update.
                Store(key, new MinMaxAvgNou
                {
                    Min = Math.Min(old.Min, value),
                    Max = Math.Max(old.Max, value),
                    Avg = (old.Avg * old.Nou + value) / (old.Nou + 1),
                    Nou = old.Nou + 1
                });
            }
        }

        public bool GetApplicationValue(GroupSelector groupSelector, string applicationId, string valueName, out double value)
        {
            return Fetch(Key("ApplicationValue", groupSelector, applicationId, valueName), out value);
        }

        public bool GetApplicationCharacteristic(GroupSelector groupSelector, string applicationId, string characteristicName, out string value)
        {
            return Fetch(Key("ApplicationCharacteristic", groupSelector, applicationId, characteristicName), out value);
        }

        public bool GetProductCounter(GroupSelector groupSelector, string valueName, out double value)
        {
            return Fetch(Key("ProductCounter", groupSelector, valueName), out value);
        }

        public bool GetProductMinMaxAvgValue(GroupSelector groupSelector, string valueName, out MinMaxAvgNou minMaxAvg)
        {
            return Fetch(Key("ProductMinMaxAvgValue", groupSelector, valueName), out minMaxAvg);
        }

        public bool GetNumericProductValue(GroupSelector groupSelector, string valueName, out double value)
        {
            return Fetch(Key("NumericProductValue", groupSelector, valueName), out value);
        }

        public bool GetStringProductValue(GroupSelector groupSelector, string valueName, out string value)
        {
            return Fetch(Key("StringProductValue", groupSelector, valueName), out value);
        }

        public bool Ping(int processId)
        {
            return true;
        }
    }
}

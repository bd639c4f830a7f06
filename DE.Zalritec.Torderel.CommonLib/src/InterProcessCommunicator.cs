using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using Newtonsoft.Json;

namespace DE.Zalritec.Torderel.CommonLib
{
    /// <summary>
    /// Hands a command line (argv: sender or program path, then the command) to the running agent
    /// through a named pipe of the current user's session. Nothing happens when no agent listens.
    /// </summary>
    public static class InterProcessCommunicator
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(InterProcessCommunicator));
        internal static string PipeName => "Zalritec.Torderel.Agent." + Environment.UserName;

        public static void Send(params string[] argv)
        {
            try
            {
                using (var pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.Out))
                {
                    pipe.Connect(2000);
                    using (var writer = new StreamWriter(pipe))
                    {
                        writer.Write(JsonConvert.SerializeObject(argv));
                    }
                }
            }
            catch (Exception ex)
            {
                log.Warn("Could not send " + string.Join(" ", argv) + " to the agent: " + ex.Message);
            }
        }
    }

    /// <summary>
    /// The agent's side of InterProcessCommunicator: raises EventReceived on a background thread
    /// for every command line sent.
    /// </summary>
    public class ReceivingInterProcessCommunicator
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(ReceivingInterProcessCommunicator));

        public event Action<string[]> EventReceived;

        public ReceivingInterProcessCommunicator()
        {
            new Thread(Listen) { IsBackground = true, Name = "InterProcessCommunicator" }.Start();
        }

        private void Listen()
        {
            while (true)
            {
                try
                {
                    using (var pipe = new NamedPipeServerStream(InterProcessCommunicator.PipeName, PipeDirection.In))
                    {
                        pipe.WaitForConnection();
                        using (var reader = new StreamReader(pipe))
                        {
                            var argv = JsonConvert.DeserializeObject<string[]>(reader.ReadToEnd());
                            EventReceived?.Invoke(argv ?? new string[0]);
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Warn("Receiving a command failed: " + ex.Message, ex);
                    Thread.Sleep(1000);
                }
            }
        }
    }
}

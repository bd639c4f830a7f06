using System;
using System.IO;
using System.Threading;
using DE.Zalritec.Torderel.CommonLib.Settings;
using DE.Zalritec.Torderel.Configuration.Logging;
using log4net;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Xunit;

namespace Torderel.Tests
{
    // The windows of CommonUI are WPF and do not load under Mono; the debug logging their
    // settings window starts runs in every program through the activator of the configuration library.
    public class CommonUITests
    {
        private static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(100);
            return condition();
        }

        [Fact]
        public void DebugLoggingRunsWhileTheTriggerFileLasts()
        {
            var root = ((Hierarchy)LogManager.GetRepository()).Root;
            var original = root.Level;
            using (new TestProfile())
            {
                try
                {
                    root.Level = Level.Info;
                    new DebugLoggingActivator();
                    Assert.Equal(Level.Info, root.Level);

                    DebugLoggingActivator.Activate(null);
                    Assert.True(WaitFor(() => root.Level == Level.Debug));

                    File.Delete(PathNames.LogsDebugTriggerFile);
                    Assert.True(WaitFor(() => root.Level == Level.Info));
                }
                finally
                {
                    root.Level = original;
                }
            }
        }
    }
}

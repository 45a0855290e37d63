using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Welvidor.WPFAPI.Utils
{
    public static class TaskExtension
    {
        /// <summary>
        /// Runs the work of a task that was created but not started, count times (-1: until the
        /// token is cancelled), interval apart, on a worker thread. A task cannot be started
        /// twice, so its delegate is taken from the task and called directly.
        /// </summary>
        public static Task Repeat(this Task task, CancellationTokenSource tokenSource, TimeSpan interval, int count)
        {
            Action action = (Action)typeof(Task).GetField("m_action", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(task);
            CancellationToken token = tokenSource.Token;
            return Task.Run(() =>
            {
                for (int run = 0; (count < 0 || run < count) && !token.IsCancellationRequested; run++)
                {
                    action();
                    try
                    {
                        Task.Delay(interval, token).Wait();
                    }
                    catch (AggregateException)
                    {
                        break;
                    }
                }
            });
        }
    }

    public static class JSonSerializeUtils
    {
        public static string SerializeObject<T>(T value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T DeserializeObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }

    /// <summary>
    /// The installed application is the program that was started, the one that hosts this
    /// library; there is none when the library runs where no program was started (a new
    /// application domain).
    /// </summary>
    public class InstallationInfo
    {
        private readonly Assembly application;

        private InstallationInfo(Assembly application)
        {
            this.application = application;
        }

        public static InstallationInfo GetInstance()
        {
            Assembly application = Assembly.GetEntryAssembly();
            return application == null ? null : new InstallationInfo(application);
        }

        public Version GetApplicationVersion()
        {
            return application.GetName().Version;
        }
    }

    public static class Utils
    {
        /// <summary>
        /// The application's folder in the user's temp folder, created when missing, with a
        /// trailing separator.
        /// </summary>
        public static string GetApplicationTempPath(string applicationName)
        {
            string path = Path.Combine(Path.GetTempPath(), applicationName);
            Directory.CreateDirectory(path);
            return path + Path.DirectorySeparatorChar;
        }
    }
}

using System.Diagnostics;

namespace WebAppAdlibData.Tests
{
    //starts the site with ./run, as a user does, waits until it answers and ends it after the run
    public class Site : IDisposable
    {
        private readonly Process run;

        public Site()
        {
            string root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", ".."));
            run = Process.Start(new ProcessStartInfo(Path.Combine(root, "run")) { WorkingDirectory = root })!;
            using HttpClient http = new HttpClient();
            for (int seconds = 0; ; seconds++)
            {
                try
                {
                    http.GetStringAsync("http://localhost:8080/").Wait();
                    return;
                }
                catch (AggregateException) when (seconds < 300 && !run.HasExited)
                {
                    Thread.Sleep(1000);
                }
            }
        }

        public void Dispose()
        {
            run.Kill(true);
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using TalviTix.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalviTix.Tests
{
    /// <summary>
    /// A test against the backend stand-in, started fresh from its seed on localhost:5080 (where
    /// the app's settings point) for each test.
    /// </summary>
    public abstract class BackendTest : IDisposable
    {
        readonly Process api;

        protected BackendTest()
        {
            // A process already on the port would answer instead of a fresh seeded backend, so the
            // test stops here.
            if (Listening()) throw new InvalidOperationException("localhost:5080 is taken: stop the backend stand-in (bash run.sh stop) first.");
            // Runs the backend assembly copied into the test output folder, with that folder as
            // its working directory.
            api = Process.Start(new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "TalviTix.Api.dll"))
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // Polls up to 100 times at 100 ms intervals, about ten seconds in all. If the port is
            // still closed after that, the test carries on and fails at its first backend call.
            for (int i = 0; i < 100 && !Listening(); i++) Thread.Sleep(100);
        }

        static bool Listening()
        {
            // A successful connection means the backend is listening; a refused connection raises
            // SocketException.
            try { using (new TcpClient("127.0.0.1", 5080)) return true; }
            catch (SocketException) { return false; }
        }

        public void Dispose()
        {
            // Waiting for the exit frees port 5080 before the next test's Listening check.
            api.Kill();
            api.WaitForExit();
        }
    }

    /// <summary>
    /// Drives the app through the phone stand-in, by the text of what the screen shows.
    /// </summary>
    public class Driver : IDisposable
    {
        public Phone Phone { get; }
        public string DataFolder { get; }

        public Driver(string dataFolder = null)
        {
            // A GUID makes each new Driver's folder unique. Passing an existing folder instead
            // reopens the app on data a previous Driver saved, which simulates a restart.
            DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "talvitix-test-" + Guid.NewGuid().ToString("N"));
            // The variable is process-wide and is read on every storage access, so the latest
            // Driver's folder also becomes the storage of any Driver still open.
            Environment.SetEnvironmentVariable("TALVITIX_DATA", DataFolder);
            Phone = new Phone().Start();
        }

        public string Screen => Phone.Screen();

        public Xamarin.Forms.Page Page => Phone.CurrentPage;

        int Find(string text, int skip)
        {
            // Only items with an action count, matched by substring. skip picks a later match:
            // with matches at indexes 4 and 6, skip 1 gives item number 7.
            var matches = Phone.Items.Select((item, i) => (item, i)).Where(x => x.item.Act != null && x.item.Text.Contains(text)).ToList();
            Assert.True(matches.Count > skip, $"'{text}' is not on the screen:\n{Screen}");
            return matches[skip].i + 1;
        }

        public Driver Tap(string text, int skip = 0)
        {
            Assert.True(Phone.Do(Find(text, skip).ToString()));
            return this;
        }

        public Driver Type(string field, string text, int skip = 0)
        {
            Assert.True(Phone.Do($"{Find(field, skip)} {text}"));
            return this;
        }

        /// <summary>
        /// Unlike Find, this also counts items that have no action.
        /// </summary>
        public int Count(string text) => Phone.Items.Count(i => i.Text.Contains(text));

        public Driver Say(string command)
        {
            Assert.True(Phone.Do(command), $"'{command}' was not taken:\n{Screen}");
            return this;
        }

        /// <summary>
        /// The defaults are the account the backend is seeded with.
        /// </summary>
        public Driver SignIn(string email = "alex@driver.example", string password = "Truck123!")
        {
            return Type("Entry [Email]", email).Type("Entry [Password]", password).Tap("Button: Sign in");
        }

        /// <summary>
        /// Runs the steps with the phone's clock east of UTC (Tokyo), then puts the zone back.
        /// </summary>
        public void EastOfUtc(Action steps)
        {
            // TZ is saved and restored, and the cache is cleared each time so that
            // TimeZoneInfo.Local reads the new zone. The finally block puts the zone back even if
            // a step fails; a TZ that was unset is unset again.
            var zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            TimeZoneInfo.ClearCachedData();
            try
            {
                steps();
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        /// <summary>
        /// The label of the current page that shows this text.
        /// </summary>
        public Xamarin.Forms.Label Label(string text) => Descendants(Page).OfType<Xamarin.Forms.Label>().First(l => l.Text == text);

        /// <summary>
        /// Walks the logical tree depth-first, yielding each child before its own descendants.
        /// Label uses First, so it throws if no label has exactly that text.
        /// </summary>
        static System.Collections.Generic.IEnumerable<Xamarin.Forms.Element> Descendants(Xamarin.Forms.Element element) =>
            ((Xamarin.Forms.IElementController)element).LogicalChildren.SelectMany(c => new[] { c }.Concat(Descendants(c)));

        /// <summary>
        /// Stops only the phone; the data folder is left in place so another Driver can reopen it.
        /// </summary>
        public void Dispose() => Phone.Stop();
    }
}

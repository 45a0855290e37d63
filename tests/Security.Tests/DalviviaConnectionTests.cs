/*
 * Runs the Dalvivia dialog and view model against a local ConfiguratorServer, then reads back
 * through its HTTP API what they wrote. The constructor gives each test a fresh server on a free
 * loopback port. Each test starts the server itself, and Dispose stops it. ViewModel points a view
 * model at that server, ShowUntil pumps messages until a condition holds, and Value reads one unit
 * property back as a string.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BelviLix.Plugins.Dalvivia.ConnectionModule;
using Configurator;
using Newtonsoft.Json.Linq;
using Welvidor.WPFAPI.Utils;
using Xunit;

namespace Security.Tests
{
    public class DalviviaConnectionTests : IDisposable
    {
        private readonly ConfiguratorServer server;
        private readonly string url;

        public DalviviaConnectionTests()
        {
            // Port 0 lets the OS pick a free port, and stopping the probe at once frees that port
            // for the server.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            url = string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)probe.LocalEndpoint).Port);
            probe.Stop();
            // The server is not started here, so TerminateTasksEndsTheLoginPoll can begin with
            // nothing listening.
            server = new ConfiguratorServer(url);
        }

        public void Dispose()
        {
            server.Stop();
        }

        /// <summary>
        /// The values fill the six design fields in order: supply and extract airflow, then supply,
        /// extract, outdoor and exhaust pressure drop. Fields past the given count stay null.
        /// </summary>
        private DalviviaWebApplicationViewModel ViewModel(string action, params string[] values)
        {
            DalviviaWebApplicationViewModel viewModel = new DalviviaWebApplicationViewModel("Test", false);
            viewModel.WebApplicationUrl = url;
            viewModel.ApiUrl = url;
            viewModel.PostAction = action;
            viewModel.AirFlowSupply_ls = values.ElementAtOrDefault(0);
            viewModel.AirFlowExtract_ls = values.ElementAtOrDefault(1);
            viewModel.PressureDropSupply_Pa = values.ElementAtOrDefault(2);
            viewModel.PressureDropExtract_Pa = values.ElementAtOrDefault(3);
            viewModel.PressureDropOutdoor_Pa = values.ElementAtOrDefault(4);
            viewModel.PressureDropExhaust_Pa = values.ElementAtOrDefault(5);
            return viewModel;
        }

        /// <summary>
        /// Shows the dialog as the calling program does and lets it run until the condition holds.
        /// </summary>
        private static DalviviaWebApplicationView ShowUntil(DalviviaWebApplicationViewModel viewModel, Func<bool> done)
        {
            DalviviaWebApplicationView view = new DalviviaWebApplicationView(viewModel);
            view.Show();
            // After 15 seconds the loop gives up even if the condition never held, and the view is
            // returned still open for the caller to assert on and close.
            DateTime end = DateTime.Now.AddSeconds(15);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            return view;
        }

        private string Value(string ahuId, string key)
        {
            using (WebClient client = new WebClient())
            {
                JObject ahu = JObject.Parse(client.DownloadString(url + "v2/Ahu/" + ahuId));
                // Only the first property group is searched, and First throws when no property has
                // the key.
                return (string)ahu.SelectToken("Ahu.Groups[0].Properties").First(p => (string)p["Key"] == key)["Value"];
            }
        }

        [Fact]
        public void NewCreatesProjectWithUnitFromDesignValuesInAnyCulture()
        {
            server.Start();
            CultureInfo culture = CultureInfo.DefaultThreadCurrentCulture;
            // German uses a decimal comma, so this checks that "35.5" is not read with the thread
            // culture. The finally block restores the previous default.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                DalviviaWebApplicationViewModel viewModel = ViewModel("new", "500", "450", "120", "80", "35.5", "40");
                ShowUntil(viewModel, () => viewModel.Address != url).Close();

                Assert.Equal(url + "#/projects/1/unit/2", viewModel.Address);
                Assert.Equal("500", Value("2", "SupplyAirflowWinter"));
                Assert.Equal("450", Value("2", "ExtractAirflowSummer"));
                // The summer supply drop is supply plus outdoor: 120 + 35.5 = 155.5.
                Assert.Equal("155.5", Value("2", "SupplyPressureDropSummer"));
                // The extract drop is extract plus exhaust: 80 + 40 = 120.
                Assert.Equal("120", Value("2", "ExtractPressureDropWinter"));
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = culture;
            }
        }

        [Fact]
        public void NewWithoutDesignValuesCreatesNothingAndShowsStartPage()
        {
            server.Start();
            // With no design values the test waits for the login, since no unit is expected.
            DalviviaWebApplicationViewModel viewModel = ViewModel("new");
            ShowUntil(viewModel, () => viewModel.UserLoggedIn).Close();

            Assert.True(viewModel.UserLoggedIn);
            Assert.Equal(url, viewModel.Address);
            // Project 1 must not exist, so the request fails with a WebException.
            Assert.Throws<WebException>(() => new WebClient().DownloadString(url + "Project/1"));
        }

        [Fact]
        public void NewWithUnreadablePressureDropTellsTheUser()
        {
            server.Start();
            DalviviaWebApplicationViewModel viewModel = ViewModel("new", "500", "450", "120 Pa");
            // The message is any open form titled "Test", the name given to the view model.
            Func<Form> message = () => Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Text == "Test");
            ShowUntil(viewModel, () => message() != null).Close();

            Form shown = message();
            Assert.NotNull(shown);
            // Invoke closes the form on the thread that owns it.
            shown.Invoke(new Action(shown.Close));
        }

        [Fact]
        public void OpenOverwritesUnitAndCancelPutsPreviousValuesBack()
        {
            server.Start();
            DalviviaWebApplicationViewModel created = ViewModel("new", "500", "450", "120", "80");
            // Creates project 1 with unit 2: supply airflow 500, supply pressure drop 120, no
            // outdoor value.
            ShowUntil(created, () => created.Address != url).Close();

            DalviviaWebApplicationViewModel viewModel = ViewModel("open", "700", "650", "200", "100", "10", "20");
            viewModel.ProjectID = "1";
            viewModel.AhuID = "2";
            DalviviaWebApplicationView view = ShowUntil(viewModel, () => Value("2", "SupplyAirflowSummer") == "700");

            // These are 200 + 10 = 210 and 100 + 20 = 120.
            Assert.Equal("210", Value("2", "SupplyPressureDropWinter"));
            Assert.Equal("120", Value("2", "ExtractPressureDropSummer"));
            Assert.Equal(url + "#/projects/1/unit/2", viewModel.Address);

            // Closing is expected to restore the created unit's values: 500, and 120, since the
            // missing outdoor value added nothing.
            view.Close();
            Assert.Equal("500", Value("2", "SupplyAirflowSummer"));
            Assert.Equal("120", Value("2", "SupplyPressureDropWinter"));
        }

        [Fact]
        public void TerminateTasksEndsTheLoginPoll()
        {
            DalviviaWebApplicationViewModel viewModel = ViewModel("new", "500");
            viewModel.StartToNavigate();
            viewModel.TerminateTasks();
            // The server starts only after termination, so a poll still running would log in
            // during the three-second wait.
            server.Start();
            Thread.Sleep(3000);

            Assert.False(viewModel.UserLoggedIn);
        }

        [Fact]
        public void TitleFallsBackToPluginNameAndNoVersion()
        {
            // A new application domain runs no program, so there is no installed application.
            AppDomain domain = AppDomain.CreateDomain("no application", null, AppDomain.CurrentDomain.SetupInformation);
            // The lambda runs inside the new domain, and SetData carries the title back. With a
            // null name, the title is expected to fall back to the plugin name with an empty
            // version.
            domain.DoCallBack(() => AppDomain.CurrentDomain.SetData("title", new DalviviaWebApplicationViewModel(null, false).DialogsTitle));
            Assert.Equal("BelviLix plugin - ", domain.GetData("title"));
            AppDomain.Unload(domain);
        }

        [Fact]
        public async Task RepeatRunsCountTimesAndStopsWhenCancelled()
        {
            int runs = 0;
            await TaskExtension.Repeat(new Task(() => runs++), new CancellationTokenSource(), TimeSpan.FromMilliseconds(10), 3);
            Assert.Equal(3, runs);

            int endless = 0;
            CancellationTokenSource token = new CancellationTokenSource();
            // A count of -1 repeats until cancelled. The fifth run cancels, and exactly 5 runs
            // shows nothing runs after that.
            await TaskExtension.Repeat(new Task(() => { if (++endless == 5) token.Cancel(); }), token, TimeSpan.FromMilliseconds(10), -1);
            Assert.Equal(5, endless);
        }
    }
}

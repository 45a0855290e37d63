/*
 * Takes the configurator's two addresses and an action from the command line, plus project and
 * unit IDs when the action is open, then up to six design values. It fills a view model with them
 * and runs the dialog. Once the dialog has closed it prints the project, unit and results that the
 * view model then holds.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BelviLix.Plugins.Dalvivia.ConnectionModule;

namespace DalviviaExample
{
    /// <summary>
    /// The calling program's part: opens the configurator dialog for a new or an existing unit
    /// with the design values from the command line, and prints what the dialog leaves behind.
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            // Only open needs the two IDs. Any other third argument passes with three arguments
            // and is not checked against new.
            if (args.Length < 3 || (args[2] == "open" && args.Length < 5))
            {
                Console.WriteLine("usage: DalviviaExample <web application url> <api url> new|open [<project id> <unit id>]");
                Console.WriteLine("       [<supply airflow l/s> <extract airflow l/s> <supply Pa> <extract Pa> <outdoor Pa> <exhaust Pa>]");
                return 1;
            }

            DalviviaWebApplicationViewModel viewModel = new DalviviaWebApplicationViewModel("Dalvivia example", false);
            viewModel.ApplicationName = "DalviviaExample";
            viewModel.WebApplicationUrl = args[0];
            viewModel.ApiUrl = args[1];
            viewModel.PostAction = args[2];
            int first = 3;
            if (args[2] == "open")
            {
                viewModel.ProjectID = args[3];
                viewModel.AhuID = args[4];
                first = 5;
            }
            // Six empty strings are appended so that missing values read as empty; for example,
            // new with two values leaves the four pressure drops empty. Values past the sixth are
            // ignored.
            string[] values = args.Skip(first).Concat(Enumerable.Repeat(string.Empty, 6)).ToArray();
            viewModel.AirFlowSupply_ls = values[0];
            viewModel.AirFlowExtract_ls = values[1];
            viewModel.PressureDropSupply_Pa = values[2];
            viewModel.PressureDropExtract_Pa = values[3];
            viewModel.PressureDropOutdoor_Pa = values[4];
            viewModel.PressureDropExhaust_Pa = values[5];

            // Application.Run blocks until the dialog closes, so the lines below see the view
            // model's final state.
            Application.Run(new DalviviaWebApplicationView(viewModel));

            Console.WriteLine("Project: " + viewModel.ProjectID);
            Console.WriteLine("Unit: " + viewModel.AhuID);
            Console.WriteLine("Results: " + viewModel.DownloadingResults);
            return 0;
        }
    }
}

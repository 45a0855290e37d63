/*
 * Hosts the configurator in a window: a help label at the top, the browser filling the middle and
 * Continue at the bottom. The constructor gives the view model the browser and itself, then wires
 * events. Showing the form starts navigation, every finished page load asks the view model to
 * enable Continue, and changes to the view model's Continue flag are copied onto the button on the
 * window's thread. Every close stops the view model's tasks.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace BelviLix.Plugins.Dalvivia.ConnectionModule
{
    /// <summary>
    /// The dialog that shows the configurator in an embedded browser. Continue downloads the
    /// project and closes it; closing it any other way puts the unit's previous values back.
    /// </summary>
    public class DalviviaWebApplicationView : Form, IWebApplicationView
    {
        #region private properties
        private readonly DalviviaWebApplicationViewModel viewModel;
        private readonly WebBrowser browser = new WebBrowser();
        private readonly Button continueButton = new Button();
        #endregion private properties

        #region ctor
        public DalviviaWebApplicationView(DalviviaWebApplicationViewModel viewModel)
        {
            this.viewModel = viewModel;
            Text = viewModel.DialogsTitle;
            Width = 1200;
            Height = 800;

            Label helpLabel = new Label() { Text = viewModel.HelpText, Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(8) };
            continueButton.Text = "Continue";
            continueButton.Dock = DockStyle.Bottom;
            continueButton.Enabled = viewModel.IsContinueButtonEnabled;
            browser.Dock = DockStyle.Fill;
            // The Fill browser is added first, so the label and the button claim their edges and
            // the browser takes what remains.
            Controls.Add(browser);
            Controls.Add(helpLabel);
            Controls.Add(continueButton);

            viewModel.Browser = browser;
            viewModel.DalviviaWebApplicationView = this;
            viewModel.PropertyChanged += OnViewModelPropertyChanged;
            browser.DocumentCompleted += (sender, e) => viewModel.EnableContinueButton();
            continueButton.Click += OnContinue;
            Shown += (sender, e) => viewModel.StartToNavigate();
            FormClosing += OnClosing;
        }
        #endregion ctor

        #region public methods
        /// <summary>
        /// The login and calculation polls call this from worker threads, so the browser is
        /// navigated on the dialog's thread.
        /// </summary>
        public void NavigateToAddress()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(NavigateToAddress));
                return;
            }
            browser.Navigate(viewModel.Address);
        }
        #endregion public methods

        #region private methods
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // BeginInvoke needs the window handle, and the change may be raised off the UI thread.
            // Before the handle exists a change is dropped, and the button keeps the value read in
            // the constructor.
            if (e.PropertyName == "IsContinueButtonEnabled" && IsHandleCreated)
            {
                BeginInvoke(new Action(() => continueButton.Enabled = viewModel.IsContinueButtonEnabled));
            }
        }

        private void OnContinue(object sender, EventArgs e)
        {
            // Download runs to completion before the result is set to OK. OnClosing then sees OK
            // and does not revert.
            viewModel.Download.Execute(null);
            DialogResult = DialogResult.OK;
            Close();
        }

        private void OnClosing(object sender, FormClosingEventArgs e)
        {
            // Tasks are stopped before any revert, so a poll cannot navigate the browser while the
            // dialog closes.
            viewModel.TerminateTasks();
            if (DialogResult != DialogResult.OK)
            {
                viewModel.RevertAhuChanges();
            }
        }
        #endregion private methods
    }
}

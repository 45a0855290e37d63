/*
 * Connects a host plugin to a web air-handling-unit configurator shown in a WinForms WebBrowser,
 * then feeds results back to the host. StartToNavigate polls the auth endpoint every two seconds.
 * Once a login is seen, it either creates a project and unit from the airflow and pressure inputs
 * ("new") or saves the existing unit's state and overwrites its inputs ("open"), then browses to
 * that unit. EnableContinueButton polls the project on a results page to decide whether Continue
 * may be pressed. DownloadProject then fetches and unpacks the project archive into
 * DownloadingResults, and TerminateTasks cancels both polls.
 */
using Welvidor.WPFAPI.Utils;
using Welvidor.WPFAPI.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;

namespace BelviLix.Plugins.Dalvivia.ConnectionModule
{
    public class DalviviaWebApplicationViewModel : VMBase
    {
        #region private properties
        /// <summary>
        /// Title for dialogs and message boxes; the public ApplicationName property is separate and
        /// only names the temp folder in DownloadProject.
        /// </summary>
        private string applicationName = string.Empty;
        /// <summary>
        /// Last RootProject returned while creating a project; CreateDefaultProjectValues,
        /// GetProjectAndAhuID and GetNewAhuValues read it.
        /// </summary>
        private RootProject project;
        private bool revit;

        /// <summary>
        /// Cancelled by IsUserLogged once the auth call returns content, ending the login poll;
        /// disposed and nulled by TerminateTasks.
        /// </summary>
        private CancellationTokenSource tokenIsUserLogged;
        /// <summary>
        /// Created anew by each EnableContinueButton call and cancelled by IsAllAhusCalculated when
        /// polling should stop.
        /// </summary>
        private CancellationTokenSource tokenIsUnitsCalculated;
        /// <summary>
        /// JSON of the unit as fetched just before UpdateAhuProperties posts new inputs;
        /// RevertAhuChanges restores from it, and empty means nothing to restore.
        /// </summary>
        private string previousAhu = string.Empty;
        #endregion private properties

        #region ctor
        /// <summary>
        /// Only the login token is made here; the calculation token waits for EnableContinueButton.
        /// </summary>
        public DalviviaWebApplicationViewModel(string applicationName, bool callerIsRevitPlugin)
        {
            this.applicationName = applicationName;
            revit = callerIsRevitPlugin;

            IsContinueButtonEnabled = false;
            UserLoggedIn = false;

            tokenIsUserLogged = new CancellationTokenSource();
            Download = new RelayCommand(DownloadProject);
        }
        #endregion ctor

        #region public properties

        /// <summary>
        /// Performs the actual navigation; NavigateToAddress does nothing while this is null.
        /// </summary>
        public IWebApplicationView DalviviaWebApplicationView { get; set; }
        /// <summary>
        /// Set by NavigateToAddress just before the view is asked to navigate.
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// "new" selects creation and "open" selects update; any other value does neither after
        /// login.
        /// </summary>
        public string PostAction { get; set; }
        public string WebApplicationUrl { get; set; }
        /// <summary>
        /// Joined to endpoint names by plain concatenation ("Project/", "Ahu/"), so it should end
        /// with '/'.
        /// </summary>
        public string ApiUrl { get; set; }
        public string ApplicationName { get; set; }


        /// <summary>
        /// Set true by IsUserLogged and never reset here.
        /// </summary>
        public bool UserLoggedIn { get; private set; }
        /// <summary>
        /// Changes are announced through NotifyPropertyChanged at the end of IsAllAhusCalculated.
        /// </summary>
        public bool IsContinueButtonEnabled { get; private set; }

        public RelayCommand Download { get; private set; }
        public string SessionID { get; set; }
        public string UserID { get; set; }
        public string ProjectID { get; set; }
        public string AhuID { get; set; }
        public string SpecialName { get; set; }
        public string SpecialValue { get; set; }

        /// <summary>
        /// Input strings from the host; empty or "0" counts as not given, and non-zero values are
        /// parsed with the invariant culture, so "." is the decimal mark.
        /// </summary>
        public string AirFlowSupply_ls { get; set; }
        public string AirFlowExtract_ls { get; set; }
        public string PressureDropSupply_Pa { get; set; }
        public string PressureDropExtract_Pa { get; set; }
        public string PressureDropOutdoor_Pa { get; set; }
        public string PressureDropExhaust_Pa { get; set; }

        /// <summary>
        /// Its current address supplies project and unit IDs and is the base for the cookie clients
        /// in DownloadProject and IsAllAhusCalculated.
        /// </summary>
        public WebBrowser Browser { get; set; }

        /// <summary>
        /// Text of the XML file found in the downloaded archive; stays unchanged when the download
        /// or extraction yields no XML.
        /// </summary>
        public string DownloadingResults { get; private set; }
        #endregion public properties

        #region public methods


        /// <summary>
        /// Builds "name - Major.Minor.Build", e.g. version 2.1.5 gives "BelviLix plugin - 2.1.5"
        /// when no application name was given; without InstallationInfo the result ends in " - ".
        /// </summary>
        public string DialogsTitle
        {
            get
            {
                string name = "BelviLix plugin";
                if (!string.IsNullOrEmpty(applicationName))
                {
                    name = applicationName;
                }

                string versionString = string.Empty;
                if (InstallationInfo.GetInstance() != null)
                {
                    Version version = InstallationInfo.GetInstance().GetApplicationVersion();
                    versionString = string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build);
                }

                return name + " - " + versionString;
            }
        }

        public string HelpText
        {
            get
            {
                return "Calculate air handling unit(s) and go to the Results page. Then press Continue button.";
            }
        }

        public Visibility UserCodeVisibility
        {
            get
            {
                return Visibility.Collapsed;
            }
        }

        public string UserCodeText
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Falls back to the base address until login and both IDs are known. For "new" or "open"
        /// with ProjectID 12 and AhuID 7, the address becomes the base plus "#/projects/12/unit/7".
        /// With IDs set but any other PostAction, Address keeps its previous value.
        /// </summary>
        public void NavigateToAddress()
        {
            if (DalviviaWebApplicationView == null)
            {
                return;
            }

            if (!UserLoggedIn || string.IsNullOrEmpty(ProjectID) || string.IsNullOrEmpty(AhuID))
            {
                Address = WebApplicationUrl;
            }
            else if (PostAction == "new")
            {
                Address = string.Format("{0}{1}{2}{3}{4}{5}", WebApplicationUrl, "#/", "projects/", ProjectID, "/unit/", AhuID);
            }
            else if (PostAction == "open")
            {
                Address = string.Format("{0}{1}{2}{3}{4}{5}", WebApplicationUrl, "#/", "projects/", ProjectID, "/unit/", AhuID);
            }

            DalviviaWebApplicationView.NavigateToAddress();
        }

        /// <summary>
        /// Polls IsAllAhusCalculated every two seconds with a count of 3; the token is cancelled
        /// once Continue may be enabled or the check cannot go on.
        /// </summary>
        public void EnableContinueButton()
        {
            tokenIsUnitsCalculated = new CancellationTokenSource();

            Task task = new Task(() => IsAllAhusCalculated());
            TaskExtension.Repeat(task, tokenIsUnitsCalculated, TimeSpan.FromSeconds(2), 3);
        }

        /// <summary>
        /// Restores only the eight airflow and pressure-drop keys saved in previousAhu, posting
        /// them to the Ahu endpoint. A non-empty auth response is required first, and any exception
        /// is swallowed without a message.
        /// </summary>
        public void RevertAhuChanges()
        {
            using (CookieWebClient client = new CookieWebClient(WebApplicationUrl))
            {
                try
                {
                    string result = client.DownloadString(Path.Combine(ApiUrl, "Auth/"));
                    if (!string.IsNullOrEmpty(result))
                    {
                        if (!string.IsNullOrEmpty(previousAhu))
                        {
                            RootAhu rootAhu = JSonSerializeUtils.DeserializeObject<RootAhu>(previousAhu);
                            List<Property> properties = rootAhu.Ahu.Groups
                                .SelectMany(s => s.Properties)
                                .Distinct()
                                .Where(p => p.Key == "SupplyAirflowSummer" || p.Key == "SupplyAirflowWinter" ||
                                            p.Key == "ExtractAirflowSummer" || p.Key == "ExtractAirflowWinter" ||
                                            p.Key == "SupplyPressureDropSummer" || p.Key == "SupplyPressureDropWinter" ||
                                            p.Key == "ExtractPressureDropSummer" || p.Key == "ExtractPressureDropWinter")
                                .ToList();

                            Group group = new Group();
                            group.Properties.AddRange(properties);

                            string jsonString = JSonSerializeUtils.SerializeObject<Group>(group);
                            string urlAddress = string.Format("{0}{1}{2}", ApiUrl, "Ahu/", AhuID);
                            client.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                            client.UploadString(urlAddress, "POST", jsonString);
                        }
                    }
                }
                catch (Exception ex)
                {

                }
            }
        }

        /// <summary>
        /// Cancels, disposes and nulls each token, so calling it again does nothing.
        /// </summary>
        public void TerminateTasks()
        {
            if (tokenIsUserLogged != null)
            {
                tokenIsUserLogged.Cancel();
                tokenIsUserLogged.Dispose();
                tokenIsUserLogged = null;
            }

            if (tokenIsUnitsCalculated != null)
            {
                tokenIsUnitsCalculated.Cancel();
                tokenIsUnitsCalculated.Dispose();
                tokenIsUnitsCalculated = null;
            }
        }

        /// <summary>
        /// Saves the archive as {ProjectID}.mah in the application temp folder, extracts it next to
        /// itself and reads the XML entry.
        /// </summary>
        public void DownloadProject()
        {
            string targetFile = string.Empty;
            using (CookieWebClient client = new CookieWebClient(Browser.Url.AbsoluteUri))
            {
                try
                {
                    string urlAddress = string.Format("{0}{1}{2}{3}", ApiUrl, "Project/", ProjectID, "/BelviLix");
                    targetFile = string.Format("{0}{1}{2}", Utils.GetApplicationTempPath(ApplicationName), ProjectID, ".mah");

                    client.DownloadFile(urlAddress, targetFile);
                }
                catch (Exception ex)
                {
                    targetFile = string.Empty;
                }
            }

            // A failed download clears the target above, so neither a partial file nor one left
            // from an earlier download is opened.
            if (File.Exists(targetFile))
            {
                string xmlFile = string.Empty;
                using (ZipArchive zip = ZipFile.Open(targetFile, ZipArchiveMode.Read))
                {
                    // The root is made absolute and given a trailing separator so the prefix test
                    // below cannot match a sibling folder, e.g. a root "temp" against "temp2".
                    string extractDirectory = Path.GetDirectoryName(targetFile);
                    string extractRoot = Path.GetFullPath(string.IsNullOrEmpty(extractDirectory) ? "." : extractDirectory);
                    if (!extractRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        extractRoot += Path.DirectorySeparatorChar;
                    }

                    foreach (ZipArchiveEntry parts in zip.Entries)
                    {
                        // An entry whose resolved path lands outside the extraction folder is
                        // skipped and neither extracted nor chosen as the XML.
                        string entryPath = Path.GetFullPath(Path.Combine(extractRoot, parts.FullName));
                        if (!entryPath.StartsWith(extractRoot, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        // When several entries end in .xml, the last one extracted wins.
                        if (parts.FullName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                        {
                            xmlFile = entryPath;
                        }

                        // Overwriting lets a repeated download of the same project replace the
                        // files from the previous run.
                        parts.ExtractToFile(entryPath, true);
                    }
                }

                if (!string.IsNullOrEmpty(xmlFile) && File.Exists(xmlFile))
                {
                    // Read with code page 1252 (Windows Western European) rather than the default
                    // UTF-8.
                    DownloadingResults = File.ReadAllText(xmlFile, Encoding.GetEncoding(1252));
                }
            }
        }
        /// <summary>
        /// Starts the login poll with a count of -1; it runs until IsUserLogged cancels
        /// tokenIsUserLogged. Navigation to the base address happens only if the flag is not
        /// already set.
        /// </summary>
        public void StartToNavigate()
        {
            Task task = new Task(() => IsUserLogged());
            TaskExtension.Repeat(task, tokenIsUserLogged, TimeSpan.FromSeconds(2), -1);

            if (!UserLoggedIn)
            {
                NavigateToAddress();
            }
        }
        #endregion public methods

        #region private methods
        /// <summary>
        /// Takes the segment after "projects/" up to the next '/', e.g.
        /// ".../#/projects/12/unit/7/results" gives "12"; returns empty when the key is absent.
        /// </summary>
        private string GetProjectID(string url)
        {
            string projID = string.Empty;
            string projectKey = @"projects/";
            if (url.ToLower().Contains(projectKey))
            {
                projID = url.Substring(url.IndexOf(projectKey) + projectKey.Length);
                if (projID.Contains("/"))
                {
                    projID = projID.Substring(0, projID.IndexOf("/"));
                }
            }
            return projID;
        }
        /// <summary>
        /// Only reads the ID from a results page: the same example address gives "7", and without
        /// "results" the result is empty.
        /// </summary>
        private string GetAhuID(string url)
        {
            string ahuID = string.Empty;
            string ahuKey = @"unit/";
            if (url.ToLower().Contains(ahuKey) && url.ToLower().Contains("results"))
            {
                ahuID = url.Substring(url.IndexOf(ahuKey) + ahuKey.Length);
                if (ahuID.Contains("/"))
                {
                    ahuID = ahuID.Substring(0, ahuID.IndexOf("/"));
                }
            }
            return ahuID;
        }
        /// <summary>
        /// Server sequence: POST an empty body to Project to create a project, POST default
        /// name/customer values, then POST a NewAhu to Project/Ahu. The project returned by that
        /// last call carries the new unit's ID, which is used to PATCH and then POST the inputs to
        /// v2/Ahu/{id}. With no inputs, nothing is created and a logged-in user is just sent to the
        /// base address.
        /// </summary>
        private void CreateNewProjectAndAhu(CookieWebClient client)
        {
            // Cleared first so that, if creation stops midway, NavigateToAddress falls back to the
            // base address instead of an older unit.
            ProjectID = string.Empty;
            AhuID = string.Empty;

            Group group = GetAhuInputValues();
            if (group != null && group.Properties != null && group.Properties.Count > 0)
            {
                string urlAddress = Path.Combine(ApiUrl, "Project");
                // WebClient.UploadString without a method sends POST.
                string result = client.UploadString(urlAddress, string.Empty);

                project = JSonSerializeUtils.DeserializeObject<RootProject>(result);
                if (project != null && !string.IsNullOrEmpty(project.ProjectId))
                {
                    CreateDefaultProjectValues(client);

                    var group2 = GetNewAhuValues();
                    string jsonString = JSonSerializeUtils.SerializeObject<NewAhu>(group2);
                    client.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                    result = client.UploadString(string.Format("{0}{1}{2}", ApiUrl, "Project/", "Ahu"), jsonString);

                    // Ahu data is appended to project
                    // We must parse new project structure and find ahu ID
                    project = JSonSerializeUtils.DeserializeObject<RootProject>(result);
                    GetProjectAndAhuID();

                    // update properties of the new ahu
                    if (!string.IsNullOrEmpty(ProjectID) && !string.IsNullOrEmpty(AhuID))
                    {
                        string jsonSerialized = JSonSerializeUtils.SerializeObject<Group>(group);
                        urlAddress = string.Format("{0}{1}{2}{3}", ApiUrl, "v2/", "Ahu/", AhuID);
                        client.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                        client.UploadString(urlAddress, "PATCH", jsonSerialized);
                        client.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                        client.UploadString(urlAddress, "POST", jsonSerialized);

                        NavigateToAddress();
                    }
                }
            }
            else if (UserLoggedIn)
            {
                NavigateToAddress();
            }
        }
        /// <summary>
        /// Keeps polling only when the server answered and the work is not yet calculated. Leaving
        /// the results page, having no project ID, or any request or parse error cancels the poll,
        /// and the flag is raised for the UI on every path.
        /// </summary>
        private void IsAllAhusCalculated()
        {
            IsContinueButtonEnabled = false;

            bool everyAhuCalculated = false;
            if (CheckOpenedPage())
            {
                ProjectID = GetProjectID(Browser.Url.AbsoluteUri);
                if (!string.IsNullOrEmpty(ProjectID) && Browser != null)
                {
                    using (CookieWebClient client = new CookieWebClient(Browser.Url.AbsoluteUri))
                    {
                        try
                        {
                            string urlAddress = Path.Combine(ApiUrl, "Project/", ProjectID);
                            string result = client.DownloadString(urlAddress);
                            if (result != null)
                            {
                                RootProject rootProject = JSonSerializeUtils.DeserializeObject<RootProject>(result);
                                if (rootProject != null)
                                {
                                    // For "open" only the selected unit must be calculated;
                                    // otherwise the unit ID is taken from the address and the
                                    // whole project must be calculated.
                                    if (PostAction == "open")
                                    {
                                        everyAhuCalculated = rootProject.IsSelectedAhuCalculated(AhuID);
                                    }
                                    else
                                    {
                                        AhuID = GetAhuID(Browser.Url.AbsoluteUri);
                                        everyAhuCalculated = rootProject.IsProjectCalculated;
                                    }

                                    IsContinueButtonEnabled = everyAhuCalculated;
                                    if (IsContinueButtonEnabled)
                                    {
                                        tokenIsUnitsCalculated?.Cancel();
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            tokenIsUnitsCalculated?.Cancel();
                        }
                    }
                }
                else
                {
                    tokenIsUnitsCalculated?.Cancel();
                }
            }
            else
            {
                tokenIsUnitsCalculated?.Cancel();
            }

            NotifyPropertyChanged("IsContinueButtonEnabled");
        }
        /// <summary>
        /// Names the project and sets its ProjectId property to "From Plugin " plus the local time
        /// as yyyyMMdd-HHmmss, and sets Customer to "Plugin". Does nothing without a client or a
        /// created project.
        /// </summary>
        private void CreateDefaultProjectValues(CookieWebClient client)
        {
            if (client != null && project != null && !string.IsNullOrEmpty(project.ProjectId))
            {
                string enclosingJsonString = string.Empty;
                GroupWithoutMeasurementUnit groupPost = new GroupWithoutMeasurementUnit();
                groupPost.Properties.Add(new PropertyWithoutMeasurementUnit()
                {
                    Key = "Name",
                    Value = string.Format("{0} {1}", "From Plugin", DateTime.Now.ToString("yyyyMMdd-HHmmss"))
                });
                groupPost.Properties.Add(new PropertyWithoutMeasurementUnit()
                {
                    Key = "ProjectId",
                    Value = string.Format("{0} {1}", "From Plugin", DateTime.Now.ToString("yyyyMMdd-HHmmss"))
                });
                groupPost.Properties.Add(new PropertyWithoutMeasurementUnit()
                {
                    Key = "Customer",
                    Value = "Plugin"
                });

                enclosingJsonString = JSonSerializeUtils.SerializeObject<GroupWithoutMeasurementUnit>(groupPost);

                client.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                string urlAddress = string.Format("{0}{1}{2}", ApiUrl, "Project/", project.ProjectId);
                client.UploadString(urlAddress, "POST", enclosingJsonString);
            }
        }
        /// <summary>
        /// Copies only non-empty IDs, so an ID missing from the server reply stays empty as cleared
        /// by CreateNewProjectAndAhu.
        /// </summary>
        private void GetProjectAndAhuID()
        {
            if (project != null)
            {
                if (!string.IsNullOrEmpty(project.ProjectId))
                {
                    ProjectID = project.ProjectId;
                }
                if (!string.IsNullOrEmpty(project.AhuId))
                {
                    AhuID = project.AhuId;
                }
            }
        }
        /// <summary>
        /// Stops if the unit no longer exists, which also shows a message. The current v2 unit JSON
        /// is saved into previousAhu before new inputs are posted, so RevertAhuChanges can restore
        /// it. Empty inputs mean nothing is sent and no navigation happens.
        /// </summary>
        private void UpdateAhuProperties(CookieWebClient client)
        {
            if (!CheckAhuExists(client))
            {
                return;
            }

            if (!string.IsNullOrEmpty(ProjectID) && !string.IsNullOrEmpty(AhuID))
            {
                Group group = GetAhuInputValues();
                if (group != null && group.Properties != null && group.Properties.Count > 0)
                {
                    if (!string.IsNullOrEmpty(ProjectID) && !string.IsNullOrEmpty(AhuID))
                    {
                        string jsonSerialized = JSonSerializeUtils.SerializeObject<Group>(group);
                        //store previous values
                        string urlAddressPrevious = string.Format("{0}{1}{2}{3}", ApiUrl, "v2/", "Ahu/", AhuID);
                        previousAhu = client.DownloadString(urlAddressPrevious);

                        string urlAddress = string.Format("{0}{1}{2}{3}", ApiUrl, "v2/", "Ahu/", AhuID);

                        client.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                        client.UploadString(urlAddress, "POST", jsonSerialized);

                        NavigateToAddress();
                    }
                }
            }
        }
        /// <summary>
        /// True only when ProjectID is set and appears by Id in the full project list from the
        /// Project endpoint.
        /// </summary>
        private bool CheckProjectExists(CookieWebClient client)
        {
            bool response = false;
            if (!string.IsNullOrEmpty(ProjectID))
            {
                string result = client.DownloadString(string.Format("{0}{1}", ApiUrl, "Project"));
                if (!string.IsNullOrEmpty(result))
                {
                    AllProjects allPorjects = JSonSerializeUtils.DeserializeObject<AllProjects>(result);
                    if (allPorjects != null && allPorjects.Projects.Count > 0)
                    {
                        response = allPorjects.Projects.Exists(proj => proj.Id == ProjectID);
                    }
                }
            }
            return response;
        }
        /// <summary>
        /// Any false result, including empty IDs or an exception, shows a message box from the
        /// finally block before returning.
        /// </summary>
        private bool CheckAhuExists(CookieWebClient client)
        {
            bool response = false;
            try
            {
                if (!string.IsNullOrEmpty(ProjectID) && !string.IsNullOrEmpty(AhuID))
                {

                    string result = client.DownloadString(Path.Combine(ApiUrl, "Project/", ProjectID));
                    if (!string.IsNullOrEmpty(result))
                    {
                        // A local variable; the project field is left unchanged.
                        RootProject project = JSonSerializeUtils.DeserializeObject<RootProject>(result);
                        if (project != null && project.Ahus.Count > 0)
                        {
                            response = project.Ahus.Exists(ahu => ahu.AhuId == AhuID);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                response = false;
            }
            finally
            {
                if (!response)
                {
                    System.Windows.Forms.MessageBox.Show("The selected air handling unit is deleted from the Dalvivia Configurator, or you do not have access to the selected project.", applicationName);
                }
            }

            return response;
        }
        /// <summary>
        /// A non-empty Auth response means the user is logged in. The poll is cancelled before the
        /// create or update call, so that work runs at most once per login.
        /// </summary>
        private void IsUserLogged()
        {
            using (CookieWebClient client = new CookieWebClient(WebApplicationUrl))
            {
                try
                {
                    string result = client.DownloadString(Path.Combine(ApiUrl, "Auth/"));
                    if (!string.IsNullOrEmpty(result))
                    {
                        tokenIsUserLogged.Cancel();
                        UserLoggedIn = true;
                        CreateNewAhuOrUpdateAhu(client);
                    }
                }
                catch (Exception ex)
                {
                    // The poll is already cancelled after login, so a failed create or update is
                    // reported instead of being retried.
                    if (UserLoggedIn)
                    {
                        System.Windows.Forms.MessageBox.Show("The air handling unit could not be created or updated in the Dalvivia Configurator: " + ex.Message, applicationName);
                    }
                }
            }
        }
        /// <summary>
        /// Dispatches on PostAction; no other value triggers any server call.
        /// </summary>
        private void CreateNewAhuOrUpdateAhu(CookieWebClient client)
        {
            if (PostAction == "new")
            {
                CreateNewProjectAndAhu(client);
            }
            else if (PostAction == "open")
            {
                UpdateAhuProperties(client);
            }
        }
        /// <summary>
        /// Case-insensitive test that the browser is on a page whose address contains "results".
        /// </summary>
        private bool CheckOpenedPage()
        {
            if (!Browser.Url.AbsoluteUri.ToLower().Contains("results"))
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Relies on project having been set by CreateNewProjectAndAhu.
        /// </summary>
        private NewAhu GetNewAhuValues()
        {
            return new NewAhu()
            {
                ProjectId = project.ProjectId,
                AhuType = "Ventilation",
                Active = true
            };
        }
        /// <summary>
        /// Returns an empty group when all six inputs are empty or "0", which callers treat as
        /// nothing to send. Otherwise it adds eight properties with equal summer and winter values,
        /// empty airflow sent as "0". Supply drop is supply plus outdoor and extract drop is
        /// extract plus exhaust, e.g. supply "120" and outdoor "30.5" give "150.5".
        /// </summary>
        private Group GetAhuInputValues(int numberOfDecimalDigits = 0)
        {
            Group group = new Group();
            if ((!string.IsNullOrEmpty(AirFlowSupply_ls) && AirFlowSupply_ls != "0") ||
                (!string.IsNullOrEmpty(AirFlowExtract_ls) && AirFlowExtract_ls != "0") ||
                (!string.IsNullOrEmpty(PressureDropSupply_Pa) && PressureDropSupply_Pa != "0") ||
                (!string.IsNullOrEmpty(PressureDropOutdoor_Pa) && PressureDropOutdoor_Pa != "0") ||
                (!string.IsNullOrEmpty(PressureDropExtract_Pa) && PressureDropExtract_Pa != "0") ||
                (!string.IsNullOrEmpty(PressureDropExhaust_Pa) && PressureDropExhaust_Pa != "0")
                )
            {
                group.Properties.Add(new Property() { Key = "SupplyAirflowSummer", Value = !string.IsNullOrEmpty(AirFlowSupply_ls) ? AirFlowSupply_ls : "0", MeasurementUnit = "Airflow_ls" });
                group.Properties.Add(new Property() { Key = "SupplyAirflowWinter", Value = !string.IsNullOrEmpty(AirFlowSupply_ls) ? AirFlowSupply_ls : "0", MeasurementUnit = "Airflow_ls" });
                group.Properties.Add(new Property() { Key = "ExtractAirflowSummer", Value = !string.IsNullOrEmpty(AirFlowExtract_ls) ? AirFlowExtract_ls : "0", MeasurementUnit = "Airflow_ls" });
                group.Properties.Add(new Property() { Key = "ExtractAirflowWinter", Value = !string.IsNullOrEmpty(AirFlowExtract_ls) ? AirFlowExtract_ls : "0", MeasurementUnit = "Airflow_ls" });

                decimal totalSupplyPressureDrop = 0;
                if (!string.IsNullOrEmpty(PressureDropSupply_Pa) && PressureDropSupply_Pa != "0")
                {
                    // A non-numeric string makes Convert.ToDecimal throw FormatException, which
                    // reaches the caller; from IsUserLogged it is shown in the create/update
                    // message box.
                    totalSupplyPressureDrop = Convert.ToDecimal(PressureDropSupply_Pa, CultureInfo.InvariantCulture);
                }
                if (!string.IsNullOrEmpty(PressureDropOutdoor_Pa) && PressureDropOutdoor_Pa != "0")
                {
                    totalSupplyPressureDrop = totalSupplyPressureDrop + Convert.ToDecimal(PressureDropOutdoor_Pa, CultureInfo.InvariantCulture);
                }

                group.Properties.Add(new Property() { Key = "SupplyPressureDropSummer", Value = totalSupplyPressureDrop.ToString(CultureInfo.InvariantCulture), MeasurementUnit = "Pressure_Pa" });
                group.Properties.Add(new Property() { Key = "SupplyPressureDropWinter", Value = totalSupplyPressureDrop.ToString(CultureInfo.InvariantCulture), MeasurementUnit = "Pressure_Pa" });

                decimal totalExtractPressureDrop = 0;
                if (!string.IsNullOrEmpty(PressureDropExtract_Pa) && PressureDropExtract_Pa != "0")
                {
                    totalExtractPressureDrop = Convert.ToDecimal(PressureDropExtract_Pa, CultureInfo.InvariantCulture);
                }
                if (!string.IsNullOrEmpty(PressureDropExhaust_Pa) && PressureDropExhaust_Pa != "0")
                {
                    totalExtractPressureDrop = totalExtractPressureDrop + Convert.ToDecimal(PressureDropExhaust_Pa, CultureInfo.InvariantCulture);
                }
                group.Properties.Add(new Property() { Key = "ExtractPressureDropSummer", Value = totalExtractPressureDrop.ToString(CultureInfo.InvariantCulture), MeasurementUnit = "Pressure_Pa" });
                group.Properties.Add(new Property() { Key = "ExtractPressureDropWinter", Value = totalExtractPressureDrop.ToString(CultureInfo.InvariantCulture), MeasurementUnit = "Pressure_Pa" });
            }

            return group;
        }
        #endregion private methods
    }
}

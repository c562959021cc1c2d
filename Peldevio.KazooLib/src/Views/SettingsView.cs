/*
 * Builds a settings dialog and keeps its dropdowns in step with watched option values for the
 * media server, network subnet, beta updates and auto lock. Watched values reach the view through
 * Binding callbacks, which update fields and dropdown selections. User changes in the dropdowns
 * are passed back through the setter actions on the platform runner options. Changes to the server
 * collection arrive through the ordered watcher members and the standard media endpoint, and each
 * one signals a moderator that rebuilds the media server dropdown once the signals go quiet.
 * iCurrentServer, iCurrentServerOption, iServerList and iSubnets hold the state that these
 * callbacks share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Widgets;
using Peldevio.KazooLib.Widgets.Form;
using CyreTro.Org;
using CyreTro.Runner.Framework;
using CyreTro.Os.Topology;

namespace Peldevio.KazooLib.Views
{
    /// <summary>
    /// Exposes the settings dialog as a control through its Id, and watches the ordered server
    /// collection so it can rebuild the server list when the collection changes.
    /// </summary>
    public class SettingsView : CyreTro.Os.App.IControl, IDisposable, IOrderedWatcher<IProxyMediaEndpoint>
    {
        /// <summary>
        /// Raised by the register button, and only when it has at least one subscriber.
        /// </summary>
        public event EventHandler RegisterClicked;

        /// <summary>
        /// Guards the moderator's rebuild callback, so that a rebuild queued before Dispose does
        /// not touch widgets that have been torn down.
        /// </summary>
        readonly DisposeHandler iDisposeHandler;

        readonly TabHandlers iHandlers;
        readonly IAppHandler iAppHandler;
        readonly IPlatformRunnerOptions iPlatformRunnerOptions;
        readonly IAppVersion iVersion;
        readonly IWatchableOrdered<IProxyMediaEndpoint> iServers;
        /// <summary>
        /// Receives every new endpoint that the standard media binding reports.
        /// </summary>
        readonly Action<IProxyMediaEndpoint> iServerChanged;
        readonly Binding<EAutoLock> iAutoLockBinding;
        readonly Binding<bool> iBetaBinding;

        readonly Binding<ServerOption> iServerOptionBinding;
        readonly Binding<IQueryOptions> iQueryServerBinding;

        readonly Binding<IEnumerable<ISubnet>> iSubnetListBinding;

        readonly Binding<CyreTro.Os.App.IMusicEndpoint> iStandardMediaEndPointBinding;
        /// <summary>
        /// Merges bursts of Signal calls into a single rebuild of the media server dropdown, which
        /// runs after the signals stop for the quiet period.
        /// </summary>
        readonly ModeratorWaitUntilQuiet iOnServersChangedModerator;

        JDialog iDialog;
        /// <summary>
        /// Created only when ShowNetworkSelection is set, and null otherwise; the beta and auto
        /// lock dropdowns follow the same rule with their own flags.
        /// </summary>
        FormDropdownWidget ITopologyNetworkDropdown;
        FormDropdownWidget iMediaServerDropdown;
        FormDropdownWidget iAutoLockDropdown;
        FormDropdownWidget iBetaDropdown;

        /// <summary>
        /// Compared by reference against the snapshot entries during each rebuild to find the index
        /// to select.
        /// </summary>
        IProxyMediaEndpoint iCurrentServer;
        /// <summary>
        /// An empty Id means no server has been chosen yet; OrderedAdd relies on this.
        /// </summary>
        ServerOption iCurrentServerOption;

        StandardMedia iStandardMedia;
        AppTab iAppTab;

        CloseButtonWidget iCloseButtonWidget;

        /// <summary>
        /// A snapshot whose order matches the network dropdown entries, so a selected index maps
        /// straight back to a subnet.
        /// </summary>
        List<ISubnet> iSubnets;

        /// <summary>
        /// Set by each rebuild from the same snapshot as the dropdown names, and null until the
        /// first rebuild runs.
        /// </summary>
        List<IProxyMediaEndpoint> iServerList;

        /// <summary>
        /// Ends the spinner on the rescan button after a rescan starts.
        /// </summary>
        WatchableTimer iTimer;

        public SettingsView(AppTab aAppTab, IWatchable<IEnumerable<ISubnet>> aWatchableSubnets, IWatchable<IAdapter> aWatchableAdapter, 
            StandardMedia aStandardMedia, IAppVersion aVersion, IPlatformRunnerOptions aPlatformRunnerOptions,
            IWatchableOrdered<IProxyMediaEndpoint> aServers, Action<IProxyMediaEndpoint> aServerChanged, IAppHandler aAppHandler)
        {
            iDisposeHandler = new DisposeHandler();

            iAppTab = aAppTab;
            iAppHandler = aAppHandler;
            iHandlers = aAppTab.TabHandler;
            iPlatformRunnerOptions = aPlatformRunnerOptions;
            iVersion = aVersion;
            iServerChanged = aServerChanged;
            iServers = aServers;
            iStandardMedia = aStandardMedia;

            iOnServersChangedModerator = new ModeratorWaitUntilQuiet(1000U, () =>
            {
                iDisposeHandler.WhenNotDisposed(() =>
                {
                    iAppTab.Log.Write(String.Format("Refresh Media Server dropdown\n"));
                    int index = -1;
                    List<string> names = new List<string>();
                    // The snapshot is stored in iServerList so that dropdown indexes stay aligned
                    // with it even if iServers changes before the next rebuild.
                    List<IProxyMediaEndpoint> serverList =  iServers.Values.ToList();
                    iServerList = serverList;

                    // Example: with servers [A, B, C] and B current, names becomes [A, B, C] and
                    // index becomes 1, so B is shown as selected.
                    for (int i = 0; i < serverList.Count(); ++i)
                    {
                        var server = serverList[i];
                        names.Add(server.Name);
                        if(iCurrentServer == server)
                        {
                            index = i;
                        }
                    }
                    if (index != -1)
                    {
                        iMediaServerDropdown.Refresh(names, index);
                    }
                    else
                    {
                        // When the current server is missing from the list, the dropdown is
                        // refilled with no selection and the label reads "<option name> (not
                        // available)".
                        iMediaServerDropdown.Refresh(names);
                        iMediaServerDropdown.Dropdown.SetLabel(String.Format("{0} (not available)", iCurrentServerOption.Name));
                        iAppTab.Log.Write(String.Format("Media Server not found: {0} {1}\n", iCurrentServerOption.Name, iCurrentServerOption.Id));
                    }
                });
            });

            // Stores the last persisted option and points standard media at its Id, unless the Id
            // is empty.
            iServerOptionBinding = new Binding<ServerOption>(aPlatformRunnerOptions.WatchableServerOption, server =>
            {
                iCurrentServerOption = server;
                if (server.Id != String.Empty) { iStandardMedia.SetLocal(server.Id); }
            });

            iQueryServerBinding = new Binding<IQueryOptions>(aPlatformRunnerOptions.WatchableQueryOption, aQuery =>
            {
                // A "server" entry in the query options is applied in the same way, and an empty
                // value is ignored.
                if (aQuery.Contains("server"))
                {
                    string server = aQuery["server"];
                    if (server != String.Empty) { iStandardMedia.SetLocal(server); }
                }
            });

            // The controls are created before the bindings below, so the dropdown fields are
            // assigned before any of those callbacks can use them.
            CreateControls();

            // Each endpoint change updates the current server, forwards it to the caller's
            // callback and queues a dropdown rebuild.
            iStandardMediaEndPointBinding = new Binding<CyreTro.Os.App.IMusicEndpoint>(aStandardMedia.MusicEndpoint, server =>
            {
                iCurrentServer = server.Endpoint;
                
                iServerChanged(server.Endpoint);
                iOnServersChangedModerator.Signal();
            });

            // From here on, OrderedAdd and OrderedRemove can fire, and each of them queues a
            // rebuild.
            iServers.AddWatcher(this);

            if (iPlatformRunnerOptions.ShowNetworkSelection)
            {
                iSubnetListBinding = new Binding<IEnumerable<ISubnet>>(aWatchableSubnets, items =>
                {
                    List<string> list = new List<string>();
                    iSubnets = items.ToList();
                    int selectedIndex = -1;
                    // The loop does not stop at the first match, so if several subnets are flagged
                    // Selected, the last one is chosen. Example: flags [true, false, true] give
                    // selectedIndex 2.
                    for (int i = 0; i < iSubnets.Count; ++i)
                    {
                        if (iSubnets[i].Selected)
                        { 
                            selectedIndex = i;
                        }
                        list.Add(iSubnets[i].Name);
                    }
                    if (selectedIndex != -1) {  ITopologyNetworkDropdown.Refresh(list, selectedIndex); }
                    else { ITopologyNetworkDropdown.Refresh(list); }
                });
            }

            if (iPlatformRunnerOptions.ShowBetaUpdatesOption)
            {
                iBetaBinding = new Binding<bool>(aPlatformRunnerOptions.WatchableBetaUpdates,
                beta =>
                {
                    // Maps true to index 1 ("Yes") and false to index 0 ("No"), matching the item
                    // order set in CreateControls.
                    iBetaDropdown.Dropdown.SelectedValue = beta ? 1 : 0;
                });
            }

            if (iPlatformRunnerOptions.ShowAutoLockOption)
            {
                iAutoLockBinding = new Binding<EAutoLock>(iPlatformRunnerOptions.AutoLockOption,
                val =>
                {
                    // Finds the label for a given value by walking the keys in order; the first
                    // matching key wins, and if no key matches, the selection stays as it was.
                    foreach (string label in Str.kSettingsAutoLockDropdownLabels.Keys)
                    {
                        if (Str.kSettingsAutoLockDropdownLabels[label] == val)
                        {
                            iAutoLockDropdown.Dropdown.SelectedText = label;
                            break;
                        }
                    }
                });
            }

            // Opens the dialog on request, but only if it exists and is not already open; Dispose
            // clears this hook.
            iPlatformRunnerOptions.ShowPreferences = () => {
                if (iDialog != null)
                {
                    if (!iDialog.IsOpen)
                    {
                        iDialog.OpenDialog();
                    }
                }
            };
        }

        private void CreateControls()
        {
            // The dialog opens when an element matching the ".action-settings" selector is
            // activated.
            iDialog = iHandlers.HandlerOhJ.CreateDialog(new JDialogOptions() { OpenBtnSelector = ".action-settings" });
            iDialog.WithClass("widget-common-dialog common-background common-fixed-element view-settings settings-view-dialog");

            iCloseButtonWidget = new CloseButtonWidget(iAppTab, iDialog);

            var header = iHandlers.Handler.CreateContainer().WithClass("widget-common-dialog-header border-bottom header-widget-text common-link");
            header.Add(iHandlers.Handler.CreateContainer().WithClass("widget-common-dialog-header-icon common-text icon-Settings"));
            header.Add(iHandlers.Handler.CreateLabel("Settings").WithClass("common-text"));
            // Example: with Major 1, Minor 2 and Build 3, the label reads "(Version: 1.2.3)".
            header.Add(iHandlers.Handler.CreateLabel(String.Format("({0}: {1}.{2}.{3})",
                "Version", iVersion.Major, iVersion.Minor, iVersion.Build)).WithClass("common-text view-settings-version"));
            iDialog.Add(header);

            // Every time the dialog opens, a network refresh is requested and a list rebuild is
            // queued.
            iDialog.Open += RoomSelectDialogOpen;

            // sources
            iMediaServerDropdown = new FormDropdownWidget(iHandlers, "Media Server",
            new JDropdownOptions()
            {
                LabelText = string.Empty,
                MaxItems = 4,
            },
            false);

            // SelectedValue is used as an index into the server list kept by the last rebuild,
            // which is the list the dropdown names were built from.
            iMediaServerDropdown.Dropdown.Changed += (s, e) => 
            {
                iCurrentServer = iServerList[iMediaServerDropdown.Dropdown.SelectedValue];
                // Saves the choice as a server option made from the selected endpoint's Id and
                // Name.
                iPlatformRunnerOptions.SetServerOption.Invoke(new ServerOption(iCurrentServer.Id, iCurrentServer.Name));

                // The manufacturer is reported as "Unknown" when the server or its manufacturer
                // name is null or empty.
                iAppHandler.Track("Settings", new Dictionary<string, string> { { "Action", "MediaServer" },
                { "MediaServer.Manufacturer", iCurrentServer != null && !String.IsNullOrEmpty(iCurrentServer.ManufacturerName) ?
                iCurrentServer.ManufacturerName : "Unknown" } } );
            };

            iDialog.Add(iMediaServerDropdown);

            // refresh

            var refreshDeviceList = new FormButtonWidget(iHandlers, "Rescan Network");
            // This captured local is shared by the click handler and the timer callback, so clicks
            // made during a running rescan are only tracked and do not start a new rescan.
            var refreshInProgress = false;

            refreshDeviceList.Button.Vclick += (s, e) => 
            {
                iAppHandler.Track("Settings", new Dictionary<string, string> { { "Action", "Refresh" } });

                if (!refreshInProgress)
                {
                    refreshInProgress = true;
                    refreshDeviceList.ShowSpinner();
                    // iTimer is assigned further down in this method, but the handler reads the
                    // field only when the button is clicked, after CreateControls has finished.
                    iTimer.FireIn(4 * 1000);

                    iPlatformRunnerOptions.Refresh.Invoke();
                }
            };

            iDialog.Add(refreshDeviceList);

           
            if (iPlatformRunnerOptions.ShowCheckForUpdatesOption)
            {
                var checkForUpdatesButton = new FormButtonWidget(iHandlers, "Check For Updates");
                checkForUpdatesButton.Button.Vclick += (s, e) => 
                {
                    iAppHandler.Track("Settings", new Dictionary<string, string> { { "Action", "UpdateCheck" } });
                    iPlatformRunnerOptions.CheckForUpdates.Invoke();
                };

                iDialog.Add(checkForUpdatesButton);
            }

            // When the timer fires, the flag is cleared and the spinner is hidden, which allows
            // the next rescan.
            iTimer = new WatchableTimer(iAppTab.Network, ()=>
                {
                    refreshInProgress = false;
                    refreshDeviceList.HideSpinner();
                });

            // register

            var registerProducts = new FormButtonWidget(iHandlers, "Register your Peldevio Products");
            registerProducts.Button.Vclick += (s, e) =>
            {
                iAppHandler.Track("Settings", new Dictionary<string, string> { { "Action", "Register" } });

                if (RegisterClicked != null)
                {
                    RegisterClicked(this, new EventArgs());
                }
            };

            iDialog.Add(registerProducts);

            // beta

            if (iPlatformRunnerOptions.ShowBetaUpdatesOption)
            {
                iBetaDropdown = new FormDropdownWidget(iHandlers, "Participate in the Beta programme?",
                new JDropdownOptions()
                {
                    LabelText = "No",
                    MaxItems = 2,
                },
                false);

                // Index 0 is "No" and index 1 is "Yes"; the Changed handler and the beta binding
                // both rely on this order.
                iBetaDropdown.Refresh(new List<String>() { "No", "Yes" }, 0);

                iBetaDropdown.Dropdown.Changed += (s, e) =>
                {
                    iAppHandler.Track("Settings", new Dictionary<string, string> { { "Action", "BetaOption" } });
                    iPlatformRunnerOptions.SetBetaUpdates.Invoke(iBetaDropdown.Dropdown.SelectedValue == 1);
                };

                iDialog.Add(iBetaDropdown);
            }


            if(iPlatformRunnerOptions.ShowNetworkSelection)
            {
                ITopologyNetworkDropdown = new FormDropdownWidget(iHandlers, "Network",
                new JDropdownOptions()
                {
                    LabelText = string.Empty,
                    MaxItems = 4,
                },true);

                ITopologyNetworkDropdown.Dropdown.Changed += (s, e) =>
                {
                    iAppHandler.Track("Settings", new Dictionary<string, string> { { "Action", "Subnet" } });
                    // SelectedValue is used as an index into the iSubnets snapshot that the subnet
                    // binding built the entries from.
                    iSubnets[ITopologyNetworkDropdown.Dropdown.SelectedValue].Select();
                };

                iDialog.Add(ITopologyNetworkDropdown);
            }

            if (iPlatformRunnerOptions.ShowAutoLockOption)
            {
                iAutoLockDropdown = new FormDropdownWidget(iHandlers, "Prevent Auto Lock",
                new JDropdownOptions()
                {
                    LabelText = string.Empty,
                    MaxItems = 3,
                },true);

                // The dropdown items are the dictionary keys, and Changed maps the selected text
                // back to its value through the same dictionary.
                iAutoLockDropdown.Dropdown.Items = Str.kSettingsAutoLockDropdownLabels.Keys.ToList();
                iAutoLockDropdown.Dropdown.Changed += (s, e) =>
                {
                    iAppHandler.Track("Settings", new Dictionary<string, string> { { "Action", "AutoLock" } });

                    iPlatformRunnerOptions.SetAutoLock.Invoke(Str.kSettingsAutoLockDropdownLabels[iAutoLockDropdown.Dropdown.SelectedText]);
                    
                };

                iDialog.Add(iAutoLockDropdown);
            }

            var reportToPeldevio = new FormButtonWidget(iHandlers, "Report to Peldevio");
            // Closes the settings dialog, then builds the report dialog with this dialog passed in
            // and adds it as a child.
            reportToPeldevio.Button.Vclick += (s, e) =>
            {
                iAppHandler.Track("Settings", new Dictionary<string, string> { { "Action", "ReportToPeldevio" } });
                // close this dialog
                iDialog.CloseDialog();

                // open the report to peldevio dialog
                var reportToPeldevioDialog = Helper.CreateReportToPeldevioDialog(iAppTab, iDialog);

                // add reportToPeldevioDialog to our dialog
                iDialog.Add(reportToPeldevioDialog);

            };
            iDialog.Add(reportToPeldevio);
        }

        /// <summary>
        /// Refreshing on each open lets newly found servers show up, and the rebuild signal is
        /// coalesced with the ones that the refresh triggers.
        /// </summary>
        private void RoomSelectDialogOpen(object sender, EventArgs e)
        {
            iPlatformRunnerOptions.Refresh.Invoke();

            iOnServersChangedModerator.Signal();
        }

        public string Id
        {
            // Reads from iDialog, which Dispose sets to null.
            get { return iDialog.Id; }
        }

        public void Dispose()
        {
            // Disposed first, so that any rebuild that is still pending becomes a no-op before the
            // widgets are released.
            iDisposeHandler.Dispose();
            iTimer.Dispose();
            iOnServersChangedModerator.Dispose();

            // The optional bindings are null-checked because they exist only when their option
            // flags were set at construction.
            if (iSubnetListBinding != null)
            {
                iSubnetListBinding.Dispose();
            }
            

            if (iBetaBinding != null)
            {
                iBetaBinding.Dispose();
            }

            if (iAutoLockBinding != null)
            {
                iAutoLockBinding.Dispose();
            }

            iCloseButtonWidget.Dispose();
            iServerOptionBinding.Dispose();
            iQueryServerBinding.Dispose();
            iStandardMediaEndPointBinding.Dispose();

            // Unregistering stops the collection from calling OrderedAdd and OrderedRemove on a
            // disposed view.
            iServers.RemoveWatcher(this);
            iDialog.Open -= RoomSelectDialogOpen;
            iDialog.Dispose();
            iDialog = null;

            // Cleared so that the preferences hook no longer reaches this view or its released
            // dialog.
            iPlatformRunnerOptions.ShowPreferences = null;
            iStandardMedia = null;
        }

        #region IOrderedWatcher<IProxyMediaEndpoint> Members

        /// <summary>
        /// When no server option has been chosen yet (the Id is empty), the added server is
        /// persisted as the choice and becomes current; every add queues a rebuild.
        /// </summary>
        public void OrderedAdd(IProxyMediaEndpoint aItem, uint aIndex)
        {
            
            if(iCurrentServerOption.Id == String.Empty)
            {
                iPlatformRunnerOptions.SetServerOption.Invoke(new ServerOption(aItem.Id, aItem.Name));
                iCurrentServer = aItem;
            }
            iOnServersChangedModerator.Signal();
        }

        /// <summary>
        /// Open, close, initialise and move events need no handling here, since a move does not
        /// change the set of names.
        /// </summary>
        public void OrderedClose()
        {
        }

        public void OrderedInitialised()
        {
        }

        public void OrderedMove(IProxyMediaEndpoint aItem, uint aFrom, uint aTo)
        {
        }

        public void OrderedOpen()
        {
        }

        /// <summary>
        /// A removal queues a rebuild; if the removed item was the current server, the dropdown
        /// shows it as not available.
        /// </summary>
        public void OrderedRemove(IProxyMediaEndpoint aItem, uint aIndex)
        {
            iOnServersChangedModerator.Signal();
        }

        #endregion
    }
}

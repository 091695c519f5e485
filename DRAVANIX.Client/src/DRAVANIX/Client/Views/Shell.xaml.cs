/*
 * Runs the main window as a tray-resident shell: closing only hides it, and a notification-area
 * icon with a context menu drives connecting, disconnecting, settings, update checks and quitting.
 * Connection state reaches the menu through event-aggregator events subscribed in the constructor,
 * which show or hide the connect, connected-status and disconnect items. Update checking reads a
 * release XML, compares its version with the assembly version, and can download and launch an
 * installer. A launch check and then periodic checks run through AutoCheckForUpdate;
 * UpdateAutoVersionChecking restarts or resets them using the isCheckforUpdateRunning and
 * bResetAutoCheckforUpdate flags shared by both methods.
 */
namespace DRAVANIX.Client.Views
{
    using System;
    using System.Configuration;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows;
    using System.Windows.Forms;
    using System.Xml;

    using CommonServiceLocator;
    using Microsoft.Win32;

    using Prism.Events;

    using DRAVANIX.Client.Base;
    using DRAVANIX.Client.Constants;
    using DRAVANIX.Client.EventAggregator;
    using DRAVANIX.Client.Helpers;
    using DRAVANIX.Client.Manager.Contracts;
    using DRAVANIX.Client.Model;
    using DRAVANIX.Client.Shared.Resources;
    using DRAVANIX.Client.ViewModels;
    using DRAVANIX.Core;
    using DRAVANIX.Core.Cache;
    using DRAVANIX.Core.Common;

    /// <summary>
    /// Interaction logic for Shell.xaml
    /// </summary>
    public partial class Shell : Window
    {
        /// <summary>
        /// Shown in the constructor before InitializeComponent and closed in Window_Loaded once the
        /// window is ready.
        /// </summary>
        private SplashScreen splashScreen;

        /// <summary>
        /// Owns the tray icon and its ContextMenuStrip; every close path disposes it before calling
        /// Close.
        /// </summary>
        private System.Windows.Forms.NotifyIcon m_notifyIcon;

        /// <summary>
        /// Shared size for every menu item with text; CreateToolStripItem gives items with blank
        /// text a zero size instead, so they take no room until given this size.
        /// </summary>
        private static System.Drawing.Size contextMenuSize = new System.Drawing.Size(330, 35);

        /// <summary>
        /// Parent of the recently-connected entries; visible while disconnected and hidden once a
        /// connection is reported.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem tsMenuItemConnect;

        /// <summary>
        /// Starts hidden and is shown only while a connection is active.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem tsMenuItemDisconnect;

        /// <summary>
        /// Created with empty text and tag, so it has zero size and clicks on it are ignored; on
        /// connect it becomes a disabled status line.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem tsMenuItemConnected;

        /// <summary>
        /// Tagged "Connected", which parses to an enum value with no case in the click switch, so
        /// clicking it does nothing.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem tsMenuItemConnectedInfo;

        private ISavedNASEntryManager savedNASEntryManager;

        /// <summary>
        /// Location and host IP lines built on connect and reused by each later statistics update,
        /// so it must be set by a connect event first.
        /// </summary>
        private string locationIPText;

        /// <summary>
        /// Target file of the update download; Client_DownloadFileCompleted starts it as a process.
        /// </summary>
        private string downloadedInstallerPath;
        /// <summary>
        /// Last non-blank speed text, kept so an update without a speed still shows the previous
        /// value.
        /// </summary>
        private string averageSpeed;

        /// <summary>
        /// Read from the registry in GetRegSettings; when true, waits shrink from hours and a week
        /// to one and five minutes, and any readable release version counts as new.
        /// </summary>
        private bool bEnableQuickVerify = false;

        /// <summary>
        /// Set by UpdateAutoVersionChecking while a periodic wait runs; the wait loop sees it at
        /// its next wake-up and restarts the full countdown.
        /// </summary>
        private bool bResetAutoCheckforUpdate = false;

        /// <summary>
        /// True from the start of AutoCheckForUpdate until its continuation finishes;
        /// UpdateAutoVersionChecking reads it to choose between starting a wait and resetting the
        /// current one.
        /// </summary>
        private bool isCheckforUpdateRunning = false;

        // Registry Constants
        private const string RegistryPathSW = @"SOFTWARE";
        /// <summary>
        /// The three path constants are joined in GetRegSettings into a key path under the current
        /// user hive; RegistryPathDRAVANIX also serves as the tray icon's tooltip text.
        /// </summary>
        private const string RegistryPathZENRATEC = @"ZENRATEC";
        private const string RegistryPathDRAVANIX = @"DRAVANIX";

        /// <summary>
        /// Updated by OnStateChanged with the window's latest state.
        /// </summary>
        private WindowState m_storedWindowState = System.Windows.WindowState.Normal;

        /// <summary>
        /// Initializes a new instance of the <see cref="Shell"/> class.
        /// </summary>
        /// <param name="savedNASEntryManager">Manager to invoke major operations on VPN</param>
        public Shell(ISavedNASEntryManager savedNASEntryManager)
        {
            // Passing true to Show makes the splash close automatically once the application
            // finishes starting, even if Window_Loaded has not run.
            this.splashScreen = new SplashScreen("DRAVANIXSplashScreen.png");
            this.splashScreen.Show(true);

            this.InitializeComponent();
            this.savedNASEntryManager = savedNASEntryManager;
            // Runs the manager's database version check while the splash is visible.
            bool bdatabaseInitLoaded = savedNASEntryManager.CheckDBVersion();
            // The tray menu is built here, before any connection event can arrive, because the
            // handlers below write to its items.
            this.CreateNotifiyIcon();
            // Paired with UninitialNASIconHelper in CloseApplicationAfterVPNDisconnect.
            DRAVANIX.Core.Common.NASIconHelper.InitialNASIconHelper();

            //Register events for NotifyIcon bindings
            IEventAggregator eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            // ThreadOption.UIThread makes each handler run on the UI thread, which the WinForms
            // menu items and WPF window calls below need.
            eventAggregator.GetEvent<NASConnectedEvent>().Subscribe(this.UpdateNotifyIconOnNASConnected, ThreadOption.UIThread);
            eventAggregator.GetEvent<NASConnectingEvent>().Subscribe(this.UpdateNotifyIconOnNASConnecting, ThreadOption.UIThread);
            eventAggregator.GetEvent<CloseApplicationAfterVPNDisconnectEvent>().Subscribe(this.CloseApplicationAfterVPNDisconnect, ThreadOption.UIThread);
            eventAggregator.GetEvent<MaximiseAppEvent>().Subscribe(this.MaximiseWindow, ThreadOption.UIThread);
            // Handled by UpdateAutoVersionChecking; published with false after each automatic or
            // manual check so the next periodic wait is scheduled.
            eventAggregator.GetEvent<UpdateAutoVersionCheckingRequest>().Subscribe(this.UpdateAutoVersionChecking, ThreadOption.UIThread);
        }

        /// <summary>
        /// Timer thread to do auto version check
        /// </summary>
        /// <param name="atLaunch">true: at launch, false: at periodic time</param>
        private void AutoCheckForUpdate(bool atLaunch)
        {
            // Set before the task starts so a request arriving during the wait resets the
            // countdown instead of starting a second loop.
            isCheckforUpdateRunning = true;
            // Captured on the calling thread so the continuation, which shows dialogs and clears
            // the running flag, runs in that thread's synchronization context.
            System.Threading.Tasks.TaskScheduler scheduler = System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext();
            System.Threading.Tasks.Task.Factory
                .StartNew(() =>
                {
                    // Clears any reset request left from an earlier run before this wait begins.
                    bResetAutoCheckforUpdate = false;
                    if (atLaunch)
                    {
                        // At launch the check runs after a fixed ten-second delay with no
                        // countdown.
                        System.Threading.Thread.Sleep(10000);
                    }
                    else
                    {
                        // The loop sleeps in steps and subtracts each step: a week of 604800000 ms
                        // in 28800000 ms steps is exactly 21 wake-ups, and 300000 ms in 60000 ms
                        // steps is 5, so the unsigned total reaches exactly zero.
                        UInt32 sleepTotal = 604800000; // one week
                        if (bEnableQuickVerify)
                            sleepTotal = 300000; // five minutes
                        // Sleeping in steps rather than once lets the loop react to settings
                        // changes and reset requests within one step.
                        while (sleepTotal != 0)
                        {
                            if (bEnableQuickVerify)
                                System.Threading.Thread.Sleep(60000); // one minute
                            else
                                System.Threading.Thread.Sleep(28800000); // eight hours
                            // Turning automatic checks off ends the wait with false, and the
                            // continuation then skips the check.
                            if (!DRAVANIXUserSettings.Default.EnableAutoCheckForUpdates)
                            {
                                return false;
                            }
                            // A reset restores the full total instead of subtracting, so a manual
                            // check or a new request pushes the next automatic check a full period
                            // away.
                            if (bResetAutoCheckforUpdate)
                            {
                                if (bEnableQuickVerify)
                                    sleepTotal = 300000;
                                else
                                    sleepTotal = 604800000;
                                bResetAutoCheckforUpdate = false;
                            }
                            else
                            {
                                if (bEnableQuickVerify)
                                    sleepTotal -= 60000;
                                else
                                    sleepTotal -= 28800000;
                            }
                        }
                    }
                    // True tells the continuation the wait finished normally.
                    return true;
                }).ContinueWith((r) =>
                {
                    // The setting is checked again because it can change between the end of the
                    // wait and the continuation.
                    if (r.Result && DRAVANIXUserSettings.Default.EnableAutoCheckForUpdates)
                    {
                        // Runs in automatic mode, so no dialog is shown when the network is down
                        // or the version is current.
                        CheckForUpdates(true);
                        IEventAggregator eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
                        // Starts the next periodic cycle through UpdateAutoVersionChecking.
                        eventAggregator.GetEvent<UpdateAutoVersionCheckingRequest>().Publish(false);
                    }
                    // Cleared after every run, including when the wait returned false.
                    isCheckforUpdateRunning = false;
                }, scheduler);

        }
        /// <summary>
        /// Ensures the settings key exists under the current user hive and reads the quick-verify
        /// switch from it.
        /// </summary>
        private void GetRegSettings()
        {
            // Joins the three constants with backslashes into a path relative to the current user
            // hive.
            string RegisterPath = String.Format("{0}\\{1}\\{2}", RegistryPathSW, RegistryPathZENRATEC, RegistryPathDRAVANIX);
            RegistryKey rootKey = Registry.CurrentUser;
            RegistryKey subKey = rootKey.OpenSubKey(RegisterPath);
            if (subKey == null)
            {// if "SOFTWARE\ZENRATEC\DRAVANIX" is not exist, create it.
                // CreateSubKey creates the key if missing, so the read below sees the default
                // instead of failing.
                subKey = rootKey.CreateSubKey(RegisterPath);
            }
            if (subKey != null)
            {
                // Defaults to 0 when the value is absent; only a stored integer 1 enables quick
                // verify, and a value of another type makes the cast throw.
                bEnableQuickVerify = (int)subKey.GetValue("EnableQuickVerify", 0) == 1;
            }
        }

        /// <summary>
        /// Centers the window, closes the splash, loads the registry switch and starts the launch
        /// update check, in that order so bEnableQuickVerify is set before any check reads it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // To center window in screen
            double width = SystemParameters.PrimaryScreenWidth;
            double height = SystemParameters.PrimaryScreenHeight;

            // Example: a 1920-wide screen and an 800-wide window give Left = 960 - 400 = 560.
            this.Left = width / 2 - this.Width / 2;
            // Same centering vertically, then 20 units higher.
            this.Top = height / 2 - this.Height / 2 - 20;

            // A zero TimeSpan closes the splash at once without a fade.
            this.splashScreen.Close(new TimeSpan(0, 0, 0));
            GetRegSettings();
            this.AutoCheckForUpdate(true);
        }

        /// <summary>
        /// Close the window on close button click
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event object.</param>
        private void Window_Close_Click(object sender, RoutedEventArgs e)
        {
            // Hides rather than closes, so the application keeps running from the tray.
            this.Hide();
        }

        /// <summary>
        /// Window closing.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event object.</param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Every close request, including the system close command, is turned into a hide;
            // paths that really close first detach this handler.
            this.Hide();

            // Cancel close at Window level
            e.Cancel = true;
        }  

        /// <summary>
        /// The function to create the NotifyIcon and bind the events to the Icon
        /// </summary>
        private void CreateNotifiyIcon()
        {
            // Loads the icon from an embedded resource named after the assembly; if the resource
            // is missing the icon stays null and the NotifyIcon is created without an image.
            var executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            string resourceName = executingAssembly.GetName().Name + ".Resources.Images.qnapicon.ico";
            System.Drawing.Icon notificationIcon = null;

            // Checking the resource info first avoids passing a null stream to the Icon
            // constructor.
            if (executingAssembly.GetManifestResourceInfo(resourceName) != null)
            {
                using (var resourceStream = executingAssembly.GetManifestResourceStream(resourceName))
                {
                    notificationIcon = new System.Drawing.Icon(resourceStream);
                }
            }

            // Created visible with margins turned off so items line up with the custom renderer's
            // layout.
            this.m_notifyIcon = new System.Windows.Forms.NotifyIcon
            {
                ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip()
                {
                    ShowImageMargin = false,
                    ShowCheckMargin = false
                },
                Icon = notificationIcon,
                Text = RegistryPathDRAVANIX,
                Visible = true
            };

            // Layout is suspended while items and renderer are set and resumed once at the end, so
            // the strip is laid out once.
            this.m_notifyIcon.ContextMenuStrip.SuspendLayout();
            this.m_notifyIcon.ContextMenuStrip.Renderer = new Helpers.ToolStripCustomRenderer()
            {
                VerticalPadding = 3,
            };


            // Must run after the strip exists and before any connection event, since it assigns
            // the item fields the handlers use.
            this.GenerateContextMenu();
            this.m_notifyIcon.DoubleClick += new EventHandler(this.M_notifyIcon_DoubleClick);
            // Submenus such as the recent-connection list open to the left of the menu.
            this.m_notifyIcon.ContextMenuStrip.DefaultDropDownDirection = System.Windows.Forms.ToolStripDropDownDirection.Left;
            this.m_notifyIcon.ContextMenuStrip.ResumeLayout();
        }

        /// <summary>
        /// Double Click event for the taskbar icon
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">The event object</param>
        private void M_notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            // Double-clicking the tray icon brings the hidden window back.
            this.MaximiseWindow();
        }

        /// <summary>
        /// Generates the context menu to be displayed on clicking Taskbar icon
        /// </summary>
        private void GenerateContextMenu()
        {
            // Menu order is fixed here: status, connection details, Connect with its submenu,
            // Disconnect, then show main window, settings, check for updates and quit.
            this.tsMenuItemConnected = this.CreateToolStripItem(string.Empty, string.Empty);
            // Empty text gives this item zero size until a connect event resizes it.
            this.tsMenuItemConnectedInfo = this.CreateToolStripItem(string.Empty, TaskBarIconContextMenuEnum.Connected.ToString());
            this.tsMenuItemConnect = this.CreateToolStripItem(TaskBarIconContextMenuEnum.Connect);
            this.tsMenuItemDisconnect = this.CreateToolStripItem(TaskBarIconContextMenuEnum.Disconnect);
            // Disconnect stays hidden until UpdateNotifyIconOnNASConnected reports a connection.
            this.tsMenuItemDisconnect.Visible = false;
            this.m_notifyIcon.ContextMenuStrip.Items.Add(this.tsMenuItemConnected);
            this.m_notifyIcon.ContextMenuStrip.Items.Add(this.tsMenuItemConnectedInfo);
            this.m_notifyIcon.ContextMenuStrip.Items.Add(this.tsMenuItemConnect);
            this.m_notifyIcon.ContextMenuStrip.Items.Add(this.tsMenuItemDisconnect);
            // Fills the Connect submenu; tsMenuItemConnect must already exist.
            this.UpdateRecentlyConnectedMenu();
            ToolStripMenuItem tsMenuItemShowMain = this.CreateToolStripItem(TaskBarIconContextMenuEnum.ShowMain);
            this.m_notifyIcon.ContextMenuStrip.Items.Add(tsMenuItemShowMain);
            ToolStripMenuItem tsMenuItemSettings = this.CreateToolStripItem(TaskBarIconContextMenuEnum.Settings);
            this.m_notifyIcon.ContextMenuStrip.Items.Add(tsMenuItemSettings);
            ToolStripMenuItem tsMenuItemCheckUpdates = this.CreateToolStripItem(TaskBarIconContextMenuEnum.CheckUpdates);
            this.m_notifyIcon.ContextMenuStrip.Items.Add(tsMenuItemCheckUpdates);
            ToolStripMenuItem tsMenuItemQuit = this.CreateToolStripItem(TaskBarIconContextMenuEnum.Quit);
            this.m_notifyIcon.ContextMenuStrip.Items.Add(tsMenuItemQuit);
        }

        /// <summary>
        /// Builds Recently Connected NAS menu from the list of NAS entries
        /// </summary>
        private void UpdateRecentlyConnectedMenu()
        {
            // Clears first so each call rebuilds the submenu rather than appending duplicates; it
            // runs at startup and after each disconnect.
            this.tsMenuItemConnect.DropDownItems.Clear();

            List<NASEntryModel> recentlyConnectedNAS = this.savedNASEntryManager.GetRecentlyConnectedNASList();
            // A null or empty list leaves only the choose-network entry.
            if (recentlyConnectedNAS != null && recentlyConnectedNAS.Any())
            {
                recentlyConnectedNAS.ForEach(nas =>
                {
                    // Tooltip lines are name, country when not blank, and IP address; for example
                    // a blank country gives "Name\nIP".
                    string recentlyConnectToolTip = string.Format("{0}{1}\n{2}", nas.Name, string.IsNullOrWhiteSpace(nas.Country) ? string.Empty : "\n" + nas.Country, nas.IPAddress);
                    // Tagged "Connect" so the click handler routes it to ConnectToSelectedNAS with
                    // its text as the name.
                    ToolStripMenuItem tsMenuItemRecentConnection = this.CreateToolStripItem(nas.Name, TaskBarIconContextMenuEnum.Connect.ToString());
                    tsMenuItemRecentConnection.ToolTipText = recentlyConnectToolTip;
                    // The entry's ID is stored in Name, where the click handler reads it back and
                    // parses it as a long.
                    tsMenuItemRecentConnection.Name = nas.ID.ToString();
                    this.tsMenuItemConnect.DropDownItems.Add(tsMenuItemRecentConnection);
                });
            }

            // Added after the recent entries, so the choose-network entry is always last in the
            // submenu.
            ToolStripMenuItem tsMenuChooseNetwork = this.CreateToolStripItem(TaskBarIconContextMenuEnum.ChooseNetwork);
            this.tsMenuItemConnect.DropDownItems.Add(tsMenuChooseNetwork);
        }

        /// <summary>
        /// Creates ToolStrip Menu Item required for batter UI
        /// </summary>
        /// <param name="text">Text for the menu item</param>
        /// <param name="tag">Tag for the menu item for action identification</param>
        /// <returns>Instance of ToolStrip Item created using WinForms</returns>
        private ToolStripMenuItem CreateToolStripItem(string text, string tag)
        {
            // Builds a fixed-size item with shared font and colors, stores the tag that selects
            // its click action, and hooks every item to TsMenuItem_Click.
            ToolStripMenuItem tsMenuItem = new ToolStripMenuItem();
            // AutoSize is off so the explicit size below is used.
            tsMenuItem.AutoSize = false;
            tsMenuItem.Text = text;
            tsMenuItem.Font = new System.Drawing.Font("Segoe UI", 9);
            tsMenuItem.BackColor = System.Drawing.Color.White;
            tsMenuItem.ForeColor = System.Drawing.Color.Black;
            // Blank text yields a zero size, which keeps placeholder items from taking room.
            tsMenuItem.Size = !string.IsNullOrWhiteSpace(text) ? contextMenuSize : new System.Drawing.Size (0,0);

            // Only connect-type items get their text as tooltip, useful when long names are cut
            // off at the fixed width.
            if (tag == TaskBarIconContextMenuEnum.Connect.ToString())
            {
                tsMenuItem.ToolTipText = text;
            }

            // TsMenuItem_Click parses this string back into the enum; an empty tag makes the item
            // do nothing.
            tsMenuItem.Tag = tag;
            tsMenuItem.Click += this.TsMenuItem_Click;
            return tsMenuItem;
        }

        /// <summary>
        /// Updates the NotifyIcon based upon the NAS connection status
        /// </summary>
        /// <param name="args">NAS Connected event args</param>

        private void UpdateNotifyIconOnNASConnected(NASConnectedEventArgs args)
        {
            // The Paint handler is attached only for the duration of this method and detached at
            // its end.
            this.tsMenuItemConnected.Paint += this.TsMenuItemConnected_Paint;
            // Null args means disconnected; otherwise the flag separates a new connection from a
            // periodic statistics update.
            if (args != null)
            {
                // A statistics update only rewrites the details text: location and IP lines, then
                // the time connected, then the speed.
                if (!args.IsNASConnectedEvent)
                {
                    // Keeps the previous speed when the event carries none.
                    this.averageSpeed = string.IsNullOrWhiteSpace(args.Speed) ? this.averageSpeed : args.Speed;
                    this.tsMenuItemConnectedInfo.Text = string.Format("{0}{1}\n{2}", this.locationIPText, args.TimeConnected, this.averageSpeed);
                }
                else
                {
                    // Gives the placeholder status item real height now that it will hold text.
                    this.tsMenuItemConnected.Size = contextMenuSize;
                    string activeConnectionStatus = Strings.Dashboard_ConnectedTo + ": " + args.NASName;
                    // Text longer than 38 characters keeps its first 36 plus "..": a 45-character
                    // status becomes 36 + 2 = 38; text of exactly 38 is kept whole. The full text
                    // goes in the tooltip.
                    string strTruncatedStatus = activeConnectionStatus.Length > 38 ? activeConnectionStatus.Remove(36, (activeConnectionStatus.Length - 36)) + ".." : activeConnectionStatus;
                    this.tsMenuItemConnect.Visible = false;

                    this.tsMenuItemConnected.Text = strTruncatedStatus;
                    this.tsMenuItemConnected.ToolTipText = activeConnectionStatus;
                    this.tsMenuItemConnected.BackColor = System.Drawing.Color.White;
                    this.tsMenuItemConnected.ForeColor = System.Drawing.Color.Black;
                    // Disabled so the status line is informational only.
                    this.tsMenuItemConnected.Enabled = false;
                    this.tsMenuItemConnected.BackColor = System.Drawing.Color.White;
                    this.tsMenuItemConnected.ForeColor = System.Drawing.Color.Black;
                    this.tsMenuItemConnected.Visible = true;
                    this.tsMenuItemDisconnect.Visible = true;
                    this.tsMenuItemDisconnect.Enabled = true;
                    this.tsMenuItemConnectedInfo.Visible = true;
                    this.tsMenuItemConnectedInfo.Font = new System.Drawing.Font("Segoe UI", 8);
                    this.tsMenuItemConnectedInfo.AutoSize = false;
                    // Taller than the other items to fit the location, IP, time and speed lines.
                    tsMenuItemConnectedInfo.Size = new System.Drawing.Size(330, 115);

                    // Trunk the location name and IP to fit in to a single line
                    string truncatedLocation = Strings.Location_Text + " " + args.NASLocation;
                    string truncatedHostIP = Strings.Host_IP + " " + args.IPAddress;
                    // Only the host IP line is shortened, using the same 36-plus-".." rule as the
                    // status line.
                    string strTruncatedHostIP = truncatedHostIP.Length > 38 ? truncatedHostIP.Remove(36, (truncatedHostIP.Length - 36)) + ".." : truncatedHostIP;
                    // Ends with a newline so later updates can append the time and speed lines
                    // directly.
                    this.locationIPText = string.Format("{0}\n{1}\n", truncatedLocation, strTruncatedHostIP);

                    // Placeholder traffic text shown until the first statistics update.
                    string initialText = "▲ Kbps ▼ Kbps";
                    this.tsMenuItemConnectedInfo.Text = string.Format("{0}{1}: {2}", this.locationIPText, Strings.TimeConnected, initialText);
                }
            }
            else
            {
                // Disconnected: restore Connect, hide connection items and rebuild the recent
                // list, which may have changed with the last connection.
                this.tsMenuItemConnect.Visible = true;
                this.tsMenuItemConnect.Enabled = true;
                this.tsMenuItemConnected.Visible = false;
                this.tsMenuItemConnectedInfo.Visible = false;
                this.tsMenuItemDisconnect.Visible = false;
                this.UpdateRecentlyConnectedMenu();
            }

            this.tsMenuItemConnected.Paint -= this.TsMenuItemConnected_Paint;
        }

        /// <summary>
        /// Updates the NotifyIcon when NAS is busy connecting
        /// </summary>
        /// <param name="isEnable">Boolean value indicating if the connection is busy.</param>
        private void UpdateNotifyIconOnNASConnecting(bool isEnable)
        {
            // The same flag enables or disables both Connect and Disconnect, so neither can be
            // used while a connection is in progress when false is published.
            this.tsMenuItemConnect.Enabled = isEnable;
            this.tsMenuItemDisconnect.Enabled = isEnable;
        }

        /// <summary>
        /// Updates the drawing state of the connected menu
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">The event object</param>
        private void TsMenuItemConnected_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            // Shrinks the font so the text fits about 280 by 110 units, capped at 9 points.
            ToolStripMenuItem menu = (ToolStripMenuItem)sender;
            string text = menu.Text;
            var font = menu.Font;
            SizeF size;
            size = e.Graphics.MeasureString(text, font);
            var ratioHeight = 110/size.Height;
            var ratioWidth = 280 / size.Width;
            // The smaller ratio wins so both dimensions fit; for example text measuring 140 by 22
            // gives 110/22 = 5 and 280/140 = 2, so 2, and 9 × 2 = 18 is capped at 9.
            var ratio = ratioHeight < ratioWidth ? ratioHeight : ratioWidth;

            // Text measuring 560 wide at 9 points gives a ratio of 0.5 and a new size of 4.5
            // points.
            float newFontSize = font.Size*ratio;

            menu.Font = new System.Drawing.Font(font.FontFamily, (newFontSize > 9f ? 9f : newFontSize));
        }

        /// <summary>
        /// Creates a tool strip item with tag set from the specified enumeration
        /// </summary>
        /// <param name="typeMenu">The enum specifying the tool strip item</param>
        /// <returns>Instance of tool strip item corresponding to the enum passed</returns>
        private ToolStripMenuItem CreateToolStripItem(TaskBarIconContextMenuEnum typeMenu)
        {
            // Uses the enum's description as display text and its name as the tag, which
            // TsMenuItem_Click parses back into the enum.
            return this.CreateToolStripItem(typeMenu.GetDescription(), typeMenu.ToString());
        }

        /// <summary>
        /// Event for clicking on the context menu items
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">The event object</param>
        private void TsMenuItem_Click(object sender, EventArgs e)
        {
            // Dispatches on the item's tag; blank tags and tags that do not parse to the enum are
            // ignored.
            ToolStripMenuItem selectedMenu = sender as ToolStripMenuItem;
            TaskBarIconContextMenuEnum actionType;
            string actionData = (string)selectedMenu.Tag;
            // For recent-connection items this is the entry name; the submenu parent's text is its
            // description, not its enum name.
            string nasName = (sender as ToolStripMenuItem).Text;
            if (!string.IsNullOrWhiteSpace(actionData))
            {
                if (Enum.TryParse(actionData, out actionType))
                {
                    switch (actionType)
                    {
                        case TaskBarIconContextMenuEnum.Quit:
                            // The window is shown first so the close confirmation appears over it.
                            this.MaximiseWindow(); // Maximize Window before showing confirmation box
                            this.ConfirmApplicationClose();
                            break;
                        case TaskBarIconContextMenuEnum.Connect:
                            // Recent entries carry their ID in Name; the top Connect item has an
                            // empty Name, so ConnectToSelectedNAS does nothing for it.
                            this.ConnectToSelectedNAS(nasName, selectedMenu.Name);
                            break;
                        case TaskBarIconContextMenuEnum.ChooseNetwork:
                            this.ConnectToSelectedNAS(TaskBarIconContextMenuEnum.ChooseNetwork.ToString(), string.Empty);
                            break;
                        case TaskBarIconContextMenuEnum.ShowMain:
                            this.MaximiseWindow();
                            break;
                        case TaskBarIconContextMenuEnum.Settings:
                            this.NavigateToSettingsView();
                            // Navigation is published before showing the window so it opens on the
                            // settings view.
                            this.MaximiseWindow();
                            break;
                        case TaskBarIconContextMenuEnum.Disconnect:
                            // Disabled at once so a second click cannot start another disconnect.
                            tsMenuItemDisconnect.Enabled = false;
                            this.MaximiseWindow(); // Maximize Window before showing confirmation box
                            this.ConnectToSelectedNAS(string.Empty, string.Empty, true);
                            break;
                        case TaskBarIconContextMenuEnum.CheckUpdates:
                            // Manual mode: a missing network or a current version is reported to
                            // the user.
                            this.CheckForUpdates();
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Trigger version check if Internet available
        /// </summary>
        /// <param name="autoChecking">true: automatic check, false: manual check with message box</param>
        private void CheckForUpdates(bool autoChecking = false)
        {
            // With a network the real check runs; without one, only a manual check shows a
            // message, and automatic checks stay silent.
            if (GenericHelper.IsConnectedToNetwork())
            {
                CheckForUpdatesIfInternetAvailable(autoChecking);
            }
            else if(!autoChecking) // Show in Manual Mode only
            {
                this.MaximiseWindow(); // Maximize Window before showing confirmation box
                // Local result of the callback; nothing after the call reads it.
                bool userResponse = false;
                IDialogService dialogService = ServiceLocator.Current.GetInstance<IDialogService>();
                dialogService.ShowConfirmationBoxAsDialog(
                    Strings.NoInternet_ErrorMessage,
                    MessageBoxTypeOptions.GenericMessage,
                    (IDialogViewModel callback) =>
                    {
                        if (callback != null)
                        {
                            ConfirmationBoxViewModel viewModel = callback as ConfirmationBoxViewModel;
                            if (viewModel.UserResponse.HasValue)
                            {
                                userResponse = viewModel.UserResponse.Value;
                            }
                        }
                    });
            }
            
            // Only manual checks publish here; automatic checks publish from the
            // AutoCheckForUpdate continuation instead. Either way the periodic countdown restarts
            // from a full period.
            if (!autoChecking)
            {
                IEventAggregator eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
                eventAggregator.GetEvent<UpdateAutoVersionCheckingRequest>().Publish(false);
            }
        }

        /// <summary>
        /// Checks for the application updates if the internet is available
        /// </summary>
        private void CheckForUpdatesIfInternetAvailable(bool autoChecking)
        {
            // Compares the release version with the assembly version, offers the download when
            // newer, and in manual mode reports an up-to-date version.
            string latestVersionNumber = string.Empty;
            // Also fills the cache entry of download URLs that the download step reads.
            bool isNewVersionAvailable = this.CheckIfAnyUpdateIsAvailable(out latestVersionNumber);

            this.MaximiseWindow(); // Maximize Window before showing confirmation box
            if (isNewVersionAvailable)
            {
                bool userResponse = false;
                // New version is available so show options to user
                IDialogService dialogService = ServiceLocator.Current.GetInstance<IDialogService>();
                // Holds the URL list cached by ReadLatestVersionAvailable.
                ICache Cache = ServiceLocator.Current.GetInstance<ICache>();
                dialogService.ShowUpdateNotification(
                    latestVersionNumber,
                    (IDialogViewModel callback) =>
                    {
                        if (callback != null)
                        {
                            UpdateNotificationViewModel viewModel = callback as UpdateNotificationViewModel;
                            // The choice is copied out only when it is true.
                            if (viewModel.UserResponse)
                            {
                                // User chose to Download new version
                                userResponse = viewModel.UserResponse;
                            }
                        }
                    },
                    autoChecking);
                // The check below sees the user's choice only when the dialog service runs the
                // callback before ShowUpdateNotification returns.
                if (userResponse)
                {
                    System.Net.WebClient Client = new System.Net.WebClient();
                    // Ticks in the file name give each download its own path inside the
                    // application's DataDirectory.
                    downloadedInstallerPath = (AppDomain.CurrentDomain.GetData("DataDirectory")).ToString() + String.Format("\\DRAVANIXDeviceClient_{0}.exe", DateTime.Now.Ticks);
                    List<string> downloadUrls = Cache.Get<List<string>>(CacheEntryKeys.UpdateVersionDownloadURLs);
                    Client.DownloadFileCompleted += Client_DownloadFileCompleted;
                    // Downloads from the first URL listed in the release XML;
                    // Client_DownloadFileCompleted handles the rest when it finishes.
                    Client.DownloadFileAsync(new Uri(downloadUrls[0]), downloadedInstallerPath);

                    // Tells the user the download continues in the background.
                    dialogService.ShowConfirmationBoxAsDialog(
                        Strings.DRAVANIX_Updates_Downloaded_Background,
                        MessageBoxTypeOptions.GenericMessage,
                        (IDialogViewModel callback) =>
                        {
                            if (callback != null)
                            {
                                ConfirmationBoxViewModel viewModel = callback as ConfirmationBoxViewModel;
                                if (viewModel.UserResponse.HasValue)
                                {
                                    userResponse = viewModel.UserResponse.Value;
                                }
                            }
                        });
                }
                // The URL list is dropped after each check, whether or not a download started; the
                // next check reads the XML again.
                Cache.Remove(CacheEntryKeys.UpdateVersionDownloadURLs);
            }
            else if (!autoChecking)
            {
                // Current version is the latest, inform the user
                IDialogService dialogService = ServiceLocator.Current.GetInstance<IDialogService>();
                // An empty version string with a no-op callback shows the up-to-date notification.
                dialogService.ShowUpdateNotification("",
                    (IDialogViewModel callback) =>
                    {
                    },
                    false);
            }
        }

        /// <summary>
        /// On a successful download, asks for confirmation, then launches the installer and closes
        /// the application.
        /// </summary>
        void Client_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // A cancelled or failed download ends silently, with no message.
            if (e.Cancelled || e.Error != null)
            {
                return;
            }

            // The check below sees the user's choice only when the dialog runs the callback before
            // returning.
            bool userResponse = false;
            IDialogService dialogService = ServiceLocator.Current.GetInstance<IDialogService>();
            dialogService.ShowConfirmationBoxAsDialog(
                Strings.DRAVANIX_Updated_Downloaded_Ready,
                MessageBoxTypeOptions.GenericConfirmation,
                (IDialogViewModel callback) =>
                {
                    if (callback != null)
                    {
                        ConfirmationBoxViewModel viewModel = callback as ConfirmationBoxViewModel;
                        if (viewModel.UserResponse.HasValue)
                        {
                            userResponse = viewModel.UserResponse.Value;
                        }
                    }
                });
            if (userResponse)
            {
                // User chose OK so open the installer before closing DRAVANIX
                // Otherwise do nothing. User can later close through Taskbar menu option

                // Dispose the notification icon before closing
                if (this.m_notifyIcon != null)
                {
                    // The tray icon is disposed before closing so it does not linger in the
                    // notification area after exit.
                    this.m_notifyIcon.Dispose();
                }

                // Un-register for window Closing event since we wan't to Close the main window
                this.Closing -= this.Window_Closing;
                System.Diagnostics.Process.Start(downloadedInstallerPath);
                // OnClosed then shuts the application down and ends the process.
                this.Close();
            }
        }

        /// <summary>
        /// Update DRAVANIX version auto checking
        /// </summary>
        /// <param name="CheckImmediately">true: check immediately</param>
        private void UpdateAutoVersionChecking(bool CheckImmediately)
        {
            // True runs an automatic-mode check at once before scheduling the next one.
            if (CheckImmediately)
            {
                CheckForUpdates(true);
            }
            if (DRAVANIXUserSettings.Default.EnableAutoCheckForUpdates)
            {
                // While a wait is running only the reset flag is set, so at most one wait loop
                // runs; otherwise a new periodic wait starts.
                if (isCheckforUpdateRunning)
                    bResetAutoCheckforUpdate = true;
                else
                    AutoCheckForUpdate(false);
            }
        }
        /// <summary>
        /// Logic to Compare the version numbers
        /// </summary>
        /// <param name="latestVersionNumber">The latest version read from XML</param>
        /// <returns>Returns true if latest version number is newer than the application version number</returns>
        private bool CheckIfAnyUpdateIsAvailable(out string latestVersionNumber)
        {
            // Any exception from fetching or parsing, including a malformed version string, leaves
            // the result false.
            bool isUpdateAvailable = false;
            latestVersionNumber = string.Empty;
            try
            {
                Tuple<string, string> latestVersionDetails = this.ReadLatestVersionAvailable();
                string versionNumber = latestVersionDetails.Item1;
                string buildNumber = latestVersionDetails.Item2;
                latestVersionNumber = versionNumber + "." + buildNumber;
                if (latestVersionNumber != string.Empty)
                {
                    if (bEnableQuickVerify)
                    {
                        // In quick-verify mode any readable release version counts as an update.
                        isUpdateAvailable = true; // Quick Verify Debug
                    }
                    else
                    {
                        Version currentAssemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                        // If no Windows entry was found both parts are empty, the string is ".",
                        // and outside quick-verify mode this constructor throws and the catch
                        // returns false.
                        Version XMLversion = new Version(latestVersionNumber); // Version from XML
                        var result = XMLversion.CompareTo(currentAssemblyVersion);
                        // Only a strictly newer release counts; an equal version gives 0.
                        if (result > 0)
                        {
                            isUpdateAvailable = true;
                        }
                    }
                }
            }
            catch (System.Exception) // Just handle all type of exceptions, don't crash application
            {
            }

            return isUpdateAvailable;
        }

        /// <summary>
        /// Logic to read version number from XML
        /// </summary>
        /// <returns>The latest version number</returns>
        private Tuple<string, string> ReadLatestVersionAvailable()
        {
            // Downloads the release XML for the selected region, finds the Windows software entry
            // of the expected application, returns its version and build, and caches its download
            // URLs.
            string versionNumber = string.Empty;
            string buildNumber = string.Empty;
            XmlDocument xDoc = new XmlDocument();
            // A null resolver stops the document from resolving external resources such as DTDs
            // while loading.
            xDoc.XmlResolver = null;
            // Region 0 uses the primary URL, any other value the alternate one; each comes from
            // app settings with a built-in fallback.
            string strURLSofwareReleaseS = DRAVANIXUserSettings.Default.SelectedRegion == 0 ? ConfigurationManager.AppSettings["UpdateReleaseUrl"] ?? "https://update.vendor.example/SoftwareReleaseS.xml":
                ConfigurationManager.AppSettings["UpdateReleaseUrlCN"] ?? "https://update-cn.vendor.example/SoftwareReleaseS.xml";
            // Load fetches the document synchronously, so this call blocks until the download
            // completes or throws.
            xDoc.Load(strURLSofwareReleaseS);

            // A document without /docRoot/utility leaves the node null, and the loop below throws,
            // which the caller's catch handles.
            XmlNode utilityNode = xDoc.DocumentElement.SelectSingleNode("/docRoot/utility");
            XmlNode softwareNode = null;
            bool found = false;
            bool isWin = false;
            //Get the File name for Windows
            foreach(XmlNode childNode in utilityNode.ChildNodes)
            {
                // Once found is set, later application elements are skipped.
                if (!found && childNode.Name == "application")
                {
                    foreach (XmlNode childNode1 in childNode.ChildNodes)
                    {
                        if (childNode1.Name == "applicationName")
                        {
                            // A different application name, compared in lower case, ends the scan
                            // of this element's children.
                            if (childNode1.InnerText.ToLower() != "com.zenratec.dravanix")
                            {
                                break;
                            }
                        }
                        if (childNode1.Name == "platform")
                        {
                            foreach (XmlNode childNode2 in childNode1.ChildNodes)
                            {
                                switch (childNode2.Name)
                                {
                                    case "platformName":
                                        {
                                            if (childNode2.InnerText == "Windows")
                                            {
                                                // Only the exact, case-sensitive platform name
                                                // "Windows" matches.
                                                isWin = true;
                                            }
                                        }
                                        
                                        break;
                                    case "software":
                                        softwareNode = childNode2;
                                        break;
                                    default:
                                        break;
                                }
                                
                            }
                        }
                        // A match needs both a Windows platform name and a software node.
                        if (isWin && softwareNode != null)
                        {
                            found = true;
                            break;
                        }
                    }
                }
            }
            if (found)
            {
                // All downloadURL elements are kept in document order; the download uses the
                // first.
                List<string> downloadURLs = new List<string>();
                // Found Windows Folder
                foreach (XmlNode childNode2 in softwareNode.ChildNodes)
                {
                    switch (childNode2.Name)
                    {
                        case "version":
                            versionNumber = childNode2.InnerText;
                            break;
                        case "buildNumber":
                            buildNumber = childNode2.InnerText;
                            break;                            
                        case "downloadURL":
                            downloadURLs.Add(childNode2.InnerText);
                            break;
                        default:
                            break;
                    }
                }

                ICache Cache = ServiceLocator.Current.GetInstance<ICache>();
                // Cached for CheckForUpdatesIfInternetAvailable, which reads and then removes it;
                // nothing is cached when no entry matches.
                Cache.Add<List<string>>(CacheEntryKeys.UpdateVersionDownloadURLs, downloadURLs);
            }
            // Empty strings are returned when no Windows entry was found.
            return new Tuple<string, string>(versionNumber, buildNumber);
        }

        /// <summary>
        /// Navigate to Settings view.
        /// </summary>
        private void NavigateToSettingsView()
        {
            IEventAggregator eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            // The false flag is passed with the settings view name in the navigation request.
            eventAggregator.GetEvent<NavigateToViewEvent>().Publish(new Tuple<string, bool>(ViewNames.SettingsView, false));   
        }

        /// <summary>
        /// Signals to display the confirmation of application close.
        /// </summary>
        private void ConfirmApplicationClose()
        {
            // Publishes the disconnect confirmation and closes at once if no subscriber vetoes it.
            IEventAggregator eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            // Starts as true, so with no subscriber or no objection the application closes right
            // away.
            EventResult args = new EventResult()
            {
                OperationResult = true
            };

            eventAggregator.GetEvent<ConfirmVPNDisconnectEvent>().Publish(args);

            // Read right after Publish, so only subscribers that run during Publish can change it;
            // otherwise closing can come later through CloseApplicationAfterVPNDisconnectEvent,
            // which the constructor subscribes to the method below.
            if (args.OperationResult)
            {
                this.CloseApplicationAfterVPNDisconnect();
            }
        }

        /// <summary>
        /// Method to close the application after VPN disconnection is complete
        /// </summary>
        private void CloseApplicationAfterVPNDisconnect()
        {
            // Dispose the notification icon before closing
            if (this.m_notifyIcon != null)
            {
                // Disposed before closing so the tray icon leaves the notification area.
                this.m_notifyIcon.Dispose();
            }
            // Undoes InitialNASIconHelper from the constructor.
            DRAVANIX.Core.Common.NASIconHelper.UninitialNASIconHelper();
            // Un-register for window Closing event since we wan't to Close the main window
            this.Closing -= this.Window_Closing;
            // With Window_Closing detached this really closes, and OnClosed ends the process.
            this.Close();
        }

        /// <summary>
        /// Method to disconnect VPN or Connect to the source NAS entry
        /// </summary>
        /// <param name="nasName">Name of the connecting NAS</param>
        /// <param name="nasID">Unique ID of the connecting NAS</param>
        /// <param name="isDisconnect">status to inform the caller to disconnect current connection</param>
        private void ConnectToSelectedNAS(string nasName, string nasID, bool isDisconnect = false)
        {
            // Maps the request to a dashboard navigation ID: -1 to disconnect, 0 to choose a
            // network, otherwise the parsed entry ID.
            IEventAggregator eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            if (isDisconnect)
            {
                eventAggregator.GetEvent<NavigateToDashboardEvent>().Publish(-1L);
            }
            else if (nasName == TaskBarIconContextMenuEnum.ChooseNetwork.ToString())
            {
                // Zero opens the dashboard for choosing a network.
                eventAggregator.GetEvent<NavigateToDashboardEvent>().Publish(0L);
                this.MaximiseWindow();
            }
            else if (nasName != TaskBarIconContextMenuEnum.Connect.ToString() && !string.IsNullOrWhiteSpace(nasID))
            {
                long ID;
                // An ID that does not parse as a long publishes nothing, but the window is still
                // shown.
                if (long.TryParse(nasID, out ID))
                {
                    eventAggregator.GetEvent<NavigateToDashboardEvent>().Publish(ID);
                }

                this.MaximiseWindow();
            }
        }

        private void OnStateChanged(object sender, EventArgs args)
        {
            // Records the window's latest state on each state change.
            this.m_storedWindowState = this.WindowState;
        }

        /// <summary>
        /// Handles the MouseDown Event
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">The event object</param>
        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var window = sender as Window;
            // A left-button press anywhere that reaches this handler drags the window.
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                window.DragMove();
            }
        }

        /// <summary>
        /// Handles the closed event.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnClosed(EventArgs e)
        {
            // Runs after the base handler so the window is fully closed before the application
            // shuts down.
            base.OnClosed(e);
            // Shutdown the dispatcher when closed
            System.Windows.Application.Current.Shutdown();
            // To close all the background worker threads
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Minimises the window
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">The event object</param>
        private void Window_Minimise_Click(object sender, RoutedEventArgs e)
        {
            // Minimising keeps the window on the taskbar, unlike the close button, which hides it.
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// Opens the window so that it is visible in the screen and brings it into view
        /// </summary>
        private void MaximiseWindow()
        {
            // FromThread returns null on a thread without a dispatcher, so the window is only
            // shown from a thread that has one, such as the UI thread.
            System.Windows.Threading.Dispatcher dispatcher = System.Windows.Threading.Dispatcher.FromThread(System.Threading.Thread.CurrentThread);
            if (dispatcher != null)
            {
                this.Show();
                // Always restores to Normal, whatever the state was before hiding.
                this.WindowState = System.Windows.WindowState.Normal;
                this.BringIntoView();
            }
        }
    }
}

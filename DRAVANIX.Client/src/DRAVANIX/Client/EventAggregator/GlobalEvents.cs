using Prism.Events;
using System;
using System.Windows;
using LiveCharts;
using DRAVANIX.Client.Model;
using Prism.Regions;

namespace DRAVANIX.Client.EventAggregator
{
    /// <summary>
    /// Event to notify a view loaded or accessed
    /// </summary>
    public class ViewNavigatedEvent : PubSubEvent<Tuple<string, string>> { }

    /// <summary>
    /// Event to notify the back button needs to be enabled
    /// </summary>
    public class EnableDisableBackButtonEvent : PubSubEvent<bool> { }

    /// <summary>
    /// Event to notify the Side Menu needs to be enabled
    /// </summary>
    public class EnableDisableSideMenuEvent : PubSubEvent<bool> { }

    /// <summary>
    /// Event to notify the Status window to show or hide the tutorial
    /// </summary>
    public class ShowHideTutorialEvent : PubSubEvent<bool> { };

    /// <summary>
    /// Event to notify to Enable and Disable Of DRAVANIX menu Item Window
    /// </summary>
    public class EnableDisableDRAVANIXMenuEvent : PubSubEvent<bool> { }

    /// <summary>
    /// Event to request navigation to a view
    /// </summary>
    public class NavigateToViewEvent : PubSubEvent<Tuple<string, bool>> { }

    /// <summary>
    /// Event to notify the main view to pop latest view on stack
    /// </summary>
    public class PopViewStackEvent : PubSubEvent<bool> { }

    /// <summary>
    /// The subscriber sets OperationResult on the payload it receives, and the publisher reads it
    /// back.
    /// </summary>
    public class ConfirmVPNDisconnectEvent : PubSubEvent<EventResult> { }

    /// <summary>
    /// Tells subscribers to close the application once the VPN has disconnected.
    /// </summary>
    public class CloseApplicationAfterVPNDisconnectEvent : PubSubEvent { }

    public class RefreshConnectionLogEvent : PubSubEvent<DateTime> { }

    public class NASConnectedEvent : PubSubEvent<NASConnectedEventArgs> { }

    public class NASConnectingEvent : PubSubEvent<bool> { }

    public class FetchChartWidthEvent : PubSubEvent { }

    /// <summary>
    /// Requests navigation to the dashboard, with a long value as the payload.
    /// </summary>
    public class NavigateToDashboardEvent : PubSubEvent<long> { }

    public class NavigateToDashboardOnErrorEvent : PubSubEvent { }

    public class ResetSelectedIndexEvent : PubSubEvent { }

    /// <summary>
    /// The tuple carries two strings and a flag. SetOutgoingInterfaceResponse returns the result as
    /// a bool.
    /// </summary>
    public class SendSetOutgoingInterfaceRequest : PubSubEvent<Tuple<String, String, bool>> { }

    public class SetOutgoingInterfaceResponse : PubSubEvent<bool> { }

    /// <summary>
    /// Replaces the upload series of the static graph. RefreshDownloadStaticGraphValuesEvent does
    /// the same for the download series.
    /// </summary>
    public class RefreshUploadStaticGraphValuesEvent : PubSubEvent<ChartValues<double>> { }

    public class RefreshDownloadStaticGraphValuesEvent : PubSubEvent<ChartValues<double>> { }

    public class ShowSelectedNASOnStaticGraphEvent : PubSubEvent<double> { }

    public class SurroundingNASDisconnectedEvent : PubSubEvent<NavigationParameters> { }

    /// <summary>
    /// Details of the connected appliance, shown by subscribers of NASConnectedEvent. Every value
    /// is a preformatted string.
    /// </summary>
    public class NASConnectedEventArgs
    {
        public bool IsNASConnectedEvent { get; set; }

        public String NASName { get; set; }

        public String NASLocation { get; set; }

        public String IPAddress { get; set; }

        public String TimeConnected { get; set; }

        public String Speed { get; set; }
    }

    /// <summary>
    /// Holds the notification event when QTH process connects
    /// </summary>
    public class QTHConnectionStatusEvent : PubSubEvent<QTHConnectionReturnType> { }

    /// <summary>
    /// Holds the notification event when QTH VPN disconnects without user intervention
    /// </summary>
    public class QTHConnectionInterruptedEvent : PubSubEvent<QTHConnectionReturnType> { }

    /// <summary>
    /// Holds the notification event when system VPN disconnects without user intervention
    /// </summary>
    public class SystemConnectionInterruptedEvent : PubSubEvent<QTHConnectionReturnType> { }

    /// <summary>
    /// Holds the notification event when OpenVPN disconnects without user intervention
    /// </summary>
    public class OpenVPNConnectionInterruptedEvent : PubSubEvent<QTHConnectionReturnType> { }

    /// <summary>
    /// Asks the main window to restore itself.
    /// </summary>
    public class MaximiseAppEvent : PubSubEvent { }

    public class UpdateAutoVersionCheckingRequest : PubSubEvent<bool> { }
}

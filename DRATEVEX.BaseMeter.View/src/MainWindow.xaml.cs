/*
 * Runs the local meter network from the window. Start and Stop call the Communication object on
 * the thread pool. Its status, discovery and disappearance events are posted to the UI thread,
 * where they update the status label and the meter list. Connect reads every matching register of
 * the selected meter into the register grid. Errors from starting or reading are shown in message
 * boxes rather than thrown.
 */
namespace DRATEVEX.BaseMeter.View
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO.Ports;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using SOLSALIA.Metering.LMN.BaseMeter;
    using SOLSALIA.Metering.LMN.BaseMeter.Utils;

    /// <summary>
    /// The main window: starts the local meter network on a serial port or an EthMod R4, lists the meters that it
    /// finds, connects the selected one and lists its registers.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// One readonly instance serves every start and stop for as long as the window lives.
        /// </summary>
        private readonly Communication communication = new Communication(new DebugLogger());

        private readonly ObservableCollection<BaseMeterDevice> meters = new ObservableCollection<BaseMeterDevice>();

        public MainWindow()
        {
            this.InitializeComponent();
            this.PortName.ItemsSource = SerialPort.GetPortNames();
            this.Meters.ItemsSource = this.meters;
            // The handlers post with BeginInvoke so that the bound collection and the label change
            // only on the UI thread. For status X the text comes from the resource
            // LocalMeterNetworkStatus_X, or from X itself when no such resource exists.
            this.communication.StatusChanged += status => this.Dispatcher.BeginInvoke(new Action(() =>
                this.LmnStatus.Content = Properties.Resources.ResourceManager.GetString("LocalMeterNetworkStatus_" + status) ?? status.ToString()));
            this.communication.DeviceDiscovered += meter => this.Dispatcher.BeginInvoke(new Action(() => this.meters.Add(meter)));
            this.communication.DeviceDisappeared += meter => this.Dispatcher.BeginInvoke(new Action(() => this.meters.Remove(meter)));
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Stop runs off the UI thread, but closing waits for it for at most 10 seconds and
            // then goes on.
            Task.Run(() => this.communication.Stop()).Wait(TimeSpan.FromSeconds(10));
            base.OnClosing(e);
        }

        private async void OnStart(object sender, RoutedEventArgs e)
        {
            // The control values are read here on the UI thread, before the work moves to the
            // thread pool.
            var serial = this.SerialMode.IsChecked == true;
            var port = serial ? this.PortName.Text : this.IpAddress.Text;
            var number = serial ? this.BaudRate.Text : this.TcpPort.Text;
            try
            {
                this.meters.Clear();
                // A non-numeric baud rate or port number makes Parse throw inside the task, and
                // the catch below shows it like any other start failure.
                await Task.Run(() => serial ? this.communication.StartRs485(port, int.Parse(number)) : this.communication.StartEthMod(port, ushort.Parse(number)));
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Properties.Resources.Title_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void OnStop(object sender, RoutedEventArgs e)
        {
            await Task.Run(() => this.communication.Stop());
            this.meters.Clear();
            this.Registers.ItemsSource = null;
            this.LmnStatus.Content = Properties.Resources.LocalMeterNetworkStatus_Offline;
        }

        private async void OnConnectMeter(object sender, RoutedEventArgs e)
        {
            if (!(this.Meters.SelectedItem is BaseMeterDevice meter))
            {
                return;
            }

            // The production flag is read on the UI thread and passed into the task.
            var productionMode = App.Arguments.ProductionMode;
            List<RegisterValue> rows;
            try
            {
                rows = await Task.Run(() => ReadRegisters(meter, productionMode));
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Properties.Resources.Title_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Null means the SML connect returned false, which gets its own message instead of an
            // exception text.
            if (rows == null)
            {
                MessageBox.Show(this, Properties.Resources.Label_ServerIdNotReachable, Properties.Resources.Title_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            this.Registers.ItemsSource = rows;
        }

        /// <summary>
        /// Connects the meter with plain SML and reads the registers of its device class; null when the connect failed.
        /// </summary>
        private static async Task<List<RegisterValue>> ReadRegisters(BaseMeterDevice meter, bool productionMode)
        {
            if (!await meter.ConnectSmlAsync())
            {
                return null;
            }

            // The device class register is read first because its byte decides which registers are
            // listed. The class is also stored in the static BaseMeterDeviceType.DeviceClass,
            // which every meter shares.
            var deviceClass = DeviceClassUtils.ToDeviceClass((await meter.ReadRegisterAsync(RegisterIds.DeviceClass)).GetAsByte());
            BaseMeterDeviceType.DeviceClass = deviceClass;
            // Production mode adds the Production flag, and an ident with DRX at positions 1 to 3
            // adds DRATEVEX. For example, "1DRX0012345678" gives Substring(1, 3) == "DRX".
            var filterClass = deviceClass | (productionMode ? DeviceClass.Production : 0)
                | (meter.Ident.Substring(1, 3) == "DRX" ? DeviceClass.DRATEVEX : 0);
            var rows = new List<RegisterValue>();
            // Outside production mode, production parameters are left out even when the class
            // would allow them.
            foreach (var info in AvailableRegisters.Registers.Where(r => filterClass.CompatibleRegister(r.DeviceClass)
                && (productionMode || r.Category != RegisterCategory.ProductionParameter)))
            {
                // Registers are read one after another, each as a separate queued request, and the
                // row keeps the MeterValue's ToString text.
                rows.Add(new RegisterValue(info, (await meter.ReadRegisterAsync(info.Id)).ToString()));
            }

            return rows;
        }

        /// <summary>Writes the log of the local meter network to the debug output.</summary>
        private class DebugLogger : SOLSALIA.Metering.LMN.HDLC.Logger.ILogger
        {
            /// <summary>
            /// string.Format fills the placeholders from args, and the level name becomes the Trace
            /// category.
            /// </summary>
            public void Debug(string format, params object[] args) => Trace.WriteLine(string.Format(format, args), "Debug");

            public void Info(string format, params object[] args) => Trace.WriteLine(string.Format(format, args), "Info");

            public void Warn(string format, params object[] args) => Trace.WriteLine(string.Format(format, args), "Warn");

            public void Error(string message, Exception e) => Trace.WriteLine(message + " " + e, "Error");
        }
    }
}
